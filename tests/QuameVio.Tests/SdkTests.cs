using System;
using QuameVio.Start;
using SELRONEX;
using Servers;
using Sony;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The first scene's persistent objects, built as the start builds them.</summary>
    public class SdkTests : EngineTest
    {
        [Fact]
        public void IamRequestSendsTheTriggerAndDismissesWhenNoMessageShows()
        {
            FirstScene.Build();
            bool? shown = null;
            // The request stays CHECKING after sending its trigger event. With no message to show
            // it ends with false and returns to IDLE.
            IAM.Request("store_open", null, wasShown => shown = wasShown, "test");

            Assert.Equal(IAMState.CHECKING, IAM.InAppMessageStatus);
            Assert.Contains(SwrveComponent.Instance.SDK.Events, e => e.Key == "store_open");
            Assert.True(PlayerLoop.RunUntil(() => shown.HasValue, 8));
            Assert.False(shown.Value);
            Assert.Equal(IAMState.IDLE, IAM.InAppMessageStatus);
        }

        [Fact]
        public void PiiEventsWaitOnTheDeviceUntilTheEventStoreTakesThem()
        {
            FirstScene.Build();
            SELRONEX_PII.TrackSessionStart("player-1");
            // With no event store reachable, the events stay queued in PlayerPrefs.
            PlayerLoop.RunUntil(() => false, 6 * 60);
            Assert.Contains("\"ev\":\"v1\"", PlayerPrefs.GetString("SELRONEX_PII_EVENT_STORE"));

            PlayerLoop.Quit();
            PlayerLoop.Reset();
            using (Servers())
            {
                FirstScene.Build();
                // Once the servers answer, the queue is sent and emptied.
                Assert.True(PlayerLoop.RunUntil(() => PlayerPrefs.GetString("SELRONEX_PII_EVENT_STORE") == string.Empty, 10));
            }
        }

        [Fact]
        public void AdServiceStartsTheAdSdkAndEndsEachLoadThatGetsNoAd()
        {
            FirstScene.Build();
            PlayerLoop.Frame();
            var ads = GameObject.Find("SDK").GetComponent<AdService>();
            Assert.True(ads.IsInitialized);

            // The ad SDK returns no fill, so one frame ends both loads with nothing loaded.
            ads.RequestRewardedVideo(AdLocation.ANYREWARDED);
            ads.RequestInterstitial();
            Assert.True(ads.IsRewardedAdLoading && ads.IsInterstitialLoading);
            PlayerLoop.Frame();
            Assert.False(ads.IsRewardedAdLoading || ads.IsRewardedAdLoaded);
            Assert.False(ads.IsInterstitialLoading || ads.IsInterstitialLoaded);
        }

        /// <summary>The plain payload of a stored PII event, decrypted with the client's key.</summary>
        static string PiiPayload(string entry)
        {
            // The data field is "iv:ciphertext", both in base64. It is decrypted with AES-CBC and
            // the client's private constant key.
            string[] data = System.Text.Json.Nodes.JsonNode.Parse(entry)["data"].ToString().Split(':');
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = System.Text.Encoding.UTF8.GetBytes((string)typeof(SELRONEX_PII).GetField("key", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetRawConstantValue());
            return System.Text.Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(data[1]), Convert.FromBase64String(data[0])));
        }

        [Fact]
        public void ARewardedViewThatTheTimeoutEndsAfterAResumeEndsOnceWhenTheAdClosesLate()
        {
            UseCdnIdentifier();
            using (Servers())
            {
                Launch();
                int ended = 0;
                // A pause and resume starts the timeout that ends the view. The reward and close
                // that arrive afterwards must not call the callback a second time.
                Advertising.PlayRewardedVideo(AdLocation.SECONDCHANCE, "coins", watched => ended++);
                PlayerLoop.Broadcast("OnApplicationPause", true);
                PlayerLoop.Broadcast("OnApplicationPause", false);
                Assert.True(PlayerLoop.RunUntil(() => ended > 0, 6 * 60));
                MoPubManager.OnRewardedVideoReceivedRewardEvent("ad", "coins", 1);
                MoPubManager.OnRewardedVideoClosedEvent("ad");
                Assert.Equal(1, ended);
            }
        }

        [Fact]
        public void SdkStartWaitsForTheAgeGateThenStartsAnalyticsWithTheHashedIdOfAFreshInstallOrTheDeviceIdOfAnUpdate()
        {
            // Without a region the age gate waits, so neither the constants nor the analytics user
            // id load.
            SetRegion(""); // a device without a region
            var console = Console.Out;
            var output = new System.IO.StringWriter();
            Console.SetOut(output);
            FirstScene.Build();
            PlayerLoop.RunUntil(() => false, 10);
            Assert.False(GameConstants.ConstantsLoaded);
            Assert.Null(SwrveComponent.Instance.SDK.UserId);

            // A minor on a fresh install gets the hashed device id.
            CoppaCompliance.SetAge(10);
            bool started = PlayerLoop.RunUntil(() => GameConstants.ConstantsLoaded, 10);
            // Output is restored before asserting, so a failure never leaves the console
            // redirected.
            Console.SetOut(console);
            Assert.True(started);
            Assert.Equal(QuameVio.Lannodex.SmurfsSaveService.GetHashedDeviceId(), SwrveComponent.Instance.SDK.UserId);
            var stored = PlayerPrefs.GetString("SELRONEX_PII_EVENT_STORE").Split("|?", System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, stored.Length); // session start, age
            Assert.All(stored, entry => Assert.DoesNotContain("\"country\"", PiiPayload(entry))); // the PII payloads name no country

            PlayerLoop.Quit();
            PlayerLoop.Reset();
            PlayerPrefs.DeleteAll();
            // A stored earlier version marks an update, which keeps the raw device id.
            PlayerPrefs.SetString("LatestPlayedVersion", "0.9");
            CoppaCompliance.SetAge(30);
            FirstScene.Build();
            Assert.True(PlayerLoop.RunUntil(() => SwrveComponent.Instance.SDK.UserId != null, 10));
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, SwrveComponent.Instance.SDK.UserId);
        }

        [Fact]
        public void LogCategoriesHideTheirSourcesUntilTheFourThreeTwoThreeFourTapShowsThemAllAndAnUnlistedSourceIsShownWithAWarning()
        {
            var console = Console.Out;
            var output = new System.IO.StringWriter();
            Console.SetOut(output);
            try
            {
                FirstScene.Build();
                PlayerLoop.Frame();
                GameObject.Find("SDK").GetComponent<GarriVan>().logLevel = GarriVan.GarriVanLevel.LOG; // a scene logging all levels, its categories off
                Sony.Analytics.Basic_Event("before_the_tap");
                Assert.DoesNotContain("before_the_tap", output.ToString());

                // The tap sequence is four, three, two, three, then four fingers, each held for 20
                // frames, then released.
                foreach (int fingers in new[] { 4, 3, 2, 3, 4 })
                {
                    Input.SetTouches(new Touch[fingers]);
                    PlayerLoop.RunUntil(() => false, 20);
                }
                Input.SetTouches();
                CoppaCompliance.SetAge(20);
                Assert.True(PlayerLoop.RunUntil(() => GameConstants.ConstantsLoaded, 10)); // the SDK start logs the PII client's start from the source "DataCollection"
                Sony.Analytics.Basic_Event("after_the_tap");
                Assert.Contains("after_the_tap", output.ToString());
                // A source missing from the category list is shown with this warning, which names
                // its type.
                Assert.Contains("Unaccounted for type: System.String", output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void DeeplinkGrantsCoinsAndReadsTheRewardsOfAMessage()
        {
            LoadConstants();
            QuameVio.Lannodex.SmurfsSaveService.CreateInstance();
            Deeplinks.Process("grantCoins-250");
            // A non-numeric amount grants nothing, so the total stays 250.
            Deeplinks.Process("grantCoins-many");
            Assert.Equal(250, QuameVio.Lannodex.SmurfInventory.coinCount);

            var rewards = Deeplinks.ParseMessageRewards("{\"coins\":100,\"rainbowBubble\":2,\"npcUnlock\":\"npc_a, npc_b\"}").boosters;
            // The npcUnlock list is split on commas and trimmed. Message unlocks carry quantity 0,
            // unlike the 1 of store items.
            Assert.Equal(new[] { "CoinsSingle 100 ", "RainbowBubble 2 ", "NPCUnlock 0 npc_a", "NPCUnlock 0 npc_b" },
                rewards.ConvertAll(b => b.booster + " " + b.quantity + " " + b.NPCID));
        }

        [Theory]
        [InlineData(10, "1", false)] // kept from a minor while child-locked
        [InlineData(20, "0", false)] // switched off
        [InlineData(20, "1", true)] // waits for Tapjoy, which never connects here
        public void TheOfferwallIsFetchedOnlyForAnAdultWhileSwitchedOnAndIsNeverReadySoItsStoreButtonHides(int age, string enabled, bool waits)
        {
            CoppaCompliance.SetAge(age);
            FirstScene.Build();
            Assert.True(PlayerLoop.RunUntil(() => GameConstants.ConstantsLoaded, 10));
            UpdateRemoteSettings(("OFFERWALL_ENABLED", new[] { "value", enabled })); // before the offerwall reads them, the frame after they load
            PlayerLoop.RunUntil(() => false, 120);

            var offerwall = UnityEngine.Object.FindObjectOfType<TapjoyOfferwallManager>();
            // Only an adult with the offerwall switched on leaves a coroutine waiting for Tapjoy.
            Assert.Equal(waits, MetaTest.Get<System.Collections.Generic.List<Coroutine>>(offerwall, "m_coroutines").Count > 0);
            Assert.False(TapjoyOfferwallManager.IsOfferwallReady());
            var more = MetaTest.Wired<CoinStoreButtonMoreOffers>("MoreOffers", "m_validSceneName", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            more.SetData(new StoreItemData(StoreItemData.DataType.COIN_PACK));
            // The offerwall is never ready, so the More Offers button hides itself.
            Assert.False(more.gameObject.activeSelf);
        }
    }
}
