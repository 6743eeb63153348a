using System;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The timed events of a launched program, each picked by server time, cohort, level and app version.</summary>
    public class EventTests : EngineTest
    {
        static readonly DateTime s_now = DateTime.UtcNow;

        public EventTests()
        {
            UseCdnIdentifier();
        }

        static string Date(double hours) { return s_now.AddHours(hours).ToString("o"); }

        static string Streak(string id, double startHours, int hours, int level = 1, string minVersion = "1.0.0")
        {
            return "{\"id\":\"" + id + "\",\"minVersion\":\"" + minVersion + "\",\"requiredLevel\":" + level + ",\"startDate\":\"" + Date(startHours) + "\",\"hourDuration\":" + hours
                + ",\"streakLoseType\":1,\"firstStreakReward\":{\"booster\":\"StarShower\",\"quantity\":1},\"secondStreakReward\":{\"booster\":\"SuperFill\",\"quantity\":1},"
                + "\"thirdStreakReward\":{\"booster\":\"CoinsSingle\",\"quantity\":100}}";
        }

        static void EnterCollection()
        {
            SceneManager.LoadScene("Collection");
            PlayerLoop.Frame();
        }

        [Fact]
        public void StreakEventIsTheCohortsCurrentOneForThePlayersLevelAndVersionAndStaysUntilCompleted()
        {
            CdnFolder("StreakEventsDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"events\":[" + string.Join(",", Streak("high", -1, 48, level: 20),
                Streak("newer", -1, 48, minVersion: "9.0.0"), Streak("ended", -50, 48), Streak("on", -1, 48)) + "]},{\"cohort\":\"B\",\"events\":[" + Streak("b-on", -2, 3) + "]}]"));
            using (Servers())
            {
                Launch();
                SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex = 9;
                RunDownloads();
                Assert.Null(StreakEventsManager.GetActiveEvent());

                EnterCollection();
                Assert.Equal("on", StreakEventsManager.GetActiveEvent().Value.Id);
                UpdateRemoteSettings(("STREAK_EVENTS_GROUP", new[] { "value", "B" }));
                Assert.Equal("b-on", StreakEventsManager.GetActiveEvent().Value.Id);

                SmurfsSaveService.Instance.playerData.currentStreakEventId = "ended";
                Assert.Equal("ended", StreakEventsManager.GetActiveEvent().Value.Id);
                StreakEventsManager.CompleteCurrentEvent();
                Assert.Equal("b-on", StreakEventsManager.GetActiveEvent().Value.Id);
            }
        }

        static string Season(string id, double startHours, double endHours, int level = 1, int amount = 10)
        {
            return "{\"ID\":\"" + id + "\",\"missionType\":0,\"requiredLevel\":" + level + ",\"amount\":" + amount + ",\"startDateTime\":\"" + Date(startHours)
                + "\",\"endDateTime\":\"" + Date(endHours) + "\",\"filesToDownload\":[]}";
        }

        [Fact]
        public void SeasonalEventStartsTheFirstUnplayedOneInItsWindowAndLevelKeepsItsCohortAndRewardsOnceComplete()
        {
            CdnFolder("SeasonalEventDatabase.json", Encryption.Encrypt("{\"cohorts\":[{\"name\":\"CONTROL\",\"seasonalEvents\":[" + string.Join(",",
                Season("ended", -30, -1), Season("high", -1, 24, level: 40), Season("first", -2, 24), Season("second", -1, 24)) + "]},"
                + "{\"name\":\"B\",\"seasonalEvents\":[" + Season("b-only", -1, 24) + "]}]}"));
            using (Servers())
            {
                Launch();
                var player = SmurfsSaveService.Instance.playerData;
                player.highestLevelCompletedIndex = 9;
                RunDownloads();

                Assert.Equal("first", player.activeSeasonalEventId);
                Assert.DoesNotContain("second", player.seasonalEventsPlayed);
                Assert.True(SeasonalEventManager.seasonalEventInProgress);
                Assert.False(SeasonalEventManager.ShouldRewardPlayerIfSeasonalEventComplete());

                var state = SeasonalEventManager.GetCurrentSeasonalEventState();
                state.progress = 10;
                SeasonalEventManager.SetNewSeasonalEventData(state);
                Assert.True(SeasonalEventManager.HasCompletedSeasonalEvent);
                Assert.True(SeasonalEventManager.ShouldRewardPlayerIfSeasonalEventComplete());
                SeasonalEventManager.ResetSeasonalEventData();
                SeasonalEventManager.Init();
                Assert.Equal("second", player.activeSeasonalEventId);

                player.activeSeasonalEventId = "b-only";
                Assert.Equal("b-only", SeasonalEventManager.GetCurrentSeasonalEventState().seasonalEventId);
                Assert.Equal("b-only", ActiveSeasonalEvent.seasonalEventData.ID);
            }
        }

        [Fact]
        public void ASecondLaunchWithTheScheduleDownloadedPicksTheRunningSeasonalEvent()
        {
            CdnFolder("SeasonalEventDatabase.json", Encryption.Encrypt("{\"cohorts\":[{\"name\":\"CONTROL\",\"seasonalEvents\":[" + Season("running", -1, 24) + "]}]}"));
            using (Servers())
            {
                StartDownloadManager(); // an earlier run fetched the schedule and saved the player's level
                RunDownloads();
                SmurfsSaveService.CreateInstance();
                SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex = 9;
                SmurfsSaveService.Instance.Save();
                PlayerLoop.Quit();
                PlayerLoop.Reset();
                ResetStatic(typeof(QuameVio.ServerService.PriorityDownloadManager), "Toc");

                Launch();
                Assert.Equal("running", SmurfsSaveService.Instance.playerData.activeSeasonalEventId);
            }
        }

        static string Challenge(string id, double startHours, double endHours)
        {
            return "{\"ID\":\"" + id + "\",\"missionType\":0,\"MinVersion\":\"1.0.0\",\"numberOfPlayersToGetCrown\":100,\"startDateTime\":\"" + s_now.AddHours(startHours).ToString("MM-dd-yyyy HH:mm:ss")
                + "\",\"endDateTime\":\"" + s_now.AddHours(endHours).ToString("MM-dd-yyyy HH:mm:ss") + "\",\"rewards\":[{\"from\":1,\"to\":10,\"amount\":3},{\"from\":11,\"to\":100,\"amount\":1}]}";
        }

        [Fact]
        public void ChallengeOpensAfterTheLastLevelPostsTheScoreAndCountsCrownsByRank()
        {
            CdnFolder("ChallengeList.json", "{\"data\":[" + string.Join(",", Challenge("past", -48, -24), Challenge("current", -24, 24), Challenge("next", 24, 48)) + "]}");
            using (Servers())
            {
                Launch();
                bool synced = false;
                SmurfsSaveService.Instance.SyncPlayerData(ok => synced = ok); // as the title screen does
                var player = SmurfsSaveService.Instance.playerData;
                player.highestLevelCompletedIndex = MaxPlayableLevel.MaxLevelNumber - 3;
                RunDownloads();
                Assert.True(PlayerLoop.RunUntil(() => synced, 20));
                player = SmurfsSaveService.Instance.playerData;
                ChallengeManager.CheckWhichChallengeIsActive();
                Assert.True(string.IsNullOrEmpty(player.activeChallengeId));

                player.highestLevelCompletedIndex = MaxPlayableLevel.MaxLevelNumber - 1;
                ChallengeManager.CheckWhichChallengeIsActive();
                Assert.Equal("current", player.activeChallengeId);
                Assert.True(ChallengeManager.challengeIsInProgress);

                var state = ChallengeManager.GetCurrentChallengeState();
                state.progress = 40;
                ChallengeManager.SaveChallengeProgress(state);
                PlayerLoop.RunUntil(() => false, 5);
                int rank = 0;
                SmurfsDynamoDB.Instance.GetChallengeRankForPlayer("current", player.playerId, (ok, data) => rank = data.playerRank); // as the end popup asks
                Assert.True(PlayerLoop.RunUntil(() => rank == 1, 10));
                Assert.Equal(3, ChallengeManager.GetNumberOfCrownsBasedOnRank(rank));
                Assert.Equal(1, ChallengeManager.GetNumberOfCrownsBasedOnRank(50));
                Assert.Equal(0, ChallengeManager.GetNumberOfCrownsBasedOnRank(101));
                Assert.False(ChallengeManager.ShouldRewardPlayerIfChallengeComplete());
            }
        }

        static string Minimap(string id, double startHours, double endHours, int level, params string[] levels)
        {
            return "{\"ID\":\"" + id + "\",\"minVersion\":\"1.0.0\",\"requiredLevel\":" + level + ",\"startDateTime\":\"" + Date(startHours) + "\",\"endDateTime\":\"" + Date(endHours)
                + "\",\"levelsFileList\":[\"" + string.Join("\",\"", levels) + "\"],\"rewardPool\":[\"npc_unknown\",\"npc_painter\",\"npc_farmer\"],\"hoursBeforeComingSoon\":0}";
        }

        [Fact]
        public void MinimapEventStartsTheFirstUnplayedCurrentOneForThePlayersLevelOpensItsLevelsInOrderAndRewardsAnUnownedCharacter()
        {
            CdnFolder("MinimapEventDatabase.json", Encryption.Encrypt("[{\"name\":\"CONTROL\",\"minimapEvents\":[" + string.Join(",",
                Minimap("played", -2, 20, 1, "mm_a.bytes"), Minimap("current", -1, 20, 5, "mm_a.bytes", "mm_b.bytes"), Minimap("next", -1, 30, 1, "mm_a.bytes")) + "]}]"),
                "mm_a.bytes", "a", "mm_b.bytes", "b");
            using (Servers())
            {
                Launch();
                var player = SmurfsSaveService.Instance.playerData;
                player.minimapEventsPlayed.Add("played");
                player.highestLevelCompletedIndex = 2;
                RunDownloads();
                var events = QuameVio.MinimapEvent.MinimapEventManager.Instance;
                Assert.Null(events.GetActiveOrUpcomingEvent());

                player.highestLevelCompletedIndex = 9;
                Assert.Equal("current", events.GetActiveOrUpcomingEvent().ID);
                Assert.Equal("current", player.activeMinimapEventId);
                Assert.True(events.IsUserAllowedToPlayLevel(1));
                Assert.False(events.IsUserAllowedToPlayLevel(2));
                events.RecordLevelWin(1);
                events.RecordLevelLoss();
                Assert.True(events.IsUserAllowedToPlayLevel(2));
                Assert.False(events.ShouldRewardUserForTheCurrentEvent());
                events.RecordLevelWin(2);
                Assert.True(events.ShouldRewardUserForTheCurrentEvent());
                Assert.Equal("npc_painter", events.GetNpcReward(events.GetActiveOrUpcomingEvent()));

                events.CompleteCurrentEvent();
                Assert.Equal("next", events.GetActiveOrUpcomingEvent().ID);
            }
        }

        [Fact]
        public void AfterAMinimapWinTheMapShowsTheNodeJustWonAsCurrentUntilItsAnimationMarksItDone()
        {
            CdnFolder("MinimapEventDatabase.json", Encryption.Encrypt("[{\"name\":\"CONTROL\",\"minimapEvents\":[" + Minimap("current", -1, 20, 1, "mm_a.bytes", "mm_b.bytes") + "]}]"),
                "mm_a.bytes", "a", "mm_b.bytes", "b");
            using (Servers())
            {
                Launch();
                SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex = 9;
                RunDownloads();
                var events = QuameVio.MinimapEvent.MinimapEventManager.Instance;
                Assert.Equal("current", events.GetActiveOrUpcomingEvent().ID);
                events.IntroAnimShownToUser();
                events.RecordLevelWin(1);
                var nodes = new[] { new GameObject("Node1").AddComponent<Animator>(), new GameObject("Node2").AddComponent<Animator>() };
                MetaTest.Wired<SmurfsMinimapSceneManager>("Minimap", "m_buttonAnimators", nodes, "m_avatarAnimator", new GameObject("Avatar").AddComponent<Animator>(),
                    "m_bgAnimator", new GameObject("Background").AddComponent<Animator>());
                PlayerLoop.Frame();
                Assert.Equal((2, 2), (nodes[0].GetInteger("NodeState"), nodes[1].GetInteger("NodeState")));
                RunFor(1.1f);
                Assert.Equal((3, 2), (nodes[0].GetInteger("NodeState"), nodes[1].GetInteger("NodeState")));
            }
        }
    }
}
