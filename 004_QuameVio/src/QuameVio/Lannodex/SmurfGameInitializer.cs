/*
 * Chooses where level data comes from based on level-configuration flags, then instantiates the
 * game prefab and passes it that data along with the heart, popup and HUD services. When the game
 * reports a new bubble shooter, the handler gives it a fresh board instance, and the boss
 * animation loader on boss levels, before forwarding it to listeners. Quest progress changes open
 * a progress tooltip; that subscription is made in InitializeGame and removed in OnDestroy. The
 * test path instantiates a separate prefab and skips the FTUE, quest and ActualGameInstantiated
 * wiring.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using QuameVio.Popups;
using QuameVio.ExampleProject;
using QuameVio.MinimapEvent;
using QuameVio.ToolTips;

namespace QuameVio.Lannodex
{
    public class SmurfGameInitializer : BaseGameInitializer, IInstaniateBubbleShooter
    {
        public event Action<int, ILevelData> LevelDataLoaded;
        public event Action<QuameVio.BubbleShooter.BubbleShooter> BubbleShooterInstantiated;
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action<SmurfsActualGame> ActualGameInstantiated = _ => { };

        [SerializeField]
        private SmurfsActualGame gamePrefab;
        [SerializeField]
        private TestGame testPrefab;
        [SerializeField]
        private HeartService m_monoHeartService;

        [SerializeField]
        Board m_boardPrefab;

        [SerializeField]
        private BossAnimationLoader m_bossAnimationLoader;

        /// <summary>
        /// Kept so OnDestroy can unsubscribe from whichever game was created.
        /// </summary>
        private Game m_game;

        [SerializeField]
        private Animator m_starShowerBackgroundAnimator;

        #region LevelConfiguration Keys
        public const string startBoostersKey = "startBoosters";
        public const string isReplayKey = "replayLevel";
        #endregion

        private IPopupService PopupService
        {
            get
            {
                return NewPopupService.Instance;
            }
        }

        protected override void InitializeGame(ILevelData lData)
        {
            LogIt.Log(this, "Initializing game");
            var g = Instantiate(gamePrefab);
            // Stored before Init, so OnDestroy can unsubscribe even if Init fails.
            m_game = g;
            ActualGameInstantiated(g);
            var ftueManager = FtueManager.Instance;
            if (ftueManager != null)
            {
                FtueManager.Instance.SetActualGame(g);
            }
            // The handler is subscribed and the flags are set before Init, so a bubble shooter
            // reported during Init is already handled.
            g.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
            g.isInfinityLevel = isInfinityGame;
            g.isMinimapLevel = isMinimapGame;
            g.starShowerAnimator = m_starShowerBackgroundAnimator;
            int levelIndex = GetLevelConfiguration<int>(levelIndexKey, 0);
            g.Init(levelIndex, lData, m_monoHeartService, PopupService, hud);
            // This is a static event, and OnDestroy removes the subscription.
            QuestManager.QuestProgressChangeEvent += QuestManagerOnQuestProgressChangeEvent;
        }

        protected override void InitalizeTestGame(ILevelData lData)
        {
            var g = Instantiate(testPrefab);
            m_game = g;
            g.BubbleShooterInstantiated += HandleBubbleShooterInstantiated;
            g.Init(lData, PopupService, hud);

        }

        private void HandleBubbleShooterInstantiated(QuameVio.BubbleShooter.BubbleShooter newBubbleShooter)
        {
            // Each shooter gets its own board instance, created from m_boardPrefab.
            newBubbleShooter.Board = Instantiate(m_boardPrefab);
            AssignBossAnimationLoaderIfBossLevel(newBubbleShooter);
            if (BubbleShooterInstantiated != null)
            {
                BubbleShooterInstantiated(newBubbleShooter);
            }
        }

        private void AssignBossAnimationLoaderIfBossLevel(QuameVio.BubbleShooter.BubbleShooter bShooter)
        {
            // Only boss shooters receive the loader; other shooters are left unchanged.
            BossBubbleShooter bossShooter = bShooter as BossBubbleShooter;
            if (bossShooter != null)
            {
                bossShooter.bossAnimationLoader = m_bossAnimationLoader;
            }
        }

        private void OnDestroy()
        {
            if (m_game != null)
            {
                m_game.BubbleShooterInstantiated -= HandleBubbleShooterInstantiated;
            }
            QuestManager.QuestProgressChangeEvent -= QuestManagerOnQuestProgressChangeEvent;
        }

        private void QuestManagerOnQuestProgressChangeEvent(Quest questData, int oldProgress, int newProgress)
        {
            // The tooltip is fetched by name, filled with the old and new progress, the goal
            // amount and the title id, and then opened.
            QuestProgressToolTip questToolTip =
                ToolTipService.instance.GetToolTip<QuestProgressToolTip>("QuestProgressToolTip");
            
            questToolTip.InitData(new QuestProgressToolTipData(oldProgress, newProgress,
                questData.questData.goalAmount, questData.questData.titleLocalizationId));
            ToolTipService.instance.Open(questToolTip);
        }

        #region Level Data
        protected override ILevelData GetLevelData()
        {
            ILevelData lData;
            // When several flags are set, the order of precedence is gym, test, infinity, minimap,
            // then the regular level.
            if (isGymGame)
            {
                lData = GetGymLevelData();
            }
            else if (isTestGame)
            {
                lData = GetTestData();
            }
            else if (isInfinityGame)
            {
                lData = GetInfinityModeLevelData();
            }
            else if (isMinimapGame)
            {
                lData = GetMinimapLevelData();
            }
            else
            {
                lData = GetRealLevelData();
            } 
            // Listeners receive the configured index when data was loaded, and -1 when it is null.
            if (lData != null && LevelDataLoaded != null)
            {
                int levelIndex = GetLevelConfiguration<int>(levelIndexKey, 0);
                LevelDataLoaded(levelIndex, lData);
            }
            else if (LevelDataLoaded != null)
            {
                LevelDataLoaded(-1, lData);
            }

            // The FTUE manager receives the data even when it is null.
            if (FtueManager.Instance != null)
            {
                FtueManager.Instance.SetLevelData(lData);
            }
            
            return lData;
        }

        private ILevelData GetTestData()
        {
            var absoluteFilePath = GetLevelConfiguration<string>(levelAbsoluteFilepathKey, null);

            ILevelData levelData;
            // A failed load returns null rather than throwing.
            if (LevelLoader.Instance.TryLoadFromAbsolutePath(absoluteFilePath, out levelData))
            {
                return levelData;
            }

            return null;
        }

        private ILevelData GetInfinityModeLevelData()
        {
            return InfinityModeLevelDatabase.GetCurrentInfinityLevelData();
        }
        #endregion

        private ILevelData GetRealLevelData()
        {
            var levelIndex = GetLevelConfiguration<int>(levelIndexKey, 0);
            // Requests the configured index plus one; for example, index 0 requests level 1.
            return LevelDatabase.GetLevelData(levelIndex + 1);
        }

        private ILevelData GetMinimapLevelData()
        {
            int levelIndex = GetLevelConfiguration<int>(levelIndexKey, 0);
            MinimapEventData currentAndActiveEvent = MinimapEventManager.Instance.GetActiveOrUpcomingEvent();

            // Example: with three files, index 2 loads the third file, while index 3 logs an error
            // and returns null.
            if (currentAndActiveEvent == null || currentAndActiveEvent.levelsFileList == null
                                              || levelIndex < 0 || levelIndex >= currentAndActiveEvent.levelsFileList.Length)
            {
                LogIt.Error(this, $"null currentAndActiveEvent or we cannot find levelsFileList for levelIndex {levelIndex}");
                return null;
            }
            string levelFile = currentAndActiveEvent.levelsFileList[levelIndex];
            ILevelData levelData;
            if (LevelLoader.Instance.TryLoadFromDownloadManager(levelFile, out levelData))
            {
                return levelData;
            }

            return null;
        }

        private ILevelData GetGymLevelData()
        {
            // Reads the gym data once and then clears both the flag and the data, so the next
            // GetLevelData call moves on to the other sources.
            ILevelData returnData = GetLevelConfiguration<ILevelData>(gymDataKey, null);

            SetLevelConfiguration(isGymLevel, false);
            SetLevelConfiguration(gymDataKey, null);
            return returnData;
        }

        #region IsTypeBool
        /// <summary>
        /// Each of these properties reads the configuration on every access and defaults to false.
        /// </summary>
        private bool isTestGame
        {
            get
            {
                return GetLevelConfiguration<bool>(isTestingKey, false);
            }
        }

        private bool isInfinityGame
        {
            get
            {
                return GetLevelConfiguration<bool>(isInfinityMode, false);
            }
        }

        private bool isMinimapGame
        {
            get
            {
                return GetLevelConfiguration<bool>(isMiniMapLevel, false);
            }
        }

        private bool isGymGame
        {
            get
            {
                return GetLevelConfiguration<bool>(isGymLevel,false);
            }
        }
        #endregion
    }
}
