using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>Missions: the reward of a mission level (every fifth level in the shipped level data) and the
    /// mission list of the Collection FSM, over the mission service as ServiceInitializer creates it.</summary>
    public class MissionTests : MetaTest
    {
        readonly FsmEvent m_yes = new FsmEvent("yes"), m_no = new FsmEvent("no");

        static string Smurf(string id, bool chestable = true)
        {
            return "{\"id\":\"" + id + "\",\"isRainbowChestable\":" + (chestable ? "true" : "false") + "}";
        }

        public MissionTests()
        {
            ResourcesFolder(
                "NpcDatabase.json", "{\"smurfDataCollection\":[" + string.Join(",", Smurf("HeftySmurf"), Smurf("npc_a"), Smurf("npc_b"), Smurf("WinterSmurfette"), Smurf("npc_c", false))
                    + "],\"decorationDataCollection\":[]}",
                "MissionDatabase.json", "{\"m_missionInfos\":[{\"missionId\":\"m1\",\"missionGiverSmurfId\":\"PapaSmurf\",\"unlocksSmurfId\":\"npc_a\",\"itemGoals\":["
                    + "{\"itemName\":\"acorn\",\"totalQuantity\":3},{\"itemName\":\"leaf\",\"totalQuantity\":2}]},{\"missionId\":\"m2\",\"unlocksSmurfId\":\"npc_b\"}]}");
            StartProgram();
        }

        static MissionService Missions { get { return MissionService.Instance; } }

        static void Own(string npcId)
        {
            Player.placematPositions.npcs = Player.placematPositions.npcs.Append(new NpcPlacematData(npcId, npcId, "villageLocation", new int2(0, 0), false)).ToArray();
        }

        [Fact]
        public void AMissionLevelsRewardWaitsUntilCollectedAndTheNextMissionLevelFollows()
        {
            var fsm = CollectionFsm();
            Player.highestLevelCompletedIndex = 14;
            Assert.Same(m_yes, Enter(fsm, new WasMivilinCollectedAction { yesEvent = m_yes, noEvent = m_no }));
            Assert.Equal(4, Missions.GetNextMissionLevelIndex());
            Assert.Equal("HeftySmurf", Missions.GetNpcRewardForMission(14));

            Enter(fsm, new CompleteMissionAction());
            Assert.Same(m_no, Enter(fsm, new WasMivilinCollectedAction { yesEvent = m_yes, noEvent = m_no }));
            Assert.Equal(19, Missions.GetNextMissionLevelIndex());
            Player.highestLevelCompletedIndex = 15;
            Assert.Same(m_no, Enter(fsm, new WasMivilinCollectedAction { yesEvent = m_yes, noEvent = m_no }));
        }

        [Fact]
        public void AMissionCharacterIsTheLevelsOwnUntilOwnedThenARollOfUnownedChestableOnesKeptForThatLevelOrNoneOnceAllAreOwned()
        {
            Own("HeftySmurf");
            Own("npc_a");
            Player.highestLevelCompletedIndex = 30;
            Assert.Equal("npc_b", Missions.GetNpcRewardForMission(14));
            Own("npc_b");
            Assert.Equal("npc_b", Missions.GetNpcRewardForMission(14));
            Assert.Equal("RainbowChest", Missions.GetMissionRewardIconId());

            Player.highestLevelCompletedIndex = 40;
            Assert.Equal("WinterSmurfette", Missions.GetNpcRewardForMission(29));
            Own("WinterSmurfette");
            Assert.Equal(string.Empty, Missions.GetNpcRewardForMission(34)); // no character left to roll
        }

        [Fact]
        public void TheCurrentMissionIsTheFirstWhoseCharacterIsNotOwnedAndCountsItsGoalsOnceAccepted()
        {
            var fsm = CollectionFsm();
            Assert.Equal("m1", Missions.GetCurrentMissionInfo().missionId);
            Assert.All(Missions.GetItemGoals("m1"), g => Assert.Equal(0, g.currentQuantity));

            Missions.AcceptMission("m1");
            Assert.Equal("m1", Player.currentMissionId);
            var items = Player.missionProgress["m1"].items;
            Assert.Equal(new[] { ("acorn", 3), ("leaf", 2) }, items.Select(i => (i.stringId, i.totalQuantity)));
            Assert.Same(m_no, Enter(fsm, new WereItemsCollectedAction { yesEvent = m_yes, noEvent = m_no }));

            items[0] = new ItemProgress { stringId = "acorn", beforeQuantity = 1, afterQuantity = 7, totalQuantity = 3 };
            Missions.AcceptMission("m1");
            Assert.Same(m_yes, Enter(fsm, new WereItemsCollectedAction { yesEvent = m_yes, noEvent = m_no }));
            Missions.GetAllItemsProgress(out int collected, out int goal);
            Assert.Equal((3, 5), (collected, goal));
            Assert.Same(m_no, Enter(fsm, new WereAllItemsCollectedAction { yesEvent = m_yes, noEvent = m_no }));

            items[1] = new ItemProgress { stringId = "leaf", afterQuantity = 2, totalQuantity = 2 };
            Assert.Same(m_yes, Enter(fsm, new WereAllItemsCollectedAction { yesEvent = m_yes, noEvent = m_no }));

            Own("npc_a");
            Assert.Equal("m2", Missions.GetCurrentMissionInfo().missionId);
            Assert.Same(m_no, Enter(fsm, new WereAllItemsCollectedAction { yesEvent = m_yes, noEvent = m_no }));
        }
    }
}
