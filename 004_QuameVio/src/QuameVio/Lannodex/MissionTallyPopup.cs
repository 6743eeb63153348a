/*
 * Shows a mission progress popup. PopulateMissionData stores the mission data and the level bonus
 * reward, and the intro reads both. OnIntroStart resets texts, buttons and the alert badge, counts
 * the badge from DailyGiveActive and two service flags, and then either lays out up to three item
 * goals with counters and a fill meter or shows the no-missions layout. When the meter finishes
 * its transition at 0.9 or more, the prize animation fires. OnIntroEnd flies the quest reward icon
 * to the collect or home button and slides in the level bonus. Collect and share clicks go to
 * single-listener events that ClearListeners empties.
 */
using DG.Tweening;
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    // This populates the UI based on mission progress data.
    public class MissionTallyPopup : MissionPopup
    {
        /// <summary>
        /// Meant for one listener: a second add still subscribes but logs an error, so subscribers
        /// should remove themselves or rely on ClearListeners.
        /// </summary>
        public event Action CollectEvent
        {
            add
            {
                if (m_collectEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to CollectEvent");
                }

                m_collectEvent += value;
            }
            remove
            {
                m_collectEvent -= value;
            }
        }

        /// <summary>
        /// Follows the single-listener rule of CollectEvent: an extra subscriber is still added,
        /// but the add is logged as an error.
        /// </summary>
        public event Action ShareEvent
        {
            add
            {
                if (m_shareEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to ShareEvent");
                }

                m_shareEvent += value;
            }
            remove
            {
                m_shareEvent -= value;
            }
        }

        /// <summary>
        /// Drops both subscriber lists before the base clears its own, and warns if subscribers did
        /// not remove themselves first; a later collect or share click then only logs an error.
        /// </summary>
        public override void ClearListeners()
        {
            if (m_collectEvent != null || m_shareEvent != null)
            {
                LogIt.Warn(this, "Listeners still exist on ClearListeners");
            }

            m_shareEvent = null;
            m_collectEvent = null;

            base.ClearListeners();
        }

        /// <summary>
        /// Resets each per-showing element before laying out data, so a reused popup keeps none of
        /// the last mission's texts, buttons or badge; PopulateMissionData must have run first
        /// because data is read here.
        /// </summary>
        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            // Assigning through the property also hides the alert badge and writes "0" to its
            // text.
            BadgeCount = 0;

            if (m_levelBonusObject)
            {
                m_levelBonusObject.GetComponent<CanvasGroup>().alpha = 1;
                // Parks the level bonus panel below view at y=-500; OnIntroEnd tweens it up to
                // y=-140 and OnOutroEnd parks it again.
                m_levelBonusObject.anchoredPosition = new Vector3(0, -500f, 0);
            }
            if (m_firstItemProgressText)
            {
                m_firstItemProgressText.text = string.Empty;
            }
            if (m_secondItemProgressText)
            {
                m_secondItemProgressText.text = string.Empty;
            } 
            if (m_thirdItemProgressText)
            {
                m_thirdItemProgressText.text = string.Empty;
            }

            // Both button groups start hidden, and DisplayitemGoals or DisplayUINoMissions then
            // turns one of them on.
            m_regularButtonsParent.SetActive(false);
            m_collectButtonParent.SetActive(false);


            // Called ahead of the badge tally and goal layout below, which read PapaQuestService
            // state.
            PapaQuestService.instance.RerollPapaQuestIfNull();

            //Count new featuress
            if (DailyGiveActive > 0)
            {
                // Each of the three sources adds one, and each assignment refreshes the badge
                // through the setter; for example, daily give plus seasonal updates without quest
                // updates shows 2.
                BadgeCount++;
            }

            if (PapaQuestService.papaQuestHasMissionUpdates)
            {
                BadgeCount++;
            }
            if (SeasonalEventManager.HasUpdates)
            {
                ++BadgeCount;
            }

            // A Heftys challenge mission takes the no-missions layout even when it has item goals,
            // as does a mission whose goal list is null or empty.
            if ((data.itemGoals != null) && (data.itemGoals.Length > 0) && data.isHeftysChallenge == false)
            {
                DisplayBlurb();
                DisplayitemGoals();
            }
            else
            {
                DisplayUINoMissions();
            }

            // When a reward icon is assigned, the badge is hidden whatever the count above; only
            // OnPapasQuestRewardAnimationComplete shows it again, at the end of the OnIntroEnd
            // tween.
            if (papasQuestRewardIcon != null)
            {
                m_alertBadgeObject.SetActive(false);
                papasQuestRewardIcon.enabled = true;
            }
            if (m_missionGoalMeter)
            {
                // Removing before adding keeps the handler attached once if the intro runs again
                // without an outro in between; OnOutroEnd removes it.
                m_missionGoalMeter.TransitionDoneEvent -= HandleMissionGoalMeterOnTransitionDoneEvent;
                m_missionGoalMeter.TransitionDoneEvent += HandleMissionGoalMeterOnTransitionDoneEvent;
            }

            if (m_prizeAnimator)
            {
                // Fires Reset on each showing; the meter handler fires "ready" later, once the
                // fill is high enough.
                m_prizeAnimator.SetTrigger("Reset");
            }
        }

        /// <summary>
        /// obj is the meter value when its transition ends; at 0.9 or above, the prize turns ready
        /// and the complete sound plays, so 0.95 qualifies and 0.85 does not.
        /// </summary>
        void HandleMissionGoalMeterOnTransitionDoneEvent(float obj)
        {
            if(obj >= 0.9f)
            {
                if(m_prizeAnimator)
                {
                    m_prizeAnimator.SetTrigger("ready");
                }
                if(m_meterCompleteSFX)
                {
                    AudioManager.instance.PlaySoundEffect(m_meterCompleteSFX);
                }
            }
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            //CHECKS IF THERE IS A PAPA QUEST SUCCESSFULLY COMPLETED AND ANIMATES THE QUEST REWARD ICON INTO THE COLLECT BUTTON
            if (PapaQuestService.instance.hasCompletedQuest && papasQuestRewardIcon != null)
            {
                // Reparenting to the popup and zeroing the anchored position place the icon at its
                // anchor in the popup before it flies to its target.
                papasQuestRewardIcon.rectTransform.SetParent(transform);
                papasQuestRewardIcon.rectTransform.position = Vector3.zero;
                papasQuestRewardIcon.rectTransform.anchoredPosition = Vector2.zero;
                papasQuestRewardIcon.enabled = true;
                // The collect group is active only when DisplayitemGoals set heftyActive, so the
                // icon flies to the collect button in that case and to the home button otherwise.
                if (m_collectButtonParent.activeSelf)
                {
                    papasQuestRewardIcon.rectTransform.DOMove(m_collectButton.GetComponent<RectTransform>().position, 1f, false);
                }
                else
                {
                    papasQuestRewardIcon.rectTransform.DOMove(m_homeButton.GetComponent<RectTransform>().position, 1f, false);
                }
                
                // Shrinks to zero over 1s starting at 0.6s, while the 1s move is still running, so
                // the icon disappears near its target; the callback then shows the alert badge.
                papasQuestRewardIcon.rectTransform.DOScale(0f,1f).SetEase(Ease.OutBack).SetDelay(0.6f).OnComplete(OnPapasQuestRewardAnimationComplete);
            }

            // Only the first booster is shown; a null bonus, an empty booster list or a null first
            // entry leaves the panel parked below view.
            if (m_currentLevelBonusData != null )
            {
                if (m_currentLevelBonusData.boosters.Count > 0)
                {
                    if (m_currentLevelBonusData.boosters[0] != null)
                    {
                        m_levelBonusImage.sprite = m_iconDatabase.GetIcon(m_currentLevelBonusData.boosters[0].iconOverride);
                        m_levelBonusQty.text = m_currentLevelBonusData.boosters[0].quantity.ToString();
                        // Arrives at 1.25s (0.75s delay plus 0.5s), stays until the fade starts at
                        // 3s and is gone at 3.5s, so it is fully visible for about 1.75s.
                        m_levelBonusObject.DOAnchorPos(new Vector3(0,-140f,0) , 0.5f, false).SetEase(Ease.OutBack).SetDelay(0.75f);
                        m_levelBonusObject.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).SetDelay(3f);
                    }
                }
            }
        }

        protected override void OnOutroEnd()
        {
            base.OnOutroEnd();
            if(m_missionGoalMeter)
            {
                m_missionGoalMeter.TransitionDoneEvent -= HandleMissionGoalMeterOnTransitionDoneEvent;
                // Resets the meter to 0 so the next showing's fill starts from empty.
                m_missionGoalMeter.SetInitialValue(0);
            }

            m_levelBonusObject.anchoredPosition = new Vector3(0, -500f, 0);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Home clicks close the popup through OnCloseClicked; OnDisable removes the listener,
            // keeping one listener per enable.
            if (m_homeButton)
            {
                m_homeButton.onClick.AddListener(HandleHomeButtonClick);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            m_homeButton.onClick.RemoveListener(HandleHomeButtonClick);
        }

        /// <summary>
        /// Must run before the intro, which reads both values; an empty missionId is only logged,
        /// and the data is stored anyway.
        /// </summary>
        public void PopulateMissionData(MissionPopupData missionPopupData, RewardData levelBonusReward)
        {
            if (string.IsNullOrEmpty(missionPopupData.missionId))
            {
                LogIt.WarnFormat("MissionProgressPopup", "null or empty missionId");
            }
            m_currentLevelBonusData = levelBonusReward;
            data = missionPopupData;
        }

        public void HandleCollectButtonClick()
        {
            // With no subscriber the click only logs an error and does nothing else.
            if (m_collectEvent == null)
            {
                LogIt.Error(this, "Want to collect but no one is listening");
                return;
            }

            m_collectEvent();
        }

        public void HandleShareButtonClick()
        {
            if (m_shareEvent == null)
            {
                LogIt.Error(this, "Want to share but no one noticed");
                return;
            }

            m_shareEvent();
        }

        void OnPapasQuestRewardAnimationComplete()
        {
            // Shows the badge whatever BadgeCount holds, undoing the hide done in OnIntroStart.
            m_alertBadgeObject.SetActive(true);
        }

        /// <summary>
        /// Undoes the blurb-area and share-button toggles made by DisplayUINoMissions, then sets
        /// the localized blurb text.
        /// </summary>
        protected virtual void DisplayBlurb()
        {
            m_newMissionsComingSoonTextObject.SetActive(false);
            m_paintImageObject.SetActive(true);
            m_prizeTextObject.SetActive(true);
            m_missionBlurbText.gameObject.SetActive(true);
            m_shareButton.gameObject.SetActive(true);
            Debug.Log("DISPLAY BLURB MISSION PROGRESS POPUP data.localizedBlurb: " + data.localizedBlurb);
            m_missionBlurbText.text = data.localizedBlurb;
        }

        void HandleHomeButtonClick()
        {
            OnCloseClicked();
        }

        /// <summary>
        /// Hides every goal row, the meter, the blurb and the share button, and leaves the regular
        /// buttons and the coming-soon text visible.
        /// </summary>
        void DisplayUINoMissions()
        {
            m_paintImageObject.SetActive(false);
            m_prizeTextObject.SetActive(false);
            m_firstItemParent.SetActive(false);
            m_secondItemParent.SetActive(false);
            m_thirdItemParent.SetActive(false);
            m_collectButtonParent.SetActive(false);
            m_missionGoalMeter.gameObject.SetActive(false);
            m_missionBlurbText.gameObject.SetActive(false);
            m_shareButton.gameObject.SetActive(false);
                
            m_regularButtonsParent.SetActive(true);
            m_newMissionsComingSoonTextObject.SetActive(true);

        }

        void DisplayitemGoals()
        {

            var itemGoals = data.itemGoals;
            // A row shows for each goal that exists, up to three; with two goals, the first two
            // rows show and the third is hidden.
            m_firstItemParent.SetActive((itemGoals != null) && (itemGoals.Length > 0));
            m_secondItemParent.SetActive((itemGoals != null) && (itemGoals.Length > 1));
            if (m_thirdItemParent)
            {
                m_thirdItemParent.SetActive((itemGoals != null) && (itemGoals.Length > 2));
            }
            if (m_missionGoalMeter)
            {
                m_missionGoalMeter.gameObject.SetActive(true);
                if (m_meterFillingSFX)
                {
                    AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
                }
                // The fill is set from the overall progress ratio; the end of its transition
                // reaches HandleMissionGoalMeterOnTransitionDoneEvent.
                m_missionGoalMeter.fillAmount = data.missionProgressRatio;
             }

            // heftyActive is true only when the first item progress names an NPC in
            // m_mivilinDatabase; it selects the NPC counters and which button group appears.
            bool heftyActive = false;
            if(data.ItemProgresses != null && data.ItemProgresses.Length > 0)
            {
                if (m_mivilinDatabase.NpcExists(data.ItemProgresses[0].stringId))
                {
                    heftyActive = true;
                }
            }
           

            if (((itemGoals != null) && (itemGoals.Length > 0)))
            {
                Debug.Log(Time.frameCount + " MissionProgressPopup first item: " + data.itemGoals[0].itemName + ", current: "
                    + data.itemGoals[0].currentQuantity + ", total: " + data.itemGoals[0].totalQuantity);

                bool isNpc = m_mivilinDatabase.NpcExists(data.itemGoals[0].itemName);

                // An NPC goal shows a fixed 1/1 while heftyActive is true; any other goal counts
                // from 0 to currentQuantity over 0.5s after a 0.3s delay, so 4 of 10 runs from
                // 0/10 to 4/10.
                if (isNpc && heftyActive != false)
                {
                    m_firstItemProgressText.text = "1/1";
                }
                else
                {
                    int qty = 0;
                    // The getter and setter capture the local qty, and OnUpdate rebuilds the text
                    // from it on every tween step.
                    DOTween.To(() => qty, x => qty = x, data.itemGoals[0].currentQuantity, 0.5f).OnUpdate(() => {
                        m_firstItemProgressText.text = qty + "/" + data.itemGoals[0].totalQuantity;
                    }).SetDelay(0.3f);
                }
                string iconToUse = data.itemGoals[0].itemName;
                // NPC goals have no icon of their own, so the icon comes from the bubble icon name
                // in SmurfDatabase.
                if (isNpc)
                {
                    iconToUse = m_mivilinDatabase.GetBubbleIconName(data.itemGoals[0].itemName);
                }
                Sprite currentMissionIcon = m_iconDatabase.GetIcon(iconToUse);
                if (currentMissionIcon == null)
                {
                    LogIt.Error("MissionProgressPopup", "Received a null sprite for " + data.itemGoals[0].itemName);
                }
                m_firstItemImage.sprite = currentMissionIcon;
            }

            if (((itemGoals != null) && (itemGoals.Length > 1)))
            {
                Debug.Log(Time.frameCount + " MissionProgressPopup second item: " + data.itemGoals[1].itemName + ", current: "
                    + data.itemGoals[1].currentQuantity + ", total: " + data.itemGoals[1].totalQuantity + ", proportion: ");

                // Uses the same rules as the first goal, but the counter waits 0.6s so the rows
                // count up one after another.
                bool isNpc = m_mivilinDatabase.NpcExists(data.itemGoals[1].itemName);

                if (isNpc && heftyActive != false)
                {
                    m_secondItemProgressText.text = "1/1";
                }
                else
                {
                    int qty = 0;
                    DOTween.To(() => qty, x => qty = x, data.itemGoals[1].currentQuantity, 0.5f).OnUpdate(() => {
                        m_secondItemProgressText.text = qty + "/" + data.itemGoals[1].totalQuantity;
                    }).SetDelay(0.6f);
                }
                string iconToUse = data.itemGoals[1].itemName;
                if (isNpc)
                {
                    iconToUse = m_mivilinDatabase.GetBubbleIconName(data.itemGoals[1].itemName);
                }
                Sprite currentMissionIcon = m_iconDatabase.GetIcon(iconToUse);
                if (currentMissionIcon == null)
                {
                    LogIt.Error("MissionProgressPopup", "Received a null sprite for " + data.itemGoals[1].itemName);
                }
                m_secondItemImage.sprite = currentMissionIcon;
            }

            if (((itemGoals != null) && (itemGoals.Length > 2)))
            {
                // The whole third-row layout is skipped when m_thirdItemParent is unassigned, even
                // if a third goal exists.
                if (m_thirdItemParent)
                {
                    Debug.Log(Time.frameCount + " MissionProgressPopup second item: " + data.itemGoals[2].itemName + ", current: "
                    + data.itemGoals[2].currentQuantity + ", total: " + data.itemGoals[2].totalQuantity + ", proportion: ");

                    bool isNpc = m_mivilinDatabase.NpcExists(data.itemGoals[2].itemName);

                    // This row is handled the other way round from the first two: an NPC goal with
                    // heftyActive tweens from 0/1 to 1/1 after 0.9s, and any other goal shows its
                    // final count at once.
                    if (isNpc && heftyActive != false)
                    {
                        int qty = 0;
                        DOTween.To(() => qty, x => qty = x, 1, 0.5f).OnUpdate(() => {
                            m_thirdItemProgressText.text = qty + "/1";
                        }).SetDelay(0.9f);
                    }
                    else
                    {
                        m_thirdItemProgressText.text = data.itemGoals[2].currentQuantity + "/" + data.itemGoals[2].totalQuantity;
                    }
                   string iconToUse = data.itemGoals[2].itemName;
                    if (isNpc)
                    {
                        iconToUse = m_mivilinDatabase.GetBubbleIconName(data.itemGoals[2].itemName);
                    }
                    Sprite currentMissionIcon = m_iconDatabase.GetIcon(iconToUse);
                    if (currentMissionIcon == null)
                    {
                        LogIt.Error("MissionProgressPopup", "Received a null sprite for " + data.itemGoals[2].itemName);
                    }
                    m_thirdtemImage.sprite = currentMissionIcon;
                }
            }

            if (itemGoals != null && itemGoals.Length > 3)
            {
                LogIt.Error("MissionProgressPopup", "More than two item goals!");
            }
            // Exactly one button group is turned on here: collect when heftyActive is true,
            // otherwise the regular group.
            if (heftyActive)
            {
                m_collectButtonParent.SetActive(true);
            }
            else
            {
                m_regularButtonsParent.SetActive(true);
            }
        }

        

        /// <summary>
        /// Set from outside before the intro; any value above zero adds one to the badge count.
        /// </summary>
        public int DailyGiveActive
        {
            get
            {
                return m_dailyGiveActive;
            }
            set
            {
                m_dailyGiveActive = value;
            }
        }

        [SerializeField]
        protected Text m_missionBlurbText;

        [SerializeField] private GameObject m_firstItemParent;

        [SerializeField] private Image m_firstItemImage;

        [SerializeField] private Text m_firstItemProgressText;

        [SerializeField] private GameObject m_secondItemParent;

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
        private IconDatabase m_iconDatabase;

        /// <summary>
        /// Looked up by goal name to tell NPC goals from item goals and to get an NPC's bubble icon
        /// name.
        /// </summary>
        [SerializeField]
        protected SmurfDatabase m_mivilinDatabase;

        [SerializeField]
        private RewardDatabase m_rewardDatabase;

        [SerializeField]
        private ImageFillMeter m_missionGoalMeter;

        [SerializeField]
        private GameObject m_regularButtonsParent;

        [SerializeField]
        private GameObject m_collectButtonParent;

        [SerializeField]
        private Button m_homeButton;

        [SerializeField]
        private Button m_collectButton;

        [SerializeField]
        private GameObject m_alertBadgeObject;

        [SerializeField]
        private Text m_alertBadgeText;

        /// <summary>
        /// Assigned from code rather than the inspector; when it is null, OnIntroStart does not
        /// re-hide the badge and OnIntroEnd skips the reward fly-in.
        /// </summary>
        [HideInInspector]
        public Image papasQuestRewardIcon;

        [SerializeField]
        private GameObject m_paintImageObject;

        [SerializeField]
        private GameObject m_prizeTextObject;
        [SerializeField]
        private GameObject m_newMissionsComingSoonTextObject;

        [SerializeField]
        private AudioClip m_meterFillingSFX;

        [SerializeField]
        private AudioClip m_meterCompleteSFX;

        [SerializeField]
        private Button m_shareButton;

        [SerializeField]
        private RectTransform m_levelBonusObject;

        [SerializeField]
        private Image m_levelBonusImage;

        [SerializeField]
        private Text m_levelBonusQty;

        [SerializeField]
        private Animator m_prizeAnimator;

        private int m_dailyGiveActive;

        private MissionPopupData data;
        private RewardData m_currentLevelBonusData;

        private int _mBadgeCountBackingField;
        /// <summary>
        /// The setter shows the alert badge only for counts above zero and writes the count into
        /// its text; if the text is missing, it logs an error after updating visibility.
        /// </summary>
        private int BadgeCount
        {
            set
            {
                _mBadgeCountBackingField = value;
                if (m_alertBadgeObject == null)
                {
                    LogIt.Error(this,"null m_alertBadgeObject");
                }
                else
                {
                    m_alertBadgeObject.SetActive(_mBadgeCountBackingField > 0);
                }
                if (m_alertBadgeText == null)
                {
                    LogIt.Error(this, "null m_alertBadge");
                    return;
                }
                m_alertBadgeText.text = _mBadgeCountBackingField.ToString();
            }
            get
            {
                return _mBadgeCountBackingField;
            }
        }

#pragma warning disable 067
        /// <summary>
        /// Private backing events for CollectEvent and ShareEvent; the button handlers invoke them
        /// and ClearListeners nulls them.
        /// </summary>
        private event Action m_collectEvent;

        private event Action m_shareEvent;
#pragma warning restore 067
    }
}
