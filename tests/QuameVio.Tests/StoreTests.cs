using System;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The coin store and the low-stock booster purchase of the Collection HUD, over a launched program
    /// whose billing sells the shipped CDN's SKUs (unpaid unless the test pays, the receipt server refusing).</summary>
    public class StoreTests : MetaTest
    {
        static readonly string s_sku = string.Format(CoinStorePopupV2.SKU_FORMAT, "coinpack1");
        readonly Servers.StandInServers m_servers;

        public StoreTests()
        {
            UseCdnIdentifier();
            m_servers = Servers();
            Launch();
            // Purchases cannot be tested until billing reports enabled.
            Assert.True(PlayerLoop.RunUntil(() => PurchaseService.Instance.PurchaseEnabled(), 20), "billing did not start");
            UpdateRemoteSettings(("STORE_ITEM_COIN_PACK1", new[] { "skuSuffix", "coinpack1", "coinValue", "1000" }),
                ("STORE_ITEM_COIN_CONVERSION1", new[] { "coinValue", "200", "smurfberryValue", "30" }));
        }

        public override void Dispose()
        {
            // The servers are disposed before the base teardown.
            m_servers.Dispose();
            base.Dispose();
        }

        static T Popup<T>(string key) where T : Component, IPopup { return NewPopupService.Instance.GetPopup<T>(key); }

        static StoreItemData Item(string id) { return GameConstants.StoreItemDataInfos.Single(i => i.id == id); }

        /// <summary>A store button of the item, clicked: the popup's handler as the button calls it.</summary>
        static void Click(string id, string sku = null)
        {
            var button = Wired<CoinStoreButton>(id);
            if (sku != null) button.SKU = sku;
            button.SetData(Item(id));
            Popup<CoinStorePopupV2>("CoinStoreV2Popup").HandleCoinStoreButtonClick(button);
        }

        static void Press(Component popup, string buttonField) { Get<Button>(popup, buttonField).onClick.Invoke(); }

        static CoinStoreFlowController OpenStore()
        {
            var flow = new CoinStoreFlowController();
            flow.StartFlow(ScriptableObject.CreateInstance<IconDatabase>());
            Assert.True(Popup<CoinStorePopupV2>("CoinStoreV2Popup").isOn);
            // The condition is never true, so this runs exactly three frames, letting the popup
            // open before it is used.
            PlayerLoop.RunUntil(() => false, 3);
            return flow;
        }

        [Fact]
        public void ACoinPackBoughtInTheStoreFailsUnpaidAndWhenPaidStillFailsOnTheRefusedReceiptGrantingNothing()
        {
            int coins = Player.GetCoins();
            Assert.True(PurchaseService.Instance.HasProductDataFor(s_sku)); // billing sells what the store buys
            foreach (bool pay in new[] { false, true })
            {
                // Both runs fail: unpaid at billing, paid at the refused receipt.
                UnityPurchasing.PurchasesPay = pay;
                OpenStore();
                Click("STORE_ITEM_COIN_PACK1", s_sku);
                var failed = Popup<ExtraClosePopup>("PurchaseFailPopup");
                Assert.True(PlayerLoop.RunUntil(() => failed.isOn, 30), "no failure shown");
                Assert.False(Popup<CoinStorePopupV2>("CoinStoreV2Popup").isOn);
                Assert.Equal(coins, Player.GetCoins());
                Assert.Empty(Player.iapPurchaseHistory);
                Get<Button[]>(failed, "m_closeButtons")[0].onClick.Invoke();
                // Frames for the failure popup to close before the next pass opens the store.
                PlayerLoop.RunUntil(() => false, 10);
            }
            // The flag is static, so it is reset to unpaid for later tests.
            UnityPurchasing.PurchasesPay = false;
            var report = (System.Collections.Generic.Dictionary<string, object>)DeltaDNA.DDNA.Instance.RecordedEvents.Last(e => (string)e["eventName"] == "store")["eventParams"];
            // The amount is the pack's 1000 coins from remote settings.
            Assert.Equal(new object[] { StoreEffectorEnum.FAIL, "coinpack1", 1000 }, new[] { "storeEffector", "itemName", "itemAmount" }.Select(k => report.TryGetValue(k, out var v) ? v : null));
        }

        [Fact]
        public void CoinsBuyBerriesInTheStoreWithEnoughCoinsAndTheTradeIsMadeWhenItsPopupCloses()
        {
            SmurfInventory.AddCoins(150, CoinEffector.OTHER);
            OpenStore();
            Click("STORE_ITEM_COIN_CONVERSION1");
            var complete = Popup<PurchaseCompletePopup>("PurchaseCompletePopup");
            // 150 coins is short of the 200 the trade costs, so nothing happens.
            Assert.False(complete.isOn);

            SmurfInventory.AddCoins(50, CoinEffector.OTHER);
            Click("STORE_ITEM_COIN_CONVERSION1");
            Assert.True(complete.isOn);
            // The coins are still there while the popup is open.
            Assert.Equal(200, Player.GetCoins());
            PlayerLoop.RunUntil(() => false, 5);
            Press(complete, "m_extraCloseButton");
            // Closing makes the trade: 200 coins for 30 berries.
            Assert.Equal((0, 30), (Player.GetCoins(), Player.GetSmurfBerries()));
        }

        [Fact]
        public void ALowStockBoosterIsBoughtWithCoinsOrTheStoreOpensWhenCoinsAreShort()
        {
            SmurfInventory.AddCoins(100, CoinEffector.OTHER);
            var buy = Popup<BuyBoosterPopup>("BuyBoosterPopup");
            new LowItemPurchaseFlow(ScriptableObject.CreateInstance<IconDatabase>(), SmurfsSaveService.Instance, NewPopupService.Instance, null)
                .StartBoosterFlow(BoosterType.RainbowBubble, 3, 90);
            Assert.True(buy.isOn && LowItemPurchaseFlow.BlockEvent);
            PlayerLoop.RunUntil(() => false, 5);
            Press(buy, "confirmButton");
            // 3 boosters for 90 coins, leaving 10 of 100.
            Assert.Equal(10, Player.GetCoins());
            Assert.Equal(3, Player.boosterInventory.GetQuantity(BoosterType.RainbowBubble));
            var granted = Popup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
            Assert.True(granted.isOn);
            PlayerLoop.RunUntil(() => false, 5);
            Press(granted, "m_extraCloseButton");
            // The flow blocks events from its start until the success popup closes.
            Assert.False(LowItemPurchaseFlow.BlockEvent);

            new LowItemPurchaseFlow(ScriptableObject.CreateInstance<IconDatabase>(), SmurfsSaveService.Instance, NewPopupService.Instance, null)
                .StartBoosterFlow(BoosterType.RainbowBubble, 3, 90);
            PlayerLoop.RunUntil(() => false, 5);
            Press(buy, "confirmButton");
            Assert.Equal(10, Player.GetCoins());
            // 10 coins is short of 90, so nothing is bought and the store opens instead.
            Assert.True(Popup<CoinStorePopupV2>("CoinStoreV2Popup").isOn);
        }

        static string[] Lto(int slot, double startDays, double endDays, string smurfs = "", string saleId = "*")
        {
            return new[] { "dataType", "LTO_BUNDLE", "skuSuffix", "bundle" + slot, "ltoSlot", slot.ToString(), "smurfIds", smurfs, "saleId", saleId,
                "limitedTimeOfferStartTime", DateTimeOffset.UtcNow.AddDays(startDays).ToString("o"), "limitedTimeOfferEndTime", DateTimeOffset.UtcNow.AddDays(endDays).ToString("o") };
        }

        [Fact]
        public void LimitedOffersShowTheCurrentUnboughtOnesWhoseCharacterIsNotOwnedEachInItsSlotAndOpenTheStoreAtTheirBundle()
        {
            // Marks PACK5's sale id as bought.
            PlayerPrefs.SetString("LTO_BUNDLE/STORE_ITEM_BUNDLE_PACK5", "bought");
            // PACK3 has ended and PACK6 not begun.
            UpdateRemoteSettings(("STORE_ITEM_BUNDLE_PACK1", Lto(2, -1, 1)), ("STORE_ITEM_BUNDLE_PACK2", Lto(1, -1, 1, smurfs: "npc_baker")),
                ("STORE_ITEM_BUNDLE_PACK3", Lto(1, -3, -1)), ("STORE_ITEM_BUNDLE_PACK4", Lto(1, -1, 1, smurfs: "PapaSmurf")),
                ("STORE_ITEM_BUNDLE_PACK5", Lto(1, -1, 1, saleId: "bought")), ("STORE_ITEM_BUNDLE_PACK6", Lto(2, 1, 2)));
            GameObject[] art = { new GameObject("Art1"), new GameObject("Art2"), new GameObject("Art3") };
            Text[] timers = { Wired<Text>("T1"), Wired<Text>("T2"), Wired<Text>("T3") };
            var button = Wired<LTOSaleButton>("LtoSale", "m_artObject", art, "m_timerLabel", timers, "m_smurfIconDatabase", Asset<SmurfThumbnailIconDatabase>("{\"m_entries\":[]}"),
                "m_smurfArt", new[] { Wired<Image>("S1"), Wired<Image>("S2"), Wired<Image>("S3") }, "m_defaultArt", new[] { new GameObject("D1"), new GameObject("D2"), new GameObject("D3") },
                "m_decorationArt", new[] { Wired<Image>("C1"), Wired<Image>("C2"), Wired<Image>("C3") });
            PlayerLoop.RunUntil(() => false, 3);

            // Slots 1 and 2 have an offer; slot 3 has none.
            Assert.Equal(new[] { true, true, false }, art.Select(a => a.activeSelf));
            Assert.True(Get<Image[]>(button, "m_smurfArt")[0].gameObject.activeSelf);
            Assert.True(Get<GameObject[]>(button, "m_defaultArt")[1].activeSelf);
            // An offer ending a day from now shows 23 or 24 hours left.
            Assert.Matches(@"^(23|24):\d\d:\d\d$", timers[0].text);

            button.ShowLtoSale(0);
            var store = Popup<CoinStorePopupV2>("CoinStoreV2Popup");
            Assert.True(store.isOn);
            // Index 0 is slot 1, whose offer is PACK2.
            Assert.Equal("STORE_ITEM_BUNDLE_PACK2", store.ShowBundleId);
        }

        [Fact]
        public void ALimitedOfferStillOnByServerTimeCountsDownOnADeviceClockAheadOfTheServer()
        {
            var serverTime = typeof(ServerTime).GetField("serverTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // Moves the server time 120 s back from the device clock.
            serverTime.SetValue(null, (long)serverTime.GetValue(null) - 120); // the device clock runs two minutes ahead
            UpdateRemoteSettings(("STORE_ITEM_BUNDLE_PACK1", Lto(1, -1, -1 / 1440.0))); // ended a minute ago by the device clock
            GameObject[] art = { new GameObject("Art1") };
            Text[] timers = { Wired<Text>("T1") };
            Wired<LTOSaleButton>("LtoSale", "m_artObject", art, "m_timerLabel", timers, "m_smurfArt", new[] { Wired<Image>("S1") },
                "m_defaultArt", new[] { new GameObject("D1") }, "m_decorationArt", new[] { Wired<Image>("C1") });
            PlayerLoop.RunUntil(() => false, 3);

            Assert.True(art[0].activeSelf);
            // 120 s behind, minus the 60 s since the device-clock end, leaves about a minute.
            Assert.Matches(@"^00:0[01]:\d\d$", timers[0].text);
        }

        [Fact]
        public void TheSaleButtonShowsTheFlashSaleToAPlayerPastTheFirstLevelAndOpensItsPopupWhosePurchaseFailsUnpaid()
        {
            var now = DateTimeOffset.UtcNow;
            UpdateRemoteSettings(("FLASH_SALE_IAM_1", new[] { "isEnabled", "true", "startDate", now.AddDays(-1).ToString("o"), "endDate", now.AddDays(1).ToString("o"),
                "sku", "coinpack1", "coins", "500", "maxViewCount", "3", "maxPurchaseCount", "1", "discountKey", "Sale50" }));
            var art = new GameObject("Art");
            var sale = Wired<IamSaleButton>("Sale", "m_artObject", art);
            // -1 means no level completed yet.
            Player.highestLevelCompletedIndex = -1;
            sale.Initialize();
            Assert.Equal((IamSaleButton.Status.HIDDEN, false), (IamSaleButton.BtnStatus, art.activeSelf));

            Player.highestLevelCompletedIndex = 3;
            sale.Initialize();
            Assert.Equal((IamSaleButton.Status.SHOWN, true), (IamSaleButton.BtnStatus, art.activeSelf));
            Get<Button>(sale, "m_saleButton").onClick.Invoke();
            var popup = Popup<FlashSalePopup>("FlashSalePopup");
            Assert.True(popup.isOn);
            Assert.Equal("500 COINS", Get<Text>(popup, "m_coinAmount").text);
            PlayerLoop.RunUntil(() => false, 3);
            Press(popup, "m_buyButton");
            var failed = Popup<ExtraClosePopup>("PurchaseFailPopup");
            Assert.True(PlayerLoop.RunUntil(() => failed.isOn, 30), "no failure shown");
            Assert.False(popup.isOn);
            // The failed purchase is not counted.
            Assert.Equal(0, PlayerPrefs.GetInt("FlashSaleIAMPurchaseCount", 0));
            // An age of 10 hides the sale again.
            CoppaCompliance.SetAge(10);
            sale.Initialize();
            Assert.Equal((IamSaleButton.Status.HIDDEN, false), (IamSaleButton.BtnStatus, art.activeSelf));
        }

        [Fact]
        public void TheLocationSaleButtonLooksEachFrameForTheRunningLocationSalesMessage()
        {
            var saleButton = Wired<IamLocationSaleButton>("LocationSaleButton");
            PlayerLoop.Frame();
            Assert.False(Get<bool>(saleButton, "m_alreadyLoggedNoIamReady"));
            CollectionLocationHelper.StartLocationSaleIfNoneRunning("forestLocation", SmurfsSaveService.Instance); // as unlocking a location does
            PlayerLoop.Frame();
            // The flag only sets once the running location sale is found.
            Assert.True(Get<bool>(saleButton, "m_alreadyLoggedNoIamReady")); // Swrve has no message for it, so it stays hidden
            Assert.False(Get<RectTransform>(saleButton, "m_artParent").gameObject.activeSelf);
        }
    }
}
