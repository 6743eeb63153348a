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
            using (StandInServers.Start())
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
        public void DownloadCacheKeepsUpToDateCopiesReplacesOutdatedOnesAndDropsFilesOffTheToc()
        {
            UseCdnIdentifier();
            CdnFolder("kept.txt", "server", "changed.txt", "old", "dropped.txt", "x");
            using (StandInServers.Start())
            {
                StartDownloadManager();
                RunDownloads();
                PlayerLoop.Quit();
                PlayerLoop.Reset();
                ResetStatic(typeof(PriorityDownloadManager), "Toc"); // as a new run of the program

                string downloads = Path.Combine(DataPath, "Downloads");
                File.WriteAllText(Path.Combine(downloads, "kept.txt"), "cached");
                WriteCdnFile("changed.txt", "new", 60);
                File.Delete(Path.Combine(DataPath, "cdn", "dropped.txt"));

                var manager = StartDownloadManager();
                Assert.False(File.Exists(Path.Combine(downloads, "dropped.txt")));
                Assert.False(manager.IsDownloadedAndUpToDate("changed.txt"));
                RunDownloads();
                Assert.Equal("new", File.ReadAllText(Path.Combine(downloads, "changed.txt")));
                Assert.Equal("cached", File.ReadAllText(Path.Combine(downloads, "kept.txt")));
                Assert.True(manager.IsDownloadedAndUpToDate("changed.txt"));
            }
        }

        [Fact]
        public void DownloadQueueServesTheHighestPriorityFirstAndReportsAFileTheCdnCannotGive()
        {
            UseCdnIdentifier();
            CdnFolder("a.txt", "a", "b.txt", "b", "c.txt", "c", "gone.txt", "g", "z.txt", "z");
            using (StandInServers.Start())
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
    }
}
