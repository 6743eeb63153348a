using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.ServerService;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>Daily quests (QuestManager, started by the title screen; the shipped settings unlock them at level 10
    /// with a 24 hour cooldown) and pinned quests, over the remote settings and the save service.</summary>
    public class QuestTests : MetaTest
    {
        /// <summary>
        /// Builds one quest entry of the JSON database, adding decorationId only when a decoration
        /// is given.
        /// </summary>
        static string Quest(string id, QuestType type, int goal, int level = 1, string decoration = null)
        {
            return "{\"id\":\"" + id + "\",\"questType\":" + (int)type + ",\"goalAmount\":" + goal + ",\"requiredLevel\":" + level
                + (decoration == null ? "" : ",\"decorationId\":\"" + decoration + "\"") + "}";
        }

        public QuestTests()
        {
            // QuestManager keeps these in statics, so each test resets them to start
            // uninitialised.
            ResetStatic(typeof(QuestManager), "s_isInitialized");
            ResetStatic(typeof(QuestManager), "s_activeQuests");
            // CONTROL has two beatLevel quests and an ads quest needing level 50. Cohort B has
            // only "pop".
            ResourcesFolder("QuestDatabase.json", "{\"m_cohorts\":[{\"cohort\":\"CONTROL\",\"quests\":[" + string.Join(",", Quest("levels", QuestType.beatLevel, 2),
                Quest("rainbow", QuestType.useRainbowBubble, 1), Quest("well", QuestType.placeDecoration, 1, decoration: "deco_well"),
                Quest("levels5", QuestType.beatLevel, 5), Quest("ads", QuestType.watchAd, 1, level: 50)) + "]},"
                + "{\"cohort\":\"B\",\"quests\":[" + Quest("pop", QuestType.popAnyBubble, 100) + "]}]}");
            LoadConstants();
            Start();
        }

        /// <summary>The services as ServiceInitializer creates them and the quests as the title screen starts them.</summary>
        static void Start()
        {
            SmurfsSaveService.CreateInstance();
            DownloadManager.CreateInstance();
            QuestManager.Initialize(SmurfsSaveService.Instance);
        }

        /// <summary>A new run of the program, its remote settings updated with these before the title starts the quests.</summary>
        static void Restart(params (string id, string[] attributes)[] settings)
        {
            SmurfsSaveService.Instance.Save();
            PlayerLoop.Reset();
            ResetStatic(typeof(QuestManager), "s_isInitialized");
            LoadConstants();
            if (settings.Length > 0) UpdateRemoteSettings(settings);
            Start();
        }

        static List<Quest> Active { get { return QuestManager.GetActiveQuests(); } }

        static Quest Active1(QuestType type) { return Active.Single(q => q.questData.questType == type); }

        [Fact]
        public void QuestsStartThreeAtOnceWhenUnlockedCountTheirEventsAndOneMoreComesPerCooldown()
        {
            Player.highestLevelCompletedIndex = 7;
            PlayerLoop.Frame();
            Assert.Empty(Active);

            // Index 7 does not unlock quests but 9 does, giving three at once, one per type. The
            // level 50 ads quest is left out, and only one of the two beatLevel quests is drawn.
            Player.highestLevelCompletedIndex = 9;
            PlayerLoop.Frame();
            Assert.Equal(new[] { QuestType.beatLevel, QuestType.useRainbowBubble, QuestType.placeDecoration }.OrderBy(t => t), Active.Select(q => q.questData.questType).OrderBy(t => t));
            var progress = new List<(string, int, int)>();
            QuestManager.QuestProgressChangeEvent += (quest, from, to) => progress.Add((quest.questData.id, from, to));

            QuestEventBus.Publish(EQuestCategory.CompletedLevels, 1);
            // Placing another decoration does not count for the well quest. A second deco_well
            // after its goal of 1 raises no more progress.
            QuestEventBus.Publish((int)QuestType.placeDecoration, 1, "deco_mushroom");
            QuestEventBus.Publish((int)QuestType.placeDecoration, 1, "deco_well");
            QuestEventBus.Publish((int)QuestType.placeDecoration, 1, "deco_well");
            Assert.Equal(new[] { (Active1(QuestType.beatLevel).questData.id, 0, 1), ("well", 0, 1) }, progress);
            var well = Active1(QuestType.placeDecoration);
            Assert.True(well.isCompleted);

            // Completing drops the quest from the active and saved lists, and its slot waits for
            // the cooldown.
            QuestManager.CompleteQuest(well);
            PlayerLoop.Frame();
            Assert.Equal(2, Active.Count);
            Assert.DoesNotContain(Player.currentQuestStatusList, s => s.id == "well");

            // 25 hours passes the 24 hour cooldown. The only placeDecoration quest, "well", comes
            // back at 0 progress with its encounter count at 2.
            Player.lastQuestRefreshTime = DateTimeOffset.UtcNow.AddHours(-25);
            PlayerLoop.Frame();
            Assert.Equal("well", Active1(QuestType.placeDecoration).questData.id);
            Assert.Equal(0, Active1(QuestType.placeDecoration).progress);
            Assert.Equal(2, Player.encounteredQuests.Single(q => q.id == "well").count);
        }

        [Fact]
        public void AQuestMayBeChangedOnceADayForOneOfAnotherTypeAndAQuestOffTheCohortsListIsDroppedAtStart()
        {
            Player.highestLevelCompletedIndex = 9;
            PlayerLoop.Frame();
            // Changing is refused before any quest is completed and allowed after one is.
            Assert.False(QuestManager.CanChangeQuest());

            QuestEventBus.Publish(EQuestCategory.CompletedLevels, 1);
            QuestManager.CompleteQuest(Active1(QuestType.placeDecoration));
            Assert.True(QuestManager.CanChangeQuest());
            // The rainbow quest is swapped for "well", of another type. A second change the same
            // day is refused.
            Assert.Equal("well", QuestManager.ChangeQuest(Active1(QuestType.useRainbowBubble)).questData.id);
            Assert.False(QuestManager.CanChangeQuest());

            // Progress and the swapped quest survive a restart.
            Restart();
            Assert.Equal(1, Active1(QuestType.beatLevel).progress);
            Assert.Equal("well", Active1(QuestType.placeDecoration).questData.id);
            // None of the active quests is on cohort B's list, so all are dropped at start. The
            // next cooldown then brings "pop".
            Restart(("PAPAS_QUEST_SHEET_GROUP", new[] { "value", "B" }));
            Assert.Empty(Active);
            Player.lastQuestRefreshTime = DateTimeOffset.UtcNow.AddHours(-25);
            PlayerLoop.Frame();
            Assert.Equal("pop", Assert.Single(Active).questData.id);
        }

        [Fact]
        public void TheBKeyCompletesTheFirstListedQuestWithoutItsRewardAndTheCooldownSlotTakesItsPlace()
        {
            Player.highestLevelCompletedIndex = 9;
            PlayerLoop.Frame();
            NewPopupService.CreateInstance();
            QuameVio.Frameworks.Localization.Localization.CreateInstance(DownloadManager.Instance);
            RewardSystemService.CreateInstance(SmurfsSaveService.Instance, DownloadManager.Instance);
            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            T Prefab<T>(string name, params object[] fields) where T : Component
            {
                var item = Wired<T>(name, fields);
                // Each field's component is parented under the item, as a prefab's parts are.
                for (int i = 1; i < fields.Length; i += 2) ((Component)fields[i]).transform.SetParent(item.transform, false); // its parts
                item.transform.SetParent(prefabs, false);
                return item;
            }
            var attach = new GameObject("Quests").transform;
            var active = Prefab<ActiveQuestItem>("Active", "m_fillImage", Wired<ImageFillMeter>("Fill"),
                "m_toolTipButton", Wired<RewardChestTooltipButton>("Chest"));
            var pane = Wired<MissionPaneView>("MissionPane", "m_activeQuestItemPrefab", active, "m_cooldownQuestItemPrefab", Prefab<CooldownQuestItem>("Cooldown"),
                "m_lockedQuestItemPrefab", Prefab<LockedQuestItem>("Locked"), "m_attachPoint", attach, "m_iconDb", ScriptableObject.CreateInstance<IconDatabase>());
            PlayerLoop.Frame();
            pane.ShowPane();
            var first = attach.GetChild(0).GetComponent<ActiveQuestItem>().quest;
            Assert.Equal(3, attach.childCount);
            var held = (Player.GetCoins(), Player.GetSmurfBerries());

            // Pressing and releasing B over two frames completes the first listed quest. A
            // cooldown item takes the last place, and coins and berries stay as they were.
            Input.SetKey(KeyCode.B, true);
            PlayerLoop.Frame();
            Input.SetKey(KeyCode.B, false);
            PlayerLoop.Frame();
            Assert.Equal(2, Active.Count);
            Assert.DoesNotContain(first, Active);
            Assert.Equal(new[] { "Active(Clone)", "Active(Clone)", "Cooldown(Clone)" }, attach.Cast<Transform>().Select(t => t.name));
            Assert.Equal(held, (Player.GetCoins(), Player.GetSmurfBerries()));
        }

        /// <summary>
        /// Builds one pinned quest entry. By default it is type 0, version 1.0.0, with no starred
        /// NPCs.
        /// </summary>
        static string Pinned(string id, int sort, int level, int last, int type = 0, string minVersion = "1.0.0", string starred = "")
        {
            return "{\"id\":\"" + id + "\",\"sortOrder\":" + sort + ",\"minVersion\":\"" + minVersion + "\",\"locationId\":\"villageLocation\",\"requiredLevel\":" + level
                + ",\"lastLevelAvailableOn\":" + last + ",\"pinnedQuestType\":" + type + ",\"pinnedQuestAmount\":2,\"starredNpcs\":[" + starred + "]}";
        }

        [Fact]
        public void PinnedQuestIsTheCohortsFirstUnplayedOneForTheNextLevelAndCountsItsStarredNpcsAtItsLocation()
        {
            UseCdnIdentifier();
            // "newer" needs version 9.0.0 and is never picked. Of the rest, the lowest sortOrder
            // whose requiredLevel the next level reaches wins.
            CdnFolder("PinnedQuestsDatabase.json", Encryption.Encrypt("[{\"cohort\":\"CONTROL\",\"quests\":["
                + string.Join(",", Pinned("place", 3, 4, 30, type: 1, starred: "\"npc_baker\",\"npc_painter\""), Pinned("reach", 1, 5, 20), Pinned("newer", 2, 3, 30, minVersion: "9.0.0"))
                + "]},{\"cohort\":\"B\",\"quests\":[" + Pinned("b", 1, 1, 99) + "]}]"));
            using (Servers())
            {
                PlayerLoop.Reset();
                DownloadManager.CreateInstance(); // an earlier run fetches it
                RunDownloads();
            }
            PlayerLoop.Reset();
            StartGame(); // a new run: ServiceInitializer starts the pinned quests, which read that file
            // At index 2 the next level is 3, below both "place" (4) and "reach" (5), so there is
            // no pinned quest.
            Player.highestLevelCompletedIndex = 2;
            PinnedQuestsManager.CheckForNewQuest();
            Assert.Null(PinnedQuestsManager.GetActiveEvent());

            // At index 5 both qualify and "reach" has the lower sortOrder. Its progress reads 6.
            Player.highestLevelCompletedIndex = 5;
            PinnedQuestsManager.CheckForNewQuest();
            var reach = PinnedQuestsManager.GetActiveEvent().Value;
            Assert.Equal("reach", reach.Id);
            Assert.Equal(6, PinnedQuestsManager.GetProgressForQuest(reach));

            PinnedQuestsManager.CompleteCurrentQuest();
            var place = PinnedQuestsManager.GetActiveEvent().Value;
            Assert.Equal("place", place.Id);
            // Only NPCs at the quest's village location count, and the two bakers count once,
            // giving progress 1.
            Player.placematPositions.npcs = new[] { new NpcPlacematData("b1", "npc_baker", "villageLocation", new int2(0, 0), false),
                new NpcPlacematData("b2", "npc_baker", "villageLocation", new int2(4, 0), false), new NpcPlacematData("p", "npc_painter", "forestLocation", new int2(0, 0), false) };
            Assert.Equal(1, PinnedQuestsManager.GetProgressForQuest(place));

            // After the cohort switch the next quest comes from B. Only the two CONTROL quests
            // played are recorded.
            UpdateRemoteSettings(("PINNED_QUEST_GROUP", new[] { "value", "B" }));
            PinnedQuestsManager.CompleteCurrentQuest();
            Assert.Equal("b", PinnedQuestsManager.GetActiveEvent().Value.Id);
            Assert.Equal(new[] { "reach", "place" }, Player.pinnedQuestsPlayed);
        }
    }
}
