using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The timed events' HUD in the Collection scene, over a launched program and the stand-in servers.</summary>
    public class EventUiTests : MetaTest
    {
        [Fact]
        public void TheStreakHudShowsTheCurrentEventsTimeLeftInHoursAndPassesOnItsClicks()
        {
            UseCdnIdentifier();
            CdnFolder("StreakEventsDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[{\"id\":\"on\",\"minVersion\":\"1.0.0\",\"requiredLevel\":1,\"startDate\":\""
                + DateTime.UtcNow.AddHours(-1).ToString("o") + "\",\"hourDuration\":48,\"streakLoseType\":1,\"firstStreakReward\":{\"booster\":\"StarShower\",\"quantity\":1},"
                + "\"secondStreakReward\":{\"booster\":\"SuperFill\",\"quantity\":1},\"thirdStreakReward\":{\"booster\":\"CoinsSingle\",\"quantity\":100}}]}]"));
            using (Servers())
            {
                Launch();
                Player.highestLevelCompletedIndex = 9;
                RunDownloads();
                SceneManager.LoadScene("Collection");
                PlayerLoop.Frame();

                var hud = Wired<StreakEventHUD>("StreakEventHud");
                Assert.False(hud.gameObject.activeSelf);
                int clicks = 0;
                hud.ClickEvent += () => clicks++;
                hud.Init(StreakEventsManager.GetActiveEvent()); // as the HUD manager and the FSM's InitializeStreakEventHUD do
                Assert.True(hud.gameObject.activeSelf);
                PlayerLoop.RunUntil(() => false, 3);
                Assert.Matches(@"^4[67]:\d\d:\d\d$", Get<Text>(hud, "m_timerText").text);
                Get<Button>(hud, "m_hudButton").onClick.Invoke();
                Assert.Equal(1, clicks);

                hud.Init(null);
                Assert.False(hud.gameObject.activeSelf);
            }
        }

        [Fact]
        public void TheMinimapEventHudCountsDownTheCurrentEventShowsItsIntroOnceThenWarnsThatTimeRunsOut()
        {
            UseCdnIdentifier();
            var now = DateTime.UtcNow;
            CdnFolder("MinimapEventDatabase.json", Encryption.Encrypt("[{\"name\":\"CONTROL\",\"minimapEvents\":[{\"ID\":\"current\",\"minVersion\":\"1.0.0\",\"requiredLevel\":1,"
                + "\"startDateTime\":\"" + now.AddHours(-1).ToString("o") + "\",\"endDateTime\":\"" + now.AddHours(2).ToString("o") + "\",\"levelsFileList\":[\"mm_a.bytes\"],"
                + "\"rewardPool\":[\"npc_painter\"],\"hoursBeforeComingSoon\":0}]}]"), "mm_a.bytes", "a");
            GameResources("PopupSettings.json", "{\"m_popupConfigs\":[{\"Key\":\"LannodexMinimapEventFTUEPopup\",\"ResourcePath\":\"Popups/Intro\"},"
                    + "{\"Key\":\"LannodexMinimapEventTimeRunningOutPopup\",\"ResourcePath\":\"Popups/Hurry\"}]}",
                "Popups/Intro.json", "{\"active\":false,\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"QuameVio.Lannodex.LannodexMinimapEventFTUEPopup\"}]}",
                "Popups/Hurry.json", "{\"active\":false,\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"QuameVio.Lannodex.LannodexMinimapEventTimeRunningOutPopup\","
                    + "\"m_playButton\":\"Popups/Play\"}]}", "Popups/Play.json", "{\"components\":[{\"$type\":\"UnityEngine.UI.Button\"}]}");
            using (Servers())
            {
                Launch();
                Player.highestLevelCompletedIndex = 9;
                RunDownloads();
                Func<LannodexMinimapEventHUD> enterCollection = () =>
                {
                    SceneManager.LoadScene("Collection");
                    PlayerLoop.Frame();
                    return Wired<LannodexMinimapEventHUD>("MinimapEventHud", "m_progressMeter", Wired<ImageFillMeter>("Meter"), "m_timerTextGrade", Wired<GradientColor>("Grade"),
                        "m_completeText", new GameObject("Done").AddComponent<Text>().gameObject);
                };
                var hud = enterCollection();
                var intro = NewPopupService.Instance.GetPopup<LannodexMinimapEventFTUEPopup>("LannodexMinimapEventFTUEPopup");
                Assert.True(intro.isOn);
                Assert.True(Get<Transform>(hud, "m_visualElements").gameObject.activeSelf);
                PlayerLoop.RunUntil(() => false, 3);
                Assert.Matches(@"^(01:59:\d\d|02:00:0\d)$", Get<Text>(hud, "m_timerText").text);
                intro.DispatchCloseEvent(); // as its close button does
                Assert.False(intro.isOn);

                enterCollection();
                Assert.False(intro.isOn);
                Assert.True(NewPopupService.Instance.GetPopup<LannodexMinimapEventTimeRunningOutPopup>("LannodexMinimapEventTimeRunningOutPopup").isOn);
            }
        }

        [Fact]
        public void PayingToWinASeasonalEventCostsLessTheFurtherItGotAndNeedsTheCoins()
        {
            UseCdnIdentifier();
            var now = DateTime.UtcNow;
            CdnFolder("SeasonalEventDatabase.json", Encryption.Encrypt("{\"cohorts\":[{\"name\":\"CONTROL\",\"seasonalEvents\":[{\"ID\":\"season\",\"missionType\":0,"
                + "\"requiredLevel\":1,\"amount\":10,\"basePayToWinCost\":200,\"startDateTime\":\"" + now.AddHours(-1).ToString("o") + "\",\"endDateTime\":\""
                + now.AddHours(24).ToString("o") + "\",\"filesToDownload\":[]}]}]}"));
            GameResources("PopupSettings.json", "{\"m_popupConfigs\":[{\"Key\":\"SeasonalEventPayToWinPopup\",\"ResourcePath\":\"Popups/PayToWin\"}]}",
                "Popups/PayToWin.json", "{\"active\":false,\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"SeasonalEventPayToWinPopup\"}]}");
            using (Servers())
            {
                Launch();
                Player.highestLevelCompletedIndex = 9;
                RunDownloads();
                SeasonalEventManager.Init();
                var state = SeasonalEventManager.GetCurrentSeasonalEventState();
                state.progress = 4;
                state.playerHasSeen = true;
                SeasonalEventManager.SetNewSeasonalEventData(state);

                var payToWin = Wire(NewPopupService.Instance.GetPopup<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup"), "m_progressMeter", Wired<ImageFillMeter>("Meter"),
                    "m_iconDatabase", ScriptableObject.CreateInstance<IconDatabase>()); // as its prefab holds it
                var hud = Wired<SeasonalEventHUD>("SeasonalEventHud", "m_progressMeter", Wired<ImageFillMeter>("Meter"), "m_timerTextGrade", Wired<GradientColor>("Grade"));
                PlayerLoop.Frame(); // its Start shows it
                Assert.True(Get<Transform>(hud, "m_visualElements").gameObject.activeSelf);
                Assert.Equal(0.4f, Get<ImageFillMeter>(hud, "m_progressMeter").fillAmount, 3);

                SmurfInventory.AddCoins(150, CoinEffector.OTHER);
                hud.PopPayToWinPopup();
                Assert.True(payToWin.isOn);
                Assert.Equal("160", Get<Text>(payToWin, "m_buttonAmountText").text);
                PlayerLoop.RunUntil(() => false, 3);
                Get<Button>(payToWin, "m_PayToWinButton").onClick.Invoke();
                Assert.Equal(150, Player.GetCoins());
                Assert.Equal(4, SeasonalEventManager.GetCurrentSeasonalEventState().progress);
                Assert.Contains(SwrveComponent.Instance.SDK.Events, e => e.Key == "iam.shop.noCoinsPopup");

                SmurfInventory.AddCoins(10, CoinEffector.OTHER);
                Get<Button>(payToWin, "m_PayToWinButton").onClick.Invoke();
                Assert.Equal(0, Player.GetCoins());
                var paid = SeasonalEventManager.GetCurrentSeasonalEventState();
                Assert.Equal((10, true), (paid.progress, paid.paidToWin));
                Assert.False(payToWin.isOn);
            }
        }
    }
}
