using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.ServerService;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class RewardTests : EngineTest
    {
        static string Reward(string cohort, int pool, int weight, string booster, int quantity)
        {
            // One entry of the reward database, with a single booster.
            return "{\"cohort\":\"" + cohort + "\",\"pool\":" + pool + ",\"weight\":" + weight + ",\"boosters\":[{\"booster\":\"" + booster + "\",\"quantity\":" + quantity + "}]}";
        }

        /// <summary>The services as ServiceInitializer creates them, over the remote settings of the SDK start.</summary>
        static SmurfsSaveService Launch()
        {
            LoadConstants();
            DownloadManager.CreateInstance();
            SmurfsSaveService.CreateInstance();
            // The reward service takes the save and download services, so they must exist first.
            RewardSystemService.CreateInstance(SmurfsSaveService.Instance, DownloadManager.Instance);
            return SmurfsSaveService.Instance;
        }

        static string Draw(int highestLevel, ChestType chest)
        {
            var reward = RewardSystemService.Instance.GetRewardForChestType(highestLevel, chest);
            return string.Join(",", reward.boosters.Select(b => b.booster + " " + b.GetRolledQuantity()));
        }

        [Fact]
        public void ChestRewardsAreDrawnByWeightFromTheChestsPoolForTheCohortUpToThePlayersLevel()
        {
            UseCdnIdentifier();
            // Encrypted as the CDN serves it. Wood draws from pool 0, Silver from pool 1 and
            // Jeweled from pool 3. Cohort B is ignored until the remote group selects it.
            CdnFolder("RewardDatabaseV3.json", QuameVio.Encryption.Encrypt("[" + string.Join(",",
                Reward("CONTROL", 0, 1, "CoinsSingle", 50), Reward("CONTROL", 1, 1, "StarShower", 1), Reward("CONTROL", 1, 3, "CoinsSingle", 75),
                Reward("CONTROL", 3, 0, "ColorClear", 9), Reward("CONTROL", 3, 1, "VerticalZap", 2), Reward("B", 0, 1, "CoinsSingle", 999)) + "]"));
            using (Servers())
            {
                Launch();
                RunDownloads();

                Assert.Equal("CoinsSingle 50", Draw(0, ChestType.Wood));
                // At level 2 the StarShower entry of pool 1 is never drawn; only the coin entry
                // is.
                var early = Enumerable.Range(0, 30).Select(i => Draw(2, ChestType.Silver)).Distinct();
                Assert.Equal(new[] { "CoinsSingle 75" }, early);
                var later = Enumerable.Range(0, 200).Select(i => Draw(10, ChestType.Silver)).ToList();
                // With weights 1 and 3, StarShower is about a quarter of 200 draws (around 50).
                // The range allows for chance.
                Assert.InRange(later.Count(d => d == "StarShower 1"), 20, 80);
                // An entry of weight 0 (ColorClear) is never drawn.
                Assert.Equal(new[] { "VerticalZap 2" }, Enumerable.Range(0, 30).Select(i => Draw(30, ChestType.Jeweled)).Distinct());

                var gold = RewardSystemService.Instance.GetRewardForChestType(10, ChestType.Gold).boosters;
                // The Gold chest's quantities are random in these ranges, not taken from the
                // database.
                Assert.InRange(gold.Single(b => b.booster == BoosterType.CoinsSingle).GetRolledQuantity(), 101, 150);
                Assert.InRange(gold.Single(b => b.booster == BoosterType.SmurfberrySingle).GetRolledQuantity(), 81, 100);

                var hefty = RewardSystemService.Instance.GetRewardForChestType(10, ChestType.Hefty1).boosters;
                Assert.Equal(9, hefty.Single(b => b.booster == BoosterType.UnlimitedHearts).quantity);
                // Hefty1 holds 9 unlimited hearts plus other boosters totalling 6.
                Assert.Equal(6, hefty.Where(b => b.booster != BoosterType.UnlimitedHearts).Sum(b => b.quantity));

                // Switching the cohort makes the draws come from the B entries instead of CONTROL.
                UpdateRemoteSettings(("CHEST_REWARD_SHEET_GROUP", new[] { "value", "B" }));
                Assert.Equal("CoinsSingle 999", Draw(0, ChestType.Wood));
            }
        }

        [Fact]
        public void AHeftysRankOutsideTheRankedOnesGetsAWoodChestDrawnFromItsPool()
        {
            UseCdnIdentifier();
            CdnFolder("RewardDatabaseV3.json", QuameVio.Encryption.Encrypt("[" + Reward("CONTROL", 0, 1, "VerticalZap", 2) + "]"));
            using (Servers())
            {
                Launch();
                RunDownloads();

                // Rank 0 is outside the ranked places, so the reward is a Wood chest from pool 0.
                var reward = RewardSystemService.Instance.GetRewardBasedOnRankForHeftysChallenge(0);
                Assert.Equal("VerticalZap 2", string.Join(",", reward.boosters.Select(b => b.booster + " " + b.GetRolledQuantity())));
            }
        }

        [Fact]
        public void ARewardIsAddedToTheCoinsBerriesBoostersHeartsAndCharacters()
        {
            HeartService hearts = null;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => hearts = new GameObject("HeartService").AddComponent<HeartService>(); // the scene holds it
            var save = Launch();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Collection");
            PlayerLoop.Frame();
            var reward = new RewardData { boosters = new List<BoosterTouple> {
                new BoosterTouple(BoosterType.CoinsSingle, 120), new BoosterTouple(BoosterType.SmurfberrySingle, 30),
                new BoosterTouple(BoosterType.RainbowBubble, 2), new BoosterTouple(BoosterType.UnlimitedHearts, 3),
                new BoosterTouple(BoosterType.NPCUnlock, 1, "npc_baker") } };

            RewardSystemService.Instance.UpdateRewardDataInInventory(reward, RewardSequenceType.DAILYGIFT);

            Assert.Equal(120, save.playerData.GetCoins());
            Assert.Equal(30, save.playerData.GetSmurfBerries());
            Assert.Equal(2, save.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            // 3 unlimited hearts give 3 hours. The lower bound allows for time already run down.
            Assert.InRange(hearts.unlimitedHeartsTimeLeft.Value.TotalHours, 2.9, 3);
            Assert.Contains("npc_baker", save.playerData.unlockedNPCs);
        }

        [Fact]
        public void ADeeplinksRewardsPlayInTheRewardSequenceAndGoToTheInventoryOnceItEnds()
        {
            StartProgram();
            LoadConstants();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Collection");
            PlayerLoop.Frame();
            var player = SmurfsSaveService.Instance.playerData;
            Sony.Deeplinks.Process("grantRewards-{\"rainbowBubble\":2,\"coins\":100}"); // as a message's button does
            var popup = QuameVio.Popups.NewPopupService.Instance.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            Assert.True(popup.isOn);
            // While the sequence plays, nothing reaches the inventory yet.
            PlayerLoop.RunUntil(() => false, 60);
            Assert.Equal((true, 0), (popup.isOn, player.GetCoins()));
            Assert.True(PlayerLoop.RunUntil(() => !popup.isOn, 300));
            Assert.Equal(100, player.GetCoins());
            Assert.Equal(2, player.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
        }
    }
}
