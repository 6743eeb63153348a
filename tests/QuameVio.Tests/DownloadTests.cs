using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;
using Servers;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class DownloadTests : EngineTest
    {
        [Fact]
        public void DownloadManagerReadsTheTocAndFetchesAFileIntoDownloads()
        {
            UseCdnIdentifier();
            CdnFolder("a.txt", "alpha", "b.txt", "beta");
            using (Servers())
            {
                var downloads = StartDownloadManager();
                Assert.Equal(new[] { "a.txt", "b.txt" }, new List<string>(downloads.GetManifest().Keys).ToArray());
                var results = new List<string>();
                downloads.DownloadResultEvent += (file, ok) => results.Add(file + ":" + ok);

                downloads.Download("b.txt", DownloadPriority.Normal);
                RunDownloads();

                Assert.Equal(new[] { "b.txt:True" }, results);
                Assert.Equal(Path.Combine(DataPath, "Downloads", "b.txt"), Path.GetFullPath(downloads.GetDownloadedFilePath("b.txt")));
                Assert.Equal("beta", File.ReadAllText(downloads.GetDownloadedFilePath("b.txt")));
                Assert.True(downloads.IsDownloadedAndUpToDate("a.txt"));
            }
        }

        [Fact]
        public void DownloadCacheKeepsUpToDateCopiesReplacesOutdatedOnesMovesOldOnesAndDropsFilesOffTheToc()
        {
            UseCdnIdentifier();
            CdnFolder("kept.txt", "server", "changed.txt", "old", "dropped.txt", "x");
            using (Servers())
            {
                StartDownloadManager();
                RunDownloads();
                PlayerLoop.Quit();
                PlayerLoop.Reset();
                ResetStatic(typeof(PriorityDownloadManager), "Toc"); // as a new run of the program

                string downloads = Path.Combine(DataPath, "Downloads");
                File.WriteAllText(Path.Combine(downloads, "kept.txt"), "cached");
                File.Delete(Path.Combine(downloads, "changed.txt"));
                Directory.CreateDirectory(Application.temporaryCachePath);
                File.WriteAllText(Path.Combine(Application.temporaryCachePath, "changed.txt"), "from the old folder");
                WriteCdnFile("changed.txt", "new", 60);
                File.Delete(Path.Combine(DataPath, "cdn", "dropped.txt"));

                var manager = StartDownloadManager();
                Assert.False(File.Exists(Path.Combine(downloads, "dropped.txt")));
                Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "changed.txt")));
                Assert.False(manager.IsDownloadedAndUpToDate("changed.txt"));
                RunDownloads();
                Assert.Equal("new", File.ReadAllText(Path.Combine(downloads, "changed.txt")));
                Assert.Equal("cached", File.ReadAllText(Path.Combine(downloads, "kept.txt")));
                Assert.True(manager.IsDownloadedAndUpToDate("changed.txt"));
            }
        }

        [Fact]
        public void TheDownloadCountIsMinusOneUntilTheTocIsReadAndATocWithARepeatedNameOrAnUnreadableDateStillLoads()
        {
            UseCdnIdentifier();
            CdnFolder("a.txt", "a");
            using (Servers())
            {
                ResetStatic(typeof(PriorityDownloadManager), "Toc");
                DownloadManager.CreateInstance();
                Assert.Equal(-1, PriorityDownloadManager.Instance.DownloadCount);
                RunDownloads();

                var entry = PriorityDownloadManager.Instance.Manifest["a.txt"];
                var unreadable = entry;
                unreadable.lastModifiedOn = "";
                var toc = new[] { entry, unreadable, new PriorityDownloadManager.TocElement() };
                typeof(PriorityDownloadManager).GetMethod("OnManifestDownloaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(PriorityDownloadManager.Instance, new object[] { true, toc });
                Assert.Equal(new[] { "a.txt" }, new List<string>(PriorityDownloadManager.Instance.Manifest.Keys).ToArray());
                RunDownloads();
                Assert.Equal("a", File.ReadAllText(DownloadManager.Instance.GetDownloadedFilePath("a.txt")));
            }
        }

        [Fact]
        public void DownloadQueueServesTheHighestPriorityFirstAndReportsAFileTheCdnCannotGive()
        {
            UseCdnIdentifier();
            CdnFolder("a.txt", "a", "b.txt", "b", "c.txt", "c", "gone.txt", "g", "z.txt", "z");
            using (Servers())
            {
                var manager = StartDownloadManager();
                File.Delete(Path.Combine(DataPath, "cdn", "gone.txt"));
                var results = new List<string>();
                manager.DownloadResultEvent += (file, ok) => results.Add(file + ":" + ok + ":" + manager.IsDownloaded("c.txt"));

                manager.Download("z.txt", DownloadPriority.Blocker);
                manager.Download("gone.txt", DownloadPriority.High);
                Assert.True(PlayerLoop.RunUntil(() => results.Count >= 2, 200));

                Assert.Equal(new[] { "z.txt:True:False", "gone.txt:False:False" }, results.GetRange(0, 2));
                Assert.Null(manager.GetDownloadedFilePath("gone.txt"));
            }
        }

        [Fact]
        public void CdnRequestWaitsForTheLocalPathOrAnErrorOrItsTimeout()
        {
            UseCdnIdentifier();
            CdnFolder("a.txt", "a", "gone.txt", "g");
            using (Servers())
            {
                StartDownloadManager();
                File.Delete(Path.Combine(DataPath, "cdn", "gone.txt"));
                var results = new Dictionary<string, CdnRequest>();
                var runner = new GameObject("Loader").AddComponent<CoroutineRunner>();
                System.Func<string, CdnRequest, System.Collections.IEnumerator> wait = (key, request) => Wait(results, key, request);
                runner.StartCoroutine(wait("a", new CdnRequest("a.txt", Priority.High)));
                runner.StartCoroutine(wait("gone", new CdnRequest("gone.txt", Priority.High)));
                runner.StartCoroutine(wait("unknown", new CdnRequest("unknown.txt")));
                runner.StartCoroutine(wait("slow", new CdnRequest("gone.txt", 0.05f)));
                Assert.True(PlayerLoop.RunUntil(() => results.Count == 4, 200));

                Assert.Equal(Path.GetFullPath(Path.Combine(DataPath, "Downloads", "a.txt")), Path.GetFullPath(results["a"].LocalPath));
                Assert.NotNull(results["gone"].Error);
                Assert.NotNull(results["unknown"].Error);
                Assert.Equal("Timeout", results["slow"].Error);
            }
        }

        static System.Collections.IEnumerator Wait(Dictionary<string, CdnRequest> results, string key, CdnRequest request)
        {
            yield return request;
            results[key] = request;
        }
    }
}
