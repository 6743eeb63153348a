using System;
using System.Linq;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The player record as the save service loads it from the device.</summary>
    public class RecordTests : MetaTest
    {
        static SmurfsPlayerData Load()
        {
            SmurfsSaveService.CreateInstance();
            return SmurfsSaveService.Instance.playerData;
        }

        static SmurfsPlayerData Reload()
        {
            SmurfsSaveService.Instance.Save();
            PlayerLoop.Reset();
            return Load();
        }

        [Fact]
        public void AnOldRecordsCoinsAreTurnedIntoBerriesByTierOnceAndItsLevelsLocationsAreAdded()
        {
            var player = Load();
            // A record without the conversion flag gets 35000 berries for 50000 coins and keeps
            // the coins.
            player.AddCoins(50000);
            player.smurfberryCoinConverted = false;
            // Index 18 adds the forest and village locations, keeping the old one.
            player.highestLevelCompletedIndex = 18;
            player.UnlockedCollectionLocations = new System.Collections.Generic.List<string> { "oldLocation" };

            player = Reload();
            Assert.Equal((50000, 35000), (player.GetCoins(), player.GetSmurfBerries()));
            Assert.True(player.smurfberryCoinConverted);
            Assert.Equal(new[] { "forestLocation", "oldLocation", "villageLocation" }, player.UnlockedCollectionLocations.OrderBy(l => l));

            // A second load does not convert again.
            player = Reload();
            Assert.Equal(35000, player.GetSmurfBerries());
        }

        [Fact]
        public void AMissionsCharacterJoinsTheInventoryOnceAndEachDecorationAsANewOne()
        {
            StartProgram();
            var player = Player;
            var npcs = SmurfDatabase.Instance;
            Assert.Equal(NpcType.SMURF, npcs.GetNpcType(player.placematPositions.npcs[0].npcId));
            // With the last mission reward at index 9, the next reward icon is TrappedSmurf.
            player.levelIndexOfLastCollectedMissionReward = 9;
            Assert.Equal("TrappedSmurf", MissionService.Instance.GetMissionRewardIconId());
            string reward = MissionService.Instance.GetNpcRewardForMission(14);
            // A character is added once, the first call marking it bought, and its unique id is
            // its npcId. Each decoration is a new entry with its own id, and an unknown id adds
            // nothing.
            player.AddNpcToInventory(reward, npcs, true);
            player.AddNpcToInventory(reward, npcs, false);
            player.AddNpcToInventory("deco_well", npcs, false);
            player.AddNpcToInventory("deco_well", npcs, false);
            player.AddNpcToInventory("unknown", npcs, false);

            var added = player.placematPositions.npcs.Skip(1).ToList();
            Assert.Equal(new[] { "HeftySmurf", "deco_well", "deco_well" }, added.Select(n => n.npcId));
            Assert.All(added, n => Assert.Equal("INVENTORY", n.location));
            Assert.True(added[0].wasPurchased);
            Assert.Equal("HeftySmurf", added[0].uniqueNpcId);
            Assert.Equal(3, added.Select(n => n.uniqueNpcId).Distinct().Count());
            Assert.Contains("deco_well", player.unlockedNPCs);
        }

        [Fact]
        public void TheDailyGiftStartsAtDayZeroGoesOnTheNextDayAndStartsAgainAfterAMissedOne()
        {
            var player = Load();
            // A new record is on day 0. A gift awarded today gives null, one yesterday gives day
            // 4, and a missed day goes back to 0.
            Assert.Equal(0, player.GetDailyGiftDay());
            player.dailyGiftStreak = 3;
            player.dailyGiftLastTimeAwarded = DateTimeOffset.Now;
            Assert.Null(player.GetDailyGiftDay());
            player.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-1);
            Assert.Equal(4, player.GetDailyGiftDay());
            player.dailyGiftLastTimeAwarded = DateTimeOffset.Now.AddDays(-2);
            Assert.Equal(0, player.GetDailyGiftDay());
        }
    }
}
