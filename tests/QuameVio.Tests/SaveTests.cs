using System.Collections.Generic;
using QuameVio.Lannodex;
using QuameVio.Start;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class SaveTests : EngineTest
    {

        /// <summary>A run of the program as far as the save service: the first scene's objects (the player-data
        /// client among them) and the service as ServiceInitializer creates it.</summary>
        static SmurfsSaveService Launch()
        {
            FirstScene.Build();
            SmurfsSaveService.CreateInstance();
            return SmurfsSaveService.Instance;
        }

        static void Restart(bool reinstall = false)
        {
            // Quit then Reset stands for closing and reopening the program. A reinstall also
            // clears PlayerPrefs, so only the server copy remains.
            PlayerLoop.Quit();
            PlayerLoop.Reset();
            if (reinstall) PlayerPrefs.DeleteAll();
        }

        static bool Sync(SmurfsSaveService save)
        {
            bool? result = null;
            save.SyncPlayerData(ok => result = ok);
            // The frame cap makes a stuck sync fail the test instead of hanging it.
            Assert.True(PlayerLoop.RunUntil(() => result.HasValue, 100), "the sync did not end");
            return result.Value;
        }

        [Fact]
        public void SaveServiceKeepsThePlayerRecordOnTheDeviceAndRestoresItFromTheServerAfterAReinstall()
        {
            using (Servers())
            {
                var save = Launch();
                // -2 is the highest level index of a fresh record.
                Assert.Equal(-2, save.playerData.highestLevelCompletedIndex);
                save.playerData.highestLevelCompletedIndex = 7;
                save.playerData.AddCoins(300);
                save.Save();
                Restart();

                save = Launch();
                Assert.Equal(7, save.playerData.highestLevelCompletedIndex);
                Assert.True(Sync(save));
                Restart(reinstall: true);

                save = Launch();
                // After a reinstall the device record starts empty until a sync brings the server
                // copy back.
                Assert.Equal(0, save.playerData.GetCoins());
                Assert.True(Sync(save));
                Assert.Equal(7, save.playerData.highestLevelCompletedIndex);
                Assert.Equal(300, save.playerData.GetCoins());
                // The restored record belongs to this device's hashed id.
                Assert.Equal(SmurfsSaveService.GetHashedDeviceId(), save.playerData.playerId);
            }
        }

        [Fact]
        public void SyncMergesTheRecordsByProgressAndKeepsEveryCoinSpentAndUnlock()
        {
            using (Servers())
            {
                var save = Launch();
                save.playerData.highestLevelCompletedIndex = 9;
                save.playerData.AddCoins(500);
                save.playerData.AddCoins(-200);
                save.playerData.unlockedNPCs.Add("npc_a");
                save.playerData.completedFtues.Add("ftue_a");
                Assert.True(Sync(save));
                Restart(reinstall: true);

                save = Launch();
                // The server record has progress 9 against the local 3. Its balance of 300 (500 -
                // 200) is kept and the local 100 is not added. Unlocks and FTUEs from both records
                // are joined, and the local tester flag survives.
                save.playerData.highestLevelCompletedIndex = 3;
                save.playerData.AddCoins(100);
                save.playerData.unlockedNPCs.Add("npc_b");
                save.playerData.completedFtues.Add("ftue_b");
                save.playerData.isTester = true;
                Assert.True(Sync(save));

                Assert.Equal(9, save.playerData.highestLevelCompletedIndex);
                Assert.Equal(300, save.playerData.GetCoins());
                Assert.Subset(new HashSet<string>(save.playerData.unlockedNPCs), new HashSet<string> { "npc_a", "npc_b" });
                Assert.Subset(new HashSet<string>(save.playerData.completedFtues), new HashSet<string> { "ftue_a", "ftue_b" });
                Assert.True(save.playerData.isTester);
            }
        }

        [Fact]
        public void ALevelScoreKeptOnlyOnTheServerComesBackWithASyncAfterAReinstall()
        {
            using (Servers())
            {
                var save = Launch();
                Assert.True(save.playerData.AddLevelScore(4, 1200));
                Assert.True(Sync(save));
                Restart(reinstall: true);

                save = Launch();
                Assert.True(Sync(save));
                Assert.Equal(1200, save.playerData.levelScores[4].score);
            }
        }

        [Fact]
        public void SyncFailsWithoutTheServerOrWhileAnotherRunsAndKeepsTheLocalRecord()
        {
            var save = Launch();
            save.playerData.highestLevelCompletedIndex = 4;
            bool? second = null;
            // A sync started while another runs fails at once with false. Without servers the
            // first one also ends in failure and leaves the local record as it was.
            save.SyncPlayerData();
            save.SyncPlayerData(ok => second = ok);
            Assert.False(second);
            Assert.True(PlayerLoop.RunUntil(() => !save.isSyncingPlayerData, 100));
            Assert.False(Sync(save));
            Assert.Equal(4, save.playerData.highestLevelCompletedIndex);
            Assert.False(SmurfsSaveService.cloudSyncSuccessful);
        }
    }
}
