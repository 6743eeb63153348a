using System.Collections.Generic;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace QuameVio.Tests
{
    public class PurchaseTests : EngineTest
    {
        [Fact]
        public void StoreStartsBillingWithTheCdnSkusAndAPurchaseFailsUnpaidKeepingNoDeeplinkRewardOrWhenTheReceiptIsRefusedEvenBeforeTheRemoteSettingsLoad()
        {
            UseCdnIdentifier();
            CdnFolder("IAPSKUs.json", Encryption.Encrypt("{\"data\":[{\"sku\":\"coinpack1\"},{\"sku\":\"coinpack2\"}]}"));
            using (Servers())
            {
                QuameVio.Start.FirstScene.BuildWhenLoaded();
                StartProgram(); // no age given yet, so the remote settings wait for it
                Assert.True(PlayerLoop.RunUntil(() => PurchaseService.Instance.PurchaseEnabled(), 20), "billing did not start");
                Assert.Equal(new[] { "coinpack1", "coinpack2" }, StoreItemManager.GetIAPSkus());
                Assert.True(PurchaseService.Instance.HasProductDataFor("coinpack2"));

                var results = new List<string>();
                System.Action<string, Product, bool, System.Action> done = (sku, product, paid, fulfil) => results.Add(sku + ":" + paid + ":" + (fulfil != null));
                PurchaseService.Instance.PurchaseProduct("coinpack1", done);
                PurchaseService.Instance.PurchaseProduct("coinpack2", done);
                Assert.True(PlayerLoop.RunUntil(() => results.Count == 2, 10));
                PurchaseService.Instance.PurchaseProduct("coinpack9", done);
                Assert.Equal(new[] { "coinpack2:False:False", "coinpack1:False:False", "coinpack9:False:False" }, results);
                Sony.Deeplinks.Process("iap-coinpack2-777"); // a message's purchase of 777 coins, failed: its reward is not kept for a later purchase
                PlayerLoop.RunUntil(() => false, 10);
                Assert.DoesNotContain(Sony.Analytics.GetRewardDataForIAP(string.Format(QuameVio.Lannodex.CoinStorePopupV2.SKU_FORMAT, "coinpack2")).boosters, b => b.quantity == 777);

                Assert.False(GameConstants.ConstantsLoaded);
                UnityPurchasing.PurchasesPay = true;
                results.Clear();
                int coins = SmurfInventoryCoins();
                PurchaseService.Instance.PurchaseProduct("coinpack1", done);
                Assert.True(PlayerLoop.RunUntil(() => results.Count == 1, 20));
                Assert.Equal("coinpack1:False:False", results[0]);
                Assert.Empty(PurchaseService.Instance.GetUnfulfilledProducts());
                Assert.Equal(coins, SmurfInventoryCoins());
            }
        }

        static int SmurfInventoryCoins() { return QuameVio.Lannodex.SmurfInventory.coinCount; }
    }
}
