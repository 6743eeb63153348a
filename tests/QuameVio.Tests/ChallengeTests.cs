using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;
using static QuameVio.BubbleShooter.BubbleColorMask;

namespace QuameVio.Tests
{
    /// <summary>The challenge past the last level, counted by the shooter as the bubbles go, over the stand-in servers.</summary>
    public class ChallengeTests : GameplayTest
    {
        [Fact]
        public void AChallengeCountsThePoppedAndDroppedBubblesOfItsColourOnly()
        {
            var now = DateTime.UtcNow;
            UseCdnIdentifier();
            CdnFolder("ChallengeList.json", "{\"data\":[{\"ID\":\"reds\",\"missionType\":0,\"color\":[\"red\"],\"MinVersion\":\"1.0.0\",\"numberOfPlayersToGetCrown\":100,"
                + "\"startDateTime\":\"" + now.AddDays(-1).ToString("MM-dd-yyyy HH:mm:ss") + "\",\"endDateTime\":\"" + now.AddDays(1).ToString("MM-dd-yyyy HH:mm:ss") + "\",\"rewards\":[]}]}");
            Launched();
            bool synced = false;
            SmurfsSaveService.Instance.SyncPlayerData(ok => synced = ok); // as the title screen does
            RunDownloads();
            Assert.True(PlayerLoop.RunUntil(() => synced, 20));
            var player = SmurfsSaveService.Instance.playerData;
            player.highestLevelCompletedIndex = MaxPlayableLevel.MaxLevelNumber - 1;
            ChallengeManager.CheckWhichChallengeIsActive();
            Assert.True(ChallengeManager.challengeIsInProgress);

            Play(Level(20, "rrgbbr", ".r.g", ".g", ".r"));
            Shooter.SetupDataForModes(); // as the game scene does
            Land(red, 2, 1);
            Settle();
            bool ended = false;
            Shooter.TurnEndEvent += () => ended = true;
            Shooter.EndTurn();
            Assert.True(PlayerLoop.RunUntil(() => ended, 10));
            Settle();
            Assert.Equal(new[] { "..gbbr", "...g" }, Rows());
            Assert.Equal(5, Shooter.challengeData.progress);
        }

        [Fact]
        public void AChallengeListedFirstThatHasNotStartedYetIsNotPickedOverTheRunningOne()
        {
            var now = DateTime.UtcNow;
            UseCdnIdentifier();
            CdnFolder("ChallengeList.json", "{\"data\":[" + Challenge("next", now.AddDays(1), now.AddDays(2)) + "," + Challenge("current", now.AddDays(-1), now.AddDays(1)) + "]}");
            Launched();
            bool synced = false;
            SmurfsSaveService.Instance.SyncPlayerData(ok => synced = ok); // as the title screen does
            RunDownloads();
            Assert.True(PlayerLoop.RunUntil(() => synced, 20));
            var player = SmurfsSaveService.Instance.playerData;
            player.highestLevelCompletedIndex = MaxPlayableLevel.MaxLevelNumber - 1;
            ChallengeManager.CheckWhichChallengeIsActive();
            Assert.Equal("current", player.activeChallengeId);
        }

        static string Challenge(string id, DateTime start, DateTime end)
        {
            return "{\"ID\":\"" + id + "\",\"missionType\":0,\"color\":[\"red\"],\"MinVersion\":\"1.0.0\",\"numberOfPlayersToGetCrown\":100,\"startDateTime\":\""
                + start.ToString("MM-dd-yyyy HH:mm:ss") + "\",\"endDateTime\":\"" + end.ToString("MM-dd-yyyy HH:mm:ss") + "\",\"rewards\":[]}";
        }
    }
}
