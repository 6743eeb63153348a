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
            GameResources("PopupSettings.json", "{\"m_popupConfigs\":[{\"Key\":\"SmurfberryHarvestSequencePopup\",\"ResourcePath\":\"Popups/Harvest\"}]}",
                "Popups/Harvest.json", "{\"components\":[{\"$type\":\"UnityEngine.CanvasGroup\"},{\"$type\":\"SmurfberryHarvestSequencePopup\"}]}");
            StartGame();
        }

        static DateTimeOffset? NextCoinSlot(CoinBagController bags) { return bags.GetNextCoinsSpawnTime(); }

        [Fact]
        public void CoinBagsComeOncePerTimeSlotOnTheLocationsCoinNpcsSplitUpToTheBagLimit()
        {
            var placemat = Placemat();
            var fsm = CollectionFsm("m_placematGrid", placemat);
            Populate(fsm, Npc("npc_baker", "npc_baker", 0, 0), Npc("npc_painter", "npc_painter", 4, 0), Npc("npc_poet", "npc_poet", 8, 0),
                Npc("npc_farmer", "npc_farmer", 0, 0, "INVENTORY"), Npc("deco", "deco_mushroom", 12, 0));
            var bags = SceneObject<CoinBagController>("CoinBags", "m_mivilinDatabase", SmurfDatabase.Instance, "m_placematViewModel", placemat);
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
            Assert.All(withBags, n => Assert.NotNull(placemat.GetUniqueNpc(n.uniqueNpcId).RequestSpawnCoinBagAsync));
            Assert.Null(placemat.GetUniqueNpc("deco").RequestSpawnCoinBagAsync);

            QuameVio.SecurePlayerPrefs.SetString("NextCoinSpawnKey", DateTimeOffset.Now.AddMinutes(-1).ToString());
            Enter(fsm, new CoinMineAction());
            Assert.Equal(18, Player.placematPositions.npcs.Sum(n => n.CoinsInBag));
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

            var harvest = NewPopupService.Instance.GetPopup<SmurfberryHarvestSequencePopup>("SmurfberryHarvestSequencePopup"); // as its prefab holds it
            var harvestButton = new GameObject("Harvest").AddComponent<Button>();
            var clip = new AnimationClip();
            Set(clip, "m_length", 0.5f);
            Set(harvest, "m_harvestButton", harvestButton);
            Set(harvest, "m_berryBustAnimator", new GameObject("Bush").AddComponent<Animator>());
            Set(harvest, "m_berryPickAnimation", clip);
            Set(harvest, "m_handContainer", new GameObject("Hand"));

            bushButton.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => harvestButton.enabled, 10));
            harvestButton.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => !bush.gameObject.activeSelf, 60));
            Assert.InRange(Player.GetSmurfBerries(), 1, 4);
            Assert.InRange(DateTimeOffset.Now - Player.smurfBerriesLastCollectedTime, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            Assert.True(Player.smurfberryFTUEShown);
            Assert.False(harvest.isOn);
        }
    }
}
