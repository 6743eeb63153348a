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
    /// <summary>The gameplay scene with its HUD and the popups the game opens from it, as the game ships them.</summary>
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

        protected static T Popup<T>(string key) where T : Component, IPopup { return NewPopupService.Instance.GetPopup<T>(key); }

        /// <summary>What the player holds as the level starts, set once the program has launched.</summary>
        protected Action BeforeLevel;

        /// <summary>Plays the level (saved as level 10's file; without one, the shipped level of the index) in the gameplay
        /// scene with its HUD, from its level info popup unless it is a replay.</summary>
        protected SmurfsActualGame PlayWithHud(SmurfsLevelData level, bool replay = true, int levelIndex = 9)
        {
            ResourcesFolder(level == null ? new string[0] : new[] { "LannodexLevelData/level_10.txt", Json(level) });
            Launched();
            Assert.True(PlayerLoop.RunUntil(() => PurchaseService.Instance.PurchaseEnabled(), 20), "billing did not start");
            var icons = ScriptableObject.CreateInstance<IconDatabase>();
            BaseGameInitializer.SetLevelConfiguration(BaseGameInitializer.levelIndexKey, levelIndex);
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
