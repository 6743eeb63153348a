using System;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class RemoteSettingsTests : EngineTest
    {
        [Fact]
        public void GameConstantsReadServedStoreItemsUpToTheFirstGapAndGracePeriodsBySku()
        {
            LoadConstants();
            // PACK2 is absent, so the read stops after PACK1 and PACK3 is never loaded. The
            // sku-specific grace period for coinpack1 overrides the general value of 2.
            UpdateRemoteSettings(
                ("STORE_ITEM_COIN_PACK1", new[] { "skuSuffix", "coinpack1", "coinValue", "1000", "RainbowBubble", "2" }),
                ("STORE_ITEM_COIN_PACK3", new[] { "skuSuffix", "coinpack3", "coinValue", "3000" }),
                ("INTERSTITIAL_GRACE_PERIOD", new[] { "value", "2" }),
                ("INTERSTITIAL_GRACE_PERIOD_COINPACK1", new[] { "value", "7" }));

            var item = Assert.Single(GameConstants.StoreItemDataInfos);
            Assert.Equal(StoreItemData.DataType.COIN_PACK, item.dataType);
            Assert.Equal(1000, GameConstants.GetCoinQuantityForIap("coinpack1"));
            Assert.Equal(2, GameConstants.GetInfoForIap("coinpack1").rainbowBubble);
            // A sku whose item was never read has no coin quantity and gives 0.
            Assert.Equal(0, GameConstants.GetCoinQuantityForIap("coinpack3"));
            Assert.Equal(7, GameConstants.GetInterstitialGracePeriod("coinpack1"));
            // coinpack3 has no grace period of its own, so it falls back to the general
            // INTERSTITIAL_GRACE_PERIOD of 2.
            Assert.Equal(2, GameConstants.GetInterstitialGracePeriod("coinpack3"));
        }

        [Fact]
        public void StoreItemsParseBoostersAndDecorationsIntoRewardsAndBoosterPricesComeFromTheConstants()
        {
            LoadConstants();
            // Booster names match without regard to case. Quantity 0 and unknown names ("Nothing")
            // are dropped. "deco_a(3), deco_b" gives three deco_a unlocks and one deco_b unlock,
            // each with quantity 1.
            UpdateRemoteSettings(("STORE_ITEM_BUNDLE_PACK1", new[] { "skuSuffix", "bundle1", "rainbowbubble", "2", "StarShower", "0", "Nothing", "4",
                "decorations", "deco_a(3), deco_b" }));

            var rewards = GameConstantsUtils.CreateBoosterToupleInStoreItemData(Assert.Single(GameConstants.StoreItemDataInfos));
            Assert.Equal(new[] { "RainbowBubble 2 ", "NPCUnlock 1 deco_a", "NPCUnlock 1 deco_a", "NPCUnlock 1 deco_a", "NPCUnlock 1 deco_b" },
                rewards.ConvertAll(r => r.booster + " " + r.GetRolledQuantity() + " " + r.NPCID));

            // A random touple rolls within min..max inclusive, so every roll of 2..3 must land on
            // 2 or 3.
            var random = new BoosterTouple(BoosterType.SuperFill, true, 2, 3, null);
            for (int i = 0; i < 20; i++)
            {
                random.Roll();
                Assert.InRange(random.GetRolledQuantity(), 2, 3);
            }

            var boosters = ScriptableObject.CreateInstance<QuameVio.Lannodex.BoosterDatabase>();
            UpdateRemoteSettings(("BOOSTERPRICE_STARSHOWER_SALE", new[] { "value", "60" }));
            // The base price 100 comes from the loaded constants and only the sale price comes
            // from the remote key. A booster with no sale key costs 0 on sale, and one with no
            // price at all costs int.MaxValue.
            Assert.Equal(100, boosters.GetCoinCost(BoosterType.StarShower));
            Assert.Equal(60, boosters.GetCoinCostSale(BoosterType.StarShower));
            Assert.Equal(0, boosters.GetCoinCostSale(BoosterType.SuperFill));
            Assert.Equal(int.MaxValue, boosters.GetCoinCost(BoosterType.Twinkle));
        }

        static string[] Sale(bool enabled, double startDays, double endDays, string sku)
        {
            // The dates are relative to now and in round-trip "o" format, so each sale's window
            // holds whenever the test runs.
            var now = DateTimeOffset.UtcNow;
            return new[] { "isEnabled", enabled ? "true" : "false", "startDate", now.AddDays(startDays).ToString("o"), "endDate", now.AddDays(endDays).ToString("o"),
                "sku", sku, "coins", "500", "maxViewCount", "3", "maxPurchaseCount", "1", "RainbowBubble", "2" };
        }

        [Fact]
        public void FlashSaleLoaderTakesTheFirstEnabledCurrentSaleAndCountsViewsPerSale()
        {
            IAMSaleManager.CreateInstance();
            LoadConstants();
            Assert.Null(IAMSaleManager.Instance.ActiveFlashSaleIAM);

            // A view count stored before the sale loads must not count against this sale, so the
            // newly loaded sale is still allowed.
            PlayerPrefs.SetInt("FlashSaleIAMViewCount", 3);
            // 1 has ended, 2 is disabled and 3 has not started. 4 is the first one enabled and
            // current, so it wins over 5.
            UpdateRemoteSettings(
                ("FLASH_SALE_IAM_1", Sale(true, -3, -1, "ended")),
                ("FLASH_SALE_IAM_2", Sale(false, -1, 1, "disabled")),
                ("FLASH_SALE_IAM_3", Sale(true, 1, 2, "coming")),
                ("FLASH_SALE_IAM_4", Sale(true, -1, 1, "current")),
                ("FLASH_SALE_IAM_5", Sale(true, -1, 1, "next")));

            var sale = IAMSaleManager.Instance.ActiveFlashSaleIAM;
            Assert.Equal("current", sale.sku);
            Assert.Equal(2, sale.boosterRewards[BoosterType.RainbowBubble]);
            Assert.True(sale.IsAllowedToBeShown());

            PlayerPrefs.SetInt("FlashSaleIAMViewCount", 3);
            // maxViewCount is 3, so 3 views reach the limit.
            Assert.False(sale.IsAllowedToBeShown());
            // Reloading the same sale keeps its view count rather than starting it over.
            SwrveComponent.Instance.SDK.ResourcesUpdatedCallback();
            Assert.False(IAMSaleManager.Instance.ActiveFlashSaleIAM.IsAllowedToBeShown());
        }
    }
}
