using System.Linq;
using QuameVio.Lannodex;
using Xunit;

namespace QuameVio.Tests
{
    public class MissionTests : EngineTest
    {
        [Fact]
        public void MissionsComeInLevelOrderAndRewardTheFixedCharacterOrARandomUnownedOneKeptPerLevel()
        {
            UseCdnIdentifier();
            CdnFolder();
            ResourcesFolder("LevelData/LevelMetaData.json", "[{\"levelIndex\":4,\"isMissionLevel\":true},{\"levelIndex\":9,\"isMissionLevel\":true},{\"levelIndex\":30,\"isMissionLevel\":true}]",
                "NpcDatabase.json", "{\"smurfDataCollection\":[{\"id\":\"npc_x\",\"isRainbowChestable\":true},{\"id\":\"npc_y\",\"isRainbowChestable\":true},"
                    + "{\"id\":\"npc_z\"}],\"decorationDataCollection\":[]}");
            using (Servers())
            {
                Launch();
                var missions = MissionService.Instance;
                Assert.Equal(4, missions.GetNextMissionLevelIndex());
                missions.SetMissionRewardCollected(4);
                Assert.Equal(9, missions.GetNextMissionLevelIndex());
                missions.SetMissionRewardCollected(30);
                Assert.Null(missions.GetNextMissionLevelIndex());

                Assert.Equal(MissionService.heftySmurfNpcId, missions.GetNpcRewardForMission(14));
                string reward = missions.GetNpcRewardForMission(9);
                Assert.Contains(reward, new[] { "npc_x", "npc_y" });
                Assert.Equal(reward, missions.GetNpcRewardForMission(9));

                SmurfsSaveService.Instance.playerData.AddNpcToInventory(reward, SmurfDatabase.Instance, false);
                Assert.Equal(new[] { "npc_x", "npc_y" }.Single(n => n != reward), missions.GetNpcRewardForMission(19));
            }
        }
    }
}
