using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The screens before and after a level: the level info popup with its boosters, the second chance,
    /// the quit warning, the lose screen and the mission tally, through their buttons.</summary>
    public class EndScreenTests : GameplayHudTest
    {
        static BoosterButton Toggle(LevelInfoBoosterHud boosters, string button) { return MetaTest.Get<BoosterButton>(boosters, button); }

        static void Tap(BoosterButton button) { MetaTest.Get<Button>(button, "m_button").onClick.Invoke(); }

        [Fact]
        public void BeforeALevelABoosterToggleUsesOneOwnedOrOpensItsShopWhereCoinsBuyItTurnedOnOrTheCoinStoreOpensNoAdGivesOneAndPlayStartsWithThemOn()
        {
            BubblePrefab<WoodBubble>(BubbleType.Star);
            var level = Level(5, "rrrrrrrrrrr", "bbbbbbbbbb");
            BeforeLevel = () =>
            {
                Player.boosterInventory.Add(BoosterType.StarShower, 1);
                SmurfInventory.AddCoins(150, CoinEffector.OTHER);
            };
            PlayWithHud(level, false);
            var info = (SmurfLevelInfoPopup)Active;
            var video = Object.FindObjectOfType<RewardedVideoAttachment>();
            Assert.NotSame(Get(info, "videoButtonAttachPoint"), video.transform.parent);

            Tap(Toggle(info.boosters, "m_starShowerButton"));
            Tap(Toggle(info.boosters, "m_starShowerButton"));
            Tap(Toggle(info.boosters, "m_starShowerButton"));
            Assert.Equal((true, 1), (info.boosters.starShowerIsOn, Player.boosterInventory.GetQuantity(BoosterType.StarShower)));
            Tap(Toggle(info.boosters, "m_superFillButton"));
            var shop = Assert.IsType<BuyBoosterPopup>(Active);
            Assert.NotSame(shop.attachPoint, video.transform.parent);
            MetaTest.Get<Button>(video, "btnWatch").onClick.Invoke();
            Assert.Equal((0, 150), (Player.boosterInventory.GetQuantity(BoosterType.SuperFill), Player.GetCoins()));
            Confirm();
            Assert.Equal((1, 50), (Player.boosterInventory.GetQuantity(BoosterType.SuperFill), Player.GetCoins()));
            Assert.IsType<PurchaseSuccessPopup>(Active);
            RunFor(1f);
            Assert.True(info.boosters.superFillIsOn);
            Tap(Toggle(info.boosters, "m_moreBubblesButton"));
            Confirm();
            Assert.IsType<CoinStorePopupV2>(Active);
            Assert.Equal((0, 50), (Player.boosterInventory.GetQuantity(BoosterType.MoreBubbles), Player.GetCoins()));

            MetaTest.Get<Button>(info, "confirmButton").onClick.Invoke();
            WaitForGame();
            Assert.Equal((0, 0, 1f, 5), (Player.boosterInventory.GetQuantity(BoosterType.StarShower), Player.boosterInventory.GetQuantity(BoosterType.SuperFill),
                Shooter.super.fillValue, Board.cells.Count(b => b.bubbleType == BubbleType.Star)));
        }

        [Fact]
        public void TheStartTutorialOpensOverTheLevelInfoPopupWhosePlayWaitsForItsTapThenTheFirstTurnsTutorialClosesAtTheFirstShot()
        {
            BeforeLevel = () => Player.highestLevelCompletedIndex = -1;
            PlayWithHud(null, false, 0);
            var info = (SmurfLevelInfoPopup)Active;
            var tutorial = Popup<AnimatorPopup>("FtueAimPopup");
            Assert.True(PlayerLoop.RunUntil(() => tutorial.isOn, 60), "no start tutorial");
            MetaTest.Get<Button>(info, "confirmButton").onClick.Invoke();
            PlayerLoop.RunUntil(() => false, 5);
            Assert.Same(info, Active);
            foreach (var phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                Input.SetTouches(new Touch { phase = phase });
                PlayerLoop.Frame();
            }
            Input.SetTouches();
            Assert.True(PlayerLoop.RunUntil(() => !tutorial.gameObjectActive, 60), "the tutorial did not close");
            MetaTest.Get<Button>(info, "confirmButton").onClick.Invoke();
            WaitForGame();
            var match = Popup<AnimatorPopup>("FtueMatchPopup");
            Assert.True(PlayerLoop.RunUntil(() => match.isOn, 60), "no first turn tutorial");
            Shoot(CellPosition(5, 0));
            Assert.True(PlayerLoop.RunUntil(() => !match.isOn, 60), "the first shot did not close it");
        }

        static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

        [Fact]
        public void QuittingALevelAfterAShotAsksFirstThenCostsAHeartAndTheLoseScreenReplaysItWhileHeartsRemain()
        {
            var level = Level(2, "rr", "bbb");
            level.startingBubbles[0] = level.startingBubbles[1] = yellow;
            PlayWithHud(level);
            Shoot(CellPosition(0, 0));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.TurnCount == 2 && Shooter.InputEnabled, 300));

            m_hud.pauseButton.onClick.Invoke();
            Press("quitButton");
            Assert.IsType<LoseHeartWarningPopup>(Active);
            Press("m_goBackButton");
            Assert.IsType<QuameVio.ExampleProject.PausePopup>(Active);
            Assert.Equal(5, Hearts.heartsRemaining);
            Press("quitButton");
            Press("confirmButton");
            Assert.IsType<SmurfsLosePopup>(Active);
            Assert.Equal(4, Hearts.heartsRemaining);

            Press("confirmButton");
            Assert.True(PlayerLoop.RunUntil(() => !Shooter, 60), "the level was not reloaded");
            Assert.True(BaseGameInitializer.GetLevelConfiguration<bool>("replayLevel"));
        }

        /// <summary>Plays a level with this super type that its one shot loses, declines the second chance and
        /// checks that the lose screen opens.</summary>
        void LoseByDecliningTheSecondChance(string superType)
        {
            var level = Level(1, "rr", "bbb");
            level.startingBubbles[0] = yellow;
            level.SmurfsData.SuperType = superType;
            BeforeLevel = () => Player.usedFreebeeSecondChance = true;
            PlayWithHud(level);
            Shoot(CellPosition(0, 0));
            Assert.True(PlayerLoop.RunUntil(() => Active is SmurfSecondChancePopup, 300));
            Press("closeButton");
            Assert.IsType<SmurfsLosePopup>(Active);
        }

        [Fact]
        public void DecliningTheSecondChanceCostsAHeartAndTheLoseScreenLeavesForTheVillage()
        {
            LoseByDecliningTheSecondChance("Bomb");
            Assert.Equal(4, Hearts.heartsRemaining);
            Press("closeButton");
            Assert.True(PlayerLoop.RunUntil(() => Scene == "Collection", 60));
        }

        [Fact]
        public void ALevelWithoutASuperCharacterStillReachesTheLoseScreen()
        {
            LoseByDecliningTheSecondChance("None");
        }

        [Fact]
        public void AWonLevelsTallyShowsItsBerriesAndScoreAndNextLoadsTheFollowingLevel()
        {
            CdnFolder("IAPSKUs.json", System.IO.File.ReadAllBytes(System.IO.Path.Combine(System.AppContext.BaseDirectory, "cdn", "IAPSKUs.json")));
            var level = Level(3, "rr");
            level.startingBubbles[0] = red;
            PlayWithHud(level);
            Shoot(CellPosition(0, 0));
            Assert.True(PlayerLoop.RunUntil(() => Active is MissionTallyPopup, 600));
            var tally = Active;
            Assert.Equal(("Level 10", "1", "2", "230", true), (MetaTest.Get<Text>(tally, "m_subHeaderText").text, MetaTest.Get<Text>(tally, "m_levelBonusText").text,
                MetaTest.Get<Text>(tally, "m_shotsRemainingBonusText").text, MetaTest.Get<Text>(tally, "m_totalScore").text, MetaTest.Get<GameObject>(tally, "m_regularButtonsParent").activeSelf));
            Press("m_playButton");
            Assert.True(PlayerLoop.RunUntil(() => !Shooter, 60), "the next level was not loaded");
            Assert.Equal(10, BaseGameInitializer.GetLevelConfiguration<int>(BaseGameInitializer.levelIndexKey));
        }
    }
}
