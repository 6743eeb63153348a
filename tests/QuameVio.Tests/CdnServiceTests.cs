using System;
using System.Collections.Generic;
using System.IO;
using QuameVio.Lannodex;
using QuameVio.ServerService;
using Servers;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The services that ServiceInitializer hands the download manager, each reading its CDN file.</summary>
    public class CdnServiceTests : EngineTest
    {
        public CdnServiceTests()
        {
            UseCdnIdentifier();
        }

        [Fact]
        public void UnlimitedHeartsScheduleTakesTheCohortsEventWhoseUtcWindowHoldsNow()
        {
            var now = DateTime.UtcNow;
            // Builds one event that starts startHours from now and lasts hours. So ("ended", -4,
            // 3) closed an hour ago, ("now", -1, 3) and ("b-now", -1, 2) hold now, and ("coming",
            // 1, 3) has not begun.
            Func<string, double, int, string> ev = (id, startHours, hours) =>
                "{\"id\":\"" + id + "\",\"startDate\":\"" + now.AddHours(startHours).ToString("o") + "\",\"hourDuration\":" + hours + ",\"messageLocalizationId\":\"m\"}";
            // The CDN copy is read through Encryption, so the test file is stored encrypted.
            CdnFolder("UnlimitedHeartsEventDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[" + ev("ended", -4, 3) + "," + ev("now", -1, 3) + "]},"
                + "{\"cohort\":\"B\",\"events\":[" + ev("coming", 1, 3) + "," + ev("b-now", -1, 2) + "]}]"));
            using (Servers())
            {
                LoadConstants();
                DownloadManager.CreateInstance();
                UnlimitedHeartsEventManager.CreateInstance(DownloadManager.Instance);
                // Before the downloads run there is no table, so there is no event.
                Assert.Null(UnlimitedHeartsEventManager.GetCurrentEvent());
                RunDownloads();

                Assert.Equal("now", UnlimitedHeartsEventManager.GetCurrentEvent().id);
                UpdateRemoteSettings(("UNLIMITED_HEARTS_EVENT_GROUP", new[] { "value", "B" }));
                Assert.Equal("b-now", UnlimitedHeartsEventManager.GetCurrentEvent().id);
                // A cohort with no entry gets no event rather than the CONTROL one.
                UpdateRemoteSettings(("UNLIMITED_HEARTS_EVENT_GROUP", new[] { "value", "C" }));
                Assert.Null(UnlimitedHeartsEventManager.GetCurrentEvent());
            }
        }

        [Fact]
        public void AnUnlimitedHeartsEventWhoseDateTheDevicesCultureCannotReadIsStillFound()
        {
            SetRegion("de-DE");
            // 876000 hours is about 100 years, so the window holds now as long as the start is
            // read at all.
            CdnFolder("UnlimitedHeartsEventDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[{\"id\":\"now\",\"startDate\":\"12/25/2020 10:00:00\",\"hourDuration\":876000,\"messageLocalizationId\":\"m\"}]}]"));
            using (Servers())
            {
                LoadConstants();
                DownloadManager.CreateInstance();
                UnlimitedHeartsEventManager.CreateInstance(DownloadManager.Instance);
                RunDownloads();

                Assert.Equal("now", UnlimitedHeartsEventManager.GetCurrentEvent().id);
            }
        }

        [Fact]
        public void NpcPriceTestGivesTheCohortsPriceElseTheControlPrice()
        {
            // Npc2's B cell is blank, so cohort B falls back to the CONTROL 30. Npc3 has no row
            // and gives null.
            CdnFolder("NpcItemPriceTesting.csv", Encryption.Encrypt("NpcId,CONTROL,B\nNpc1,40,25\nNpc2,30,\n"));
            using (Servers())
            {
                LoadConstants();
                DownloadManager.CreateInstance();
                NpcItemPriceABTesting.CreateInstance(DownloadManager.Instance);
                RunDownloads();

                Assert.Equal(40, NpcItemPriceABTesting.Instance.GetNpcPrice("Npc1"));
                UpdateRemoteSettings(("NPC_ITEM_PRICE_GROUP", new[] { "value", "B" }));
                Assert.Equal(25, NpcItemPriceABTesting.Instance.GetNpcPrice("Npc1"));
                Assert.Equal(30, NpcItemPriceABTesting.Instance.GetNpcPrice("Npc2"));
                Assert.Null(NpcItemPriceABTesting.Instance.GetNpcPrice("Npc3"));
            }
        }

        [Fact]
        public void PinnedQuestsAreReadByTheLaunchAfterTheirDownloadAndNoLaunchLogsAnError()
        {
            // Console output is captured so the test can check that no launch logs an error about
            // the quests file.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                using (Servers())
                {
                    Launch();
                    SmurfsSaveService.Instance.playerData.currentPinnedQuestId = "PINNED_VILLAGE";
                    // The first launch starts before the file is downloaded, so nothing is pinned
                    // yet.
                    Assert.Null(PinnedQuestsManager.GetActiveEvent());
                    RunDownloads();
                    // Quitting and resetting the loop stands for a relaunch, which must read the
                    // file downloaded above.
                    PlayerLoop.Quit();
                    PlayerLoop.Reset();

                    Launch();
                    SmurfsSaveService.Instance.playerData.currentPinnedQuestId = "PINNED_VILLAGE";
                    Assert.Equal(new[] { "deco_mushroom", "deco_well" }, PinnedQuestsManager.GetActiveEvent().Value.StarredNpcs);
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.DoesNotContain(log.ToString().Split('\n'), line => line.StartsWith("Error") && line.Contains("PinnedQuestsDatabase"));
        }

        /// <summary>
        /// A 44-byte header followed by silent data. The clip length is the data size over the byte
        /// rate at offset 28, so Wav(2) holds 16000 bytes, which is 2 seconds.
        /// </summary>
        static byte[] Wav(int seconds)
        {
            var data = new byte[44 + 8000 * seconds];
            System.Text.Encoding.ASCII.GetBytes("RIFF").CopyTo(data, 0);
            System.Text.Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(data, 8);
            BitConverter.GetBytes(16).CopyTo(data, 16);
            BitConverter.GetBytes(8000).CopyTo(data, 28);
            System.Text.Encoding.ASCII.GetBytes("data").CopyTo(data, 36);
            BitConverter.GetBytes(8000 * seconds).CopyTo(data, 40);
            return data;
        }

        [Fact]
        public void ContentDownloadManagerFetchesAMusicFileAsAClipAndGivesNullForOneTheCdnLacks()
        {
            CdnFolder("theme.wav", Wav(2));
            using (Servers())
            {
                DownloadManager.CreateInstance();
                ContentDownloadManager.CreateInstance(DownloadManager.Instance);
                var clips = new Dictionary<string, AudioClip>();
                ContentDownloadManager.GetAudioClip("theme.wav", clip => clips["theme"] = clip);
                ContentDownloadManager.GetAudioClip("missing.wav", clip => clips["missing"] = clip);
                Assert.True(PlayerLoop.RunUntil(() => clips.Count == 2, 200));

                Assert.Equal(2f, clips["theme"].length);
                Assert.Null(clips["missing"]);
            }
        }

        static readonly string[] s_essentialFiles = { "cdn-decoration-thumbnails-2.3.Android", "cdn-collection-object-prefab-models-2.3.Android", "cdn-collection-bg-textures.Android" };

        [Fact]
        public void EssentialFilesAreDownloadedFirstAndCountedUntilAllAreIn()
        {
            // a.txt is not an essential file, so the manager never asks for it.
            CdnFolder("a.txt", "a", s_essentialFiles[0], "1", s_essentialFiles[1], "2", s_essentialFiles[2], "3");
            using (Servers())
            {
                DownloadManager.CreateInstance();
                EssentialCDNFilesManager.CreateInstance(DownloadManager.Instance);
                Assert.False(EssentialCDNFilesManager.AreAllFilesDownloaded);
                Assert.Equal(0f, EssentialCDNFilesManager.DownloadRatio);

                Assert.True(PlayerLoop.RunUntil(() => EssentialCDNFilesManager.AreAllFilesDownloaded, 100));
                Assert.Equal(1f, EssentialCDNFilesManager.DownloadRatio);
                Assert.False(DownloadManager.Instance.IsDownloaded("a.txt"));
            }
        }

        [Fact]
        public void EssentialFilesAreNotAllInWhileOneFailsHoweverOftenTheOthersAreFetched()
        {
            CdnFolder(s_essentialFiles[0], "1", s_essentialFiles[1], "2", s_essentialFiles[2], "3");
            using (Servers())
            {
                DownloadManager.CreateInstance();
                EssentialCDNFilesManager.CreateInstance(DownloadManager.Instance);
                Assert.True(PlayerLoop.RunUntil(() => DownloadManager.Instance.isInitialized, 50));
                // With one file gone from the CDN, that file fails on every request, while the
                // other two still count.
                File.Delete(Path.Combine(DataPath, "cdn", s_essentialFiles[1]));
                EssentialCDNFilesManager.RequestDownloadOutdatedFilesIfAny();
                EssentialCDNFilesManager.RequestDownloadOutdatedFilesIfAny();

                // Runs the full 100 frames so that every request and retry has finished.
                PlayerLoop.RunUntil(() => false, 100);
                Assert.True(DownloadManager.Instance.IsDownloaded(s_essentialFiles[2]));
                Assert.False(EssentialCDNFilesManager.AreAllFilesDownloaded);
                // Two of three files in gives a ratio of 2/3.
                Assert.Equal(2f / 3f, EssentialCDNFilesManager.DownloadRatio);
            }
        }

        [Fact]
        public void PredownloadAsksForTheMusicAndBackgroundBundlesOfThePlatform()
        {
            // "other" matches neither bundle name, so it must not be asked for.
            CdnFolder("musicbundle.Android", "m", "bgtextures-v2.Android.sd", "b", "other", "o");
            using (Servers())
            {
                DownloadManager.CreateInstance();
                var asked = new List<string>();
                DownloadManager.Instance.DownloadResultEvent += (file, ok) => asked.Add(file + ":" + ok);
                PredownloadAssets.Initialize(DownloadManager.Instance);
                RunDownloads();

                // The downloads finish in no set order.
                asked.Sort(StringComparer.Ordinal);
                Assert.Equal(new[] { "bgtextures-v2.Android.sd:True", "musicbundle.Android:True" }, asked);
            }
        }

        [Fact]
        public void MusicFromTheCdnPlaysWhenTheSceneStartsIfItIsOnTheDevice()
        {
            CdnFolder("theme.wav", Wav(3));
            using (Servers())
            {
                DownloadManager.CreateInstance();
                ContentDownloadManager.CreateInstance(DownloadManager.Instance);
                Action scene = () =>
                {
                    var player = new GameObject("Music");
                    // The object stays inactive until the field is written, so the component's
                    // Start sees the file name.
                    player.SetActive(false);
                    JsonUtility.FromJsonOverwrite("{\"m_musicFilenameWithExtension\":\"theme.wav\"}", player.AddComponent<PlayMusicFromCdnOnStart>());
                    player.SetActive(true);
                };
                scene();
                RunDownloads();
                // The file was not on the device when this scene started, so no music plays.
                Assert.Null(AudioManager.instance.GetActiveBackgroundMusic());

                // A fresh scene start after the download plays the clip; the 3-second file gives a
                // length of 3.
                UnityEngine.SceneManagement.SceneManager.LoadScene("Collection");
                PlayerLoop.Frame();
                scene();
                Assert.True(PlayerLoop.RunUntil(() => AudioManager.instance.GetActiveBackgroundMusic() != null, 10));
                Assert.Equal(3f, AudioManager.instance.GetActiveBackgroundMusic().length);
            }
        }

        [Fact]
        public void IapBundleTableStartsFromTheBundledOneAndTakesTheCdnOnePerCohort()
        {
            // The bundled table gives the booster as a number and the CDN one gives it by name.
            // The bundled quantity of 1 holds until the downloads run.
            ResourcesFolder("IAPBundleDatabase.json", "{\"m_cohortDataList\":[{\"cohort\":\"CONTROL\",\"iapbundles\":[{\"m_bundleId\":\"bundle1\",\"m_bundleReward\":{\"booster\":1,\"quantity\":1}}]}]}");
            CdnFolder("IAPBundleDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"bundles\":[{\"bundleId\":\"bundle1\",\"bundleReward\":{\"booster\":\"RainbowBubble\",\"quantity\":3}}]},"
                + "{\"cohort\":\"B\",\"bundles\":[{\"bundleId\":\"bundle1\",\"bundleReward\":{\"booster\":\"SuperFill\",\"quantity\":2}}]}]"));
            using (Servers())
            {
                LoadConstants();
                DownloadManager.CreateInstance();
                IAPBundleManager.CreateInstance(DownloadManager.Instance);
                Assert.Equal(1, IAPBundleManager.GetIapBundleData("bundle1").Value.BundleReward.quantity);
                RunDownloads();

                Assert.Equal(3, IAPBundleManager.GetIapBundleData("bundle1").Value.BundleReward.quantity);
                UpdateRemoteSettings(("IAP_BUNDLE_DATA_GROUP", new[] { "value", "B" }));
                Assert.Equal(BoosterType.SuperFill, IAPBundleManager.GetIapBundleData("bundle1").Value.BundleReward.booster);
                Assert.Null(IAPBundleManager.GetIapBundleData("bundle2"));
            }
        }
    }
}
