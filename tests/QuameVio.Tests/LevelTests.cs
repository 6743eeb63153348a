using System.Collections.Generic;
using System.Linq;
using FullInspector;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using Xunit;

namespace QuameVio.Tests
{
    public class LevelTests : EngineTest
    {
        static SmurfsLevelData Level(short shots)
        {
            return new SmurfsLevelData { rowCount = 3, bubbles = new List<BubbleTypeBubbleDataPair>(), bubbleCount = shots };
        }

        static string Json(short shots) { return SerializationHelpers.SerializeToContent<SmurfsLevelData, JsonNetSerializer>(Level(shots)); }

        static byte[] Packed(short shots)
        {
            Assert.True(LevelLoader.Instance.TryToBytes(Level(shots), out byte[] bytes));
            return bytes;
        }

        [Fact]
        public void LevelDatabaseTakesTheCdnLevelOfTheGroupFirstThenTheBundledOneEncryptedZippedOrPlain()
        {
            UseCdnIdentifier();
            CdnFolder("level_12A_1.0.bytes", Packed(31), "level_12B_1.0.bytes", Packed(41));
            ResourcesFolder("LannodexLevelData/level_12.bytes", StringCompression.Zip(Json(12)), "LannodexLevelData/level_13.bytes", StringCompression.Zip(Json(13)),
                "LannodexLevelData/level_14.txt", Json(14), "LannodexLevelData/level_15.txt", Encryption.Encrypt(Json(15)),
                "LannodexLevelData/level_16.bytes", Packed(16), "LannodexLevelData/level_17.bytes", new byte[] { 1, 2, 3, 4, 5 });
            using (Servers())
            {
                Launch();
                RunDownloads();

                Assert.Equal(31, LevelDatabase.GetLevelData(12).bubbleCount);
                var level = LevelDatabase.GetLevelData(13);
                Assert.Equal(13, level.bubbleCount);
                Assert.Same(level, LevelDatabase.GetLevelData(13));
                Assert.Equal(14, LevelDatabase.GetLevelData(14).bubbleCount);
                Assert.Equal(15, LevelDatabase.GetLevelData(15).bubbleCount);
                Assert.Equal(16, LevelDatabase.GetLevelData(16).bubbleCount);
                Assert.Null(LevelDatabase.GetLevelData(17));
                Assert.Null(LevelDatabase.GetLevelData(18));

                UpdateRemoteSettings(("LEVEL_STRUCTURE_GROUP", new[] { "value", "B" }));
                Assert.Equal(41, LevelDatabase.GetLevelData(12).bubbleCount);
            }
        }

        [Fact]
        public void EndlessModeFollowsTheDifficultyCycleWithoutRepeatsUntilADifficultyIsUsedUpAndReplaysASavedLevel()
        {
            var played = new Dictionary<InfinityLevelDifficulty, List<int>> {
                [InfinityLevelDifficulty.Easy] = new List<int>(), [InfinityLevelDifficulty.Medium] = new List<int>(), [InfinityLevelDifficulty.Hard] = new List<int>() };
            var easy = new[] { InfinityModeLevelDatabase.GetInfinityLevel(0, ref played).rowCount, InfinityModeLevelDatabase.GetInfinityLevel(1, ref played).rowCount };
            Assert.Equal(new[] { 5, 6 }, easy.OrderBy(r => r));
            Assert.Contains(InfinityModeLevelDatabase.GetInfinityLevel(20, ref played).rowCount, easy);
            Assert.Single(played[InfinityLevelDifficulty.Easy]);

            Assert.InRange(InfinityModeLevelDatabase.GetInfinityLevel(2, ref played).rowCount, 7, 8);
            Assert.Equal(9, InfinityModeLevelDatabase.GetInfinityLevel(4, ref played).rowCount);
            Assert.Equal("Hard,1", InfinityModeLevelDatabase.loadedInfinityLevelInfo);
            Assert.Equal(8, InfinityModeLevelDatabase.GetInfinityLevel(0, ref played, "Medium,2").rowCount);
        }
    }
}
