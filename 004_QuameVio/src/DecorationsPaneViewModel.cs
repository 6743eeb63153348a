/*
 * Builds a per-location catalogue of NPC decorations for the decorations pane, and passes the
 * pane's user actions back out to callbacks supplied by its owner. The constructor first gives
 * every location in the location database an empty list and an unseen count of zero, and records
 * which locations are unlocked. It then walks every decoration in the database once, works out
 * whether each is unlocked, unseen, stored or a quest target and what it costs, and appends the
 * result to its location's list. The lists, unseen counts and unlocked locations are built only in
 * the constructor; marking a tab as seen or buying a decoration changes the save data, not these
 * structures. Buying appends a new entry to the placemat model and then raises the place callback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Utilities;
using QuameVio;
using QuameVio.Popups;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Windowing;
using UnityEngine;

public class DecorationsPaneViewModel : BaseViewModel, IDecorationsPaneViewModel
{
    private SmurfDatabase m_smurfDb;
    /// <summary>
    /// Maps a location id to the items whose unlock location is that id, in database order. Only
    /// ids created as keys by InitializeData ever receive items.
    /// </summary>
    private Dictionary<string, List<DecorationItemData>> m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
    private List<string> m_unlockedDecorationsList;
    /// <summary>
    /// Per location, the id of the last unseen unlocked decoration met during the build loop. A
    /// later decoration in database order overwrites an earlier one.
    /// </summary>
    private Dictionary<string, string> m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
    /// <summary>
    /// Per location, the number of unlocked decorations whose id is not yet in the save's seen
    /// inventory. Every location starts at zero.
    /// </summary>
    private Dictionary<string, int> m_unseenNpcCount = new Dictionary<string, int>();
    private List<string> m_unlockedLocations = new List<string>();

    private IPlacematViewModel m_placematViewModel;

    /// <summary>
    /// These hold the constructor's callbacks. They are raised only through the public wrappers
    /// below, which do nothing when the callback is null.
    /// </summary>
    private event Action<Vector3, string> NpcPlaceAction;
    private event Action OpenCoinShopEvent;
    private event Action TabClickedEvent;
    private event Action PaneLoadedEvent;

    private SmurfDatabase SmurfDb
    {
        get { return m_smurfDb; }
        set { SetProperty(ref m_smurfDb, value); }
    }

    /// <summary>
    /// Read from the save service on every access, so it reflects the save data at the time of the
    /// call.
    /// </summary>
    private PlacematPlayerData Model
    {
        get { return SmurfsSaveService.Instance.playerData.placematPositions; }
    }

    public DecorationsPaneViewModel(SmurfDatabase _smurfDatabase, IPlacematViewModel _placematViewModel, Action<Vector3, string> _npcPlaceAction, Action _openCoinShopAction, Action _tabClickedAction, Action _paneLoadedAction)
    {
        NpcPlaceAction = _npcPlaceAction;
        SmurfDb = _smurfDatabase;
        OpenCoinShopEvent = _openCoinShopAction;
        TabClickedEvent = _tabClickedAction;
        PaneLoadedEvent = _paneLoadedAction;
        m_placematViewModel = _placematViewModel;
        // InitializeData must run first, because the build step indexes m_unseenNpcCount and
        // checks m_allDecorations for keys that only InitializeData creates.
        InitializeData();

        CreateUnlockedDecorationsList();
    }

    /// <summary>
    /// Fill m_allDecorations, m_unseenNpcCount, and m_unlockedLocations
    /// </summary>
    private void InitializeData()
    {
        // All three collections are re-created, so another call starts from empty instead of
        // adding to old data.
        m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
        m_unseenNpcCount = new Dictionary<string, int>();
        m_unlockedLocations = new List<string>();

        // m_allDecorations[locationId][0-N] -- locationId maps to a list of DecorationItemData
        // m_allDecorations["villageLocation"][0-N] -- Itemdata from SmurfDatabase.cs where getAllDecorations returns a list of the DecorationData objects.
        // m_allDecorations["winterLocation"][0-N] -- Itemdata from SmurfDatabase.cs where getAllDecorations returns a list of the DecorationData objects.
        // m_allDecorations["farmLocation"][0-N] -- Itemdata from SmurfDatabase.cs where getAllDecorations returns a list of the DecorationData objects.

        
        CollectionLocationData[] locationDatas = CollectionLocationDatabase.Instance.GetAllLocations();
        for (int i = 0; i < locationDatas.Length; i++)
        {
            m_allDecorations[locationDatas[i].Id] = new List<DecorationItemData>();
            m_unseenNpcCount[locationDatas[i].Id] = 0;

            // The location is looked up again by id; if the lookup has no value, the location is
            // treated as locked.
            CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(locationDatas[i].Id);
            bool isUnlocked = locationData.HasValue &&
                CollectionLocationDatabase.IsUnlocked(
                    locationData.Value,
                    SmurfsSaveService.Instance.playerData);

            if(isUnlocked)
            {
                m_unlockedLocations.Add(locationDatas[i].Id);
            }
        }
    }

    private void CreateUnlockedDecorationsList()
    {
        m_unlockedDecorationsList = new List<string>();
        m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
        SmurfsSaveService saveService = SmurfsSaveService.Instance;

        // Buyable ids depend on the unlocked location ids and a level value two above the highest
        // completed index. For example, a highest completed index of 4 passes 6.
        List<string> buyableDecorationIds = SmurfDb.GetBuyableDecorationIds(
            CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(
                saveService.playerData), saveService.playerData.highestLevelCompletedIndex + 2);

        List<DecorationData> allDecorationData = new List<DecorationData>(SmurfDb.GetAllDecorations());

        // Holds the distinct ids of every NPC entry on the placemat, stored ones included, so the
        // loop can check placement in constant time.
        var placedNpcIdSet = new HashSet<string>();

        foreach (NpcPlacematData placedNpcPlaceData in saveService.playerData.placematPositions.npcs)
        {
            if (!placedNpcIdSet.Contains(placedNpcPlaceData.npcId))
            {
                placedNpcIdSet.Add(placedNpcPlaceData.npcId);
            }
        }

        // When there is no active quest, every quest comparison below evaluates false, so
        // isQuestObject stays false.
        PinnedQuestData? activePinnedQuest = PinnedQuestsManager.GetActiveEvent();

        for (int i = 0; i < allDecorationData.Count; i++)
        {
            string decorationId = allDecorationData[i].id;
            DecorationData decorationData = allDecorationData[i];
            bool isBuyable = buyableDecorationIds.Contains(decorationId);
            // Starts true so that a locked decoration is never counted as unseen.
            bool isSeen = true;
            bool isUnlocked = false;
            // A decoration is a quest object only when the active quest is of the
            // place-starred-NPCs type and lists this id as starred.
            bool isQuestObject = (activePinnedQuest?.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.PlaceStarredNpcs
                && activePinnedQuest?.StarredNpcs?.Contains(decorationId) == true);

            // Is this NPC on the player's placemat?
            if (placedNpcIdSet.Contains(decorationId) || isBuyable)
            {
                isUnlocked = true;
                if (!saveService.playerData.decorationsSeenInventory.Contains(decorationId))
                {
                    // Keyed by npcUnlockLocation, with the same empty-location fallback as below, so this
                    // indexer throws when that id is not a key from InitializeData.
                    string unseenLocation = string.IsNullOrEmpty(decorationData.npcUnlockLocation) ? "villageLocation" : decorationData.npcUnlockLocation;
                    m_unseenNpcCount[unseenLocation]++;
                    m_recentlyUnlockedIdBasedOnLocations[unseenLocation] = decorationId;
                    isSeen = false;
                }

                // The unlocked list takes both seen and unseen decorations.
                m_unlockedDecorationsList.Add(decorationId);
            }

            // An empty unlock location falls back to the village. A decoration whose location is
            // not a key in m_allDecorations is left out of every list by the check below.
            string decorationLocation = decorationData.npcUnlockLocation;
            if (string.IsNullOrEmpty(decorationLocation))
            {
                decorationLocation = "villageLocation";
            }

            bool isStoredInventory = false;
            var storedQuantity = 0;

            // Whether or not we have duplicate NPCs
            if (m_allDecorations.ContainsKey(decorationLocation))
            {
                // Visits every placemat entry for this decoration, so a decoration placed several
                // times is checked once per copy.
                for (int k = 0; k < Model.npcs.Length; k++)
                {
                    if (Model.npcs[k].npcId == decorationId)
                    {
                        // If any copy already sits in the quest's location, the decoration stops
                        // being a quest target, and it stays false for the remaining entries.
                        if (activePinnedQuest?.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.PlaceStarredNpcs
                            && activePinnedQuest?.StarredNpcs?.Contains(decorationId) == true
                            && Model.npcs[k].location == activePinnedQuest?.LocationId)
                        {
                            // setting things as not needing a quest to be in a particular spot if the correct thing is in teh correct spot
                            // This is to prevent duplicates of the NPC that are not placed necessarily if it's placed correctly
                            isQuestObject = false;
                        }

                        //if model.npc.location is "INVENTORY" then it's stored
                        if (Model.npcs[k].location == "INVENTORY" && Model.npcs[k].npcId != Model.npcs[k].uniqueNpcId)
                        {
                            // Only inventory entries whose unique id differs from the NPC id are
                            // counted, one each, so three such entries give a stored quantity of
                            // 3.
                            isStoredInventory = true;
                            storedQuantity += 1;
                        }
                    }
                }

                // The base price is replaced by the A/B test price when one exists, then scaled by
                // the number of purchased copies. For example, a price of 200 with two purchases
                // and a second percentage of 150 gives (int)(200 * 1.5f) = 300. Zero purchases
                // leave the price unscaled, three or more purchases all use the third percentage,
                // and the int cast truncates, so 199 at 50 percent gives 99.
                int npcPrice = decorationData.price;
                int? abTestPrice = NpcItemPriceABTesting.Instance.GetNpcPrice(decorationId);

                if (abTestPrice.HasValue)
                {
                    npcPrice = abTestPrice.Value;
                }

                var purchaseCount = GetPurchaseCountForDecoration(decorationId);
                if(purchaseCount == 1){
                    npcPrice = (int)(npcPrice * (GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_1") / 100.0f));
                } else if (purchaseCount == 2){
                    npcPrice = (int)(npcPrice * (GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_2") / 100.0f));
                } else if (purchaseCount >= 3){
                    npcPrice = (int)(npcPrice * (GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_3") / 100.0f));
                }

                DecorationItemData itemData = new DecorationItemData
                {
                    decorationId        = decorationId,
                    isUnlocked          = isUnlocked,
                    isStored            = isStoredInventory,
                    isQuestObject       = isQuestObject,
                    quantityStored      = storedQuantity,
                    decorationData      = decorationData,
                    isBuyable           = isBuyable,
                    npcItemPrice        = npcPrice,
                    isSeenByPlayer      = isSeen
                };

                // The item is appended to its location's list, so each list follows database
                // order.
                m_allDecorations[decorationLocation].Add(itemData);
            }
        }
    }

    /// <summary>
    /// Counts the placemat entries with this NPC id whose wasPurchased flag is set. An id with no
    /// entries gives 0.
    /// </summary>
    private int GetPurchaseCountForDecoration(string npcId){
        var npcs = SmurfsSaveService.Instance.playerData.placematPositions.npcs;
        var count = 0;
        foreach (var npc in npcs)
        {
            if(npc.npcId == npcId && npc.wasPurchased){
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Forwards to the owner's place callback and does nothing when none was given.
    /// </summary>
    public void PlaceDecoration(Vector3 position, string npcId)
    {
        if (NpcPlaceAction != null)
        {
            NpcPlaceAction(position, npcId);
        }
    }

    public void OpenCoinShop()
    {
        if (OpenCoinShopEvent != null)
        {
            OpenCoinShopEvent();
        }
    }

    public void PaneLoaded()
    {
        if (PaneLoadedEvent != null)
        {
            PaneLoadedEvent();
        }
    }

    /// <summary>
    /// An unknown location id returns 0, because TryGetValue leaves the default value.
    /// </summary>
    public int GetUnseenNpcCountForLocation(string locationId)
    {
        int value = 0;
        m_unseenNpcCount.TryGetValue(locationId, out value);
        return value;
    }

    /// <summary>
    /// Returns an empty string when no unseen decoration was recorded for the location, or after
    /// ClearRecentlyUnlockedId has removed it.
    /// </summary>
    public string GetRecentlyUnlockedId(string location)
    {
        string value = string.Empty;
        return m_recentlyUnlockedIdBasedOnLocations.TryGetValue(location, out value) ? value : string.Empty;
    }

    public void ClearRecentlyUnlockedId(string locationId)
    {
        if (m_recentlyUnlockedIdBasedOnLocations.ContainsKey(locationId))
        {
            m_recentlyUnlockedIdBasedOnLocations.Remove(locationId);
        }
    }

    /// <summary>
    /// Adds the id to the save's unlocked NPCs at most once, then appends an inventory entry to the
    /// placemat model. Only after that does it raise the place callback with the requested
    /// position, so the new entry exists when the callback runs.
    /// </summary>
    public void BuyDecoration(DecorationItemData itemData, Vector3 position)
    {
        if (!SmurfsSaveService.Instance.playerData.unlockedNPCs.Contains(itemData.decorationId))
        {
            SmurfsSaveService.Instance.playerData.unlockedNPCs.Add(itemData.decorationId);
        }

        AddNpcToModel(itemData);
        PlaceDecoration(position, itemData.decorationId);
    }

    private void AddNpcToModel(DecorationItemData itemData)
    {
        NpcPlacematData[] placedNpcPlaceData = m_placematViewModel.Model.Npcs;
        // The array grows by one. No existing array gives length 1, and five entries give length
        // 6, with the old entries copied into the first five slots and the new one written at the
        // last index.
        NpcPlacematData[] placedNpcPlaceDatas = placedNpcPlaceData  == null
            ? new NpcPlacematData[1]
            : new NpcPlacematData[placedNpcPlaceData.Length + 1];

        if (placedNpcPlaceData != null)
        {
            placedNpcPlaceData.CopyTo(placedNpcPlaceDatas, 0);
        }

        DecorationData decorationData;
        SmurfDb.TryGetDecorationData(itemData.decorationId, out decorationData);

        // Hard code this so it doesn't npe
        string locationToAddThisTo = "INVENTORY";
        // Create the new npc's unique id for saving so when we pull it out of the placemat we always get the one people actually have
        string uniqueNpcId = decorationData.id + Guid.NewGuid().ToString().Substring(0, 10);
        // The unique id is the decoration id followed by the first 10 characters of a new Guid
        // string; in the default format that is eight hex digits, a hyphen and one more digit.
        // Because this id differs from the NPC id, the stored-count rule above counts this entry
        // as stored.
        placedNpcPlaceDatas[placedNpcPlaceDatas.Length - 1] = new NpcPlacematData(uniqueNpcId, decorationData.id, locationToAddThisTo, new int2(0), true);
        placedNpcPlaceData = placedNpcPlaceDatas;
        // Assigning the grown array replaces the model's array; the old array is not changed.
        m_placematViewModel.Model.Npcs = placedNpcPlaceData;
    }

    /// <summary>
    /// Removing the handler before adding it keeps at most one subscription from this instance,
    /// however often the button is clicked. Closing the store popup leads to the place popup.
    /// </summary>
    public void InfoButtonClicked()
    {
        FtueStoreSmurfPopUp ftueStoreSmurfPopUp = NewPopupService.Instance.GetPopup<FtueStoreSmurfPopUp>("FtueStoreSmurfPopUp");

        if (ftueStoreSmurfPopUp != null)
        {
            ftueStoreSmurfPopUp.CloseEvent -= FtueStoreSmurfPopUpOnCloseEvent;
            ftueStoreSmurfPopUp.CloseEvent += FtueStoreSmurfPopUpOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(ftueStoreSmurfPopUp);
        }
    }

    /// <summary>
    /// Returns the live list for the location, or null when the location id is not a key.
    /// </summary>
    public List<DecorationItemData> GetDecorationsForLocation(string locationId)
    {
        List<DecorationItemData> value;
        if (m_allDecorations.TryGetValue(locationId, out value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Adds every item id in the tab to the seen inventory without duplicates, saves once after the
    /// loop and then raises the tab callback. The unseen counts and recently unlocked ids kept here
    /// stay as they were.
    /// </summary>
    public void HandleTabClickedEvent(string locationId)
    {
        List<DecorationItemData> itemDatas = GetDecorationsForLocation(locationId);

        for (int i = 0; i < itemDatas.Count; i++)
        {
            SmurfsSaveService.Instance.playerData.decorationsSeenInventory.AddDistinct(itemDatas[i].decorationId);
        }

        SmurfsSaveService.Instance.Save();

        if (TabClickedEvent != null)
        {
            TabClickedEvent();
        }
    }

    /// <summary>
    /// Answers from the unlock state captured at construction.
    /// </summary>
    public bool IsLocationUnlocked(string locationId)
    {
        return m_unlockedLocations.Contains(locationId);
    }

    public string GetCurrentLocation()
    {
        return SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
    }

    public bool IsStoreFTUEShown()
    {
        return SmurfsSaveService.Instance.playerData.shopFTUEPopupShown;
    }

    /// <summary>
    /// Detaches itself before closing the store popup, then opens the place popup as the next step
    /// of the chain.
    /// </summary>
    private void FtueStoreSmurfPopUpOnCloseEvent()
    {
        FtueStoreSmurfPopUp ftueStoreSmurfPopUp = NewPopupService.Instance.GetPopup<FtueStoreSmurfPopUp>("FtueStoreSmurfPopUp");

        if (ftueStoreSmurfPopUp != null)
        {
            ftueStoreSmurfPopUp.CloseEvent -= FtueStoreSmurfPopUpOnCloseEvent;
            NewPopupService.Instance.ClosePopup(ftueStoreSmurfPopUp);
        }

        OpenFtuePlacePopup();
    }

    private void OpenFtuePlacePopup()
    {
        FtuePlaceSmurfPopup placeSmurfPopup = NewPopupService.Instance.GetPopup<FtuePlaceSmurfPopup>("FtuePlaceSmurfPopUp");
        
        if (placeSmurfPopup != null)
        {
            placeSmurfPopup.CloseEvent -= FtuePlaceSmurfPopupOnCloseEvent;
            placeSmurfPopup.CloseEvent += FtuePlaceSmurfPopupOnCloseEvent;
            NewPopupService.Instance.OpenAndGoToFrontOfQueue(placeSmurfPopup);
        }
    }

    /// <summary>
    /// Ends the chain by detaching itself and closing the place popup.
    /// </summary>
    private void FtuePlaceSmurfPopupOnCloseEvent()
    {
        FtuePlaceSmurfPopup ftuePlaceSmurfPopup = NewPopupService.Instance.GetPopup<FtuePlaceSmurfPopup>("FtuePlaceSmurfPopUp");
        
        if (ftuePlaceSmurfPopup != null)
        {
            ftuePlaceSmurfPopup.CloseEvent -= FtuePlaceSmurfPopupOnCloseEvent;
            NewPopupService.Instance.ClosePopup(ftuePlaceSmurfPopup);
        }
    }

    /// <summary>
    /// One row per catalogued decoration, filled only by CreateUnlockedDecorationsList.
    /// </summary>
    public class DecorationItemData
    {
        public string decorationId = string.Empty;
        public bool isUnlocked;
        /// <summary>
        /// Set together with quantityStored, so it is true exactly when quantityStored is above
        /// zero.
        /// </summary>
        public bool isStored;
        public int quantityStored;
        public DecorationData decorationData;
        public bool isBuyable;
        /// <summary>
        /// The price after the A/B test override and the purchase-count scaling.
        /// </summary>
        public int npcItemPrice;
        public bool isSeenByPlayer;
        public bool isQuestObject;
    }
}
