using System.Linq;
using FullInspector;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The gameplay scene's game: which level it plays, how it starts, what a win saves, hearts on leaving.</summary>
    public class GameTests : GameplayTest
    {
        /// <summary>
        /// The level is serialized the same way as level files in Resources.
        /// </summary>
        static string Json(SmurfsLevelData level)
        {
            return SerializationHelpers.SerializeToContent<SmurfsLevelData, JsonNetSerializer>(level);
        }

        /// <summary>The player record as the save service holds it now (a sync replaces it with the merged one).</summary>
        static SmurfsPlayerData Player { get { return SmurfsSaveService.Instance.playerData; } }

        /// <summary>
        /// Three shots against a row of two reds, the first shot red: a single shot clears the
        /// board.
        /// </summary>
        static SmurfsLevelData OneShotLevel()
        {
            var level = Level(3, "rr");
            level.startingBubbles[0] = red;
            return level;
        }

        [Fact]
        public void TheIntroCutsceneStartsTheFirstMissionOnTheTransientLevelWhichOpensNoPopupAndCostsNoHeart()
        {
            // The intro's transient level is read from level_0.
            ResourcesFolder("LannodexLevelData/level_0.txt", Json(OneShotLevel()));
            Launched();
            // The handler builds the gameplay scene whenever the cutscene loads it.
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "SmurfsGameplay") GameplayScene(); };

            new GameObject("CutsceneDirector").AddComponent<CutsceneDirector>().SwitchScenes();
            var game = WaitForGame();
            // The transient level leaves lastLevelCompleted and the level index at -1.
            Assert.Equal(("FindSmurfette", -1, -1), (Player.currentMissionId, Player.lastLevelCompleted, game.levelIndex));
            Assert.Equal(new[] { "rr" }, Rows());
            Assert.True(Shooter.super.supersAreEnabled);
            Assert.Null(QuameVio.Popups.NewPopupService.Instance.activePopup);

            PlayerLoop.Broadcast("OnApplicationPause", true);
            // Pausing on the transient level costs no heart, so all 5 remain.
            Assert.Equal(5, Hearts.heartsRemaining);
        }

        [Fact]
        public void LeavingALevelCostsAHeartGivenBackOnReturnAndAWinSavesTheProgressBerriesAndScoreAndReportsTheLevel()
        {
            // Level index 9 reads level_10.txt.
            ResourcesFolder("LannodexLevelData/level_10.txt", Json(OneShotLevel()));
            Launched();
            // The highest level is already past the replayed one, so a win must not lower it.
            Player.highestLevelCompletedIndex = 12;
            int berries = Player.GetSmurfBerries();
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, true);
            GameplayScene();
            var game = WaitForGame();
            Assert.Equal(9, game.levelIndex);

            PlayerLoop.Broadcast("OnApplicationPause", true);
            PlayerLoop.Broadcast("OnApplicationFocus", false);
            // Losing focus after a pause costs a heart, and getting focus back returns it.
            Assert.Equal(4, Hearts.heartsRemaining);
            PlayerLoop.Broadcast("OnApplicationFocus", true);
            Assert.Equal(5, Hearts.heartsRemaining);

            Shoot(CellPosition(1, 0));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.GameIsOver, 300));
            var report = (System.Collections.Generic.Dictionary<string, object>)DeltaDNA.DDNA.Instance.RecordedEvents.Last(e => (string)e["eventName"] == "levelComplete")["eventParams"];
            // One of the 3 shots is used and 2 remain; the win scores 230 and 3 smurfberries.
            Assert.Equal(new object[] { LevelOutcome.WON, 1, 2, 3, 230, 3 }, new[] { "levelOutcome", "bubblesUsed", "bubblesRemaining", "totalBubbles", "totalScore", "smurfberriesWon" }.Select(k => report[k]));
            // lastLevelCompleted is 10 for index 9. The berries grow by 1 + 2 = 3, the
            // smurfberriesWon reported above.
            Assert.Equal((12, 10, berries + 1 + 2, 230), (Player.highestLevelCompletedIndex, Player.lastLevelCompleted, Player.GetSmurfBerries(), Player.highScore));
            PlayerLoop.Broadcast("OnApplicationPause", true);
            // After a win, a pause costs no heart.
            Assert.Equal(5, Hearts.heartsRemaining);
        }

        [Fact]
        public void TheAboutScreensGymButtonListsTheGymLevelsWhoseButtonPlaysOneInTheSceneBeforeAllElseAndTheEditorsTestFileGoesToATestGameWithItsOwnShotCountAndRowNumbersWhoseWinGoesToTheWorldMap()
        {
            ResourcesFolder();
            Launched();
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.isInfinityMode, true);
            var popups = QuameVio.Popups.NewPopupService.Instance;
            var gyms = popups.GetPopup<GymLevelsPopup>("GymLevelsPopup");
            VillageTests.OpenAboutFromSettings(VillageTests.Hud(MetaTest.Placemat())).DispatchGymLevelsClicked();
            var grid = (RectTransform)Get(gyms, "m_gridParent");
            // The grid fills over several frames, so the test waits up to 30 frames.
            Assert.True(PlayerLoop.RunUntil(() => grid.childCount > 0, 30), "no gym level listed");
            var items = grid.Cast<Transform>().ToList();
            Assert.Equal(new[] { "gym_1", "gym_2" }, items.Select(i => i.GetComponentInChildren<UnityEngine.UI.Text>().text));
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> gameplay = (scene, mode) => { if (scene.name == "SmurfsGameplay") GameplayScene(); };
            SceneManager.sceneLoaded += gameplay;
            items[1].GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            SmurfsActualGame game = null;
            Assert.True(PlayerLoop.RunUntil(() => (game = Object.FindObjectOfType<SmurfsActualGame>()) != null && Get(game, "m_levelData") != null, 300), "no gym level played");
            SceneManager.sceneLoaded -= gameplay;
            Assert.Equal((65, 6), (game.levelIndex, ((ILevelData)Get(game, "m_levelData")).rowCount)); // the second gym level, before its info popup
            // After the gym level loads, its gym flag and data are cleared.
            Assert.False(BaseGameInitializer.GetLevelConfiguration<bool>(BaseGameInitializer.isGymLevel));
            Assert.Null(BaseGameInitializer.GetLevelConfiguration<ILevelData>(BaseGameInitializer.gymDataKey));

            string file = System.IO.Path.Combine(DataPath, "edited.txt");
            var edited = Level(7, "rr", "r", "r");
            edited.startingBubbles[0] = red;
            // The test file is written encrypted, like the CDN files.
            System.IO.File.WriteAllText(file, Encryption.Encrypt(Json(edited)));
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.isTestingKey, true);
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelAbsoluteFilepathKey, file);
            SceneManager.LoadScene("SmurfsGameplay");
            PlayerLoop.Frame();
            GameplayScene();
            PlayerLoop.Frame();
            var test = Object.FindObjectOfType<SmurfsTestGame>();
            Assert.NotNull(test);
            Shooter = Object.FindObjectOfType<SmurfsBubbleShooter>();
            Assert.Equal(new[] { "rr", "r", "r" }, Rows());
            Assert.Equal(7, Queue.bubbleCount);
            // The board labels its rows 3, 2, 1 from the top.
            Assert.Equal(new[] { "3", "2", "1" }, Board.bubbleContainer.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));

            Shoot(CellPosition(1, 0));
            var win = popups.GetPopup<WinProgressPopup>("WinProgressPopup");
            Assert.True(PlayerLoop.RunUntil(() => win.isOn && !win.isTransitioningIn, 600), "no win popup");
            win.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            // Closing the test game's win popup leads to the WorldMap scene.
            Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "WorldMap", 60));
        }

        [Fact]
        public void ChosenPreLevelBoostersAreTakenFromTheInventoryAndPlayedBeforeTheFirstShotAfterTheStreaksRewardsFromItsStepDown()
        {
            ResourcesFolder("LannodexLevelData/level_10.txt", Json(Level(5, "rrrrrrrrrrr", "bbbbbbbbbb")));
            UseCdnIdentifier();
            // The streak rewards are MoreBubbles, HorizontalZap and IncreasedSuperFillRate; the
            // player sits at progress 2 of this event.
            CdnFolder("StreakEventsDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[{\"id\":\"on\",\"minVersion\":\"1.0.0\",\"requiredLevel\":1,"
                + "\"startDate\":\"" + System.DateTime.UtcNow.AddHours(-1).ToString("o") + "\",\"hourDuration\":48,\"streakLoseType\":1,"
                + "\"firstStreakReward\":{\"booster\":\"MoreBubbles\",\"quantity\":1},\"secondStreakReward\":{\"booster\":\"HorizontalZap\",\"quantity\":1},"
                + "\"thirdStreakReward\":{\"booster\":\"IncreasedSuperFillRate\",\"quantity\":1}}]}]"));
            Launched();
            RunDownloads();
            BubblePrefab<HorizontalZapBubble>(BubbleType.HorizontalZapBubble);
            BubblePrefab<WoodBubble>(BubbleType.Star);
            Player.currentStreakEventId = "on";
            Player.currentStreakProgress = 2;
            foreach (var booster in new[] { BoosterType.MoreBubbles, BoosterType.StarShower, BoosterType.SuperFill }) Player.boosterInventory.Add(booster, 1);
            int used = Player.totalBoostersUsed;
            var quests = new System.Collections.Generic.List<EQuestCategory>();
            QuestEventBus.EventPublished += (id, amount, param) => quests.Add((EQuestCategory)id);
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, true);
            // The set lists the boosters in the reverse of the quest order asserted below.
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.startBoostersKey,
                new System.Collections.Generic.HashSet<BoosterType> { BoosterType.SuperFill, BoosterType.StarShower, BoosterType.MoreBubbles });
            GameplayScene();
            WaitForGame();

            // Each chosen booster is taken from the inventory, and each counts once in
            // totalBoostersUsed.
            Assert.Equal((0, 0, 0, used + 3), (Player.boosterInventory.GetQuantity(BoosterType.MoreBubbles), Player.boosterInventory.GetQuantity(BoosterType.StarShower),
                Player.boosterInventory.GetQuantity(BoosterType.SuperFill), Player.totalBoostersUsed));
            Assert.Equal(new[] { EQuestCategory.UsedSpareBubbleBooster, EQuestCategory.UsedStarShowerBooster, EQuestCategory.UsedSuperChargedBooster }, quests);
            // Five Star bubbles are placed among the 21 cells, which are 11 plus 10.
            Assert.Equal((5, 21), (Board.cells.Count(b => b.bubbleType == BubbleType.Star), Board.cells.Length));
            Assert.Equal(1f, Shooter.super.fillValue);
            // The queue holds 12: the level's 5 shots plus 3, 1 and 3 added before the first shot.
            // The streak's HorizontalZap is loaded first.
            Assert.Equal((5 + 3 + 1 + 3, BubbleType.HorizontalZapBubble), (Queue.bubbleCount, Queue.activeBubble.bubbleType));
            Assert.True(Shooter.IsStreakBooster(Queue.activeBubble));
        }

        [Fact]
        public void WithUnlimitedHeartsLeavingAndComingBackBeforeTheFirstShotTwiceKeepsTheUsedBoosterUsed()
        {
            ResourcesFolder("LannodexLevelData/level_10.txt", Json(Level(5, "rrrrrrrrrrr", "bbbbbbbbbb")));
            Launched();
            Player.boosterInventory.Add(BoosterType.MoreBubbles, 1);
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, true);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.startBoostersKey, new System.Collections.Generic.HashSet<BoosterType> { BoosterType.MoreBubbles });
            GameplayScene();
            WaitForGame();
            // The unlimited hearts are granted after the boosters have already been used.
            Hearts.GrantUnlimitedHeartsBooster(System.TimeSpan.FromHours(2), LifeEffector.START_UNLIMITED_BOOSTER);

            // Two pause and resume cycles must not give the used booster back.
            for (int i = 0; i < 2; i++)
            {
                PlayerLoop.Broadcast("OnApplicationPause", true);
                PlayerLoop.Broadcast("OnApplicationPause", false);
            }
            Assert.Equal(0, Player.boosterInventory.GetQuantity(BoosterType.MoreBubbles));
        }

        [Fact]
        public void ALossOffersAFreeSecondChanceOnceThenOneForCoinsWhosePriceClimbsOnlyOnceTheNextRewardIsUnlocked()
        {
            var level = Level(1, "rr");
            // One yellow for each of the four losses; each yellow misses the red row.
            for (int i = 0; i < 4; i++) level.startingBubbles[i] = yellow;
            ResourcesFolder("LannodexLevelData/level_10.txt", Json(level));
            Launched();
            // Each second chance gives one shot.
            UpdateRemoteSettings(("SECOND_CHANCE_BUBBLES_GIVEN", new[] { "value", "1" }));
            // The only booster unlocks after 5 completed levels, and with 2 completed it is still
            // locked.
            Boosters.boosters = new[] { new BoosterData { boosterType = BoosterType.RainbowBubble, levelNumberCompletedToUnlock = 5 } };
            Player.highestLevelCompletedIndex = 2;
            SmurfInventory.AddCoins(250, CoinEffector.OTHER);
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, true);
            GameplayScene();
            WaitForGame();

            SmurfSecondChancePopup Lose()
            {
                Shoot(CellPosition(0, 0));
                Assert.True(PlayerLoop.RunUntil(() => QuameVio.Popups.NewPopupService.Instance.activePopup is SmurfSecondChancePopup, 300), "no second chance offered");
                return (SmurfSecondChancePopup)QuameVio.Popups.NewPopupService.Instance.activePopup;
            }
            string Price(SmurfSecondChancePopup offer) { return ((UnityEngine.UI.Text)Get(offer, "m_buySecondLifeCoinsText")).text; }
            void Click(SmurfSecondChancePopup offer, string button) { ((UnityEngine.UI.Button)Get(offer, button)).onClick.Invoke(); }

            var popup = Lose();
            Assert.Equal("100", Price(popup));
            Click(popup, "m_freebeeButton");
            Assert.True(Player.usedFreebeeSecondChance);
            // The free second chance costs no coins.
            Assert.Equal(250, Player.GetCoins());
            popup = Lose();
            Assert.Equal("100", Price(popup));
            Click(popup, "confirmButton");
            Assert.Equal(150, Player.GetCoins());
            popup = Lose();
            Assert.Equal("100", Price(popup));
            // Passing the booster's unlock level while the offer is open does not change this
            // offer's price of 100.
            Player.highestLevelCompletedIndex = 12;
            Click(popup, "confirmButton");
            Assert.Equal(50, Player.GetCoins());
            popup = Lose();
            // The offer after the unlock costs 200.
            Assert.Equal("200", Price(popup));
            // No heart is taken while the second chances keep the level going.
            Assert.Equal(5, Hearts.heartsRemaining);
        }
    }
}
