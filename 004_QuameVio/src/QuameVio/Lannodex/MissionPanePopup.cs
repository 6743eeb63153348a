/*
 * Fills a mission pane from MissionPopupData. An empty mission id shows a no-mission panel;
 * otherwise the mission panel shows a blurb, a progress meter and up to three goal slots, each
 * with an icon and a count. PopulateMissionData is the entry point. It does nothing while the
 * pane's canvas group alpha is exactly 1, so it only takes effect after DisableActualPane or
 * whenever the alpha is otherwise below 1. It stores the supplied play callback, which
 * OnPlayButtonClicked invokes. DisplayBlurb is virtual; some counts animate with DOTween, using
 * delays of 0.3, 0.6 and 0.9 s for the three slots.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using QuameVio.Frameworks.Localization;
using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class MissionPanePopup : MonoBehaviour
    {
        /// <summary>
        /// Tag passed to LogIt.Error for this pane's messages.
        /// </summary>
        private const string className = "MissionProgressPopup";

        [SerializeField]
        private GameObject m_actualMissionPopup, m_actualNoMissionPopup;

        [SerializeField]
        protected Text m_missionBlurbText;
        [SerializeField]
        private GameObject m_firstItemParent;
        [SerializeField]
        private Image m_firstItemImage;
        [SerializeField]
        private Text m_firstItemProgressText;
        [SerializeField]
        private GameObject m_secondItemParent;
        [SerializeField]
        private Image m_secondItemImage;
        [SerializeField]
        private Text m_secondItemProgressText;

        [SerializeField]
        private GameObject m_thirdItemParent;
        [SerializeField]
        private Image m_thirdtemImage;
        [SerializeField]
        private Text m_thirdItemProgressText;

        [SerializeField]
        protected MissionDatabase m_missionDatabase;
        [SerializeField]
        private IconDatabase m_iconDatabase;
        [SerializeField]
        protected SmurfDatabase m_smurfDatabase;

        [SerializeField]
        private QuameVio.BubbleShooter.ImageFillMeter m_missionGoalMeter;
        [SerializeField]
        private AudioClip m_meterFillingSFX;

        [SerializeField]
        private Button m_playButton;

        [SerializeField]
        private CanvasGroup m_actualMissionsPaneCG;

        /// <summary>
        /// Holds only the latest callback, because it is assigned rather than added to with +=.
        /// </summary>
        private event Action PlayButtonEvent;

        public void PopulateMissionData(MissionPopupData data, Action PlayEvent)
        {
            // This is an exact comparison with 1, so a pane faded only part of the way is still
            // repopulated.
            if (m_actualMissionsPaneCG.alpha == 1)
            {
                return;
            }

            if (String.IsNullOrEmpty(data.missionId))
            {
                LogIt.Error(className, "null or empty missionId");
                m_actualNoMissionPopup.SetActive(true);
                m_actualMissionPopup.SetActive(false);
                return;
            }

            m_actualNoMissionPopup.SetActive(false);
            m_actualMissionPopup.SetActive(true);

            if (m_actualMissionsPaneCG != null && m_missionGoalMeter != null)
            {
                // Resets the meter to zero so the fill set later in DisplayItemGoals starts from
                // empty.
                m_missionGoalMeter.SetInitialValue(0);
            }

            PlayButtonEvent = PlayEvent;

            DisplayBlurb(data);
            DisplayItemGoals(data);

        }

        /// <summary>
        /// An empty-id populate returns before assigning the callback, so any callback from an
        /// earlier populate still fires here.
        /// </summary>
        public void OnPlayButtonClicked()
        {
            if(PlayButtonEvent != null)
            {
                PlayButtonEvent();
            }
        }

        public void DisableActualPane()
        {
            m_actualMissionsPaneCG.alpha = 0;
        }

        public void EnableActualPane()
        {
            m_actualMissionsPaneCG.alpha = 1;
        }

        /// <summary>
        /// Shows up to three goal slots; a null goals array hides all three slots.
        /// </summary>
        private void DisplayItemGoals(MissionPopupData data)
        {
            m_firstItemParent.SetActive((data.itemGoals != null && data.itemGoals.Length > 0));
            m_secondItemParent.SetActive((data.itemGoals != null && data.itemGoals.Length > 1));

            // The third slot may be left unassigned; in that case both its visibility and its
            // contents are skipped here and below.
            if(m_thirdItemParent != null)
            {
                m_thirdItemParent.SetActive((data.itemGoals != null && data.itemGoals.Length > 2));
            }

            if (m_missionGoalMeter != null)
            {
                // The fill sound plays only for positive progress; with a ratio of 0 the meter is
                // set silently.
                if (m_meterFillingSFX != null && data.missionProgressRatio > 0)
                {
                    AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
                }
                m_missionGoalMeter.fillAmount = data.missionProgressRatio;
            }

            // Decided from the first item progress entry alone: if its string id names a known
            // NPC, every slot whose goal is also an NPC is treated as finished.
            bool hasSmurfsInGoals = false;

            if(data.ItemProgresses != null &&
                data.ItemProgresses.Length > 0 &&
                m_smurfDatabase.NpcExists( data.ItemProgresses[0].stringId ))
            {
                hasSmurfsInGoals = true;
            }

            if (data.itemGoals != null && data.itemGoals.Length > 0)
            {
                Debug.Log(Time.frameCount + " MissionProgressPopup first item: " + data.itemGoals[0].itemName + ", current: " + data.itemGoals[0].currentQuantity + ", total: " + data.itemGoals[0].totalQuantity);
                bool isSmurf = m_smurfDatabase.NpcExists(data.itemGoals[0].itemName);

                // A finished smurf goal shows a fixed 1/1. For example, a non-smurf goal at 7 of
                // 20 counts from 0/20 up to 7/20 over 0.5 s, after a 0.3 s delay.
                if (isSmurf && hasSmurfsInGoals != false)
                {
                    m_firstItemProgressText.text = "1/1";
                }
                else
                {
                    // Both tween lambdas capture q, so the update callback reads the value the
                    // tween has just written.
                    var q = 0;
                    DOTween.To(() => q, x => q = x, data.itemGoals[0].currentQuantity, 0.5f)
                        .OnUpdate(() => m_firstItemProgressText.text = q + "/" + data.itemGoals[0].totalQuantity)
                    .SetDelay(0.3f);
                }

                var bubbleIcon = data.itemGoals[0].itemName;
                // NPC goals look up their icon through the smurf database's bubble icon name;
                // other goals use their item name directly as the icon key.
                if (isSmurf)
                {
                    bubbleIcon =  m_smurfDatabase.GetBubbleIconName(data.itemGoals[0].itemName);
                }

                Sprite tempSprite = m_iconDatabase.GetIcon(bubbleIcon);
                // A missing icon is logged but still assigned, which leaves the image with a null
                // sprite.
                if (tempSprite == null)
                {
                    LogIt.Error(className, "Received a null sprite for " + data.itemGoals[0].itemName);
                }

                m_firstItemImage.sprite = tempSprite;
            }

            if (data.itemGoals != null && data.itemGoals.Length > 1)
            {
                Debug.Log(Time.frameCount + " MissionProgressPopup second item: " + data.itemGoals[1].itemName + ", current: " + data.itemGoals[1].currentQuantity + ", total: " + data.itemGoals[1].totalQuantity + ", proportion: ");

                bool isSmurf = m_smurfDatabase.NpcExists(data.itemGoals[1].itemName);

                // Same rule as the first slot, but the count tween is delayed 0.6 s.
                if (isSmurf && hasSmurfsInGoals !=false)
                {
                    m_secondItemProgressText.text = "1/1";
                }
                else
                {
                    var q = 0;
                    DOTween.To(() => q, x => q = x, data.itemGoals[1].currentQuantity, 0.5f)
                        .OnUpdate(() => m_secondItemProgressText.text = q + "/" + data.itemGoals[1].totalQuantity)
                    .SetDelay(0.6f);
                }

                var bubbleIcon = data.itemGoals[1].itemName;
                if (isSmurf)
                {
                    bubbleIcon = m_smurfDatabase.GetBubbleIconName(data.itemGoals[1].itemName);
                }

                Sprite tempSprite = m_iconDatabase.GetIcon(bubbleIcon);
                if (tempSprite == null)
                {
                    LogIt.Error(className, "Received a null sprite for " + data.itemGoals[1].itemName);
                }

                m_secondItemImage.sprite = tempSprite;
            }

            if (data.itemGoals != null && data.itemGoals.Length > 2 && m_thirdItemParent != null)
            {
                Debug.Log(Time.frameCount + " MissionProgressPopup second item: " + data.itemGoals[2].itemName + ", current: " + data.itemGoals[2].currentQuantity + ", total: " + data.itemGoals[2].totalQuantity + ", proportion: ");

                bool isSmurf = m_smurfDatabase.NpcExists(data.itemGoals[2].itemName);

                // The third slot is handled the opposite way from the first two. A smurf goal
                // animates from 0/1 to 1/1 after 0.9 s, while other goals show their count at once
                // without a tween.
                if (isSmurf && hasSmurfsInGoals != false)
                {
                    var q = 0;
                    DOTween.To(() => q, x => q = x, 1, 0.5f)
                        .OnUpdate(() => m_thirdItemProgressText.text = q + "/1")
                    .SetDelay(0.9f);
                }
                else
                {
                    m_thirdItemProgressText.text = data.itemGoals[2].currentQuantity + "/" + data.itemGoals[2].totalQuantity;
                }

                var bubbleIcon = data.itemGoals[2].itemName;
                if (isSmurf)
                {
                    bubbleIcon = m_smurfDatabase.GetBubbleIconName(data.itemGoals[2].itemName);
                }

                Sprite tempSprite = m_iconDatabase.GetIcon(bubbleIcon);
                if (tempSprite == null)
                {
                    LogIt.Error(className, "Received a null sprite for " + data.itemGoals[2].itemName);
                }

                m_thirdtemImage.sprite = tempSprite;
            }

            // Goals past the third are never shown; four or more goals only produce an error log.
            if (data.itemGoals != null && data.itemGoals.Length > 3)
            {
                LogIt.Error("MissionPanePopup", "More than two item goals!");
            }
        }

        /// <summary>
        /// Subclasses can override this to build their own text; this version copies the
        /// already-localized blurb unchanged.
        /// </summary>
        protected virtual void DisplayBlurb(MissionPopupData data)
        {
            Debug.Log("DISPLAY BLURB MISSION PROGRESS POPUP data.localizedBlurb: " + data.localizedBlurb);
            m_missionBlurbText.text = data.localizedBlurb;

            return;
        }
    }
}
