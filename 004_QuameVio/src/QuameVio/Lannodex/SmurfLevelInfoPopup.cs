/*
 * Fills a pre-level info popup from level data and then manages its booster counts, character art
 * and a rewarded-ad offer across the intro and outro steps inherited from LevelInfoPopup.
 * UpdateLevelInfoPopupData derives boss, mission, fuzzle and minimap flags from the game mode
 * string. It stores some of them in fields that UpdateCharacterSprites reads again in
 * OnIntroStart, so it needs to run before the intro. OnIntroStart may attach an ad button whose
 * completion callback, HandleRewardedVideoWatched, awards a random unlocked booster through
 * SmurfsActualGame and sets hasGrantedAdBooster. That flag blocks further offers until the next
 * UpdateLevelInfoPopupData call. OnOutroStart unhooks and detaches the ad button, and OnOutroEnd
 * clears the streak-crown state and the boss images.
 */
using System;
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.MinimapEvent;
using QuameVio.Lannodex;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Relies on the members levelIndex, boosters and m_boosterHud from LevelInfoPopup.
    /// </summary>
    public class SmurfLevelInfoPopup : LevelInfoPopup
    {
        // Inspector fields

        [SerializeField] private GameObject m_debugPanel;
        /// <summary>
        /// Written only when UpdateDebugPanel shows the debug panel.
        /// </summary>
        [SerializeField] private Text m_debugTargetWinRateText;

        [SerializeField] private Text m_gameModeTitleText;
        [SerializeField] private Text m_gameModeSubText;

        /// <summary>
        /// Supplies the crown sprite for a given streak level.
        /// </summary>
        [SerializeField] private IconDatabase m_iconDatabase;

        /// <summary>
        /// Answers the booster FTUE level check and gives the required level of each booster, which
        /// the ad-skip check and the random award both use.
        /// </summary>
        [SerializeField] private BoosterDatabase m_boosterDatabase;

        /// <summary>
        /// Shown only in the PopBubbles branch, and hidden again on minimap levels.
        /// </summary>
        [SerializeField] private GameObject m_clearAllBubblesImage;
        /// <summary>
        /// Of these four hero images, PickSuperSmurfImage turns on the one that matches the level's
        /// hero id.
        /// </summary>
        [SerializeField] private Image m_smurfetteImage;
        [SerializeField] private Image m_heftyImage;
        [SerializeField] private Image m_brainyImage;
        [SerializeField] private Image m_clumsyImage;
        /// <summary>
        /// The two boss images may be unassigned, so every use checks them first; only BossOnly
        /// levels show one of them.
        /// </summary>
        [SerializeField] private Image m_azraelImage;
        [SerializeField] private Image m_gargamelImage;
        [SerializeField] private Text m_debugHeftysChallengeText;
        /// <summary>
        /// Hidden on minimap levels, where m_minimapImage takes its place.
        /// </summary>
        [SerializeField] private GameObject m_blueSwipePaintObject;
        [SerializeField] private GameObject m_minimapImage;
        /// <summary>
        /// Shown when m_isFuzzleLevel is set, but infinity and minimap levels hide it while the
        /// data is applied.
        /// </summary>
        [SerializeField] private GameObject m_fuzzleIconParent;
        [SerializeField] private GameObject m_rainbowChestParent;
        /// <summary>
        /// Gets its sprite from MissionService on mission levels.
        /// </summary>
        [SerializeField] private Image m_rainbowChestImage;

        [SerializeField] private Image m_streakCrownImage;
        /// <summary>
        /// Put on the crown during a booster FTUE level and removed in OnOutroEnd.
        /// </summary>
        [SerializeField] private Material m_grayMat;
        /// <summary>
        /// Optional; when it is unassigned, the grayed crown has no tooltip.
        /// </summary>
        [SerializeField] private Button m_streakCrownButton;

        /// <summary>
        /// Enabled only when the mission reward NPC is not of type SMURF.
        /// </summary>
        [SerializeField] private RewardChestTooltipButton m_rewardTooltipButton;

        /// <summary>
        /// Shown once per save, guarded by the hardDifficultyFTUEShown flag.
        /// </summary>
        [SerializeField] private GameObject m_ftuePopup;

        /// <summary>
        /// Set once a rewarded video has been completed; while true, OnIntroStart offers no ad.
        /// </summary>
        public bool hasGrantedAdBooster;

        // Private fields

        private bool m_isMinimapLevel;
        /// <summary>
        /// These three flags are kept from UpdateLevelInfoPopupData so that UpdateCharacterSprites
        /// can run again at intro time.
        /// </summary>
        private bool m_isBossOnly = false;
        private bool m_isFuzzleLevel = false;
        private bool m_isMissionLevel;

        private bool m_dirty = false;

        private CollectNpcAnimController m_smurfAnim;
        /// <summary>
        /// Backing field for the lazily found rewardedVideoAttachment property.
        /// </summary>
        private RewardedVideoAttachment m_rewardedVideoAttachment;

        // Public methods

        public void UpdateLevelInfoPopupData(ILevelData lData, int streakLevel, bool isInfinityMode, bool isMinimapLevel, int targetWinRate)
        {
            // Cleared on every data update so that each showing of the popup can offer the ad
            // again.
            hasGrantedAdBooster = false;

            // Debug
            UpdateDebugPanel(targetWinRate);
            // Cached
            string gameMode = lData.GameMode;
            // Game modes are compared through the enum names as strings.
            bool isBoss = gameMode == GameMode.BossWithNpc.ToString() || gameMode == GameMode.BossOnly.ToString();
            // Infinity and minimap plays never count as missions, even when LevelMetaDatabase
            // marks the index as a mission level.
            bool isMission = LevelMetaDatabase.IsMissionLevel(levelIndex) && !isInfinityMode && !isMinimapLevel;
            // A RescueSmurf level that is also a mission is treated as a mission, not a fuzzle
            // level.
            bool isFuzzle = gameMode == GameMode.RescueSmurf.ToString() && !isMission;
            bool isBoosterFtue = FtueManager.Instance.IsSuperOrBoosterFtueAtLevelNumber(m_boosterDatabase, levelIndex);

            m_isMinimapLevel = isMinimapLevel;
            m_isBossOnly = gameMode == GameMode.BossOnly.ToString();
            m_isFuzzleLevel = isFuzzle;
            m_isMissionLevel = isMission;

            LogIt.Log(this, "isBoss:" + isBoss + " isBossOnly:" + m_isBossOnly + " isMission:" + isMission);

            //Streak
            if (streakLevel > 0 && isMinimapLevel == false)
            {
                // Streaks are shown only for a positive streak outside minimap levels.
                m_streakCrownImage.gameObject.SetActive(true);
                m_streakCrownImage.sprite = m_iconDatabase.GetIconForStreak(streakLevel);
                if (isBoosterFtue)
                {
                    // On a booster or super FTUE level the crown is grayed, and clicking it opens
                    // a tooltip.
                    m_streakCrownImage.material = m_grayMat;
                    if (m_streakCrownButton)
                    {
                        // OnOutroEnd removes this listener.
                        m_streakCrownButton.onClick.AddListener(HandleStreakCrownClicked);
                    }
                }
            }
            else
            {
                m_streakCrownImage.gameObject.SetActive(false);
            }

            //Hero Image
            PickSuperSmurfImage(lData);

            //Visual Tweaks
            m_minimapImage.SetActive(false);
            // Defaults are set before the mode branches so that the minimap branch below can
            // override them.
            m_blueSwipePaintObject.SetActive(true);
            m_debugHeftysChallengeText.gameObject.SetActive(false);
            m_gameModeTitleText.gameObject.SetActive(true);

            //Game mode text and UI graphic tweaks
            if (isBoss)
            {
                // A boss level that is also a mission takes the Gargamel texts; any other boss
                // level takes the Azrael texts.
                if (!isMission)
                {
                    m_gameModeSubText.text = Localization.GetText("Azrael_Level_Subtext", null);
                    m_gameModeTitleText.text = Localization.GetText("Azrael_Level_Title", null);
                }
                else
                {
                    m_gameModeSubText.text = Localization.GetText("Gargamel_Level_Subtext", null);
                    m_gameModeTitleText.text = Localization.GetText("Gargamel_Level_Title", null);
                }

                m_clearAllBubblesImage.SetActive(false);
            }
            else if (isMission)
            {
                m_gameModeSubText.text = Localization.GetText("Collect_Chest_Text", null);
                // Missions show only the subtext; the NPC-type check further down can replace it.
                m_gameModeTitleText.gameObject.SetActive(false);
                m_clearAllBubblesImage.SetActive(false);
            }
            else if (gameMode == GameMode.PopBubbles.ToString())
            {
                m_gameModeSubText.text = Localization.GetText("Clear_All_Bubbles_Subtext", null);
                m_gameModeTitleText.text = Localization.GetText("Clear_All_Bubbles_Title", null);
                m_clearAllBubblesImage.SetActive(true);
            }
            else if (isFuzzle)
            {
                m_gameModeSubText.text = Localization.GetText("Rescue_Fuzzles_Subtext", null);
                m_gameModeTitleText.text = Localization.GetText("Rescue_Fuzzles_Title", null);
                m_clearAllBubblesImage.SetActive(false);
            }

            // Infinity mode replaces the level header and hides the fuzzle icon.
            if (isInfinityMode)
            {
                m_fuzzleIconParent.SetActive(false);
                UpdateLevelHeaderText(Localization.GetText("HeftysChallenge", null));
            }

            if (isMinimapLevel)
            {
                m_blueSwipePaintObject.SetActive(false);
                m_minimapImage.SetActive(true);
                m_clearAllBubblesImage.SetActive(false);
                m_fuzzleIconParent.SetActive(false);

                // When no event is found, the count stays at 5 minus the progress. When an event
                // is found it becomes numberOfLevels minus progress; for example, 8 levels with
                // progress 3 leaves 5.
                int minimapLevelsLeft = 5 - MinimapEventManager.Instance.GetCurrentEventProgress();
                MinimapEventData currentMinimapEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();
                if (currentMinimapEvent != null)
                {
                    minimapLevelsLeft = currentMinimapEvent.numberOfLevels - MinimapEventManager.Instance.GetCurrentEventProgress();
                }

                string headerString = string.Empty;
                // Only a count of exactly 1 uses the singular key; every other value, 0 included,
                // goes through the format string.
                if (minimapLevelsLeft == 1)
                {
                    headerString = Localization.GetText("Minimap_PreLevelPopup_1LevelLeft_Header", null);
                }
                else
                {
                    try
                    {
                        // The localized text is used as a format string with the count as {0}. A
                        // malformed text is logged and leaves the header empty.
                        headerString = string.Format(Localization.GetText("Minimap_PreLevelPopup_Header", null), minimapLevelsLeft);
                    }
                    catch (FormatException e)
                    {
                        LogIt.Error(this, "Format exception : " + e);
                    }
                }

                UpdateLevelHeaderText(headerString);

                if (currentMinimapEvent != null)
                {
                    // The event's own blurb replaces any mode subtext set above.
                    m_gameModeSubText.text = Localization.GetText(currentMinimapEvent.eventPreLevelBlurb_id, null);
                }
            }

            // Trigger visual changes
            ResetSprites();
            // Both boss images are hidden first so that only the one matching this level comes
            // back on.
            UpdateCharacterSprites();

            if (isMission)
            {
                MissionService missionService = MissionService.Instance;
                m_rainbowChestImage.sprite = missionService.GetMissionRewardIcon();

                string npcId = missionService.GetNpcRewardForMission(levelIndex);
                NpcType npcType = SmurfDatabase.Instance.GetNpcType(npcId);

                // A mission reward of type SMURF gets no chest tooltip and uses its own subtext.
                m_rewardTooltipButton.enabled = (npcType != NpcType.SMURF);

                m_gameModeSubText.text = npcType == NpcType.SMURF ? Localization.GetText("Smurf_Collect_Title2", null) : Localization.GetText("Collect_Chest_Text", null);
            }

            // The flag is saved at once, so the FTUE shows only once even if the popup closes
            // right away.
            if (m_ftuePopup != null && !SmurfsSaveService.Instance.playerData.hardDifficultyFTUEShown)
            {
                ShowFTUE();
                SmurfsSaveService.Instance.playerData.hardDifficultyFTUEShown = true;
                SmurfsSaveService.Instance.Save(false);
            }
        }

        public void OnFTUEClicked()
        {
            if (m_ftuePopup != null)
            {
                m_ftuePopup.gameObject.SetActive(false);
            }
        }

        public void ShowFTUE()
        {
            if (m_ftuePopup != null)
            {
                m_ftuePopup.gameObject.SetActive(true);
            }
        }

        // Private methods

        private void UpdateCharacterSprites()
        {
            if (m_isBossOnly)
            {
                // This checks LevelMetaDatabase directly instead of m_isMissionLevel, so a
                // BossOnly mission level played in infinity or minimap mode still shows
                // m_gargamelImage.
                if (!LevelMetaDatabase.IsMissionLevel(levelIndex))
                {
                    if (m_azraelImage)
                    {
                        m_azraelImage.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (m_gargamelImage)
                    {
                        m_gargamelImage.gameObject.SetActive(true);
                    }
                }
            }

            // This runs for every level type, so the fuzzle and chest parents always follow the
            // stored flags.
            m_fuzzleIconParent.SetActive(m_isFuzzleLevel);
            m_rainbowChestParent.SetActive(m_isMissionLevel);
        }

        private void ResetSprites()
        {
            if (m_azraelImage)
            {
                m_azraelImage.gameObject.SetActive(false);
            }
            if (m_gargamelImage)
            {
                m_gargamelImage.gameObject.SetActive(false);
            }
        }

        private void UpdateDebugPanel(int targetWinRate)
        {
            // With the flag false as written, the panel is hidden on every call and the text below
            // is not built.
            bool showDevInfo = false;

            m_debugPanel.SetActive(showDevInfo);
            if (showDevInfo)
            {
                string difficulty = "EASY";
                // Bands: 20 or below is HARD, 21 to 49 is MEDIUM, 50 and up is EASY; for example,
                // 35 gives MEDIUM.
                if (targetWinRate <= 20)
                {
                    difficulty = "HARD";
                }
                else if (targetWinRate <= 49)
                {
                    difficulty = "MEDIUM";
                }
                m_debugTargetWinRateText.text = string.Format("Target Win Rate: {0} ({1})", targetWinRate, difficulty);
            }
        }

        private void HandleStreakCrownClicked()
        {
            // Reuses the tooltip registered as "MaxSmurfText", gives it a new text id and opens it
            // at the crown button's position.
            ToolTipText textTip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxSmurfText");
            if (textTip == null || textTip.toolTipText == null)
            {
                LogIt.Error(this, "null textTip or toolTipText");
                return;
            }
            textTip.toolTipText.id = "ToolTip_Streak_DIsabled_Tutorial";

            ToolTipService.instance.OpenAt(textTip, (Vector2)m_streakCrownButton.transform.position);
        }

        private void PickSuperSmurfImage(ILevelData lData)
        {
            string heroId = SmurfsLevelData.GetSuperSmurfId(lData);

            // Ids must match exactly; any other id leaves all four images hidden and is logged.
            m_brainyImage.gameObject.SetActive(heroId == "BrainySmurf");
            m_clumsyImage.gameObject.SetActive(heroId == "ClumsySmurf");
            m_smurfetteImage.gameObject.SetActive(heroId == "Smurfette");
            m_heftyImage.gameObject.SetActive(heroId == "HeftySmurf");

            if (
                !m_brainyImage.gameObject.activeSelf &&
                !m_clumsyImage.gameObject.activeSelf &&
                !m_smurfetteImage.gameObject.activeSelf &&
                !m_heftyImage.gameObject.activeSelf)
            {
                LogIt.Error("SmurfLevelInfoPopup", "Could not find a super smurf image for " + heroId);
            }
        }

        // Overrides

        protected override void OnBackButton()
        {
            // The back button is ignored while the loading screen is active.
            if (LoadingScreen.isLoading)
            {
                return;
            }
            base.OnBackButton();
        }

        protected override void OnCloseClicked()
        {
            // Both close and confirm reset the booster HUD's enforcement before the base handling
            // runs.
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
            boosters.UpdateInventoryCount();
            //Optional for any post intro event tweaks for this popup
            base.OnIntroEnd();
        }

        protected override void OnIntroStart()
        {
            // Counts are refreshed before the base intro runs so that the intro shows the current
            // inventory.
            if (boosters == null)
            {
                LogIt.Error(this, "null boosters");
            }
            else
            {
                boosters.UpdateInventoryCount();
                // Applies toggles remembered from an earlier showing.
                boosters.ConsumeRememberedToggles();
            }

            //Optional for any pre intro event tweaks for this popup
            base.OnIntroStart();

            /* Important code for getting into rewarded video things. */

            bool isRewardedAdReady = Sony.Advertising.IsPlacementReady(Sony.AdLocation.PRERANDOMBOOSTER);
            Scene activeScene = SceneManager.GetActiveScene();
            // An ad is offered only in the scene named "SmurfsGameplay", when the
            // PRELEVEL_REWARDED_AD_TOGGLE constant is 0.
            bool isGameplayActive = activeScene.name == "SmurfsGameplay";

            if (!hasGrantedAdBooster && isRewardedAdReady)
            {
                bool shouldShowAd = (isGameplayActive && GameConstants.GetInt("PRELEVEL_REWARDED_AD_TOGGLE") == 0);

                if (shouldShowAd)
                {
                    // Adding 1 to both sides reduces this to levelIndex equalling a booster's
                    // required level; for example, a required level of 10 skips the ad at
                    // levelIndex 10. The return also skips the UpdateCharacterSprites call at the
                    // end.
                    if (levelIndex + 1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.StarShower) + 1 ||
                        levelIndex + 1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.SuperFill) + 1 ||
                        levelIndex + 1 == m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.MoreBubbles) + 1)
                    {
                        LogIt.Log(this, "We're on a booster FTUE level, so skipping rewarded ad placement.");
                        return;
                    }

                    if (rewardedVideoAttachment == null)
                    {
                        LogIt.Error(this, "null rewardedVideoAttachment");
                    }
                    else if (GameConstants.GetInt("AD_BOOSTER_POPUP_INGAME") <= 0)
                    {
                        // Unsubscribing before subscribing keeps the handler registered only once
                        // across repeated intros.
                        rewardedVideoAttachment.onVideoFinished -= HandleRewardedVideoWatched;
                        rewardedVideoAttachment.onVideoFinished += HandleRewardedVideoWatched;
                        // Parents the ad button under videoButtonAttachPoint, which OnOutroStart
                        // checks before detaching.
                        rewardedVideoAttachment.Attach(videoButtonAttachPoint, Sony.AdLocation.PRERANDOMBOOSTER, "randomBooster", true);
                    }
                }
            }

            UpdateCharacterSprites();
        }

        /// <summary>
        /// Runs when the attached video ends. A skipped or failed video grants nothing and leaves
        /// hasGrantedAdBooster false.
        /// </summary>
        void HandleRewardedVideoWatched(bool didCompleteVideo)
        {
            if (!didCompleteVideo)
            {
                return;
            }

            // Set before the pick, so the flag stays true even when no booster qualifies.
            hasGrantedAdBooster = true;

            BoosterType booster = BoosterType.None;

            bool foundValidBooster = false;

            // Rerolls until the pick is unlocked. A booster counts as locked when its required
            // level is at or above the level number (levelIndex + 1) and is not -1. For example,
            // levelIndex 4 rejects a required level of 5 but accepts 4. Minimap levels accept any
            // pick. Each of the three is tried at most once, in random order; if none passes,
            // nothing is awarded.
            System.Collections.Generic.List<BoosterType> types = new System.Collections.Generic.List<BoosterType> { BoosterType.StarShower, BoosterType.SuperFill, BoosterType.MoreBubbles };
            while (!foundValidBooster && types.Count > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so the index is always
                // within the list.
                booster = types[UnityEngine.Random.Range(0, types.Count)];
                types.Remove(booster);

                int boosterUnlockLevel = m_boosterDatabase.GetRequiredLevelToComplete(booster);

                bool discardBecauseCurrentlyLocked = (boosterUnlockLevel >= (levelIndex+1) && boosterUnlockLevel != -1 && !m_isMinimapLevel);
                if (!discardBecauseCurrentlyLocked)
                {
                    foundValidBooster = true;
                }
            }

            if (!foundValidBooster)
            {
                LogIt.Error(this, "No unlocked booster available for the random booster reward");
                return;
            }

            // Looks up the game object in the loaded scene at award time.
            SmurfsActualGame game = FindObjectOfType<SmurfsActualGame>();
            game.HandleRandomBoosterAwarded(booster);
        }

        protected override void OnOutroEnd()
        {
            // Counts are refreshed again after the popup closes, in case the ad award changed
            // them.
            boosters.UpdateInventoryCount();

            if (m_streakCrownImage)
            {
                // Removes the gray material set for the booster FTUE.
                m_streakCrownImage.material = null;
            }

            if (m_streakCrownButton)
            {
                m_streakCrownButton.onClick.RemoveListener(HandleStreakCrownClicked);
            }

            //Assume we are done with these smurfs after they are gone from the pop up.
            ResetSprites();
            //Optional for any post outro event tweaks for this popup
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
                // The attachment is a scene object found by type, so it is detached only if it is
                // still under this popup's attach point.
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
            //Optional for any pre outro event tweaks for this popup
            base.OnOutroStart();
        }

        // Properties

        private RewardedVideoAttachment rewardedVideoAttachment
        {
            get
            {
                if (m_rewardedVideoAttachment == null)
                {
                    // Searched for once and then cached; if none exists the property returns null,
                    // which callers check.
                    m_rewardedVideoAttachment = FindObjectOfType<RewardedVideoAttachment>();
                }
                return m_rewardedVideoAttachment;
            }
        }


        /// <summary>
        /// The parent transform that the rewarded-video button is attached to and detached from.
        /// </summary>
        [SerializeField]
        private Transform videoButtonAttachPoint;
    }
}
