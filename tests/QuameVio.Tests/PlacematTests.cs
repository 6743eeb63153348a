using System.Linq;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuameVio.Tests
{
    /// <summary>The village's tile grid (50 by 30 tiles of 40 units, centred on its NPC parent; the shipped characters
    /// and decorations cover 2 by 2 tiles), filled by the Collection FSM's PopulatePlacematAction.</summary>
    public class PlacematTests : MetaTest
    {
        readonly PlacematViewModel m_placemat;
        readonly ScrollRect m_scroll;
        readonly PlayMakerFSM m_fsm;

        public PlacematTests()
        {
            StartProgram();
            m_placemat = Placemat();
            m_scroll = Get<ScrollRect>(m_placemat, "m_scrollRect");
            m_fsm = CollectionFsm("m_placematGrid", m_placemat);
        }

        void Populate(params NpcPlacematData[] npcs) { Populate(m_fsm, npcs); }

        static NpcPlacematData Saved(string uniqueId) { return Player.placematPositions.npcs.Single(n => n.uniqueNpcId == uniqueId); }

        /// <summary>
        /// A 2 by 2 footprint with lower-left tile (x, y) has its centre on the corner its four
        /// tiles share, x + 1 tiles in from the grid's lower-left corner at (-1000, -600). For
        /// example, Centre(9, 5) is (-600, -360).
        /// </summary>
        static Vector2 Centre(int x, int y) { return new Vector2(-1000 + (x + 1) * 40, -600 + (y + 1) * 40); }

        [Fact]
        public void PopulatingThePlacematShowsTheLocationsNpcsEachOnAFreeTileAtItsCentre()
        {
            // The baker's and painter's footprints share tile (11, 6). The painter keeps its tile
            // and the baker moves to the nearest free one, (9, 5). The farmer shares the baker's
            // tile but belongs to another location, so it is neither shown here nor moved.
            Populate(Npc("baker", "npc_baker", 10, 5), Npc("painter", "npc_painter", 11, 6), Npc("farmer", "npc_farmer", 10, 5, "forestLocation"));

            Assert.Equal(new[] { "baker", "painter" }, m_placemat.NpcViewModels.Select(n => n.UniqueNpcId).OrderBy(n => n));
            Assert.Equal(new int2(9, 5), Saved("baker").tilePosition);
            Assert.Equal(new int2(11, 6), Saved("painter").tilePosition);
            Assert.Equal(Centre(9, 5), m_placemat.GetUniqueNpc("baker").PlacematLocalPosition);
            Assert.True(m_placemat.GetUniqueNpc("baker").PickUpAndStorageEnabled);

            m_placemat.LocationId = "forestLocation";
            Assert.Equal("farmer", Assert.Single(m_placemat.NpcViewModels).UniqueNpcId);
            Assert.Equal(new int2(10, 5), Saved("farmer").tilePosition);
        }

        [Fact]
        public void ADroppedNpcSnapsToAFreeTileOrGoesBackToItsOwnAndIsBlockedOverAnother()
        {
            Populate(Npc("baker", "npc_baker", 10, 5), Npc("painter", "npc_painter", 20, 5));
            var painter = m_placemat.GetUniqueNpc("painter");
            // The baker at (10, 5) covers tiles 10 to 11 by 5 to 6. A footprint at (11, 6) shares
            // tile (11, 6) with it unless the baker's id is excluded. One at (12, 5) touches
            // neither NPC.
            Assert.False(m_placemat.IsVacant(new int2(11, 6), new int2(2, 2)));
            Assert.True(m_placemat.IsVacant(new int2(11, 6), new int2(2, 2), "baker"));
            Assert.True(m_placemat.IsVacant(new int2(12, 5), new int2(2, 2)));

            painter.IsPickedUp = true;
            // This point snaps to footprint (11, 5), which overlaps the baker. The drop is
            // blocked, and on release the painter goes back to its saved tile and centre.
            painter.PlacematLocalPosition = Centre(11, 5) + new Vector2(5, -5);
            Assert.True(painter.BlockedFromDropping);
            painter.IsPickedUp = false;
            Assert.Equal(new int2(20, 5), Saved("painter").tilePosition);
            Assert.Equal(Centre(20, 5), painter.PlacematLocalPosition);

            painter.IsPickedUp = true;
            // 15 units off the centre is inside half a tile and still snaps to (30, 12). That
            // footprint is clear, so the drop lands and is saved.
            painter.PlacematLocalPosition = Centre(30, 12) + new Vector2(15, 15);
            Assert.False(painter.BlockedFromDropping);
            painter.IsPickedUp = false;
            Assert.Equal(new int2(30, 12), Saved("painter").tilePosition);
            Assert.Equal(Centre(30, 12), painter.PlacematLocalPosition);
        }

        [Fact]
        public void AnNpcIsPickedUpByItsModelsClickTargetDraggedAndDroppedOnTheTileUnderThePointer()
        {
            // Pointer positions are screen points mapped through the main camera, so the NPC
            // parent goes under a canvas using that camera.
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            canvas.worldCamera = Camera.main;
            var npcs = Get<Transform>(m_placemat, "m_npcParentTransform");
            npcs.SetParent(canvas.transform, false);
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var npcViewPrefab = Wired<PlacematNpcView>("NpcView", "m_smurfDatabase", SmurfDatabase.Instance);
            npcViewPrefab.transform.SetParent(prefabs.transform, false);
            Wired<CollectionPanesController>("Panes");
            SceneObject<PlacematView>("PlacematView", "m_placematViewModel", m_placemat, "m_placematNpcViewPrefab", npcViewPrefab, "m_npcsParent", npcs);
            Populate(Npc("baker", "npc_baker", 10, 5));
            PlayerLoop.Frame();
            var view = npcs.GetComponentInChildren<PlacematNpcView>();
            // Dragging waits on the view's animation, so allow up to 60 frames for it to load.
            Assert.True(PlayerLoop.RunUntil(() => Get<bool>(view, "m_isAnimLoaded"), 60));

            var pointer = new UnityEngine.EventSystems.PointerEventData(null) { position = Camera.main.WorldToScreenPoint(npcs.TransformPoint(Centre(9, 5))) };
            view.OnBeginDrag(pointer);
            // Releasing over the centre of footprint (30, 12) saves the baker there.
            pointer.position = Camera.main.WorldToScreenPoint(npcs.TransformPoint(Centre(30, 12)));
            view.OnDrag(pointer);
            Assert.True(view.isDragging && m_placemat.GetUniqueNpc("baker").IsPickedUp);
            view.OnEndDrag(pointer);
            Assert.Equal(new int2(30, 12), Saved("baker").tilePosition);
        }

        [Fact]
        public void ABoughtDecorationPaysAnotherLocationsRequestForItEvenWhenTheVillageIsLeftBeforeTheCoinsCome()
        {
            // A forest character asks for deco_well. Buying the well in the village is what
            // fulfils it.
            Player.smurfDecorRequests["painter"] = new SmurfDecorRequest { requestedDecorId = "deco_well", requestorLocationId = "forestLocation" };
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var npcViewPrefab = Wired<PlacematNpcView>("NpcView", "m_smurfDatabase", SmurfDatabase.Instance,
                "m_thumbnailDatabase", Resources.Load<SmurfThumbnailIconDatabase>("SmurfThumbnailIconDatabase"));
            npcViewPrefab.transform.SetParent(prefabs.transform, false);
            Get<Animator>(npcViewPrefab, "m_offscreenRequest").gameObject.SetActive(false); // the prefab's notice starts hidden
            Wired<CollectionPanesController>("Panes");
            SceneObject<PlacematView>("PlacematView", "m_placematViewModel", m_placemat, "m_placematNpcViewPrefab", npcViewPrefab, "m_npcsParent", Get<Transform>(m_placemat, "m_npcParentTransform"));
            var events = new System.Collections.Generic.List<int>();
            QuestEventBus.EventPublished += (id, amount, param) => events.Add(id);
            int coins = Player.GetCoins();

            // The last argument marks the village's well as bought. One frame later the painter's
            // request is gone.
            Populate(Npc("painter", "npc_painter", 10, 5, "forestLocation"), new NpcPlacematData("well", "deco_well", "villageLocation", new int2(20, 5), true));
            PlayerLoop.Frame();
            Assert.False(SmurfsRequestService.Instance.HasSmurfDecorRequest("painter"));
            // Leaving the village at once must not lose the reward. The coins still arrive, with
            // exactly one COLLECTION_FULFILL quest event.
            m_placemat.LocationId = "forestLocation";
            // The condition never holds, so this only runs 120 frames.
            PlayerLoop.RunUntil(() => false, 120);
            Assert.Equal(coins + 2, Player.GetCoins()); // deco_well's coin bonus
            Assert.Equal(new[] { (int)QuestTrigger.COLLECTION_FULFILL }, events);
        }

        [Fact]
        public void AStoredNpcGoesToTheInventoryAndTheLocationHoldsAtMost32()
        {
            // Decorations 4 tiles apart, 10 to a row, never overlap; for example, i = 12 sits at
            // (8, 4). With 33 of them the limit of 32 sends one to the inventory at tile (0, 0).
            Populate(Enumerable.Range(0, 33).Select(i => Npc("deco" + i, "deco_mushroom", (i % 10) * 4, (i / 10) * 4)).ToArray());
            Assert.Equal(32, m_placemat.NpcViewModels.Length);
            var sent = Player.placematPositions.npcs.Single(n => n.location == "INVENTORY");
            Assert.Equal(int2.zero, sent.tilePosition);

            var stored = m_placemat.GetUniqueNpc("deco5");
            // Scrolling is off while the storage animation plays. When the animation ends,
            // scrolling comes back on, the view is destroyed and the record moves to INVENTORY.
            stored.IsGettingStored = true;
            Assert.False(m_scroll.enabled);
            stored.NpcFinishedStorageAnimation = true;
            Assert.True(m_scroll.enabled);
            Assert.True(stored.TriggerDestroy);
            Assert.Equal("INVENTORY", Saved("deco5").location);
            Assert.Null(m_placemat.GetUniqueNpc("deco5"));
        }

        [Fact]
        public void NearestFreeTileIsTheClosestFootprintInsideTheGridClearOfBlockedTiles()
        {
            var blocked = new System.Collections.Generic.HashSet<int2> { new int2(0, 0), new int2(1, 0) };
            // On a 4 by 3 grid a 2 by 2 footprint can start only at x 0 to 2 and y 0 to 1. From
            // (-3, 0) the nearest clear start is (0, 1), since (0, 0) and (1, 0) are blocked. From
            // (9, 9) it is the far corner, (2, 1).
            Assert.Equal(new int2(0, 1), BasePlacematGrid.GetNearestVacantTilePosition(new int2(-3, 0), new int2(2, 2), new int2(4, 3), blocked));
            Assert.Equal(new int2(2, 1), BasePlacematGrid.GetNearestVacantTilePosition(new int2(9, 9), new int2(2, 2), new int2(4, 3), blocked));
            // Now every allowed start touches a blocked tile, so there is no answer.
            blocked.UnionWith(new[] { new int2(1, 1), new int2(2, 1) });
            Assert.Null(BasePlacematGrid.GetNearestVacantTilePosition(new int2(0, 0), new int2(2, 2), new int2(4, 3), blocked));
        }

        [Fact]
        public void OldSavesTurnTheirMatPositionsIntoTilesOnce()
        {
            Player.placematPositions.npcs = new[] { Npc("baker", "npc_baker", 0, 0), Npc("painter", "npc_painter", 0, 0) };
#pragma warning disable 618
            // Old mat positions are footprint centres: (0, 0) is Centre(24, 14) and (200, -120) is
            // Centre(29, 11). Warning 618 is the use of an obsolete member.
            Player.placematPositions.npcs[0].matPosition = new Vector2(0, 0);
            Player.placematPositions.npcs[1].matPosition = new Vector2(200, -120);
#pragma warning restore 618
            // The first populate converts the positions and sets the flag.
            Enter(m_fsm, new PopulatePlacematAction());
            Assert.True(Player.placematPositions.TileSpacesHaveBeenAssigned);
            Assert.Equal(new int2(24, 14), Saved("baker").tilePosition);
            Assert.Equal(new int2(29, 11), Saved("painter").tilePosition);

            // A tile set after that survives the next populate, so the conversion runs only once.
            m_placemat.SetNpcLocationInData("baker", "villageLocation", new int2(3, 3));
            Enter(m_fsm, new PopulatePlacematAction());
            Assert.Equal(new int2(3, 3), Saved("baker").tilePosition);
        }
    }
}
