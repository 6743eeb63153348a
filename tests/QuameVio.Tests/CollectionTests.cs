using System;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The Collection scene's free coins and berries, with the shipped remote settings (5 coins a coin NPC a
    /// time slot, at most 3 bags, a bush berry reward of 1 to 4 every 60 minutes).</summary>
    public class CollectionTests : MetaTest
    {
        public CollectionTests()
        {
            ResourcesFolder("Localization.csv", System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Localization.csv")).TrimEnd()
                    + "\nCinema_Move,Drag {0} around!,,,,,,,\nCinema_Done,Well done.,,,,,,,\nNpc_Baker,Baker,,,,,,,\nNpc_Painter,Painter,,,,,,,\n");
            StartGame();
        }

        static DateTimeOffset? NextCoinSlot(CoinBagController bags) { return bags.GetNextCoinsSpawnTime(); }

        [Fact]
        public void CoinBagsComeOncePerTimeSlotOnTheLocationsCoinNpcsSplitUpToTheBagLimitAndATapOnOnePaysThemAll()
        {
            var placemat = Placemat();
            var fsm = CollectionFsm("m_placematGrid", placemat);
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var npcViewPrefab = Wired<PlacematNpcView>("NpcView", "m_smurfDatabase", SmurfDatabase.Instance);
            var coinPrefab = Wired<CoinBagCoin>("Coin");
            npcViewPrefab.transform.SetParent(prefabs.transform, false);
            coinPrefab.transform.SetParent(prefabs.transform, false);
            Wired<CollectionPanesController>("Panes"); // its badges are counted as an NPC view refreshes
            var npcViews = new GameObject("NpcViews").transform;
            SceneObject<PlacematView>("PlacematView", "m_placematViewModel", placemat, "m_placematNpcViewPrefab", npcViewPrefab, "m_npcsParent", npcViews);
            Populate(fsm, Npc("npc_baker", "npc_baker", 0, 0), Npc("npc_painter", "npc_painter", 4, 0), Npc("npc_poet", "npc_poet", 8, 0),
                Npc("npc_farmer", "npc_farmer", 0, 0, "INVENTORY"), Npc("deco", "deco_mushroom", 12, 0));
            var bags = SceneObject<CoinBagController>("CoinBags", "m_mivilinDatabase", SmurfDatabase.Instance, "m_placematViewModel", placemat,
                "m_bagCoinPrefab", coinPrefab.gameObject, "m_coinBagCoinParent", new GameObject("Coins").transform, "m_hudManager", VillageTests.Hud(placemat),
                "m_inventory", new GameObject("Inventory").AddComponent<SmurfInventory>());
            PlayerLoop.Frame();
            UpdateRemoteSettings(("MAX_COINS_PER_BAG", new[] { "value", "6" }));

            Enter(fsm, new CoinMineAction());
            Assert.DoesNotContain(Player.placematPositions.npcs, n => n.HasCoinBag);
            var slotEnd = NextCoinSlot(bags).Value;
            Assert.InRange(slotEnd - DateTimeOffset.Now, TimeSpan.Zero, TimeSpan.FromHours(8));
            Assert.Contains(slotEnd.TimeOfDay, new[] { TimeSpan.FromHours(8), TimeSpan.FromHours(16), new TimeSpan(23, 59, 59) });
            Enter(fsm, new CoinMineAction());
            Assert.DoesNotContain(Player.placematPositions.npcs, n => n.HasCoinBag);

            QuameVio.SecurePlayerPrefs.SetString("NextCoinSpawnKey", DateTimeOffset.Now.AddMinutes(-1).ToString());
            Enter(fsm, new CoinMineAction());
            var withBags = Player.placematPositions.npcs.Where(n => n.HasCoinBag).ToList();
            Assert.Equal(new[] { "npc_baker", "npc_painter", "npc_poet" }, withBags.Select(n => n.npcId).OrderBy(n => n));
            Assert.All(withBags, n => Assert.Equal(6, n.CoinsInBag));
            var shown = npcViews.GetComponentsInChildren<CoinBag>();
            Assert.Equal(withBags.Select(n => n.uniqueNpcId).OrderBy(n => n), shown.Select(b => b.NpcId).OrderBy(n => n));
            Assert.All(shown, b => Assert.Equal(b.NpcId, b.GetComponentInParent<PlacematNpcView>().DebugViewModel.UniqueNpcId));

            int coins = Player.GetCoins();
            var tapped = shown[0].GetComponentInParent<PlacematNpcView>();
            PlayerLoop.RunUntil(() => false, 60); // the NPC pops in before it takes taps
            Input.SetTouches(new Touch());
            tapped.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
            tapped.OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));
            Input.SetTouches();
            Assert.True(PlayerLoop.RunUntil(() => Player.GetCoins() == coins + 18, 600));
            Assert.DoesNotContain(Player.placematPositions.npcs, n => n.HasCoinBag);

            QuameVio.SecurePlayerPrefs.SetString("NextCoinSpawnKey", DateTimeOffset.Now.AddMinutes(-1).ToString());
            Enter(fsm, new CoinMineAction());
            Assert.Equal(18, Player.placematPositions.npcs.Sum(n => n.CoinsInBag));
        }

        [Fact]
        public void EnteringWithMoreBagsThanTheLoweredLimitKeepsTheBagsWithoutACrash()
        {
            var placemat = Placemat();
            var fsm = CollectionFsm("m_placematGrid", placemat);
            var npcs = new[] { Npc("npc_baker", "npc_baker", 0, 0), Npc("npc_painter", "npc_painter", 4, 0), Npc("npc_poet", "npc_poet", 8, 0) };
            for (int i = 0; i < npcs.Length; i++) { npcs[i].HasCoinBag = true; npcs[i].CoinsInBag = 5; }
            Populate(fsm, npcs);
            SceneObject<CoinBagController>("CoinBags", "m_mivilinDatabase", SmurfDatabase.Instance, "m_placematViewModel", placemat,
                "m_bagCoinPrefab", Wired<CoinBagCoin>("Coin").gameObject, "m_coinBagCoinParent", new GameObject("Coins").transform, "m_hudManager", VillageTests.Hud(placemat),
                "m_inventory", new GameObject("Inventory").AddComponent<SmurfInventory>());
            PlayerLoop.Frame();
            UpdateRemoteSettings(("MAX_BAGS_AT_A_TIME", new[] { "value", "2" }));
            QuameVio.SecurePlayerPrefs.SetString("NextCoinSpawnKey", DateTimeOffset.Now.AddMinutes(-1).ToString());

            Enter(fsm, new CoinMineAction());
            Assert.Equal(15, Player.placematPositions.npcs.Sum(n => n.CoinsInBag));
        }

        [Fact]
        public void TheBerryBushShowsOnceItsTimeHasComeAndAHarvestGivesBerriesAndStartsTheTimerAgain()
        {
            Player.highestLevelCompletedIndex = 0;
            Player.smurfBerriesLastCollectedTime = DateTimeOffset.Now.AddMinutes(-30);
            var bushButton = SceneObject<Button>("Bush");
            var bush = SceneObject<CollectSmurfBerries>("BushHud", "m_smurfBerriesButton", bushButton, "m_scrim", new GameObject("Scrim"));
            PlayerLoop.RunUntil(() => false, 3);
            Assert.False(bush.gameObject.activeSelf);

            Player.smurfBerriesLastCollectedTime = DateTimeOffset.Now.AddMinutes(-61);
            Assert.True(PlayerLoop.RunUntil(() => bush.gameObject.activeSelf, 20));

            var harvest = NewPopupService.Instance.GetPopup<SmurfberryHarvestSequencePopup>("SmurfberryHarvestSequencePopup");
            var harvestButton = Get<Button>(harvest, "m_harvestButton");

            bushButton.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => harvestButton.enabled, 10));
            harvestButton.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => !bush.gameObject.activeSelf, 60));
            Assert.InRange(Player.GetSmurfBerries(), 1, 4);
            Assert.InRange(DateTimeOffset.Now - Player.smurfBerriesLastCollectedTime, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            Assert.True(Player.smurfberryFTUEShown);
            Assert.False(harvest.isOn);
        }

        [Fact]
        public void RewardRevealShowsCoinsThenHeartsThenOtherBoostersOnceEachAndAChestWaitsForItsTap()
        {
            var popup = NewPopupService.Instance.GetPopup<RewardSequencePopup>("RewardSequencePopup");
            popup.chestType = ChestType.None;
            popup.ClearRewards();
            popup.SetBoosterReward(BoosterType.StarShower, 2);
            popup.SetBoosterReward(BoosterType.UnlimitedHearts, 3);
            popup.SetBoosterReward(BoosterType.CoinsSingle, 40);
            popup.SetBoosterReward(BoosterType.StarShower, 5);
            popup.SetBoosterReward(BoosterType.RainbowBubble, 0);
            int done = 0;
            popup.DoneEvent += () => done++;
            var quantity = Get<Text>(popup, "m_itemQantityText");
            var shown = new System.Collections.Generic.List<string>();
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
            Assert.True(PlayerLoop.RunUntil(() =>
            {
                if (quantity.text != shown.LastOrDefault() && !string.IsNullOrEmpty(quantity.text)) shown.Add(quantity.text);
                return done == 1;
            }, 300));
            Assert.Equal(new[] { "x40", "x3", "x5" }, shown);

            NewPopupService.Instance.ClosePopup(popup);
            PlayerLoop.RunUntil(() => false, 5);
            popup.chestType = ChestType.Wood;
            popup.ClearRewards();
            popup.SetBoosterReward(BoosterType.SmurfberrySingle, 7);
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
            PlayerLoop.RunUntil(() => false, 60);
            Assert.Equal(1, done);
            Get<Button>(popup, "m_openChestButton").onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => done == 2, 300));
            Assert.Equal("x7", quantity.text);
        }

        /// <summary>The "Collection" FSM with these references and the collection controller that holds it.</summary>
        static PlayMakerFSM CollectionFsmWithController(params object[] referenceThenValue)
        {
            var fsm = CollectionFsm(referenceThenValue);
            var controller = new GameObject("CollectionController");
            controller.SetActive(false); // only its FSM reference is used here
            Set(controller.AddComponent<CollectionController>(), "m_collectionFSM", fsm);
            Set(fsm.GetComponent<CollectionFsmReferences>(), "m_collectionController", controller.GetComponent<CollectionController>());
            return fsm;
        }

        [Fact]
        public void ResettingTheUnlockedNpcClearsItAndItsDialogAndTheStateGoesOn()
        {
            var fsm = CollectionFsmWithController();
            fsm.FsmVariables.FindFsmString("unlockNPC").Value = "npc_baker";
            fsm.FsmVariables.FindFsmString("unlockNPCDialog").Value = "Unlock_Baker";
            Assert.Equal("FINISHED", Enter(fsm, new ResetUnlockedNPCAction()).Name);
            Assert.Equal(("", ""), (fsm.FsmVariables.FindFsmString("unlockNPC").Value, fsm.FsmVariables.FindFsmString("unlockNPCDialog").Value));
        }

        [Fact]
        public void ALocationIsReadyOnceTheNextLevelReachesItAndClosingItsPopupUnlocksItMovesThereAndStartsItsSale()
        {
            var fsm = CollectionFsmWithController("m_collectionPanesController", Wired<CollectionPanesController>("Panes"));
            HutongGames.PlayMaker.FsmEvent yes = new HutongGames.PlayMaker.FsmEvent("yes"), no = new HutongGames.PlayMaker.FsmEvent("no");

            Player.highestLevelCompletedIndex = 17;
            Assert.Same(no, Enter(fsm, new IsLocationReadyForUnlock { yesEvent = yes, noEvent = no }));
            Assert.Equal("FINISHED", Enter(fsm, new UnlockLocationAction()).Name);

            Player.highestLevelCompletedIndex = 18;
            Assert.Same(yes, Enter(fsm, new IsLocationReadyForUnlock { yesEvent = yes, noEvent = no }));
            var unlock = new UnlockLocationAction();
            Enter(fsm, unlock);
            var popup = NewPopupService.Instance.GetPopup<NewLocationPopupView>("NewLocationPopup");
            Assert.True(popup.isOn);
            Assert.Equal("forest_thumb", Get<Image>(popup, "m_locationThumbnailImage").sprite.name);
            Assert.False(unlock.Finished);
            Assert.DoesNotContain("forestLocation", Player.UnlockedCollectionLocations);

            PlayerLoop.RunUntil(() => false, 5);
            Get<Button[]>(popup, "m_closeButtons")[0].onClick.Invoke();
            Assert.True(unlock.Finished);
            Assert.Contains("forestLocation", Player.UnlockedCollectionLocations);
            Assert.Equal("forestLocation", Player.CurrentCollectionLocationId);
            Assert.Equal("forestLocation", Player.NewLocationIdForSale);
            Assert.InRange(new DateTime(Player.NewLocationSaleEndTime) - ServerTime.GetCurrentServerDateTime(), TimeSpan.FromHours(47.9), TimeSpan.FromHours(48));
            Assert.Equal("FINISHED", fsm.Fsm.LastEvent.Name);
            Assert.Same(no, Enter(fsm, new IsLocationReadyForUnlock { yesEvent = yes, noEvent = no }));
        }

        [Fact]
        public void TheFirstCollectionVisitPlaysItsCinematicOnceLineByLineOnEachTapWithTheSpeakersName()
        {
            var cinematics = Asset<CinematicDatabase>("{\"cinematicData\":[{\"cinematicId\":\"PapaMivilinFTUE_MoveMivilin\",\"dialogueLines\":["
                + "{\"npcId\":\"npc_baker\",\"dialogue\":\"Cinema_Move\",\"data\":[\"Mivilin\"],\"portraitSide\":0},{\"npcId\":\"npc_painter\",\"dialogue\":\"Cinema_Done\",\"portraitSide\":1}]}]}");
            var popup = NewPopupService.Instance.GetPopup<CinematicPopup>("CinematicPopup");
            var fsm = CollectionFsm("m_cinematicDatabase", cinematics);
            Player.highestLevelCompletedIndex = 0;
            var ftue = new MivilinMoveFTUEAction();
            Enter(fsm, ftue);
            PlayerLoop.RunUntil(() => false, 5);
            Assert.Equal(("Drag Mivilin around!", "Baker"), (Get<Text>(popup, "m_leftDialogueText").text, Get<Text>(popup, "m_leftCharacterNameText").text));
            Assert.Equal("", Get<Text>(popup, "m_rightDialogueText").text ?? "");

            Input.SetKey(KeyCode.Mouse0, true);
            PlayerLoop.RunUntil(() => false, 2);
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.Equal(("Well done.", "Painter"), (Get<Text>(popup, "m_rightDialogueText").text, Get<Text>(popup, "m_rightCharacterNameText").text));
            Assert.False(ftue.Finished);
            PlayerLoop.Frame();
            Input.SetKey(KeyCode.Mouse0, true);
            Assert.True(PlayerLoop.RunUntil(() => ftue.Finished, 5));
            Input.SetKey(KeyCode.Mouse0, false);
            Assert.False(popup.isOn);
            Assert.Contains(MivilinMoveFTUEAction.MIVILIN_MOVE_FTUE_KEY, Player.completedFtues);

            var again = new MivilinMoveFTUEAction();
            Enter(fsm, again);
            Assert.True(again.Finished);
        }

        [Fact]
        public void ANewPlayerIsToldApartAndGetsTheStarterCoinsAndBerriesOnce()
        {
            var coinShopFtue = Wired<CoinShopFtueManager>("CoinShopFtue");
            var fsm = CollectionFsm("m_coinShopFtueManager", coinShopFtue);
            Enter(fsm, new CheckIfNewPlayerAction());
            Assert.True(coinShopFtue.isNewPlayer);
            Enter(fsm, new AddNewPlayerCoinsMaybeAction());
            Assert.Equal((500, 10), (Player.GetCoins(), Player.GetSmurfBerries()));

            Enter(fsm, new AddNewPlayerCoinsMaybeAction());
            Assert.Equal((500, 10), (Player.GetCoins(), Player.GetSmurfBerries()));
            Enter(fsm, new CheckIfNewPlayerAction());
            Assert.False(coinShopFtue.isNewPlayer);
        }
    }
}
