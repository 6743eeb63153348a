using System;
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

namespace QuameVio.Tests
{
    /// <summary>The gameplay scene with its HUD and the popups the game opens from it, each popup in Resources as a
    /// prefab of its class, its parts wired as the prefab holds them.</summary>
    public abstract class GameplayHudTest : GameplayTest
    {
        protected LannodexGameplayHud m_hud;

        static string Json(SmurfsLevelData level)
        {
            return SerializationHelpers.SerializeToContent<SmurfsLevelData, JsonNetSerializer>(level);
        }

        protected static SmurfsPlayerData Player { get { return SmurfsSaveService.Instance.playerData; } }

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

        /// <summary>The popups the gameplay scene opens (key, class).</summary>
        static readonly string[] s_popups = { "BuyBoosterPopup", "QuameVio.Lannodex.BuyBoosterPopup", "CoinStoreV2Popup", "QuameVio.Lannodex.CoinStorePopupV2",
            "PurchaseSuccessPopup", "QuameVio.Lannodex.PurchaseSuccessPopup", "LevelInfoPopup", "QuameVio.Lannodex.SmurfLevelInfoPopup", "SmurfsLosePopup", "QuameVio.Lannodex.SmurfsLosePopup",
            "LoseHeartWarningPopup", "QuameVio.Lannodex.LoseHeartWarningPopup", "MissionTallyPopup", "MissionTallyPopup", "SecondChancePopup", "QuameVio.Lannodex.SmurfSecondChancePopup",
            "PausePopup", "QuameVio.ExampleProject.PausePopup" };

        protected static T Popup<T>(string key) where T : Component, IPopup { return NewPopupService.Instance.GetPopup<T>(key); }

        /// <summary>The pre-level and lose popups' booster toggles.</summary>
        LevelInfoBoosterHud LevelBoosters(string name)
        {
            return MetaTest.Wired<LevelInfoBoosterHud>(name, "m_boosterDatabase", Boosters, "m_starShowerButton", MetaTest.Wired<BoosterButton>("StarShower"),
                "m_superFillButton", MetaTest.Wired<BoosterButton>("SuperFill"), "m_moreBubblesButton", MetaTest.Wired<BoosterButton>("MoreBubbles"));
        }

        /// <summary>Plays the level (saved as level 10's file) in the gameplay scene with its HUD, from its level info popup
        /// unless it is a replay, the popups in Resources.</summary>
        /// <summary>What the player holds as the level starts, set once the program has launched.</summary>
        protected Action BeforeLevel;

        protected SmurfsActualGame PlayWithHud(SmurfsLevelData level, params string[] resources)
        {
            return PlayWithHud(level, true, resources);
        }

        protected SmurfsActualGame PlayWithHud(SmurfsLevelData level, bool replay, params string[] resources)
        {
            var files = new List<string> { SuperAnimation, StubAnimation, "LannodexLevelData/level_10.txt", Json(level), "PopupSettings.json",
                "{\"m_popupConfigs\":[" + string.Join(",", s_popups.Where((p, i) => i % 2 == 0).Select(key => "{\"Key\":\"" + key + "\",\"ResourcePath\":\"Popups/" + key + "\"}")) + "]}" };
            for (int i = 0; i < s_popups.Length; i += 2)
                files.AddRange(new[] { "Popups/" + s_popups[i] + ".json", "{\"active\":false,\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"" + s_popups[i + 1] + "\"}]}" });
            GameResources(files.Concat(resources).ToArray());
            Launched();
            Assert.True(PlayerLoop.RunUntil(() => PurchaseService.Instance.PurchaseEnabled(), 20), "billing did not start");
            var icons = ScriptableObject.CreateInstance<IconDatabase>();
            MetaTest.Wire(Popup<BuyBoosterPopup>("BuyBoosterPopup"), "m_boosterDatabase", Boosters, "m_iconDatabase", icons);
            var store = Popup<CoinStorePopupV2>("CoinStoreV2Popup");
            MetaTest.Wire(store, "m_shortView", MetaTest.Wired<CoinStorePopupShortView>("Short", "m_owner", store), "m_longView", MetaTest.Wired<CoinStorePopupLongView>("Long", "m_owner", store));
            MetaTest.Wire(Popup<PurchaseSuccessPopup>("PurchaseSuccessPopup"));
            MetaTest.Wire(Popup<SmurfLevelInfoPopup>("LevelInfoPopup"), "m_boosterHud", LevelBoosters("InfoBoosters"), "m_boosterDatabase", Boosters, "m_iconDatabase", icons,
                "m_rewardTooltipButton", MetaTest.Wired<RewardChestTooltipButton>("ChestTooltip", "m_tooltipInstance", MetaTest.Wired<RewardChestTooltip>("Tooltip")));
            MetaTest.Wire(Popup<SmurfsLosePopup>("SmurfsLosePopup"), "m_boosterHud", LevelBoosters("LoseBoosters"), "m_boosterDatabase", Boosters, "m_iconDatabase", icons,
                "m_heartCounter", MetaTest.Wired<QuameVio.ExampleProject.HeartCounter>("Hearts"));
            MetaTest.Wire(Popup<LoseHeartWarningPopup>("LoseHeartWarningPopup"));
            MetaTest.Wire(Popup<MissionTallyPopup>("MissionTallyPopup"), "m_iconDatabase", icons, "m_totalBonusText", MetaTest.Wired<CountUpText>("Total"));
            MetaTest.Wire(Popup<SmurfSecondChancePopup>("SecondChancePopup"));
            MetaTest.Wire(Popup<QuameVio.ExampleProject.PausePopup>("PausePopup"));
            Boosters.boosters = new[] { BoosterType.RainbowBubble, BoosterType.VerticalZap, BoosterType.HorizontalZap, BoosterType.ColorClear, BoosterType.SuperFillInLevel,
                BoosterType.StarShower, BoosterType.SuperFill, BoosterType.MoreBubbles }.Select(b => new BoosterData { boosterType = b, levelNumberCompletedToUnlock = 1 }).ToArray();
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, 9);
            BaseGameInitializer.SetLevelConfiguration(SmurfGameInitializer.isReplayKey, replay);
            Player.highestLevelCompletedIndex = 12;
            BeforeLevel?.Invoke();
            MetaTest.Wired<RewardedVideoAttachment>("RewardedVideo");
            new GameObject("Canvas").transform.SetParent(new GameObject("PopupCamera").transform, false);
            Walls();
            var scene = GameplayScene();
            Set(Get(scene, "gamePrefab"), "m_iconDatabase", icons);
            Set(Get(scene, "gamePrefab"), "m_locationDatabase", Resources.Load<Lannodex.Collection.CollectionLocationDatabase>("CollectionLocationDatabase"));
            Set(scene, "m_hud", m_hud = Hud());
            m_hud.itemObjectiveHud.GetItemTransform(null).position = new Vector3(2f, 3f, 0f);
            if (!replay)
            {
                Assert.True(PlayerLoop.RunUntil(() => Active is SmurfLevelInfoPopup, 60), "no level info popup");
                return UnityEngine.Object.FindObjectOfType<SmurfsActualGame>();
            }
            return WaitForGame();
        }

        /// <summary>Clicks a button of the active popup, as the player does.</summary>
        protected static void Press(string button)
        {
            ((Button)Get(Active, button)).onClick.Invoke();
        }

        /// <summary>Clicks the button once the queue is still, as a player can.</summary>
        protected void Click(BoosterButton button)
        {
            Assert.True(PlayerLoop.RunUntil(() => !Queue.isAnimating, 120));
            ((Button)MetaTest.Get<Button>(button, "m_button")).onClick.Invoke();
        }

        protected static IPopup Active { get { return NewPopupService.Instance.activePopup; } }

        protected static string Text(Component hud, string part)
        {
            return MetaTest.Get<Text>(MetaTest.Get<Component>(hud, part), "m_objectiveText").text;
        }

        protected void Confirm()
        {
            ((Button)Get(Active, "confirmButton")).onClick.Invoke();
        }

    }
}
