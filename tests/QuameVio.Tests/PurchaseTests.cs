using System.Collections.Generic;
using QuameVio.Lannodex;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace QuameVio.Tests
{
    public class PurchaseTests : EngineTest
    {
        [Fact]
        public void BeforeTheRemoteSettingsLoadAFailedDeeplinkPurchaseKeepsNoRewardAndAPaidOneIsStillRefusedByTheReceiptServer()
        {
            UseCdnIdentifier();
            using (Servers())
            {
                QuameVio.Start.FirstScene.BuildWhenLoaded();
                StartProgram(); // no age given yet, so the remote settings wait for it
                Assert.True(PlayerLoop.RunUntil(() => PurchaseService.Instance.PurchaseEnabled(), 20), "billing did not start");
                Sony.Deeplinks.Process("iap-coinpack2-777"); // a message's purchase of 777 coins, failed: its reward is not kept for a later purchase
                PlayerLoop.RunUntil(() => false, 10);
                Assert.DoesNotContain(Sony.Analytics.GetRewardDataForIAP(string.Format(CoinStorePopupV2.SKU_FORMAT, "coinpack2")).boosters, b => b.quantity == 777);

                // The remote settings are still waiting for the age.
                Assert.False(GameConstants.ConstantsLoaded);
                // The store now pays, yet before the settings load the receipt server refuses the
                // purchase. The callback reports neither payment nor anything to fulfil, nothing
                // is left unfulfilled, and the coin count is unchanged.
                UnityPurchasing.PurchasesPay = true;
                var results = new List<bool>();
                int coins = SmurfInventory.coinCount;
                PurchaseService.Instance.PurchaseProduct(string.Format(CoinStorePopupV2.SKU_FORMAT, "coinpack1"), (sku, product, paid, fulfil) => results.Add(paid || fulfil != null));
                Assert.True(PlayerLoop.RunUntil(() => results.Count == 1, 20));
                Assert.False(results[0]);
                Assert.Empty(PurchaseService.Instance.GetUnfulfilledProducts());
                Assert.Equal(coins, SmurfInventory.coinCount);
            }
        }
    }
}
