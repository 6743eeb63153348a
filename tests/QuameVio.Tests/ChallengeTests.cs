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
            ActivateChallengeOf(Challenge("reds", now.AddDays(-1), now.AddDays(1)));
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
            ActivateChallengeOf(Challenge("next", now.AddDays(1), now.AddDays(2)), Challenge("current", now.AddDays(-1), now.AddDays(1)));
            Assert.Equal("current", SmurfsSaveService.Instance.playerData.activeChallengeId);
        }

        /// <summary>
        /// Serves these challenges from the CDN, launches, syncs as the title screen does and, with every level done,
        /// picks the active challenge.
        /// </summary>
        void ActivateChallengeOf(params string[] challenges)
        {
            UseCdnIdentifier();
            CdnFolder("ChallengeList.json", "{\"data\":[" + string.Join(",", challenges) + "]}");
            Launched();
            bool synced = false;
            SmurfsSaveService.Instance.SyncPlayerData(ok => synced = ok); // as the title screen does
            RunDownloads();
            Assert.True(PlayerLoop.RunUntil(() => synced, 20));
            SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex = MaxPlayableLevel.MaxLevelNumber - 1;
            ChallengeManager.CheckWhichChallengeIsActive();
        }

        static string Challenge(string id, DateTime start, DateTime end)
        {
            return "{\"ID\":\"" + id + "\",\"missionType\":0,\"color\":[\"red\"],\"MinVersion\":\"1.0.0\",\"numberOfPlayersToGetCrown\":100,\"startDateTime\":\""
                + start.ToString("MM-dd-yyyy HH:mm:ss") + "\",\"endDateTime\":\"" + end.ToString("MM-dd-yyyy HH:mm:ss") + "\",\"rewards\":[]}";
        }
    }
}
