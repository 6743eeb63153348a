/*
 * A debug popup for developer switches. Some buttons raise events for outside listeners (go to
 * title, reset collection, A/B cheat, gym levels, support). Others toggle local settings such as
 * the collection grid overlay. OnEnable subscribes each assigned button, runs the quest type
 * toggle once, and refreshes the ads grace period label. OnDisable removes the same listeners. The
 * quest type value and its display name come from two parallel arrays that share one index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Popups;
using QuameVio.BubbleShooter;
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The IPopupView and IView contracts are met by the ViewModel property and the Closed event at
    /// the end of the class.
    /// </summary>
    public class AboutPopup : ClosePopup, IPopupView<IViewModel>, IView<IViewModel>
    {
        /// <summary>
        /// Each public event is raised only after a null check, so a missing subscriber is not an
        /// error. The support event is the only one that logs when nobody listens.
        /// </summary>
        public event Action NewDailyGiftRequested;
        public event Action SupportClickEvent;
        public event Action ABTestingCheatClickedEvent;
        public event Action GymLevelsClickedEvent;
        public event Action GoToTitleClickedEvent;
        public event Action ResetCollectionScreenClickedEvent;

        [SerializeField] private Text m_serverStatusText;
        [SerializeField] private Text m_downloadQueueCountText;
        [SerializeField] private InputField m_levelNumber;
        [SerializeField] private Button m_gotoTitleSceneButton;
        [SerializeField] private Button m_resetCollectionSceneButton;
        [SerializeField] private Button m_collectionGridButton;

        // Use Debug Store Values
        [Header("Use Debug Store Values")]
        [SerializeField] private Button m_stubCoinStoreButton;
        [SerializeField] private Text m_stubCoinStoreText;

        // Always allow quest shuffle
        [Header("Always Allow Quest Shuffle")]
        [SerializeField] private Button m_allowQuestShuffleButton;
        [SerializeField] private Text m_allowQuestShuffleText;

        // Ignore Max level
        [Header("Ignore Max Level")]
        [SerializeField] private Button m_ignoreMaxLevelButton;
        [SerializeField] private Text m_ignoreMaxLevelText;

        // force quest type
        [Header("QuestType")]
        [SerializeField] private Button m_forceQuestTypeButton;
        [SerializeField] private Text m_forceQuestTypeText;

        // interstitial grace period
        [Header("Ads Grace Period")]
        [SerializeField] private Text m_adsGracePeriod;

        /// <summary>
        /// This index selects an entry in both m_questTypes and m_questTypeNames. OnEnable sets it
        /// to -1, one before the first entry, before calling ToggleQuestType.
        /// </summary>
        private int m_questTypeIndex;

        /// <summary>
        /// This array is parallel to m_questTypeNames, with 24 entries each, matched by position.
        /// Index 0 pairs -1 with "Disabled", and index 17 pairs 1000 with "Give Hearts". Add,
        /// remove or reorder entries in both arrays together.
        /// </summary>
        private int[] m_questTypes = {
            -1,
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
            10,
            11,
            12,
            13,
            14,
            15,
            1000,
            1001,
            1002,
            2000,
            2001,
            2002,
            3000
        };

        /// <summary>
        /// Display names in the same order as m_questTypes. A name belongs to the value at the same
        /// index.
        /// </summary>
        private string[] m_questTypeNames =
        {
            "Disabled",
            "Collect Item",
            "Use Super",
            "Beat Level",
            "Pop Any Bubble",
            "Pop Red Bubble",
            "Pop Blue Bubble",
            "Pop Green Bubble",
            "Use Star Shower",
            "Use Extra Bubbles",
            "Use Super Fill",
            "Use Rainbow Bubble",
            "Use Vertical Clear",
            "Use Horizontal Zap",
            "Use Paint Bucket",
            "Back to Back",
            "Beat Boss Level",
            "Give Hearts",
            "Connect to Facebook",
            "Visit Friend",
            "Place Decoration",
            "Open Chest",
            "Smurf Request",
            "Watch Ads"
        };

        #region Menus
        private const bool cheating = false;
        #endregion

        //Buttons
        public void DispatchNewDailyGiftRequested()
        {
        }

        /// <summary>
        /// The call does nothing when no listener is attached.
        /// </summary>
        public void DispatchABTestingClicked()
        {
            if (ABTestingCheatClickedEvent != null)
            {
                ABTestingCheatClickedEvent();
            }
        }

        public void DispatchGymLevelsClicked()
        {
            if (GymLevelsClickedEvent != null)
            {
                GymLevelsClickedEvent();
            }
        }

        /// <summary>
        /// Each listener is added only if its button is assigned. OnDisable removes the same method
        /// groups, so repeated enable/disable cycles never stack duplicate listeners.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            // The implicit bool conversion on a UnityEngine.Object is false for an unassigned or
            // destroyed button, the same as a null check.
            if (m_gotoTitleSceneButton)
            {
                m_gotoTitleSceneButton.onClick.AddListener(HandleGotoTitleScreenButtonClick);
            }

            if (m_resetCollectionSceneButton)
            {
                m_resetCollectionSceneButton.onClick.AddListener(HandleResetCollectionScreenButtonClick);
            }

            if (m_collectionGridButton != null)
            {
                m_collectionGridButton.onClick.AddListener(ToggleCollectionGrid);
            }

            if (m_stubCoinStoreButton != null)
            {
                m_stubCoinStoreButton.onClick.AddListener(ToggleUseStubStore);
            }

            if (m_allowQuestShuffleButton != null)
            {
                m_allowQuestShuffleButton.onClick.AddListener(ToggleQuestShuffleCheat);
            }
            if (m_ignoreMaxLevelButton != null)
            {
                m_ignoreMaxLevelButton.onClick.AddListener(ToggleIgnoreMaxLevel);
            }
            if(m_forceQuestTypeButton != null)
            {
                // The index is reset and the toggle is run once on every enable, before any click.
                // The listener is added afterwards, so this direct call is not counted as a click.
                m_questTypeIndex = -1;
                ToggleQuestType();
                m_forceQuestTypeButton.onClick.AddListener(ToggleQuestType);
            }
            ResetCohortsTexts();
            SetAdsGracePeriod();
        }

        /// <summary>
        /// The stored end date is compared with DateTime.UtcNow, so it is treated as UTC. While it
        /// lies in the future, the label shows the remaining time, with days unpadded and the other
        /// parts in two digits. For example, 1 day, 2 h, 3 min and 4 s shows as "1d02h03m04s".
        /// Otherwise the fixed message is shown.
        /// </summary>
        private void SetAdsGracePeriod()
        {
            if (m_adsGracePeriod != null)
            {
                if (SmurfsSaveService.Instance.playerData.interstitialGracePeriodEndDate > DateTime.UtcNow)
                {
                    TimeSpan difference = SmurfsSaveService.Instance.playerData.interstitialGracePeriodEndDate - DateTime.UtcNow;

                    m_adsGracePeriod.text = string.Format("{0}d{1:00}h{2:00}m{3:00}s", difference.Days, difference.Hours,
                        difference.Minutes,
                        difference.Seconds);
                }
                else
                {
                    m_adsGracePeriod.text = "Ads Should Be Shown";
                }
            }
        }

        private void ToggleIgnoreMaxLevel()
        {
            
        }

        /// <summary>
        /// The static flag is flipped before the button check, so the overlay toggles even without
        /// a label to update. The first Text found under the button then mirrors the new state as
        /// "True" or "False".
        /// </summary>
        private void ToggleCollectionGrid()
        {
            GridDebugDisplay.IsVisible = !GridDebugDisplay.IsVisible;
            if (m_collectionGridButton == null)
            {
                return;
            }
            var t = m_collectionGridButton.GetComponentInChildren<Text>();
            if (t != null)
            {
                t.text = GridDebugDisplay.IsVisible ? "True" : "False";
            }
        }

        private void HandleGotoTitleScreenButtonClick()
        {
            if (GoToTitleClickedEvent != null)
            {
                GoToTitleClickedEvent();
            }
        }

        private void HandleResetCollectionScreenButtonClick()
        {
            if (ResetCollectionScreenClickedEvent != null)
            {
                ResetCollectionScreenClickedEvent();
            }
        }

        /// <summary>
        /// Removal uses the same method groups that OnEnable added. Delegates made from the same
        /// method on the same instance compare equal, so each RemoveListener finds its match.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (m_gotoTitleSceneButton)
            {
                m_gotoTitleSceneButton.onClick.RemoveListener(HandleGotoTitleScreenButtonClick);
            }
            if (m_resetCollectionSceneButton)
            {
                m_resetCollectionSceneButton.onClick.RemoveListener(HandleResetCollectionScreenButtonClick);
            }

            if (m_collectionGridButton != null)
            {
                m_collectionGridButton.onClick.RemoveListener(ToggleCollectionGrid);
            }

            if (m_stubCoinStoreButton != null)
            {
                m_stubCoinStoreButton.onClick.RemoveListener(ToggleUseStubStore);
            }

            if (m_allowQuestShuffleButton != null)
            {
                m_allowQuestShuffleButton.onClick.RemoveListener(ToggleQuestShuffleCheat);
            }

            if (m_ignoreMaxLevelButton != null)
            {
                m_ignoreMaxLevelButton.onClick.RemoveListener(ToggleIgnoreMaxLevel);
            }

            if (m_forceQuestTypeButton != null)
            {
                m_forceQuestTypeButton.onClick.RemoveListener(ToggleQuestType);
            }
        }

        public void OnRamUsageButtonClicked()
        {
           
        }

        public void AwardCheatCoins()
        {
           
        }

        public void ChangeServerTimeStatus()
        {
            
        }

        public void GoToLevel()
        {
            
        }

        #region SupportClickEvent
        /// <summary>
        /// A support click with no subscriber is logged as an error against this popup instead of
        /// being silently dropped.
        /// </summary>
        private void OnSupportButtonClicked()
        {
            if (SupportClickEvent == null)
            {
                LogIt.Error(this, "Support Clicked but no one is listening.");
            }
            else
            {
                SupportClickEvent();
            }
        }
        #endregion

        #region Private methods
        private void ResetCohortsTexts()
        {
        }
        #endregion

        public void ResetSmurfberryCooldown()
        {
        }

        public void ResetSmurfRequestCooldown()
        {
        }

        public void ResetCoinShopFtueFlag()
        {
        }

        public void ToggleUseStubStore()
        {
        }

        public void ConsumeAllHearts()
        {
        }

        public void SetHeartsOne()
        {
        }

        public void ToggleQuestShuffleCheat()
        {
        }

        public void ToggleQuestType()
        {
        }

        #region IPopupView
        /// <summary>
        /// Required by IPopupView. Nothing in this class assigns ViewModel or raises Closed.
        /// </summary>
        public IViewModel ViewModel { get; set; }
        public event Action Closed;
        #endregion IPopupView
    }
}
