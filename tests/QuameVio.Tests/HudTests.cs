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
    public class HudTests : GameplayTest
    {
        LannodexGameplayHud m_hud;

        static string Json(SmurfsLevelData level)
        {
            return SerializationHelpers.SerializeToContent<SmurfsLevelData, JsonNetSerializer>(level);
        }

        static SmurfsPlayerData Player { get { return SmurfsSaveService.Instance.playerData; } }

        /// <summary>The HUD as the gameplay scene's prefab holds it: booster buttons, super meter, boss HUD, objectives.</summary>
        LannodexGameplayHud Hud()
        {
            BoosterButton Button(string name) { return MetaTest.Wired<BoosterButton>(name); }
            var boosters = MetaTest.Wired<InGameBoosterHud>("Boosters", "m_rainbowBubbleButton", Button("Rainbow"), "m_verticalZapButton", Button("VerticalZap"),
                "m_horizontalZapButton", Button("HorizontalZap"), "m_colorClearButton", Button("ColorClear"), "m_boosterDatabase", Boosters);
            return MetaTest.Wired<LannodexGameplayHud>("Hud", "m_superMeter", MetaTest.Wired<Lannodex.SuperMeterHud>("SuperMeter", "m_fillMeter", MetaTest.Wired<ImageFillMeter>("Fill")),
                "m_inGameBoosterHud", boosters, "m_bossHud", MetaTest.Wired<BossHud>("Boss"), "m_boosterDatabase", Boosters, "m_iconDatabase", ScriptableObject.CreateInstance<IconDatabase>(),
                "m_itemObjectiveHud", MetaTest.Wired<GameplayItemObjectiveHud>("Items", "m_objectiveHud", MetaTest.Wired<SingleItemObjectiveHud>("Item")),
                "m_bubbleObjectiveHud", MetaTest.Wired<GameplayBubbleObjectiveHud>("Bubbles", "m_objectiveHud", MetaTest.Wired<SingleBubbleObjectiveHud>("Bubble")));
        }

        /// <summary>Plays the level (saved as level 10's file) in the gameplay scene with its HUD, the shops' popups in Resources.</summary>
        SmurfsActualGame PlayWithHud(SmurfsLevelData level, params string[] resources)
        {
            string[] popups = { "BuyBoosterPopup", "QuameVio.Lannodex.BuyBoosterPopup", "CoinStoreV2Popup", "QuameVio.Lannodex.CoinStorePopupV2" };
            var files = new List<string> { SuperAnimation, StubAnimation, "LannodexLevelData/level_10.txt", Json(level), "PopupSettings.json",
                "{\"m_popupConfigs\":[" + string.Join(",", popups.Where((p, i) => i % 2 == 0).Select(key => "{\"Key\":\"" + key + "\",\"ResourcePath\":\"Popups/" + key + "\"}")) + "]}" };
            for (int i = 0; i < popups.Length; i += 2)
                files.AddRange(new[] { "Popups/" + popups[i] + ".json", "{\"active\":false,\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"" + popups[i + 1] + "\"}]}" });
            GameResources(files.Concat(resources).ToArray());
            Launched();
            Assert.True(PlayerLoop.RunUntil(() => PurchaseService.Instance.PurchaseEnabled(), 20), "billing did not start");
            var popupService = NewPopupService.Instance;
            MetaTest.Wire(popupService.GetPopup<BuyBoosterPopup>("BuyBoosterPopup"), "m_boosterDatabase", Boosters, "m_iconDatabase", ScriptableObject.CreateInstance<IconDatabase>());
            var store = popupService.GetPopup<CoinStorePopupV2>("CoinStoreV2Popup");
            MetaTest.Wire(store, "m_shortView", MetaTest.Wired<CoinStorePopupShortView>("Short", "m_owner", store), "m_longView", MetaTest.Wired<CoinStorePopupLongView>("Long", "m_owner", store));
            Boosters.boosters = new[] { BoosterType.RainbowBubble, BoosterType.VerticalZap, BoosterType.HorizontalZap, BoosterType.ColorClear, BoosterType.SuperFillInLevel }
                .Select(b => new BoosterData { boosterType = b, levelNumberCompletedToUnlock = 1 }).ToArray();
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, true);
            Player.highestLevelCompletedIndex = 12;
            MetaTest.Wired<RewardedVideoAttachment>("RewardedVideo");
            new GameObject("Canvas").transform.SetParent(new GameObject("PopupCamera").transform, false);
            Walls();
            var scene = GameplayScene();
            Set(scene, "m_hud", m_hud = Hud());
            m_hud.itemObjectiveHud.GetItemTransform(null).position = new Vector3(2f, 3f, 0f);
            return WaitForGame();
        }

        /// <summary>Clicks the button once the queue is still, as a player can.</summary>
        void Click(BoosterButton button)
        {
            Assert.True(PlayerLoop.RunUntil(() => !Queue.isAnimating, 120));
            ((Button)MetaTest.Get<Button>(button, "m_button")).onClick.Invoke();
        }

        static IPopup Active { get { return NewPopupService.Instance.activePopup; } }

        static string Text(Component hud, string part)
        {
            return MetaTest.Get<Text>(MetaTest.Get<Component>(hud, part), "m_objectiveText").text;
        }

        void Confirm()
        {
            ((Button)Get(Active, "confirmButton")).onClick.Invoke();
        }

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
            const string art = "{\"components\":[{\"$type\":\"UnityEngine.SpriteRenderer\"}]}";
            var level = Level(5, "rrrrrr");
            level.GameMode = "RescueSmurf";
            level.startingBubbles[0] = red;
            level.bubbles.Add(Bubble(BubbleType.Npccenterbubble, 2, 2, (NpcBubble.centerKey, true)));
            foreach (var (c, r) in new[] { (2, 1), (3, 1), (1, 2), (3, 2), (2, 3), (3, 3) }) level.bubbles.Add(Bubble(BubbleType.NpcBubble, c, r, (NpcBubble.centerKey, false)));
            PlayWithHud(level, "TrappedSmurfBubbleArt.json", art, "RainbowChestBubbleArt.json", art, "TrappedSmurfetteBubbleArt.json", art, "TrappedLilySmurfBubbleArt.json", art);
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
