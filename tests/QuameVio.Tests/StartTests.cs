using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.ServerService;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuameVio.Tests
{
    public class StartTests : EngineTest
    {
        [Fact]
        public void LevelMetaDatabaseLoadsTheMissionLevelsAtStartSortedAndFirstEntryWins()
        {
            // Level 9 appears first as a mission level and again as not one; level 6 is absent.
            ResourcesFolder("LevelData/LevelMetaData.json", "[{\"levelIndex\":9,\"isMissionLevel\":true},{\"levelIndex\":4,\"isMissionLevel\":true},"
                + "{\"levelIndex\":9,\"isMissionLevel\":false},{\"levelIndex\":5,\"isMissionLevel\":false}]");
            StartProgram();

            // Lookup keeps the first entry, so 9 stays a mission level.
            Assert.True(LevelMetaDatabase.IsMissionLevel(4));
            Assert.True(LevelMetaDatabase.IsMissionLevel(9));
            Assert.False(LevelMetaDatabase.IsMissionLevel(5));
            Assert.False(LevelMetaDatabase.IsMissionLevel(6));
            // The list keeps all four entries, duplicate included, sorted so level 4 comes first.
            Assert.Equal(4, LevelMetaDatabase.GetAllLevelMetaData().Count);
            Assert.Equal(4, LevelMetaDatabase.GetAllLevelMetaData()[0].levelIndex);
        }

        [Fact]
        public void LoadingScreenLoadsOneSceneAtATimeBehindTheResourcesLoader()
        {
            StartProgram();
            var before = new List<string>();
            // Records the active scene each time a load starts.
            System.Action preLoad = () => before.Add(SceneManager.GetActiveScene().name);
            LoadingScreen.PreLoadLevelEvent += preLoad;
            try
            {
                LoadingScreen.LoadLevel("Collection");
                // Asked while the first load runs; the final scene shows it never loads.
                LoadingScreen.LoadLevel("Gameplay");
                Assert.True(LoadingScreen.isLoading);
                Assert.True(PlayerLoop.RunUntil(() => !LoadingScreen.isLoading, 10));
            }
            finally
            {
                // The event is static, so the handler is removed even when an assertion fails.
                LoadingScreen.PreLoadLevelEvent -= preLoad;
            }
            Assert.Equal("Collection", SceneManager.GetActiveScene().name);
            // The pre-load event fires once, from the starting scene.
            Assert.Equal(new[] { "Main" }, before);
            Assert.NotNull(Object.FindObjectOfType<LoadingScreenLoader>());
        }

        [Fact]
        public void ABTestingCheckLoadsTheLevelBubbleCountsOfThePlayersCohort()
        {
            UseCdnIdentifier();
            // Level 13 has no value for cohort B.
            CdnFolder("LevelTesting.csv", Encryption.Encrypt("Level,CONTROL,B\n12,30,24\n13,28,\n"));
            using (Servers())
            {
                LoadConstants();
                DownloadManager.CreateInstance();
                new GameObject("ABTestingCheck").AddComponent<ABTestingCheck>();
                RunDownloads();

                // The player starts in CONTROL.
                Assert.Equal(30, ABTesting.Instance.GetBubbles(12));
                UpdateRemoteSettings(("LEVEL_DATA_GROUP", new[] { "value", "B" }));
                Assert.Equal(24, ABTesting.Instance.GetBubbles(12));
                // Level 13's empty B cell gives CONTROL's 28.
                Assert.Equal(28, ABTesting.Instance.GetBubbles(13));
                // A level absent from the file has no count.
                Assert.Null(ABTesting.Instance.GetBubbles(14));
            }
        }
    }
}
