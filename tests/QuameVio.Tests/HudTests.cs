using System.Collections.Generic;
using System.Linq;
using FullInspector;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The gameplay scene's HUD: booster buttons, the super meter, the objectives, and the shops they open.</summary>
    public class HudTests : GameplayHudTest
    {
        [Fact]
        public void ABoosterButtonLoadsOneFromTheInventoryOrElseOpensItsShopWhoseConfirmBuysItForCoinsOrWithoutEnoughOpensTheCoinStoreAndTheSuperMeterBuysItsFill()
        {
            BubblePrefab<HorizontalZapBubble>(BubbleType.HorizontalZapBubble);
            BubblePrefab<VerticalZapBubble>(BubbleType.VerticalZapBubble);
            BubblePrefab<ColoredBubble>(BubbleType.RainbowBubble);
            var level = Level(5, "rrbb", "g");
            for (int i = 0; i < 5; i++) level.startingBubbles[i] = blue;
            PlayWithHud(level);
            UpdateRemoteSettings(("BOOSTERPRICE_SUPERFILLINLEVEL", new[] { "value", "60" }));
            var boosters = m_hud.BoosterHud;
            Player.boosterInventory.Add(BoosterType.HorizontalZap, 1);
            SmurfInventory.AddCoins(210, CoinEffector.OTHER);
            Assert.StartsWith("5 ", Text(m_hud.bubbleObjectiveHud, "m_objectiveHud"));

            Click(boosters.horizontalZapButton);
            Assert.Equal((BubbleType.HorizontalZapBubble, 6, 0), (Queue.activeBubble.bubbleType, Queue.bubbleCount, Player.boosterInventory.GetQuantity(BoosterType.HorizontalZap)));
            Click(boosters.horizontalZapButton);
            Assert.Equal((BubbleType.NormalColored, 5, 1), (Queue.activeBubble.bubbleType, Queue.bubbleCount, Player.boosterInventory.GetQuantity(BoosterType.HorizontalZap)));

            Click(boosters.rainbowBubbleButton);
            Assert.IsType<BuyBoosterPopup>(Active);
            Confirm();
            Assert.Equal((BubbleType.RainbowBubble, 110, 0, null), (Queue.activeBubble.bubbleType, Player.GetCoins(), Player.boosterInventory.GetQuantity(BoosterType.RainbowBubble), Active));
            Click(boosters.rainbowBubbleButton);

            Assert.True(PlayerLoop.RunUntil(() => !Queue.isAnimating, 120));
            m_hud.SuperMeter.Click();
            Assert.IsType<BuyBoosterPopup>(Active);
            Confirm();
            Assert.Equal((1f, 50, null), (Shooter.super.fillValue, Player.GetCoins(), Active));
            Shoot(CellPosition(3, 0));
            Assert.True(PlayerLoop.RunUntil(() => Shooter.TurnCount == 2 && Shooter.InputEnabled, 300));
            Assert.Equal(new[] { "rr", "g" }, Rows());
            Assert.StartsWith("3 ", Text(m_hud.bubbleObjectiveHud, "m_objectiveHud"));

            Click(boosters.verticalZapButton);
            Confirm();
            Assert.IsType<CoinStorePopupV2>(Active);
            Assert.Equal((BubbleType.NormalColored, 50, 0), (Queue.activeBubble.bubbleType, Player.GetCoins(), Player.boosterInventory.GetQuantity(BoosterType.VerticalZap)));

        }

        [Fact]
        public void OnARescueLevelTheItemObjectiveShowsTheTrappedCharacterWhoDroppedFliesToItCountsAndWins()
        {
            BubblePrefab<NpcBubble>(BubbleType.NpcBubble);
            BubblePrefab<NpcBubble>(BubbleType.Npccenterbubble);
            var level = Level(5, "rrrrrr");
            level.GameMode = "RescueSmurf";
            level.startingBubbles[0] = red;
            level.bubbles.Add(Bubble(BubbleType.Npccenterbubble, 2, 2, (NpcBubble.centerKey, true)));
            foreach (var (c, r) in new[] { (2, 1), (3, 1), (1, 2), (3, 2), (2, 3), (3, 3) }) level.bubbles.Add(Bubble(BubbleType.NpcBubble, c, r, (NpcBubble.centerKey, false)));
            PlayWithHud(level);
            Assert.Equal(("0 / 1", true, false), (Text(m_hud.itemObjectiveHud, "m_objectiveHud"), MetaTest.Get<Component>(m_hud.itemObjectiveHud, "m_objectiveHud").gameObject.activeSelf,
                MetaTest.Get<Component>(m_hud.bubbleObjectiveHud, "m_objectiveHud").gameObject.activeSelf));
            var center = At(2, 2);
            var over = new List<bool>();
            Shooter.GameOverEvent += over.Add;

            Shoot(CellPosition(6, 0));
            Assert.True(PlayerLoop.RunUntil(() => over.Count > 0, 600));
            Assert.Equal(new[] { true }, over);
            Assert.Equal("1 / 1", Text(m_hud.itemObjectiveHud, "m_objectiveHud"));
            Assert.Equal(m_hud.itemObjectiveHud.GetItemTransform("RainbowChest").position, center.gameObject.transform.position);
        }
    }
}
