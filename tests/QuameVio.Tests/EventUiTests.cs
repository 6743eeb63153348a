using System;
using QuameVio.Lannodex;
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
    }
}
