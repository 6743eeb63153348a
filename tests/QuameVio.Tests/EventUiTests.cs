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
        /// <summary>
        /// The streak event runs 48 hours from one hour ago, so the HUD and popup both show about
        /// 47 hours left.
        /// </summary>
        [Fact]
        public void TheStreakHudShowsTheCurrentEventsTimeLeftInHoursAndOpensItsPopupFirstWithKingBrainyThenOnAClick()
        {
            UseCdnIdentifier();
            CdnFolder("StreakEventsDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[{\"id\":\"on\",\"minVersion\":\"1.0.0\",\"requiredLevel\":1,\"startDate\":\""
                + DateTime.UtcNow.AddHours(-1).ToString("o") + "\",\"hourDuration\":48,\"streakLoseType\":1,\"firstStreakReward\":{\"booster\":\"StarShower\",\"quantity\":1},"
                + "\"secondStreakReward\":{\"booster\":\"SuperFill\",\"quantity\":1},\"thirdStreakReward\":{\"booster\":\"CoinsSingle\",\"quantity\":100}}]}]"));
            using (Servers())
            {
                Launch();
                // The player is put past the events' requiredLevel of 1 before the downloads run.
                Player.highestLevelCompletedIndex = 9;
                RunDownloads();
                SceneManager.LoadScene("Collection");
                PlayerLoop.Frame();

                var streakHud = Wired<StreakEventHUD>("StreakEventHud");
                // The HUD stays hidden until the FSM's InitializeStreakEventHUD state has run.
                Assert.False(streakHud.gameObject.activeSelf);
                var fsm = CollectionFsm("m_hud", VillageTests.Hud(Placemat(), "m_streakEventHud", streakHud, "m_iconDatabase", Resources.Load<IconDatabase>("IconDatabase")));
                Enter(fsm, new InitializeStreakEventHUD());
                Assert.True(streakHud.gameObject.activeSelf);
                var firstTime = new StreakEventFirstTimeAction();
                Enter(fsm, firstTime);
                var popup = NewPopupService.Instance.GetPopup<StreakEventPopupView>("StreakEventPopup");
                Assert.True(popup.isOn);
                Assert.NotNull(Get<Transform>(popup, "m_kingBrainyParent").GetComponentInChildren<Spine.Unity.SkeletonGraphic>().AnimationState);
                // The condition is never true, so this runs exactly 3 frames and lets the timers
                // tick.
                PlayerLoop.RunUntil(() => false, 3);
                // 48 h minus the hour already gone gives 47:00:00; the seconds spent since then
                // can take it down to 46:59:xx.
                Assert.Matches(@"^4[67]:\d\d:\d\d$", Get<Text>(streakHud, "m_timerText").text);
                // The HUD and the popup must show the same countdown text.
                Assert.Equal(Get<Text>(streakHud, "m_timerText").text, Get<Text>(popup, "m_timerText").text);
                Get<Button>(popup, "closeButton").onClick.Invoke();
                // Closing the first-time popup is what finishes the first-time action.
                Assert.True(firstTime.Finished);
                // Five frames let the close transition end before the object is deactivated.
                PlayerLoop.RunUntil(() => false, 5);
                Assert.False(popup.gameObject.activeSelf);

                Get<Button>(streakHud, "m_hudButton").onClick.Invoke();
                Assert.True(popup.isOn);

                // Initialising with no event hides the HUD again.
                streakHud.Init(null);
                Assert.False(streakHud.gameObject.activeSelf);
            }
        }

        [Fact]
        public void TheMinimapEventHudCountsDownTheCurrentEventShowsItsIntroOnceThenWarnsThatTimeRunsOut()
        {
            UseCdnIdentifier();
            var now = DateTime.UtcNow;
            // The event runs from one hour ago to two hours ahead and lists one level file,
            // "mm_a.bytes", which is served alongside the database.
            CdnFolder("MinimapEventDatabase.json", Encryption.Encrypt("[{\"name\":\"CONTROL\",\"minimapEvents\":[{\"ID\":\"current\",\"minVersion\":\"1.0.0\",\"requiredLevel\":1,"
                + "\"startDateTime\":\"" + now.AddHours(-1).ToString("o") + "\",\"endDateTime\":\"" + now.AddHours(2).ToString("o") + "\",\"levelsFileList\":[\"mm_a.bytes\"],"
                + "\"rewardPool\":[\"npc_painter\"],\"hoursBeforeComingSoon\":0}]}]"), "mm_a.bytes", "a");
            using (Servers())
            {
                Launch();
                Player.highestLevelCompletedIndex = 9;
                RunDownloads();
                // Each entry loads the Collection scene again and wires up a new HUD.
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
                // The end is 2 h away when the data is built, so the timer reads 02:00:0x or
                // 01:59:xx, depending on the seconds already gone.
                Assert.Matches(@"^(01:59:\d\d|02:00:0\d)$", Get<Text>(hud, "m_timerText").text);
                Get<Button>(intro, "closeButton").onClick.Invoke();
                Assert.False(intro.isOn);

                // On the second entry the intro is not shown again, and the time-running-out
                // warning opens in its place.
                enterCollection();
                Assert.False(intro.isOn);
                Assert.True(NewPopupService.Instance.GetPopup<LannodexMinimapEventTimeRunningOutPopup>("LannodexMinimapEventTimeRunningOutPopup").isOn);
            }
        }

        [Fact]
        public void TheUnlimitedHeartsEventOpensItsPopupOnceWithItsMessageAndTimeLeftAndItsOkClosesIt()
        {
            UseCdnIdentifier();
            // The event started an hour ago and lasts 3 hours, which leaves 2 hours.
            CdnFolder("UnlimitedHeartsEventDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[{\"id\":\"now\",\"startDate\":\""
                + DateTime.UtcNow.AddHours(-1).ToString("o") + "\",\"hourDuration\":3,\"messageLocalizationId\":\"Loading_text\"}]}]"));
            using (Servers())
            {
                Launch();
                RunDownloads();
                SceneManager.LoadScene("Collection");
                PlayerLoop.Frame();
                var fsm = CollectionFsm("m_heartService", new GameObject("HeartService").AddComponent<QuameVio.ExampleProject.HeartService>());
                var firstTime = new UnlimitedHeartsEventFirstTimeAction();
                Enter(fsm, firstTime);
                var popup = NewPopupService.Instance.GetPopup<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
                Assert.True(popup.isOn);
                PlayerLoop.RunUntil(() => false, 3);
                // The localization id "Loading_text" must resolve to "Loading...".
                Assert.Equal("Loading...", Get<QuameVio.Frameworks.Localization.UITextLocalizer>(popup, "m_descTextLocalizer").text.text);
                Assert.Matches(@"^(01:59:\d\d|02:00:00)$", Get<Text>(popup, "m_timerText").text);
                Get<Button>(popup, "confirmButton").onClick.Invoke();
                Assert.True(firstTime.Finished);
                PlayerLoop.RunUntil(() => false, 5);
                Assert.False(popup.gameObject.activeSelf);

                // The event was seen once already, so a new first-time action finishes at once and
                // opens nothing.
                var again = new UnlimitedHeartsEventFirstTimeAction();
                Enter(fsm, again);
                Assert.True(again.Finished);
                Assert.False(popup.isOn);
            }
        }

        [Fact]
        public void PayingToWinASeasonalEventCostsLessTheFurtherItGotAndNeedsTheCoins()
        {
            UseCdnIdentifier();
            var now = DateTime.UtcNow;
            // The mission needs an amount of 10 and the base pay-to-win cost is 200.
            CdnFolder("SeasonalEventDatabase.json", Encryption.Encrypt("{\"cohorts\":[{\"name\":\"CONTROL\",\"seasonalEvents\":[{\"ID\":\"season\",\"missionType\":0,"
                + "\"requiredLevel\":1,\"amount\":10,\"basePayToWinCost\":200,\"startDateTime\":\"" + now.AddHours(-1).ToString("o") + "\",\"endDateTime\":\""
                + now.AddHours(24).ToString("o") + "\",\"filesToDownload\":[]}]}]}"));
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

                var payToWin = NewPopupService.Instance.GetPopup<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup");
                var hud = Wired<SeasonalEventHUD>("SeasonalEventHud", "m_progressMeter", Wired<ImageFillMeter>("Meter"), "m_timerTextGrade", Wired<GradientColor>("Grade"));
                PlayerLoop.Frame(); // its Start shows it
                Assert.True(Get<Transform>(hud, "m_visualElements").gameObject.activeSelf);
                // A progress of 4 out of an amount of 10 fills the meter to 0.4.
                Assert.Equal(0.4f, Get<ImageFillMeter>(hud, "m_progressMeter").fillAmount, 3);

                SmurfInventory.AddCoins(150, CoinEffector.OTHER);
                hud.PopPayToWinPopup();
                Assert.True(payToWin.isOn);
                // At 4 of 10 the price is 160, below the base of 200.
                Assert.Equal("160", Get<Text>(payToWin, "m_buttonAmountText").text);
                PlayerLoop.RunUntil(() => false, 3);
                Get<Button>(payToWin, "m_PayToWinButton").onClick.Invoke();
                // 150 coins are short of 160, so nothing is charged, progress stays 4 and the
                // no-coins event is reported.
                Assert.Equal(150, Player.GetCoins());
                Assert.Equal(4, SeasonalEventManager.GetCurrentSeasonalEventState().progress);
                Assert.Contains(SwrveComponent.Instance.SDK.Events, e => e.Key == "iam.shop.noCoinsPopup");

                SmurfInventory.AddCoins(10, CoinEffector.OTHER);
                Get<Button>(payToWin, "m_PayToWinButton").onClick.Invoke();
                // With 160 coins the price is met exactly, which leaves 0 coins and completes the
                // mission at 10.
                Assert.Equal(0, Player.GetCoins());
                var paid = SeasonalEventManager.GetCurrentSeasonalEventState();
                Assert.Equal((10, true), (paid.progress, paid.paidToWin));
                Assert.False(payToWin.isOn);
            }
        }
    }
}
