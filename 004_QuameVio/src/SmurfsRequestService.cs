/*
 * Creates, tracks and resolves decoration requests made by NPCs whose database type is SMURF.
 * Requests live in playerData.smurfDecorRequests, keyed by the requesting NPC id. A single
 * instance is made from a Resources prefab and kept across scene loads.
 * TryRunSmurfDecorationRequest gates a request on level, cooldown and a chance roll. It then picks
 * a smurf, builds a candidate decoration list, picks one decoration from it and records the
 * request. ForceSmurfDecorationRequest skips the gates and may move the chosen smurf to the
 * current location. Every change is saved through the save service, and adding or removing a
 * request refreshes the collection badges.
 */
using System;
using UnityEngine;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using System.Collections.Generic;

public class SmurfsRequestService : MonoBehaviour
{
  [SerializeField]
  private SmurfDatabase m_smurfDatabase;

  private SmurfsSaveService m_saveService;

  public static SmurfsRequestService Instance {get; private set;}

  /// <summary>
  /// Must run before Instance is used, because Instance and m_saveService are set only here. Each
  /// call instantiates a new copy and replaces Instance.
  /// </summary>
  public static void CreateInstance(SmurfsSaveService saveService)
  {
    SmurfsRequestService requestService = Resources.Load<SmurfsRequestService>("SmurfsRequestService");
    Instance = GameObject.Instantiate(requestService);
    Instance.m_saveService = saveService;
    GameObject.DontDestroyOnLoad(Instance.gameObject);
  }

  /// <summary>
  /// The smurf and the same-location preference come from the player's current collection location.
  /// The locationId argument sets the theme, the candidate list and the location stored on the
  /// request. The method returns false when there is no eligible smurf or no decoration remains.
  /// </summary>
  public bool ForceSmurfDecorationRequest(string locationId, bool forceAllSmurfs, out string smurfId, out string requestDecorId)
  {
    smurfId = string.Empty;
    requestDecorId = string.Empty;
    List<DecorationData> decorationDataList = null;
    string currentTheme = CollectionLocationDatabase.Instance.GetThemeByLocationId(locationId);

    // Get random smurf
    ForceSmurfRequestSelection(m_saveService.playerData.CurrentCollectionLocationId, out smurfId, forceAllSmurfs);

    // ForceSmurfRequestSelection leaves smurfId null when no location under the request cap has a
    // free smurf.
    if (string.IsNullOrEmpty(smurfId))
    {
      Debug.LogError("No smurf is selected in force request... stopping request");
      return false;
    }

    // Get random decoration request unlock list
    if (!TryToMakeDecorationRequestList(smurfId, locationId, out decorationDataList))
    {
      return false;
    }

    // Get random decoration request
    if (!TryGetDecorationRequestFromDecorationList(m_saveService.playerData.CurrentCollectionLocationId, currentTheme, decorationDataList, out requestDecorId))
    {
      return false;
    }

    // Log Analytics
    Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.REQUESTED, smurfId, requestDecorId);

    // Update Data and Save
    AddSmurfDecorRequest(smurfId, requestDecorId, locationId);

    // The request time is stamped only after a successful forced request. AddSmurfDecorRequest has
    // already saved, and this saves again to include the timestamp.
    m_saveService.playerData.smurfLastRequestTime = DateTimeOffset.UtcNow;
    m_saveService.Save(false);

    return true;
  }

  public bool TryRunSmurfDecorationRequest(out string locationId, out string smurfId, out string requestDecorId)
  {
    locationId = string.Empty;
    smurfId = string.Empty;
    List<DecorationData> decorationDataList = null;
    requestDecorId = string.Empty;
    string currentTheme = string.Empty;

    // Requests start only once the highest completed level index is 10 or more.
    if (m_saveService.playerData.highestLevelCompletedIndex < 10)
      return false;

    // Still inside the cooldown. For example, a last request at time T with the matching delay
    // constant at 30 gives no new request until T plus 30 minutes.
    if (SmurfsRequestService.GetCooldownTime(m_saveService.playerData.smurfLastRequestTime, m_saveService.playerData.GetSmurfBerries()) > DateTimeOffset.UtcNow)
      return false;

    // The time is stamped and saved before the chance roll and the selection. Any attempt that
    // passes the cooldown therefore restarts it, even when no request results.
    m_saveService.playerData.smurfLastRequestTime = DateTimeOffset.UtcNow;
    m_saveService.Save(false);

    if (!IsValidToRequest())
      return false;

    // Get random smurf
    if (!TrySmurfRequestSelection(m_saveService.playerData.CurrentCollectionLocationId, out smurfId, out locationId, !m_saveService.playerData.smurfRequestFTUEShown))
      return false;

    if (string.IsNullOrEmpty(smurfId))
    {
      return false;
    }

    // Get random decoration request unlock list
    if (!TryToMakeDecorationRequestList(smurfId, locationId, out decorationDataList))
      return false;

    // Get random decoration request
    currentTheme = CollectionLocationDatabase.Instance.GetThemeByLocationId(locationId);
    if (!TryGetDecorationRequestFromDecorationList(m_saveService.playerData.CurrentCollectionLocationId, currentTheme, decorationDataList, out requestDecorId))
      return false;

    // Log Analytics
    Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.REQUESTED, smurfId, requestDecorId);

    // Update Data and Save
    AddSmurfDecorRequest(smurfId, requestDecorId, locationId);

    return true;
  }

  /// <summary>
  /// Groups the placed smurfs that have no open request by location, skipping placements in
  /// INVENTORY. The current location is tried first. If onlyOnCurrentLocation is false, the other
  /// locations are then tried in random order. The method returns true with both outputs set as
  /// soon as one location passes the cap checks.
  /// </summary>
  bool TrySmurfRequestSelection(string currentLocationId, out string smurfId, out string locationId, bool onlyOnCurrentLocation = false)
  {
    smurfId = null;
    locationId = null;

    // Get available smurfs from locations
    Dictionary<string, List<string>> locationsWithSmurfs = new Dictionary<string, List<string>>();
    Dictionary<string, int> locationsSmurfCount = new Dictionary<string, int>();
    foreach (NpcPlacematData placemat in m_saveService.playerData.placematPositions.npcs)
    {
      if (placemat.location == "INVENTORY")
        continue;

      if (m_smurfDatabase.GetNpcType(placemat.npcId) != NpcType.SMURF)
        continue;

      if (HasSmurfDecorRequest(placemat.npcId))
        continue;

      if (!locationsWithSmurfs.ContainsKey(placemat.location))
      {
        locationsWithSmurfs.Add(placemat.location, new List<string>());
        locationsSmurfCount.Add(placemat.location, 0);
      }

      locationsWithSmurfs[placemat.location].Add(placemat.npcId);
      locationsSmurfCount[placemat.location]++;
    }

    int allowedNumberOfRequests = GameConstants.GetInt("SMURF_DECOR_REQUEST_ALLOWED_PER_LOCATION");
    {
      int requestCount = SmurfRequestCountOnLocation(currentLocationId);
      // A location qualifies while its stored requests stay below the per-location constant and it
      // has fewer than 32 free smurfs. For example, with an allowance of 2 and one existing
      // request, the current location qualifies.
      if (locationsWithSmurfs.ContainsKey(currentLocationId) && requestCount < allowedNumberOfRequests && locationsSmurfCount[currentLocationId] < 32)
      {
        List<string> smurfIdList = locationsWithSmurfs[currentLocationId];
        smurfId = smurfIdList[UnityEngine.Random.Range(0, smurfIdList.Count)];
        locationId = currentLocationId;
        return true;
      }
    }

    if (onlyOnCurrentLocation)
    {
      return false;
    }

    // The current location has already failed, so it is dropped before the random pass.
    if (locationsWithSmurfs.ContainsKey(currentLocationId))
      locationsWithSmurfs.Remove(currentLocationId);

    List<string> locationsWithSmurfsList = new List<string>(locationsWithSmurfs.Keys);
    // Random draw without replacement: each failing location is removed, so every location is
    // checked at most once and the loop ends.
    while (locationsWithSmurfsList.Count > 0)
    {
      string randomLocation = locationsWithSmurfsList[UnityEngine.Random.Range(0, locationsWithSmurfsList.Count)];
      
      int requestCount = SmurfRequestCountOnLocation(randomLocation);
      if (requestCount < allowedNumberOfRequests && locationsSmurfCount[randomLocation] < 32)
      {
        List<string> smurfIdList = locationsWithSmurfs[randomLocation];
        smurfId = smurfIdList[UnityEngine.Random.Range(0, smurfIdList.Count)];
        locationId = randomLocation;
        return true;
      }

      locationsWithSmurfsList.Remove(randomLocation);
    }
    
    return false;
  }

  /// <summary>
  /// Differs from TrySmurfRequestSelection in four ways. PapaSmurf is excluded unless
  /// forceAllSmurfs is set. INVENTORY placements count. There is no limit of 32. A smurf taken from
  /// another location is moved to the current collection location and saved.
  /// </summary>
  private void ForceSmurfRequestSelection(string currentLocationId, out string smurfId, bool forceAllSmurfs)
  {
    smurfId = null;

    // Get available smurfs from locations
    Dictionary<string, List<string>> locationsWithSmurfs = new Dictionary<string, List<string>>();
    foreach (NpcPlacematData placemat in m_saveService.playerData.placematPositions.npcs)
    {
      if (placemat.npcId == "PapaSmurf" && !forceAllSmurfs)
        continue;

      if (m_smurfDatabase.GetNpcType(placemat.npcId) != NpcType.SMURF)
        continue;

      if (HasSmurfDecorRequest(placemat.npcId))
        continue;

      if (!locationsWithSmurfs.ContainsKey(placemat.location))
      {
        locationsWithSmurfs.Add(placemat.location, new List<string>());
      }

      locationsWithSmurfs[placemat.location].Add(placemat.npcId);
    }

    int allowedNumberOfRequests = GameConstants.GetInt("SMURF_DECOR_REQUEST_ALLOWED_PER_LOCATION");
    {
      int requestCount = SmurfRequestCountOnLocation(currentLocationId);
      if (locationsWithSmurfs.ContainsKey(currentLocationId) && requestCount < allowedNumberOfRequests)
      {
        List<string> smurfIdList = locationsWithSmurfs[currentLocationId];
        smurfId = smurfIdList[UnityEngine.Random.Range(0, smurfIdList.Count)];
        return;
      }
    }

    if (locationsWithSmurfs.ContainsKey(currentLocationId))
      locationsWithSmurfs.Remove(currentLocationId);

    List<string> locationsWithSmurfsList = new List<string>(locationsWithSmurfs.Keys);
    while (locationsWithSmurfsList.Count > 0)
    {
      string randomLocation = locationsWithSmurfsList[UnityEngine.Random.Range(0, locationsWithSmurfsList.Count)];

      int requestCount = SmurfRequestCountOnLocation(randomLocation);
      if (requestCount < allowedNumberOfRequests)
      {
        List<string> smurfIdList = locationsWithSmurfs[randomLocation];
        string selectedSmurfId = smurfIdList[UnityEngine.Random.Range(0, smurfIdList.Count)];

        smurfId = selectedSmurfId;
        // The first placemat with this id is moved to tile (25, 13) of the current location and
        // written back into the array.
        int index = Array.FindIndex(m_saveService.playerData.placematPositions.npcs, x => x.npcId == selectedSmurfId);
        NpcPlacematData npcPlacemat = m_saveService.playerData.placematPositions.npcs[index];
        npcPlacemat.location = m_saveService.playerData.CurrentCollectionLocationId;
        npcPlacemat.tilePosition = new int2(25, 13);

        m_saveService.playerData.placematPositions.npcs[index] = npcPlacemat;
        m_saveService.Save(false);

        return;
      }

      locationsWithSmurfsList.Remove(randomLocation);
    }
  }

  /// <summary>
  /// Builds the candidate list from decorations buyable at the completed index plus two. It keeps
  /// those that are requestable, not mystery items, available and not already requested by any
  /// smurf. It then prefers the ones not yet placed in the collection and splits the result by
  /// price. Output is set only when the chosen price side has entries.
  /// </summary>
  bool TryToMakeDecorationRequestList(string smurfId, string locationId, out List<DecorationData> decorationDataList)
  {
    decorationDataList = null;

    List<DecorationData> decorationData = new List<DecorationData>();
    decorationData.AddRange(m_smurfDatabase.GetBuyableDecorationData(SmurfsSaveService.Instance.playerData.highestLevelCompletedIndex + 2, false));

    // Remove unrequestable
    string unusedString = string.Empty;
    // Stepping i back after RemoveAt re-checks the element that moved into slot i, so consecutive
    // removals are not skipped.
    for (int i = 0; i < decorationData.Count; i++)
    {
      if (!decorationData[i].isRequestable)
      {
        decorationData.RemoveAt(i);
        i--;
      }
      else if (decorationData[i].isMysteryItem)
      {
        decorationData.RemoveAt(i);
        i--;
      }
      else if (!decorationData[i].isAvailable)
      {
        decorationData.RemoveAt(i);
        i--;
      }
      else if (TryGetSmurfNpcIdByDecorRequest(decorationData[i].id, out unusedString))
      {
        decorationData.RemoveAt(i);
        i--;
      }
    }

    HashSet<string> collectionDecorNpcIds = new HashSet<string>();
    foreach (NpcPlacematData placemat in m_saveService.playerData.placematPositions.npcs)
    {
      if (m_smurfDatabase.GetNpcType(placemat.npcId) == NpcType.DECORATION)
      {
        collectionDecorNpcIds.Add(placemat.npcId);
      }
    }

    // Remove request unlock already in collection item in decoration inventory
    List<DecorationData> withoutCollectedDecorationData = new List<DecorationData>(decorationData);
    for (int i = 0; i < withoutCollectedDecorationData.Count; i++)
    {
      if (collectionDecorNpcIds.Contains(withoutCollectedDecorationData[i].id))
      {
        withoutCollectedDecorationData.RemoveAt(i);
        i--;
      }
    }

    // If every candidate is already placed in the collection, the full filtered list is kept
    // instead of leaving nothing to request.
    if (withoutCollectedDecorationData.Count > 0)
    {
      decorationData = withoutCollectedDecorationData;
    }

    // A roll at or below the chance constant selects the affordable side, and otherwise the
    // pricier side.
    bool decorationRequestBelowOrAboveSmurf = UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_SMURFBERRY_PRICE_CHANCE_VALUE");
    int smurfberryAmount = m_saveService.playerData.GetSmurfBerries();

    List<DecorationData> smurfBerryBelowOrEqualDecorationData = new List<DecorationData>();
    List<DecorationData> smurfBerryAboveDecorationData = new List<DecorationData>();
    List<DecorationData> usedList = null;
    SplitDecorationRequestSelection(decorationData, smurfberryAmount, smurfBerryBelowOrEqualDecorationData, smurfBerryAboveDecorationData);
    usedList = decorationRequestBelowOrAboveSmurf ? smurfBerryBelowOrEqualDecorationData : smurfBerryAboveDecorationData;

    // An empty chosen side falls back to the other side. The method fails only when both sides are
    // empty, which means the filtered list was empty.
    if (usedList.Count == 0)
    {
      decorationRequestBelowOrAboveSmurf = !decorationRequestBelowOrAboveSmurf;
      usedList = decorationRequestBelowOrAboveSmurf ? smurfBerryBelowOrEqualDecorationData : smurfBerryAboveDecorationData;
    }

    if (usedList.Count > 0)
    {
      decorationDataList = usedList;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Picks in tiers: a decoration that unlocks at the current location, then one matching the theme
  /// or having no theme, then any. It returns false only for an empty list.
  /// </summary>
  bool TryGetDecorationRequestFromDecorationList(string currentLocationId, string themeId, List<DecorationData> decorationDataList, out string decorationRequestId)
  {
    decorationRequestId = null;

    if (decorationDataList.Count > 0)
    {
      List<DecorationData> sameLocation = decorationDataList.FindAll(x => x.npcUnlockLocation == currentLocationId);
      if (sameLocation.Count > 0)
      {
        decorationRequestId = sameLocation[UnityEngine.Random.Range(0, sameLocation.Count)].id;
        return true;
      }

      // Decoration that are associated with either the theme or no theme type
      List<DecorationData> sameTheme = decorationDataList.FindAll(x => x.npcThemeType == themeId || string.IsNullOrEmpty(x.npcThemeType));
      if (sameTheme.Count > 0)
      {
        decorationRequestId = sameTheme[UnityEngine.Random.Range(0, sameTheme.Count)].id;
        return true;
      }

      decorationRequestId = decorationDataList[UnityEngine.Random.Range(0, decorationDataList.Count)].id;
      return true;
    }

    return false;
  }

  private void SplitDecorationRequestSelection(List<DecorationData> decorationDataList, int smurfberryAmount, List<DecorationData> lessThanEqualToSmurfberryBorder, List<DecorationData> greaterThanSmurfberryBorder)
  {
    // The multiplier is rounded up before use. For example, 1.5 becomes 2, so 300 berries give a
    // cap of 600, and a price of exactly 600 lands on the below-or-equal side. With 0 berries only
    // decorations priced 0 or less fall below the cap.
    int offset = Mathf.CeilToInt(GameConstants.GetFloat("SMURF_DECOR_REQUEST_SMURFBERRY_PRICE_BORDER_MULTIPLIER"));
    int priceCap = smurfberryAmount * offset;

    foreach (DecorationData decorationData in decorationDataList)
    {
      if (decorationData.price <= priceCap)
      {
        lessThanEqualToSmurfberryBorder.Add(decorationData);
      }
      else
      {
        greaterThanSmurfberryBorder.Add(decorationData);
      }
    }
  }

  /// <summary>
  /// Fails until the request tutorial flag is set. It then rolls against one of three chance
  /// constants, depending on whether the berry count is below, inside or above RANGE_1. It returns
  /// false when RANGE_1 is not defined.
  /// </summary>
  private bool IsValidToRequest()
  {
    if (!m_saveService.playerData.smurfRequestFTUEShown)
    {
      return false;
    }

    IntRange range;
    int smurfberryAmount = m_saveService.playerData.GetSmurfBerries();

    if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_1", out range))
    {
      if (range.Contains(smurfberryAmount))
      {
        return UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_CHANCE_RANGE_1");
      }
      else if (range.Min > smurfberryAmount)
      {
        return UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_CHANCE_RANGE_0");
      }
      else if (range.Max < smurfberryAmount)
      {
        return UnityEngine.Random.value <= GameConstants.GetFloat("SMURF_DECOR_REQUEST_CHANCE_RANGE_2");
      }
    }

    return false;
  }

  /// <summary>
  /// Adds a delay in minutes to the last request time. RANGE_1 is checked before RANGE_2, so
  /// overlapping ranges take DELAY_1, and any other berry count takes DELAY_0. The initial MinValue
  /// is always overwritten.
  /// </summary>
  public static DateTimeOffset GetCooldownTime(DateTimeOffset lastRequestTime, int smurfberryAmount)
  {
    TimeSpan interval = TimeSpan.MinValue;

    IntRange range;
    if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_1", out range) && range.Contains(smurfberryAmount))
    {
      interval = new TimeSpan(0, GameConstants.GetInt("SMURF_DECOR_REQUEST_DELAY_1"), 0);
    }
    else if (GameConstants.TryGetIntRange("SMURF_DECOR_REQUEST_SMURFBERRY_RANGE_2", out range) && range.Contains(smurfberryAmount))
    {
      interval = new TimeSpan(0, GameConstants.GetInt("SMURF_DECOR_REQUEST_DELAY_2"), 0);
    }
    else
    {
      interval = new TimeSpan(0, GameConstants.GetInt("SMURF_DECOR_REQUEST_DELAY_0"), 0);
    }

    return lastRequestTime + interval;
  }

  /// <summary>
  /// Does nothing when the smurf has no request, so there is no save and no badge refresh.
  /// </summary>
  public void RemoveSmurfDecorRequest(string smurfId)
  {
    if (HasSmurfDecorRequest(smurfId))
    {
      m_saveService.playerData.smurfDecorRequests.Remove(smurfId);
      m_saveService.Save(false);

      CollectionPanesController.Instance.InitBadges();
    }
  }

  public bool TryGetSmurfDecorRequest(string smurfId, out string requestDecorNpcId)
  {
    requestDecorNpcId = null;
    if (HasSmurfDecorRequest(smurfId))
    {
      requestDecorNpcId = m_saveService.playerData.smurfDecorRequests[smurfId].requestedDecorId;
      return true;
    }
    return false;
  }

  /// <summary>
  /// An existing request for the same smurf is kept unchanged. New requests start unfulfilled and
  /// store the requesting location used by SmurfRequestCountOnLocation.
  /// </summary>
  public void AddSmurfDecorRequest(string smurfId, string requestDecorNpcId, string locationId)
  {
    if (!m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId))
    {
      SmurfDecorRequest smurfDecorRequest = new SmurfDecorRequest {
        requestedDecorId = requestDecorNpcId, 
        requestorLocationId = locationId, 
        isFulfilled = false
      };

      m_saveService.playerData.smurfDecorRequests.Add(smurfId, smurfDecorRequest);
      m_saveService.Save(false);

      CollectionPanesController.Instance.InitBadges();
    }
  }

  /// <summary>
  /// Only the first fulfilment of an open request logs the completion event and saves. Repeated
  /// calls or unknown ids do nothing.
  /// </summary>
  public void FulfillSmurfDecorRequest(string smurfId, string uniqueDecorNpcId)
  {
    if (m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId) && !m_saveService.playerData.smurfDecorRequests[smurfId].isFulfilled)
    {
      Sony.Analytics.SmurfRequest_Event(SmurfRequestStateEnum.COMPLETED, smurfId, m_saveService.playerData.smurfDecorRequests[smurfId].requestedDecorId);

      m_saveService.playerData.smurfDecorRequests[smurfId].isFulfilled = true;
      m_saveService.Save(false);
    }
  }

  public bool HasSmurfDecorRequest(string smurfId)
  {
    return m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId);
  }

  public bool HasFulfilledSmurfDecorRequest(string smurfId)
  {
    return m_saveService.playerData.smurfDecorRequests.ContainsKey(smurfId) && m_saveService.playerData.smurfDecorRequests[smurfId].isFulfilled;
  }

  /// <summary>
  /// Counts both fulfilled and open requests, since fulfilled entries stay in the dictionary until
  /// removed.
  /// </summary>
  public int SmurfRequestCountOnLocation(string locationId)
  {
    int requestCount = 0;
    foreach (KeyValuePair<string, SmurfDecorRequest> entry in m_saveService.playerData.smurfDecorRequests)
    {
      if (entry.Value.requestorLocationId == locationId)
        requestCount++;
    }

    return requestCount;
  }

  /// <summary>
  /// Returns the first match in enumeration order. TryToMakeDecorationRequestList relies on this to
  /// skip decorations that any smurf has already requested.
  /// </summary>
  public bool TryGetSmurfNpcIdByDecorRequest(string requestDecorId, out string smurfId)
  {
    smurfId = string.Empty;
    foreach (KeyValuePair<string, SmurfDecorRequest> entry in m_saveService.playerData.smurfDecorRequests)
    {
      if (entry.Value.requestedDecorId == requestDecorId)
      {
        smurfId = entry.Key;
        return true;
      }
    }

    return false;
  }

  public bool IsDecorRequestNotFulfilled(string requestDecorId)
  {
    foreach (KeyValuePair<string, SmurfDecorRequest> entry in m_saveService.playerData.smurfDecorRequests)
    {
      if (entry.Value.requestedDecorId == requestDecorId && !entry.Value.isFulfilled)
        return true;
    }

    return false;
  }

  /// <summary>
  /// Returns whichever entry the dictionary enumerates first, which is not tied to request order.
  /// Both outputs stay empty when there are no requests.
  /// </summary>
  public bool TryGetSmurfFirstRequest(out string smurfId, out string requestDecorId)
  {
    smurfId = string.Empty;
    requestDecorId = string.Empty;
    foreach (KeyValuePair<string, SmurfDecorRequest> entry in m_saveService.playerData.smurfDecorRequests)
    {
      smurfId = entry.Key;
      requestDecorId = entry.Value.requestedDecorId;
      return true;
    }

    return false;
  }
}
