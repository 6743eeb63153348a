using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using QuameVio.Threads;
using Sony;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>
    /// Engine-level services: logging, running work on the main thread, bundle variants and the
    /// debug touch gesture.
    /// </summary>
    public class FoundationTests : EngineTest
    {
        [Fact]
        public void LogItMutesLogsAndWarningsBySettingsButNeverErrors()
        {
            // The settings asset is shared, so the finally block restores both mutes.
            var settings = Resources.Load<LogItSettings>("LogItSettings");
            var seen = new List<string>();
            System.Action<string> record = seen.Add;
            // The handler is removed in the finally block so that no later test records into this
            // list.
            LogIt.LogEvent += record;
            try
            {
                settings.MuteLogs = true;
                settings.MuteWarnings = true;
                LogIt.Log("muted");
                LogIt.Warn("Reporter", "muted");
                LogIt.Error("Reporter", "boom");
                // The error passes through both mutes as "class: message" and is also sent to
                // analytics.
                Assert.Equal(new[] { "Reporter: boom" }, seen);
                Assert.Contains(UnityEngine.Analytics.Analytics.SentEvents, e => e.Key == "error" && (string)e.Value["message"] == "boom" && (string)e.Value["class"] == "Reporter");

                settings.MuteLogs = false;
                LogIt.Log("heard");
                // The error is at index 0, so the unmuted log lands at index 1.
                Assert.Equal("heard", seen[1]);
            }
            finally
            {
                LogIt.LogEvent -= record;
                settings.MuteLogs = false;
                settings.MuteWarnings = false;
            }
        }

        [Fact]
        public void ThreadManagerRunsAnActionFromAnotherThreadOnTheNextFrame()
        {
            StartProgram();
            Thread ranOn = null;
            var worker = new Thread(() => ThreadManager.RunOnUnityThread(() => ranOn = Thread.CurrentThread));
            worker.Start();
            // The join makes sure the action is queued before the check that it has not run yet.
            worker.Join();
            Assert.Null(ranOn);

            PlayerLoop.Frame();
            Assert.Same(Thread.CurrentThread, ranOn);
        }

        [Fact]
        public void ThreadManagerStillRunsLaterActionsAfterAQueuedActionThrows()
        {
            StartProgram();
            bool ran = false;
            // The queue must keep working after an action that throws.
            var worker = new Thread(() => ThreadManager.RunOnUnityThread(() => { throw new System.InvalidOperationException("boom"); }));
            worker.Start();
            worker.Join();
            PlayerLoop.Frame();

            worker = new Thread(() => ThreadManager.RunOnUnityThread(() => ran = true));
            worker.Start();
            worker.Join();
            PlayerLoop.Frame();
            Assert.True(ran);
        }

        [Fact]
        public void AssetBundleManagerPicksThePreferredThenTheFallbackThenThePlainBundle()
        {
            StartProgram();
            Assert.Equal("hd", AssetBundleManager.preferredVariant);
            Assert.Equal("sd", AssetBundleManager.fallbackVariant);

            // "ui" is the plain bundle, and the ".sd" and ".hd" files are its variants.
            Assert.Equal("hd", LoadMarker(new[] { "ui", "ui.sd", "ui.hd" }));
            Assert.Equal("sd", LoadMarker(new[] { "ui", "ui.sd" }));
            Assert.Equal("ui", LoadMarker(new[] { "ui" }));
            // A path with no bundle gives null.
            Assert.Null(AssetBundleManager.LoadFromFile(Path.Combine(DataPath, "missing", "ui")));
        }

        string LoadMarker(string[] bundles)
        {
            // Folder names join the bundle names, for example "ui-ui.sd-ui.hd", so each case gets
            // its own folder.
            string dir = Path.Combine(DataPath, string.Join("-", bundles));
            Directory.CreateDirectory(dir);
            foreach (var bundle in bundles)
                using (var zip = ZipFile.Open(Path.Combine(dir, bundle), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("marker.txt").Open()))
                    writer.Write(bundle == "ui" ? "ui" : bundle.Substring(3));
            // The bundle is always asked for by its plain name, and the manager chooses the
            // variant.
            return AssetBundleManager.LoadFromFile(Path.Combine(dir, "ui")).LoadAsset<TextAsset>("marker").text;
        }

        [Fact]
        public void GarriVanTurnsOnEveryCategoryAfterTheFingerSequence()
        {
            var garriVan = new GameObject("Sony").AddComponent<GarriVan>();
            // The level starts at ERROR so that the switch to LOG can be seen.
            garriVan.logLevel = GarriVan.GarriVanLevel.ERROR;
            garriVan.Init();

            // Each count of fingers is held for 14 frames, then all touches are lifted for one
            // frame before the next count.
            foreach (int fingers in new[] { 4, 3, 2, 3, 4 })
            {
                Input.SetTouches(new Touch[fingers]);
                PlayerLoop.RunUntil(() => false, 14);
                Input.SetTouches();
                PlayerLoop.Frame();
            }

            Assert.Equal(GarriVan.GarriVanLevel.LOG, garriVan.logLevel);
            Assert.True(garriVan.logAdvertising && garriVan.logAnalytics && garriVan.logTransNotifications);
        }
    }
}
