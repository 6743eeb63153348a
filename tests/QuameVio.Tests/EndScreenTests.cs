using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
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
    }
}
