using System;
using System.Linq;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class QuestTests : EngineTest
    {
        static string Quest(string id, int type, int level = 1)
        {
            return "{\"id\":\"" + id + "\",\"questType\":" + type + ",\"goalAmount\":10,\"requiredLevel\":" + level + ",\"rewardType\":1}";
        }

        [Fact]
        public void DailyQuestsOpenAtTheirLevelThreeOfDifferentTypesThenOneMorePerCooldown()
        {
            UseCdnIdentifier();
            CdnFolder("QuestDatabaseV2.json", Encryption.Encrypt("{\"m_cohorts\":[{\"cohort\":\"CONTROL\",\"quests\":[" + string.Join(",",
                Quest("red1", 4), Quest("red2", 4), Quest("blue", 5), Quest("super", 1), Quest("late", 2, level: 40)) + "]}]}"));
            using (Servers())
            {
                Launch();
                var player = SmurfsSaveService.Instance.playerData;
                player.highestLevelCompletedIndex = 4;
                QuestManager.Initialize(SmurfsSaveService.Instance); // as the title screen does
                RunDownloads();
                PlayerLoop.Frame();
                Assert.Empty(QuestManager.GetActiveQuests());

                player.highestLevelCompletedIndex = 9;
                PlayerLoop.Frame();
                var quests = QuestManager.GetActiveQuests();
                Assert.Equal(3, quests.Count);
                Assert.Equal(3, quests.Select(q => q.questData.questType).Distinct().Count());
                Assert.DoesNotContain(quests, q => q.questData.id == "late");

                QuestManager.CompleteQuest(quests[0]);
                PlayerLoop.Frame();
                Assert.Equal(2, QuestManager.GetActiveQuests().Count);
                player.lastQuestRefreshTime = DateTimeOffset.UtcNow.AddHours(-25);
                PlayerLoop.Frame();
                Assert.Equal(3, QuestManager.GetActiveQuests().Count);
                Assert.Equal(3, QuestManager.GetActiveQuests().Select(q => q.questData.questType).Distinct().Count());
            }
        }
    }
}
