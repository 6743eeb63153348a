/*
 * Runs the lose screen on top of LevelInfoPopup. UpdateLevelInfoPopupData sets up the streak
 * crown, chooses between the two character images, and gives the heart counter its service. At
 * intro start the booster counts are refreshed and, when several conditions hold, a rewarded-video
 * button is attached. When that video completes, one randomly drawn booster is granted through
 * SmurfsActualGame. The outro steps undo what the intro and the setup added: the video
 * subscription and attachment, the crown material and listener, and the visible heart counter.
 */
using System;
using System.Collections.Generic;
using QuameVio.ExampleProject;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace QuameVio.Lannodex
{
    public class SmurfsLosePopup : LevelInfoPopup
    {
        public event Action HeartCounterClickedEvent;
        /// <summary>
        /// Cleared by UpdateLevelInfoPopupData and set once a video completes. OnIntroStart checks
        /// it so the video button is not offered again after a booster has been granted.
        /// </summary>
        public bool hasGrantedAdBooster = false;

        [SerializeField]
        private IconDatabase m_iconDatabase = null;

        [SerializeField]
        private BoosterDatabase m_boosterDatabase = null;

        [SerializeField]
        private Image m_kingBrainyImage = null;

        [SerializeField]
        private Image m_gargamelImage = null;

        [SerializeField]
        private Image m_streakCrownImage = null;

        [SerializeField]
        private Material m_grayMat = null;

        [SerializeField]
        private Button m_streakCrownButton = null;

        [SerializeField]
        private HeartCounter m_heartCounter = null;

        private RewardedVideoAttachment m_rewardedVideoAttachment;
        /// <summary>
        /// Looks up the scene's attachment on first use and caches it. If none is found, the field
        /// stays null and the lookup runs again on the next access.
        /// </summary>
        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null)
                {
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }

        [SerializeField]
        private Transform videoButtonAttachPoint;

        public void UpdateLevelInfoPopupData(int streakLevel, bool isStreakEventActive, HeartService heartService)
        {
            hasGrantedAdBooster = false;
            var hasCompletedLastRequiredLevelForCurrentBooster = FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex);

            // Any positive streak shows its crown icon. When FtueManager reports true for this
            // level, the crown is also grayed out and clicking it opens a tooltip.
            if (streakLevel > 0)
            {
                m_streakCrownImage.gameObject.SetActive(true);
                m_streakCrownImage.sprite = m_iconDatabase.GetIconForStreak(streakLevel);

                if (hasCompletedLastRequiredLevelForCurrentBooster)
                {
                    m_streakCrownImage.material = m_grayMat;
                    if (m_streakCrownButton)
                    {
                        // This listener is removed in OnOutroEnd.
                        m_streakCrownButton.onClick.AddListener(HandleStreakCrownClicked);
                    }
                }
            }
            else
            {
                m_streakCrownImage.gameObject.SetActive(false);
            }

            // Exactly one of the two images is visible, depending on isStreakEventActive.
            m_gargamelImage.gameObject.SetActive(!isStreakEventActive);
            m_kingBrainyImage.gameObject.SetActive(isStreakEventActive);
            // The counter receives its service before it is shown. OnOutroEnd hides it again.
            m_heartCounter.m_heartService = heartService;
            m_heartCounter.gameObject.SetActive(true);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed while enabled; OnDisable unsubscribes before the base class runs.
            m_heartCounter.PlusClickEvent += OnHeartCounterClicked;
        }

        protected override void OnDisable()
        {
            m_heartCounter.PlusClickEvent -= OnHeartCounterClicked;
            base.OnDisable();
        }

        private void OnHeartCounterClicked()
        {
            if (HeartCounterClickedEvent != null)
            {
                HeartCounterClickedEvent();
            }
        }

        private void HandleStreakCrownClicked()
        {
            // The tooltip is looked up by key, given its text id and opened at the crown button.
            // If the tooltip or its text is missing, the error is logged and nothing opens.
            var textTip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxSmurfText");
            if (textTip == null || textTip.toolTipText == null)
            {
                LogIt.Error(this, "null textTip or toolTipText");                
                return;
            }
            textTip.toolTipText.id = "ToolTip_Streak_DIsabled_Tutorial";
            ToolTipService.instance.OpenAt(textTip, m_streakCrownButton.transform.position);
        }

        protected override void OnCloseClicked()
        {
            // Clears the booster HUD's enforcement before the base close logic runs.
            // OnConfirmClicked does the same before confirming.
            m_boosterHud.ResetEnforcement();
            base.OnCloseClicked();
        }

        protected override void OnConfirmClicked()
        {
            m_boosterHud.ResetEnforcement();
            base.OnConfirmClicked();
        }

        protected override void OnIntroEnd()
        {
            // Refreshes the counts again once the intro has finished.
            boosters.UpdateInventoryCount();
            base.OnIntroEnd();
        }

        protected override void OnIntroStart()
        {
            if (boosters == null)
            {
                LogIt.Error(this, "null boosters");
            }
            else
            {
                boosters.UpdateInventoryCount();
                boosters.ConsumeRememberedToggles();
            }
            base.OnIntroStart();
            bool isRewardedVideoReadyToShow = Sony.Advertising.IsPlacementReady(Sony.AdLocation.PRERANDOMBOOSTER);
            bool wasInActualGameMode = SceneManager.GetActiveScene().name == "SmurfsGameplay";
            // The video button is offered only when four conditions all hold: the PRERANDOMBOOSTER
            // placement is ready, the active scene is SmurfsGameplay, no booster has been granted
            // yet, and the PRELEVEL_REWARDED_AD_TOGGLE constant is 0.
            if (isRewardedVideoReadyToShow == true && wasInActualGameMode == true && (hasGrantedAdBooster
                == false) && GameConstants.GetInt("PRELEVEL_REWARDED_AD_TOGGLE") == 0)
            {
                // Both sides add one, so this holds when levelIndex equals a booster's required
                // level. For example, if StarShower requires 7, then at levelIndex 7 the ad is
                // skipped. base.OnIntroStart has already run at that point.
                if ((levelIndex + 1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.StarShower) + 1)
                        || levelIndex + 1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFill) + 1
                        || levelIndex + 1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.MoreBubbles) + 1)
                {
                    LogIt.Log(this, "We're on a booster FTUE level, so skipping rewarded ad placement.");
                    return;
                }
                if (rewardedVideoAttachment == null)
                {
                    LogIt.Error(this, "null rewardedVideoAttachment");
                    return;
                }
                // Removing the handler before adding it keeps a single subscription even when the
                // intro runs repeatedly.
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
                rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;
                rewardedVideoAttachment.Attach(videoButtonAttachPoint, Sony.AdLocation.PRERANDOMBOOSTER, "randomBooster", true);
            }
        }

        private void HandleRewardedVideoWatched(bool didCompleteVideo)
        {
            if (didCompleteVideo)
            {
                hasGrantedAdBooster = true;
                BoosterType boosterToGive = BoosterType.None;
                bool foundBooster = false;
                // Draws until the booster's required level is -1 or below levelIndex + 1, each of
                // the three at most once. For example, at levelIndex 4 a booster needing level 5 is
                // redrawn. If none of the three qualifies, no booster is granted.
                List<BoosterType> possibleBoosters = new List<BoosterType> { BoosterType.StarShower, BoosterType.SuperFill, BoosterType.MoreBubbles };
                while (foundBooster == false && possibleBoosters.Count > 0)
                {
                    boosterToGive = possibleBoosters[UnityEngine.Random.Range(0, possibleBoosters.Count)];
                    possibleBoosters.Remove(boosterToGive);

                    int boosterFinalUnlockLevel = m_boosterDatabase.GetRequiredLevelToComplete(boosterToGive);
                    if (boosterFinalUnlockLevel >= levelIndex + 1 && boosterFinalUnlockLevel != -1)
                    {
                        continue;
                    }
                    else
                    {
                        foundBooster = true;
                    }
                }
                if (foundBooster == false)
                {
                    LogIt.Log(this, "No booster is unlocked for this level, so no random booster is granted.");
                    return;
                }
                // Hands the drawn booster to the gameplay object found in the scene.
                FindObjectOfType<SmurfsActualGame>().HandleRandomBoosterAwarded(boosterToGive);
            }
        }

        protected override void OnOutroEnd()
        {
            boosters.UpdateInventoryCount();
            // Clears the gray material set by UpdateLevelInfoPopupData, so the next setup starts
            // from the default material.
            if (m_streakCrownImage)
            {
                m_streakCrownImage.material = null;
            }
            if (m_streakCrownButton)
            {
                m_streakCrownButton.onClick.RemoveListener(HandleStreakCrownClicked);
            }
            m_heartCounter.gameObject.SetActive(false);
            base.OnOutroEnd();
        }

        protected override void OnOutroStart()
        {
            if (rewardedVideoAttachment == null)
            {
                LogIt.Error(this, "OnOutroStart has a null rewardedVideoAttachment");
            }
            else
            {
                rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
                // Detaches only if the attachment still sits under this popup's attach point, so
                // an attachment that has moved elsewhere stays where it is.
                if (rewardedVideoAttachment.transform.parent == videoButtonAttachPoint)
                {
                    rewardedVideoAttachment.Detach();
                }
            }
            if (boosters == null)
            {
                LogIt.Error(this, "OnOutroStart experienced a null boosters");
            }
            else
            {
                boosters.UpdateInventoryCount();
            }
            base.OnOutroStart();
        }
    }
}
