/*
 * Keeps one player save in step with a remote store, keyed by a Facebook id, a stored player id or
 * a hashed device id. Init repairs the loaded save, and Save can start a sync. SyncPlayerData runs
 * a coroutine that loads the remote records and merges them with the local save field by field
 * through MergePlayerData. It then uploads the result under a chosen player id, asks for
 * superseded records to be deleted, and merges the upload back into playerData.
 * isSyncingPlayerData keeps syncs from overlapping, and NPC placement data is reconciled by
 * MergePlacematPositions, CorrectPlacematData and FixUnlockedNpcData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using UnityEngine;


namespace QuameVio.Lannodex
{

/// <summary>
/// Owns the live playerData inherited from BaseSaveService and is the only shown place where it is
/// replaced after a sync.
/// </summary>
public class SmurfsSaveService : BaseSaveService<SmurfsPlayerData>
{
	/// <summary>
	/// Builds the singleton from a prefab named "SmurfsSaveService" under Resources and keeps it
	/// alive across scene loads; Instance stays null until this runs.
	/// </summary>
	public static void CreateInstance()
	{
		SmurfsSaveService prefab = Resources.Load<SmurfsSaveService>("SmurfsSaveService");
		Instance = GameObject.Instantiate(prefab);
		DontDestroyOnLoad(Instance.gameObject);
	}

	public static SmurfsSaveService Instance { get; private set; }

	/// <summary>
	/// Static flag that this class only ever sets to true, after an upload succeeds and playerData
	/// has been replaced.
	/// </summary>
	public static bool cloudSyncSuccessful { get; set; }

	/// <summary>
	/// Raised after each successful cloud sync; the argument tells whether the save moved to another player id.
	/// </summary>
	public event Action<bool> CloudSyncSuccessfulEvent;

	/// <summary>
	/// Cached lookup result behind Dynamo; never assigned anywhere except inside that getter.
	/// </summary>
	private SmurfsDynamoDB m_dynamo;

	/// <summary>
	/// Searches the scene again whenever the cached component is null or its GameObject is gone,
	/// logs an error if none exists and then returns null, which every load and save yieldable in
	/// the coroutine receives.
	/// </summary>
	private SmurfsDynamoDB Dynamo
	{
		get
		{
			if (m_dynamo == null || m_dynamo.gameObject == null)
			{
				m_dynamo = FindObjectOfType<SmurfsDynamoDB>();

				if (m_dynamo == null)
				{
					LogIt.Error(this, "null m_dynamo");
				}
			}

			return m_dynamo;
		}
	}

	/// <summary>
	/// Shorthand for the location database singleton that the unlocked-location corrections check
	/// against.
	/// </summary>
	private CollectionLocationDatabase locationDatabase
	{
		get
		{
			return CollectionLocationDatabase.Instance;
		}
	}

	/// <summary>
	/// True from the start of the sync coroutine until any of its exits; every yield break path
	/// resets it before reporting false.
	/// </summary>
	public bool isSyncingPlayerData { get; private set; }

	bool m_isSavingRemotely = false;

	/// <summary>
	/// Runs the base load first so playerData exists, then repairs it before any other code reads
	/// it.
	/// </summary>
	protected override void Init()
	{
		base.Init();

		// Guarded by the flag, so saves already marked as converted are not converted again; the
		// location corrections run after the conversion.
		if (!playerData.smurfberryCoinConverted)
		{
			playerData.ConvertCoinsToSmurfberries();
		}

		playerData.CorrectUnlockedLocations(locationDatabase);
		playerData.CorrectRewardedDecorationLocation();
	}

	/// <summary>
	/// Default save, used for new players and also by MergePlayerData as the starting object of
	/// every merge, so any field the merge does not assign keeps the value set here.
	/// </summary>
	public override SmurfsPlayerData GetNewSave()
	{
		NpcPlacematData[] startingNpcs = new NpcPlacematData[1];
		// Seeds exactly one NPC, PapaSmurf, in villageLocation, with uniqueNpcId equal to npcId;
		// the same id is listed in unlockedNPCs below so the two stay consistent.
		startingNpcs[0].location = "villageLocation";
		startingNpcs[0].npcId = "PapaSmurf";
		startingNpcs[0].tilePosition = new int2(25, 13);
		startingNpcs[0].uniqueNpcId = "PapaSmurf";

		SmurfsPlayerData newSave = new SmurfsPlayerData();
		newSave.hearts = 5;
		newSave.timeOfInstall = DateTimeOffset.Now;
		newSave.highestLevelCompletedIndex = -2;
		newSave.UnlockedCollectionLocations = new List<string> {"villageLocation"};
		newSave.placematPositions.npcs = startingNpcs;
		newSave.unlockedNPCs = new List<string> { "PapaSmurf" };
		newSave.coinTransactions = new Dictionary<string, int>(); //If it is not initialized, the first time we call ConvertCoinsToSmurfberries we end up with a null object reference. For this, we initialize here.
		newSave.smurfBerryTransactions = new Dictionary<string, int>(); //If it is not initialized, the tutorial will not start
		newSave.levelScores = new Dictionary<int, LevelScore>();  // Same thing as above

		return newSave;
	}

	/// <summary>
	/// Replaces only the in-memory save with fresh defaults; nothing here writes or syncs it.
	/// </summary>
	public void ClearLocalPlayerData()
	{
		playerData = GetNewSave();
	}

	/// <summary>
	/// SetUser comes from the base class. playerId takes the Facebook id only when it is empty, so
	/// a device-based id survives until the next sync, which stores the merged data under the
	/// Facebook id and queues the old id for deletion.
	/// </summary>
	public void SetFacebookUser(string facebookId)
	{
		SetUser(facebookId);
		playerData.facebookId = facebookId;

		if (string.IsNullOrEmpty(playerData.playerId))
		{
			playerData.playerId = facebookId;
		}
	}

	/// <summary>
	/// Always saves locally through the base class first; a sync is started only when shouldSync is
	/// true.
	/// </summary>
	public override void Save(bool shouldSync = false)
	{
		base.Save(shouldSync);

		if (shouldSync)
		{
			// The static callback is created once and shared by every syncing Save call.
			if (cmd == null)
			{
				cmd = (bool isSuccessful) =>
				{
					if (isSuccessful)
					{
					}
				};
			}
			SyncPlayerData(callback: cmd);
		}
	}

	static Action<bool> cmd;

	/// <summary>
	/// Allows one sync at a time: a call made while a sync runs is not queued, and its callback
	/// gets false at once.
	/// </summary>
	public void SyncPlayerData(Action<bool> callback = null)
	{
		if (!isSyncingPlayerData)
		{
			StartCoroutine(SyncPlayerDataCoroutine(callback));
		}
		else
		{
			if (callback != null)
			{
				callback(false);
			}
		}
	}

	static string s_cachedHashedDeviceId;

	/// <summary>
	/// Returns the SHA-256 of the UTF-8 bytes of deviceUniqueIdentifier as lowercase hex, two
	/// characters per byte, so 32 hash bytes give a 64-character string; a byte 0x0a becomes "0a".
	/// The result is cached in a static field after the first call.
	/// </summary>
	public static string GetHashedDeviceId()
	{
		if (s_cachedHashedDeviceId != null)
		{
			return s_cachedHashedDeviceId;
		}

		byte[] bytes = Encoding.UTF8.GetBytes(UnityEngine.SystemInfo.deviceUniqueIdentifier);
		SHA256Managed sha256 = new SHA256Managed();
		byte[] hash = sha256.ComputeHash(bytes);

		s_cachedHashedDeviceId = string.Empty;
		foreach (byte item in hash)
		{
			s_cachedHashedDeviceId += string.Format("{0:x2}", item);
		}

		return s_cachedHashedDeviceId;
	}

	/// <summary>
	/// Runs in three phases: load and fold the remote records, merge them with local data and
	/// upload the result, then delete superseded records and refresh playerData. Any failure other
	/// than not-found ends the coroutine with callback(false) and leaves playerData untouched.
	/// </summary>
	IEnumerator SyncPlayerDataCoroutine(Action<bool> callback = null)
	{
		isSyncingPlayerData = true;

		// Ids gathered here are deleted only after the merged record has been uploaded, so a
		// failed upload never loses a remote record.
		HashSet<string> playerIdsToDelete = new HashSet<string>();

		SmurfsPlayerData remotePlayerData = null;

		// A linked Facebook id takes priority; the stored player id and the device id are not
		// consulted in this branch.
		if (!string.IsNullOrEmpty(playerData.facebookId))
		{
			LoadPlayerDataByFacebookIdYieldable loadPlayerDataYield = new LoadPlayerDataByFacebookIdYieldable(Dynamo, playerData.facebookId);
			yield return loadPlayerDataYield;

			if (loadPlayerDataYield.isSuccessful)
			{
				int index = 0;
				// Folds every record found for the Facebook id into one, with the running result
				// passed as the local side, so fields that MergePlayerData takes from local only
				// come from the first record in the list.
				foreach (SmurfsPlayerData temp in loadPlayerDataYield.playerDataList)
				{
					if (index++ == 0)
					{
						remotePlayerData = temp;
					}
					else
					{
						remotePlayerData = MergePlayerData(remotePlayerData, temp);
					}

					// Any record stored under an id other than the Facebook id, such as a
					// device-keyed record linked to the same account, is queued for deletion.
					if (temp.playerId != playerData.facebookId)
					{
						if (!playerIdsToDelete.Contains(temp.playerId))
						{
							playerIdsToDelete.Add(temp.playerId);
						}
					}
				}
			}
			else if (!loadPlayerDataYield.notFound)
			{
				// Not-found is a normal outcome for a newly linked account, so sync continues and
				// the local data gets uploaded. Any other failure ends the sync and reports false.
				isSyncingPlayerData = false;

				if (callback != null)
				{
					callback(false);
				}

				yield break;
			}
		}
		else
		{
			// Without a Facebook id, the lookup uses the stored playerId, or the hashed device id
			// when no playerId has been assigned yet.
			LoadPlayerYieldable loadPlayerYield = null;
			if (string.IsNullOrEmpty(playerData.playerId))
			{
				loadPlayerYield = new LoadPlayerYieldable(Dynamo, GetHashedDeviceId(), isFacebookId: false);

				yield return loadPlayerYield;

				//If nothing is stored under the hashed id, we fall back to the non-hashed one; the data then gets saved with the hashed version
				if (loadPlayerYield.notFound)
				{
					loadPlayerYield = new LoadPlayerYieldable(Dynamo, UnityEngine.SystemInfo.deviceUniqueIdentifier, isFacebookId: false);
					yield return loadPlayerYield;
				}
			}
			else
			{
				loadPlayerYield = new LoadPlayerYieldable(Dynamo, playerData.playerId, isFacebookId: false);

				yield return loadPlayerYield;
			}

			// Not-found is allowed through, so a first sync uploads local data; only other
			// failures abort.
			if (!loadPlayerYield.isSuccessful && !loadPlayerYield.notFound)
			{
				isSyncingPlayerData = false;

				if (callback != null)
				{
					callback(false);
				}

				yield break;
			}

			remotePlayerData = loadPlayerYield.playerData;

			// We've added checks to prevent us duplicating player data to maintain one playerdata object to act as the base file

			if (remotePlayerData != null)
			{
				// The id is captured before remotePlayerData is replaced by the merge below,
				// because that id is what must be deleted.
				string loadedPlayerId = remotePlayerData.playerId;

				// A device record that has been linked to Facebook also pulls in the Facebook
				// record. The device record is merged as the local side, and its id is queued for
				// deletion only when the Facebook load succeeded.
				if (!string.IsNullOrEmpty(remotePlayerData.facebookId))
				{
					loadPlayerYield = new LoadPlayerYieldable(Dynamo, remotePlayerData.facebookId, isFacebookId: true);

					yield return loadPlayerYield;

					if (loadPlayerYield.isSuccessful)
					{
						remotePlayerData = MergePlayerData(remotePlayerData, loadPlayerYield.playerData);

						if (!playerIdsToDelete.Contains(loadedPlayerId))
						{
							playerIdsToDelete.Add(loadedPlayerId);
						}
					}
					else if (!loadPlayerYield.notFound)
					{
						isSyncingPlayerData = false;

						if (callback != null)
						{
							callback(false);
						}

						yield break;
					}
				}
			}
		}

		// Remote data is corrected before the merge, so the merged unlocked locations and NPC
		// lists already contain these repairs.
		if (remotePlayerData != null)
		{
			remotePlayerData.CorrectUnlockedLocations(locationDatabase);
			remotePlayerData.CorrectRewardedDecorationLocation();

			//Once we merge, we should assess if the remote player has npcData for all unlocked npcs. If we have one in local but not in remote data, that means we need to make sure we save it.

			FixUnlockedNpcData(remotePlayerData);
		}

		// MergePlayerData also changes its arguments in place: it adds the Swrve id, fills null
		// collections, converts coins, rewrites placemat entries and appends to the local
		// purchase-history list.
		SmurfsPlayerData mergedPlayerData = MergePlayerData(playerData, remotePlayerData);

		// Chooses the upload id in this order: the local Facebook id, the merged Facebook id
		// (which can come from remote), then the hashed device id. For example, a local save
		// without Facebook merged with a linked remote record is stored under that remote Facebook
		// id.
		if (!string.IsNullOrEmpty(playerData.facebookId))
		{
			mergedPlayerData.playerId = playerData.facebookId;
		}
		else if (!string.IsNullOrEmpty(mergedPlayerData.facebookId))
		{
			mergedPlayerData.playerId = mergedPlayerData.facebookId;
		}
		else
		{
			mergedPlayerData.playerId = GetHashedDeviceId();
		}

		// Uploads the merged data; playerData is still the pre-sync object at this point.
		SavePlayerYieldable savePlayerDataYield = new SavePlayerYieldable(Dynamo, mergedPlayerData);

		yield return savePlayerDataYield;

		if (!savePlayerDataYield.isSuccessful)
		{
			isSyncingPlayerData = false;

			if (callback != null)
			{
				callback(false);
			}

			yield break;
		}

		// When the save moves to a new id, the old local record is queued for deletion as well.
		if (mergedPlayerData.playerId != playerData.playerId && !string.IsNullOrEmpty(playerData.playerId) && !playerIdsToDelete.Contains(playerData.playerId))
		{
			playerIdsToDelete.Add(playerData.playerId);
		}

		// After successfully attempting to save the record, let's cleanup the intermediary records if they have different playerIds
		foreach (string id in playerIdsToDelete)
		{
			DeletePlayerDataFromServer(id);
		}

		// playerIdChanged is computed before playerData is replaced, because the comparison needs
		// the old id.
		string playerId = mergedPlayerData.playerId;
		bool playerIdChanged = playerId != playerData.playerId;

		// Merges the current local save with the uploaded data instead of assigning it, so local
		// changes made while the coroutine was waiting pass through the same field rules. playerId
		// is set afterwards because MergePlayerData never assigns it.
		playerData = MergePlayerData(playerData, mergedPlayerData);

		playerData.playerId = playerId;

		// Flags and the event are updated only after playerData holds the merged state, so
		// listeners read the new data.
		isSyncingPlayerData = false;
		cloudSyncSuccessful = true;
		CloudSyncSuccessfulEvent?.Invoke(playerIdChanged);

		// Analytics inventories are refreshed from the replaced playerData before the caller is
		// told the sync succeeded.
		Sony.Analytics.UpdatePlayerInventory();
		Sony.Analytics.UpdateBoosterInventory();
		Sony.Analytics.UpdateCoinCurrency();
		Sony.Analytics.UpdateSmurfberryCurrency();

		if (callback != null)
		{
			callback(true);
		}
	}

	/// <summary>
	/// Builds a new save from GetNewSave and fills it from both sides. True flags win, counters
	/// take the maximum, time-paired groups come from the newer side, and lists are unions with
	/// local entries first. Some fields come from local only. When both sides are null the defaults
	/// are returned; a null side is replaced by a fresh default save.
	/// </summary>
	SmurfsPlayerData MergePlayerData(SmurfsPlayerData localData, SmurfsPlayerData remoteData)
	{
		SmurfsPlayerData mergedPlayerData = GetNewSave();

		if (localData == null && remoteData == null)
		{
			return mergedPlayerData;
		}

		if (localData == null)
		{
			localData = GetNewSave();
		}

		if (remoteData == null)
		{
			remoteData = GetNewSave();
		}

		// isTester
		mergedPlayerData.isTester = localData.isTester || remoteData.isTester;

		// facebookId
		if (!string.IsNullOrEmpty(localData.facebookId))
		{
			mergedPlayerData.facebookId = localData.facebookId;
		}
		else if (!string.IsNullOrEmpty(remoteData.facebookId))
		{
			mergedPlayerData.facebookId = remoteData.facebookId;
		}

		// earnedFacebookIncent
		mergedPlayerData.earnedFacebookIncent = remoteData.earnedFacebookIncent || localData.earnedFacebookIncent;

		// highestLevelCompletedIndex
		mergedPlayerData.highestLevelCompletedIndex = Mathf.Max(localData.highestLevelCompletedIndex, remoteData.highestLevelCompletedIndex);

		// discontinued boosters
		mergedPlayerData.discontinuedBoostersCreditGiven = localData.discontinuedBoostersCreditGiven || remoteData.discontinuedBoostersCreditGiven;
		mergedPlayerData.shopFTUEPopupShown = localData.shopFTUEPopupShown || remoteData.shopFTUEPopupShown;
		mergedPlayerData.coinShopFTUEPopupShown = localData.coinShopFTUEPopupShown || remoteData.coinShopFTUEPopupShown;
		mergedPlayerData.smurfLilyUnlocked = localData.smurfLilyUnlocked || remoteData.smurfLilyUnlocked;
		mergedPlayerData.hasSeenQuestFtue = localData.hasSeenQuestFtue || remoteData.hasSeenQuestFtue;

		// freebie second chance
		mergedPlayerData.usedFreebeeSecondChance = localData.usedFreebeeSecondChance || remoteData.usedFreebeeSecondChance;
		mergedPlayerData.seenFTUESecondChance = localData.seenFTUESecondChance || remoteData.seenFTUESecondChance;
		mergedPlayerData.UnlockedInfinityMode = localData.UnlockedInfinityMode || remoteData.UnlockedInfinityMode;
		mergedPlayerData.hasOptedInForTargetedAds = localData.hasOptedInForTargetedAds || remoteData.hasOptedInForTargetedAds;

		// There should only be one level at a time
		mergedPlayerData.lastLevelCompleted = Mathf.Max(localData.lastLevelCompleted, remoteData.lastLevelCompleted);
		// These progress-bound fields come from remote when remote's highest completed level is
		// equal or higher; for example local 10 and remote 10 picks remote, while local 11 and
		// remote 10 picks local.
		mergedPlayerData.currentLevelAttempts = (localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex) ? remoteData.currentLevelAttempts : localData.currentLevelAttempts;
		mergedPlayerData.currentMissionId = (localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex) ? remoteData.currentMissionId : localData.currentMissionId;
		mergedPlayerData.levelIndexOfLastCollectedMissionReward = Mathf.Max(localData.levelIndexOfLastCollectedMissionReward, remoteData.levelIndexOfLastCollectedMissionReward);
		mergedPlayerData.missionProgress = (localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex) ? remoteData.missionProgress : localData.missionProgress;
		mergedPlayerData.recentHeartsRecieved = (localData.highestLevelCompletedIndex <= remoteData.highestLevelCompletedIndex) ? remoteData.recentHeartsRecieved : localData.recentHeartsRecieved;

		// hearts
		if (remoteData.heartReplenishStartTime > localData.heartReplenishStartTime)
		{
			mergedPlayerData.hearts = remoteData.hearts;
			mergedPlayerData.extraHearts = remoteData.extraHearts;
			mergedPlayerData.heartReplenishStartTime = remoteData.heartReplenishStartTime;
		}
		else
		{
			mergedPlayerData.hearts = localData.hearts;
			mergedPlayerData.extraHearts = localData.extraHearts;
			mergedPlayerData.heartReplenishStartTime = localData.heartReplenishStartTime;
		}

		mergedPlayerData.unlimitedHeartsEndTime = localData.unlimitedHeartsEndTime > remoteData.unlimitedHeartsEndTime ? localData.unlimitedHeartsEndTime : remoteData.unlimitedHeartsEndTime;

		// dailyGiftStreak
		mergedPlayerData.dailyGiftStreak = (localData.dailyGiftStreak > remoteData.dailyGiftStreak) ? localData.dailyGiftStreak : remoteData.dailyGiftStreak;
		mergedPlayerData.dailyGiftLastTimeAwarded = localData.dailyGiftLastTimeAwarded > remoteData.dailyGiftLastTimeAwarded ? localData.dailyGiftLastTimeAwarded : remoteData.dailyGiftLastTimeAwarded;

		mergedPlayerData.smurfetteFtueLevelPlayed = localData.smurfetteFtueLevelPlayed || remoteData.smurfetteFtueLevelPlayed;

		mergedPlayerData.boosterInventoryUpdatedOn = Mathf.Max(localData.boosterInventoryUpdatedOn, remoteData.boosterInventoryUpdatedOn);
		// The inventory follows the side with the newer update stamp; on equal stamps local is
		// kept, matching the maximum taken above.
		mergedPlayerData.boosterInventory = (remoteData.boosterInventoryUpdatedOn <= localData.boosterInventoryUpdatedOn) ? localData.boosterInventory : remoteData.boosterInventory;


		//Datacenter
		mergedPlayerData.totalBoostersUsed = localData.totalBoostersUsed > remoteData.totalBoostersUsed ? localData.totalBoostersUsed : remoteData.totalBoostersUsed;


		// completedFtues
		mergedPlayerData.completedFtues = new List<string>();

		if (localData.completedFtues != null)
		{
			mergedPlayerData.completedFtues.AddRange(localData.completedFtues);
		}

		if (remoteData.completedFtues != null)
		{
			foreach (string ftue in remoteData.completedFtues)
			{
				if (!mergedPlayerData.completedFtues.Contains(ftue))
				{
					mergedPlayerData.completedFtues.Add(ftue);
				}
			}
		}

		// Quest state is copied from local only, into new list objects whose elements are shared
		// with local.
		mergedPlayerData.currentQuestStatusList = new List<QuestStatus>(localData.currentQuestStatusList);

		mergedPlayerData.encounteredQuests = new List<QuestCountPair>(localData.encounteredQuests);

		mergedPlayerData.lastQuestChangeTime = localData.lastQuestChangeTime;
		mergedPlayerData.lastQuestRefreshTime = localData.lastQuestRefreshTime;

		// timeOfInstall
		mergedPlayerData.timeOfInstall = remoteData.timeOfInstall < localData.timeOfInstall ? remoteData.timeOfInstall : localData.timeOfInstall;

		// rewarded video ads
		if (remoteData.rvLastViewTime > localData.rvLastViewTime)
		{
			mergedPlayerData.rvLastViewTime = remoteData.rvLastViewTime;
			mergedPlayerData.rvViewsToday = remoteData.rvViewsToday;
		}
		else
		{
			mergedPlayerData.rvLastViewTime = localData.rvLastViewTime;
			mergedPlayerData.rvViewsToday = localData.rvViewsToday;
		}

		if (remoteData.rvLastViewTimeDoubleBerries > localData.rvLastViewTimeDoubleBerries)
		{
			mergedPlayerData.rvLastViewTimeDoubleBerries = remoteData.rvLastViewTimeDoubleBerries;
			mergedPlayerData.rvViewsTodayDoubleBerries = remoteData.rvViewsTodayDoubleBerries;
		}
		else
		{
			mergedPlayerData.rvLastViewTimeDoubleBerries = localData.rvLastViewTimeDoubleBerries;
			mergedPlayerData.rvViewsTodayDoubleBerries = localData.rvViewsTodayDoubleBerries;
		}

		if (remoteData.rvLastViewTimeCollection > localData.rvLastViewTimeCollection)
		{
			mergedPlayerData.rvLastViewTimeCollection = remoteData.rvLastViewTimeCollection;
			mergedPlayerData.rvCollectionViews = remoteData.rvCollectionViews;
		}
		else
		{
			mergedPlayerData.rvLastViewTimeCollection = localData.rvLastViewTimeCollection;
			// On equal collection view times the higher view count is kept; for example both at
			// time 500 with 2 and 3 views gives 3.
			mergedPlayerData.rvCollectionViews = (remoteData.rvLastViewTimeCollection == localData.rvLastViewTimeCollection) ? Mathf.Max(remoteData.rvCollectionViews, localData.rvCollectionViews) : localData.rvCollectionViews;
		}

		mergedPlayerData.rvLastViewTimeCollection = localData.rvLastViewTimeCollection;
		if (remoteData.rvLastViewTimeCollection > localData.rvLastViewTimeCollection)
		{
			mergedPlayerData.rvLastViewTimeCollection = remoteData.rvLastViewTimeCollection;
		}
		// interstitials
		if (remoteData.interstitialLastViewTime > localData.interstitialLastViewTime)
		{
			mergedPlayerData.interstitialLastViewTime = remoteData.interstitialLastViewTime;
			mergedPlayerData.interstitialViewsToday = remoteData.interstitialViewsToday;
			mergedPlayerData.interstitialPlaysSinceView = remoteData.interstitialPlaysSinceView;
		}
		else
		{
			mergedPlayerData.interstitialLastViewTime = localData.interstitialLastViewTime;
			mergedPlayerData.interstitialViewsToday = localData.interstitialViewsToday;
			mergedPlayerData.interstitialPlaysSinceView = localData.interstitialPlaysSinceView;
		}

		// Keeps whichever interstitial grace period ends later.
		mergedPlayerData.interstitialGracePeriodEndDate = localData.interstitialGracePeriodEndDate;
		if (remoteData.interstitialGracePeriodEndDate > localData.interstitialGracePeriodEndDate)
		{
			mergedPlayerData.interstitialGracePeriodEndDate = remoteData.interstitialGracePeriodEndDate;
		}


		// The current device's Swrve id is added to localData first, so the merged list always
		// contains it ahead of remote ids.
		mergedPlayerData.swrveIds = new List<string>();

		//Local ID. Needs to be read and set as local, since travelling from different devices may save other IDs
		AddLocalSwrveID(localData);

		if (localData.swrveIds != null)
		{
			mergedPlayerData.swrveIds.AddRangeDistinct(localData.swrveIds);
		}

		//Server Data
		if (remoteData.swrveIds != null)
		{
			mergedPlayerData.swrveIds.AddRangeDistinct(remoteData.swrveIds);
		}

		//IAP purchase history

		List<IapPurchaseInfo> mergedIapInfo = localData.iapPurchaseHistory;

		List<IapPurchaseInfo> remoteList = remoteData.iapPurchaseHistory;

		for (int i = 0; i < remoteList.Count; i++)
		{
			IapPurchaseInfo t = mergedIapInfo.Find(x => x.date.ToString() == remoteList[i].date.ToString());

			if (t == null)
			{
				mergedIapInfo.Add(remoteList[i]);
			}
		}

		mergedPlayerData.iapPurchaseHistory = mergedIapInfo;

		// infinity levels played
		mergedPlayerData.infinityLevelsPlayed = localData.highestInfinityLevelCompleted <= remoteData.highestInfinityLevelCompleted ? remoteData.infinityLevelsPlayed : localData.infinityLevelsPlayed;

		mergedPlayerData.highestInfinityLevelCompleted = Mathf.Max(localData.highestInfinityLevelCompleted, remoteData.highestInfinityLevelCompleted);

		// unlockedNPCs
		mergedPlayerData.unlockedNPCs = new List<string>();
		if (localData.unlockedNPCs != null)
		{
			mergedPlayerData.unlockedNPCs.AddRangeDistinct(localData.unlockedNPCs);
		}
		if (remoteData.unlockedNPCs != null)
		{
			foreach (string unlockedNpc in remoteData.unlockedNPCs)
			{
				mergedPlayerData.unlockedNPCs.AddDistinct(unlockedNpc);
			}
		}

		// current challenge progress


		if (localData.activeChallengeId == remoteData.activeChallengeId)
		{
			mergedPlayerData.challengeProgress = Mathf.Max(localData.challengeProgress, remoteData.challengeProgress);
			mergedPlayerData.challengeRewardCollected = localData.challengeRewardCollected || remoteData.challengeRewardCollected;
		}
		else
		{
			mergedPlayerData.challengeProgress = localData.challengeProgress;
			mergedPlayerData.challengeRewardCollected = localData.challengeRewardCollected;
		}

		mergedPlayerData.challengeCrownsAcquired = Mathf.Max(localData.challengeCrownsAcquired, remoteData.challengeCrownsAcquired);


		//Seasonal Events
		mergedPlayerData.activeSeasonalEventId = localData.activeSeasonalEventId;
		mergedPlayerData.activeSeasonalEventCohort = localData.activeSeasonalEventCohort;
		mergedPlayerData.activeSeasonalEventCohortName = localData.activeSeasonalEventCohortName;
		// Seasonal event fields merge only when the event ids match, taking the higher progress
		// and the earlier start; otherwise local state is kept.
		if (localData.activeSeasonalEventId == remoteData.activeSeasonalEventId)
		{
			mergedPlayerData.activeSeasonalEventProgress = Mathf.Max(localData.activeSeasonalEventProgress, remoteData.activeSeasonalEventProgress);
			mergedPlayerData.activeSeasonalEventSeenProgress = Mathf.Max(localData.activeSeasonalEventSeenProgress, remoteData.activeSeasonalEventSeenProgress);
			mergedPlayerData.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen || remoteData.activeSeasonalEventPlayerHasSeen;
			mergedPlayerData.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin || remoteData.activeSeasonalEventPaidToWin;
			mergedPlayerData.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime < remoteData.activeSeasonalEventPlayerStartTime ? localData.activeSeasonalEventPlayerStartTime : remoteData.activeSeasonalEventPlayerStartTime;
		}
		else
		{
			mergedPlayerData.activeSeasonalEventProgress = localData.activeSeasonalEventProgress;
			mergedPlayerData.activeSeasonalEventSeenProgress = localData.activeSeasonalEventSeenProgress;
			mergedPlayerData.activeSeasonalEventPlayerHasSeen = localData.activeSeasonalEventPlayerHasSeen;
			mergedPlayerData.activeSeasonalEventPaidToWin = localData.activeSeasonalEventPaidToWin;
			mergedPlayerData.activeSeasonalEventPlayerStartTime = localData.activeSeasonalEventPlayerStartTime;
		}
		mergedPlayerData.seasonalEventsPlayed = new List<string>();
		if (localData.seasonalEventsPlayed != null)
		{
			mergedPlayerData.seasonalEventsPlayed.AddRange(localData.seasonalEventsPlayed);
		}
		if (remoteData.seasonalEventsPlayed != null)
		{
			foreach (string t in remoteData.seasonalEventsPlayed)
			{
				if (!mergedPlayerData.seasonalEventsPlayed.Contains(t))
				{
					mergedPlayerData.seasonalEventsPlayed.Add(t);
				}
			}
		}

		// The language comes from the current localization setting, not from either save.
		mergedPlayerData.playerLanguage = Localization.GetLanguage();		//Always the most recent language reading will persist

		//Minimap Event
		if (localData.activeMinimapEventId == remoteData.activeMinimapEventId)
		{
			if (localData.activeMinimapLastLevelOutcomeDate > remoteData.activeMinimapLastLevelOutcomeDate)
			{
				mergedPlayerData.activeMinimapEventProgress = localData.activeMinimapEventProgress;
				mergedPlayerData.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
			}
			else
			{
				mergedPlayerData.activeMinimapEventProgress = remoteData.activeMinimapEventProgress;
				mergedPlayerData.activeMinimapEventLastLevelOutcome = remoteData.activeMinimapEventLastLevelOutcome;
			}

			mergedPlayerData.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown || remoteData.activeMinimapEventFTUEPopupShown;
			mergedPlayerData.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown || remoteData.activeMinimapEventIntroAnimShown;
			mergedPlayerData.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown || remoteData.activeMinimapEventTimeOutPopupShown;
			mergedPlayerData.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven || remoteData.activeMinimapEventRewardsGiven;
		}
		else
		{
			mergedPlayerData.activeMinimapEventProgress = localData.activeMinimapEventProgress;
			mergedPlayerData.activeMinimapEventIntroAnimShown = localData.activeMinimapEventIntroAnimShown;
			mergedPlayerData.activeMinimapEventFTUEPopupShown = localData.activeMinimapEventFTUEPopupShown;
			mergedPlayerData.activeMinimapEventTimeOutPopupShown = localData.activeMinimapEventTimeOutPopupShown;
			mergedPlayerData.activeMinimapEventLastLevelOutcome = localData.activeMinimapEventLastLevelOutcome;
			mergedPlayerData.activeMinimapEventRewardsGiven = localData.activeMinimapEventRewardsGiven;
			mergedPlayerData.activeMinimapEventStartTime = localData.activeMinimapEventStartTime;
		}
		mergedPlayerData.activeMinimapEventId = localData.activeMinimapEventId;
		mergedPlayerData.activeChallengeId = localData.activeChallengeId;
		mergedPlayerData.activeMinimapEventStartTime = localData.activeMinimapEventStartTime < remoteData.activeMinimapEventStartTime ? localData.activeMinimapEventStartTime : remoteData.activeMinimapEventStartTime;

		mergedPlayerData.minimapEventsPlayed = new List<string>();
		if (localData.minimapEventsPlayed != null)
		{
			mergedPlayerData.minimapEventsPlayed.AddRange(localData.minimapEventsPlayed);
		}
		if (remoteData.minimapEventsPlayed != null)
		{
			foreach (string t in remoteData.minimapEventsPlayed)
			{
				if (!mergedPlayerData.minimapEventsPlayed.Contains(t))
				{
					mergedPlayerData.minimapEventsPlayed.Add(t);
				}
			}
		}

		mergedPlayerData.currentInfinityLevelInfo = localData.currentInfinityLevelInfo;
		mergedPlayerData.allLevelsCompletedPopupShown = localData.allLevelsCompletedPopupShown;

		// Seen-inventory lists are unions: local entries first, then remote entries not already
		// present.
		mergedPlayerData.smurfsSeenInventory = new List<string>();

		if (localData.smurfsSeenInventory != null)
		{
			mergedPlayerData.smurfsSeenInventory.AddRange(localData.smurfsSeenInventory);
		}

		if (remoteData.smurfsSeenInventory != null)
		{
			foreach (string t in remoteData.smurfsSeenInventory)
			{
				if (!mergedPlayerData.smurfsSeenInventory.Contains(t))
				{
					mergedPlayerData.smurfsSeenInventory.Add(t);
				}
			}
		}

		// decorationsSeenInventory
		mergedPlayerData.decorationsSeenInventory = new List<string>();
		if (localData.decorationsSeenInventory != null)
		{
			mergedPlayerData.decorationsSeenInventory.AddRangeDistinct(localData.decorationsSeenInventory);
		}

		if (remoteData.decorationsSeenInventory != null)
		{
			foreach (string t in remoteData.decorationsSeenInventory)
			{
				if (!mergedPlayerData.decorationsSeenInventory.Contains(t))
				{
					mergedPlayerData.decorationsSeenInventory.AddDistinct(t);
				}
			}
		}

		mergedPlayerData.locationsSeenInventory = new List<string>();

		if (localData.locationsSeenInventory != null)
		{
			mergedPlayerData.locationsSeenInventory.AddRange(localData.locationsSeenInventory);
		}

		if (remoteData.locationsSeenInventory != null)
		{
			foreach (string t in remoteData.locationsSeenInventory)
			{
				if (!mergedPlayerData.locationsSeenInventory.Contains(t))
				{
					mergedPlayerData.locationsSeenInventory.Add(t);
				}
			}
		}

		//We need this list locally for the drop sequence, location with new items flag
		mergedPlayerData.locationsSeenFirstTimeInventory = new List<string>();

		if (localData.locationsSeenFirstTimeInventory != null)
		{
			mergedPlayerData.locationsSeenFirstTimeInventory.AddRange(localData.locationsSeenFirstTimeInventory);
		}

		if (remoteData.locationsSeenFirstTimeInventory != null)
		{
			foreach (string t in remoteData.locationsSeenFirstTimeInventory)
			{
				if (!mergedPlayerData.locationsSeenFirstTimeInventory.Contains(t))
				{
					mergedPlayerData.locationsSeenFirstTimeInventory.Add(t);
				}
			}
		}

		//CollectionLocations
		mergedPlayerData.UnlockedCollectionLocations = new List<string>();

		if (localData.UnlockedCollectionLocations != null)
		{
			mergedPlayerData.UnlockedCollectionLocations.AddRange(localData.UnlockedCollectionLocations);
		}

		if (remoteData.UnlockedCollectionLocations != null)
		{
			foreach (string t in remoteData.UnlockedCollectionLocations)
			{
				if (!mergedPlayerData.UnlockedCollectionLocations.Contains(t))
				{
					mergedPlayerData.UnlockedCollectionLocations.Add(t);
				}
			}
		}

		// The current collection location is always local's.
		mergedPlayerData.CurrentCollectionLocationId = localData.CurrentCollectionLocationId;



		// The unlimited-hearts event and its timestamp move together from the newer side; a tie
		// goes to remote.
		if (localData.unlimitedHeartsEventTimeStamp > remoteData.unlimitedHeartsEventTimeStamp)
		{
			mergedPlayerData.unlimitedHeartsEventTimeStamp = localData.unlimitedHeartsEventTimeStamp;
			mergedPlayerData.currentUnlimitedHeartsEvent = localData.currentUnlimitedHeartsEvent;
		}
		else
		{
			mergedPlayerData.unlimitedHeartsEventTimeStamp = remoteData.unlimitedHeartsEventTimeStamp;
			mergedPlayerData.currentUnlimitedHeartsEvent = remoteData.currentUnlimitedHeartsEvent;
		}

		//Streak events
		mergedPlayerData.currentStreakEventId = localData.currentStreakEventId;
		mergedPlayerData.currentStreakProgress = localData.currentStreakProgress;
		mergedPlayerData.userViewedStreakProgress = localData.userViewedStreakProgress;

		//Decorations for sale.
		//If local is null, we'll just want to grab the newly-minted sale info, even if it means overwriting a future sale end time
		//If the sale is the same between players, we keep the earliest expiration so that a new sale can start up after the expiration time
		//If the sales differ, keep the sale that ends last
		if (string.IsNullOrEmpty(localData.NewLocationIdForSale) && !string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
		{
			mergedPlayerData.NewLocationIdForSale = remoteData.NewLocationIdForSale;
			mergedPlayerData.NewLocationSaleEndTime = remoteData.NewLocationSaleEndTime;
		}
		else if (!string.IsNullOrEmpty(localData.NewLocationIdForSale) && string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
		{
			mergedPlayerData.NewLocationIdForSale = localData.NewLocationIdForSale;
			mergedPlayerData.NewLocationSaleEndTime = localData.NewLocationSaleEndTime;
		}
		else if (!string.IsNullOrEmpty(localData.NewLocationIdForSale) && !string.IsNullOrEmpty(remoteData.NewLocationIdForSale))
		{
			// For example, the same sale id ending at 200 locally and 150 remotely keeps 150,
			// while different ids ending at 200 and 300 keep the 300 sale. When neither side has a
			// sale, the default from GetNewSave stays.
			long localDate = localData.NewLocationSaleEndTime;
			long remoteDate = remoteData.NewLocationSaleEndTime;
			if (localData.NewLocationIdForSale == remoteData.NewLocationIdForSale)
			{
				long earliestDate = (localDate < remoteDate) ? localDate : remoteDate;
				mergedPlayerData.NewLocationIdForSale = localData.NewLocationIdForSale;
				mergedPlayerData.NewLocationSaleEndTime = earliestDate;
			}
			else
			{
				if (localDate < remoteDate)
				{
					mergedPlayerData.NewLocationIdForSale = remoteData.NewLocationIdForSale;
					mergedPlayerData.NewLocationSaleEndTime = remoteDate;
				}
				else
				{
					mergedPlayerData.NewLocationIdForSale = localData.NewLocationIdForSale;
					mergedPlayerData.NewLocationSaleEndTime = localDate;
				}
			}
		}

		//Pinned Quest
		mergedPlayerData.currentPinnedQuestId = localData.currentPinnedQuestId;
		mergedPlayerData.hasSeenNewPinnedQuest = localData.hasSeenNewPinnedQuest;
		mergedPlayerData.userViewedPinnedQuestProgress = localData.userViewedPinnedQuestProgress;	//The local stays in sync with the server
		mergedPlayerData.pinnedQuestsPlayed = new List<string>();
		if (localData.pinnedQuestsPlayed != null)
		{
			mergedPlayerData.pinnedQuestsPlayed.AddRange(localData.pinnedQuestsPlayed);
		}
		if (remoteData.pinnedQuestsPlayed != null)
		{
			foreach (string t in remoteData.pinnedQuestsPlayed)
			{
				if (!mergedPlayerData.pinnedQuestsPlayed.Contains(t))
				{
					mergedPlayerData.pinnedQuestsPlayed.Add(t);
				}
			}
		}

		// placematPositions
		mergedPlayerData.placematPositions = MergePlacematPositions(localData.placematPositions, remoteData.placematPositions, mergedPlayerData.UnlockedCollectionLocations);
		CorrectPlacematData(mergedPlayerData.placematPositions, mergedPlayerData.UnlockedCollectionLocations);

		// smurfberries and coins

		if (!localData.smurfberryCoinConverted)
		{
			localData.ConvertCoinsToSmurfberries(); //We need to do this because the smurfBerryTransactions may be missing (like, for example, if the get created with the info from playerdata via gamemanager
		}

		if (!remoteData.smurfberryCoinConverted)
		{
			remoteData.ConvertCoinsToSmurfberries();
		}

		mergedPlayerData.smurfberryCoinConverted = localData.smurfberryCoinConverted || remoteData.smurfberryCoinConverted;

		if (localData.smurfBerryTransactions == null)
		{
			localData.smurfBerryTransactions = new Dictionary<string, int>();
		}
		if (remoteData.smurfBerryTransactions == null)
		{
			remoteData.smurfBerryTransactions = new Dictionary<string, int>();
		}

		// Keys present on only one side are copied over. For a shared key, one containing the
		// earned marker takes the maximum, one containing the spent marker takes the minimum, and
		// any other key takes the maximum; for example earned 120 and 150 gives 150, spent 40 and
		// 30 gives 30.
		mergedPlayerData.smurfBerryTransactions = new Dictionary<string, int>(localData.smurfBerryTransactions);

		foreach (KeyValuePair<string, int> pair in remoteData.smurfBerryTransactions)
		{
			string key = pair.Key;

			// we handle EARNED and SPENT differently because for the former we take the highest and
			// for the latter the lowest
			if (!mergedPlayerData.smurfBerryTransactions.ContainsKey(key))
			{
				mergedPlayerData.smurfBerryTransactions.Add(key, pair.Value);
			}
			else if (key.Contains(SmurfsPlayerData.currencyEarnedKey))
			{
				mergedPlayerData.smurfBerryTransactions[key] = Mathf.Max(mergedPlayerData.smurfBerryTransactions[key], remoteData.smurfBerryTransactions[key]);
			}
			else if (key.Contains(SmurfsPlayerData.currencySpentKey))
			{
				mergedPlayerData.smurfBerryTransactions[key] = Mathf.Min(mergedPlayerData.smurfBerryTransactions[key], remoteData.smurfBerryTransactions[key]);
			}
			else
			{
				mergedPlayerData.smurfBerryTransactions[key] = Mathf.Max(mergedPlayerData.smurfBerryTransactions[key], remoteData.smurfBerryTransactions[key]);
			}
		} //NOTE: Similar to coins.

		// Coins use the same rules as smurfberries.
		if (localData.coinTransactions == null)
		{
			localData.coinTransactions = new Dictionary<string, int>();
		}
		if (remoteData.coinTransactions == null)
		{
			remoteData.coinTransactions = new Dictionary<string, int>();
		}

		mergedPlayerData.coinTransactions = new Dictionary<string, int>(localData.coinTransactions);

		foreach (KeyValuePair<string, int> pair in remoteData.coinTransactions)
		{
			string key = pair.Key;

			// we handle EARNED and SPENT differently because for the former we take the highest and
			// for the latter the lowest
			if (!mergedPlayerData.coinTransactions.ContainsKey(key))
			{
				mergedPlayerData.coinTransactions.Add(key, pair.Value);
			}
			else if (key.Contains(SmurfsPlayerData.currencyEarnedKey))
			{
				mergedPlayerData.coinTransactions[key] = Mathf.Max(mergedPlayerData.coinTransactions[key], remoteData.coinTransactions[key]);
			}
			else if (key.Contains(SmurfsPlayerData.currencySpentKey))
			{
				mergedPlayerData.coinTransactions[key] = Mathf.Min(mergedPlayerData.coinTransactions[key], remoteData.coinTransactions[key]);
			}
			else
			{
				mergedPlayerData.coinTransactions[key] = Mathf.Max(mergedPlayerData.coinTransactions[key], remoteData.coinTransactions[key]);
			}
		}

		// social net
		if (localData.smurfBerriesLastCollectedTime > remoteData.smurfBerriesLastCollectedTime)
		{
			mergedPlayerData.smurfBerriesLastCollectedTime = localData.smurfBerriesLastCollectedTime;
		}
		else
		{
			mergedPlayerData.smurfBerriesLastCollectedTime = remoteData.smurfBerriesLastCollectedTime;
		}

		mergedPlayerData.highScore = Mathf.Max(localData.highScore, remoteData.highScore);
		mergedPlayerData.smurfberryFTUEShown = localData.smurfberryFTUEShown || remoteData.smurfberryFTUEShown;
		mergedPlayerData.smurfberryDecorationsFTUEShown = localData.smurfberryDecorationsFTUEShown || remoteData.smurfberryDecorationsFTUEShown;

		if (localData.levelScores == null)
		{
			localData.levelScores = new Dictionary<int, LevelScore>();
		}

		if (remoteData.levelScores == null)
		{
			remoteData.levelScores = new Dictionary<int, LevelScore>();
		}

		mergedPlayerData.levelScores = new Dictionary<int, LevelScore>(localData.levelScores);

		foreach (KeyValuePair<int, LevelScore> pair in remoteData.levelScores)
		{
			int levelIndex = pair.Key;

			// Levels found only in remote are added. For levels local already has, remote's score
			// is applied only when it is higher.
			if (!(mergedPlayerData.levelScores.ContainsKey(levelIndex)))
			{
				mergedPlayerData.levelScores.Add(levelIndex, pair.Value);
				continue;
			}

			// On an equal score the local LevelScore object is kept.
			if (mergedPlayerData.levelScores[levelIndex].score < pair.Value.score)
			{
				mergedPlayerData.levelScores[levelIndex] = pair.Value;
			}
		}

		mergedPlayerData.smurfRequestFTUEShown = localData.smurfRequestFTUEShown || remoteData.smurfRequestFTUEShown;

		// Keeps the later request time; the request list itself is local only.
		if (localData.smurfLastRequestTime > remoteData.smurfLastRequestTime)
		{
			mergedPlayerData.smurfLastRequestTime = localData.smurfLastRequestTime;
		}
		else
		{
			mergedPlayerData.smurfLastRequestTime = remoteData.smurfLastRequestTime;
		}

		mergedPlayerData.smurfDecorRequests = localData.smurfDecorRequests;

		//Rewarded ads

		mergedPlayerData.adCoinReward = localData.adCoinReward;

		mergedPlayerData.adSmurfberryReward = localData.adSmurfberryReward;


		//Decoration rewards should be added via adding rewarded locations to the user. Local will take precedence, should never become obselete in gamma.
		if (localData.RewardedDecorationLocations == null)
		{
			localData.RewardedDecorationLocations = new List<string>(localData.UnlockedCollectionLocations);
		}
		if (remoteData.RewardedDecorationLocations == null)
		{
			remoteData.RewardedDecorationLocations = new List<string>(remoteData.UnlockedCollectionLocations);
		}
		if (localData.RewardedDecorationLocations.Count > remoteData.RewardedDecorationLocations.Count)
		{
			mergedPlayerData.RewardedDecorationLocations = localData.RewardedDecorationLocations;
		}
		else
		{
			mergedPlayerData.RewardedDecorationLocations = remoteData.RewardedDecorationLocations;
		}

		mergedPlayerData.placementStorageFTUEShown = localData.placementStorageFTUEShown || remoteData.placementStorageFTUEShown;

		mergedPlayerData.rewardedAdsFTUEShown = localData.rewardedAdsFTUEShown || remoteData.rewardedAdsFTUEShown;
		mergedPlayerData.carouselFTUEShown = localData.carouselFTUEShown || remoteData.carouselFTUEShown;
		mergedPlayerData.hardDifficultyFTUEShown = localData.hardDifficultyFTUEShown || remoteData.hardDifficultyFTUEShown;
		// Keeps the larger pending offerwall reward count.
		mergedPlayerData.pendingOfferwallRewards = localData.pendingOfferwallRewards > remoteData.pendingOfferwallRewards ? localData.pendingOfferwallRewards : remoteData.pendingOfferwallRewards;

		//Heftys

		mergedPlayerData.heftysChallengeLog = localData.heftysChallengeLog;

		return mergedPlayerData;
	}

	/// <summary>
	/// Creates the id list when missing, then adds the "android:" prefixed Swrve SDK user id once;
	/// a repeated call adds nothing.
	/// </summary>
	void AddLocalSwrveID(SmurfsPlayerData _playerData)
	{
		if (_playerData.swrveIds == null)
		{
			_playerData.swrveIds = new List<string>();
		}
		string userIdString = string.Empty;


		userIdString = "android:" + SwrveComponent.Instance.SDK.UserId;


		if (!_playerData.swrveIds.Contains(userIdString))
		{
			_playerData.swrveIds.Add(userIdString);
		}
	}

	/// <summary>
	/// Merges NPC placements keyed by uniqueNpcId, adding local entries first and letting remote
	/// entries replace them unless the tie-breaker keeps local. The entries in both input arrays
	/// are rewritten in place.
	/// </summary>
	PlacematPlayerData MergePlacematPositions(PlacematPlayerData localPlacematPositions, PlacematPlayerData remotePlacematPositions, List<string> unlockedLocations)
	{
		// Set when any decoration entry on either side already has a uniqueNpcId different from
		// its npcId, meaning suffixed ids are already in use.
		bool hasDupes = false;

		if (localPlacematPositions.npcs != null)
		{
			foreach (NpcPlacematData placemat in localPlacematPositions.npcs.Where(p => SmurfDatabase.Instance.GetNpcType(p.npcId) == NpcType.DECORATION))
			{
				if (placemat.npcId != placemat.uniqueNpcId)
				{
					hasDupes = true;
					break;
				}
			}
		}
		if (remotePlacematPositions.npcs != null && !hasDupes)
		{
			foreach (NpcPlacematData placemat in remotePlacematPositions.npcs.Where(p => SmurfDatabase.Instance.GetNpcType(p.npcId) == NpcType.DECORATION))
			{
				if (placemat.npcId != placemat.uniqueNpcId)
				{
					hasDupes = true;
					break;
				}
			}
		}

		// True when both arrays are null, or when local has at least as many entries as remote;
		// for example 5 local and 4 remote lets local keep every id it shares with remote.
		bool tieBreaker =
			(localPlacematPositions.npcs == null && remotePlacematPositions.npcs == null)
			|| (localPlacematPositions.npcs != null && remotePlacematPositions.npcs != null && localPlacematPositions.npcs.Length >= remotePlacematPositions.npcs.Length);

		// Equal lengths also make tieBreaker true, so the index-based position copy below is
		// reached only for remote ids that local does not have.
		bool assignPositionByArraySize =
			localPlacematPositions.npcs != null
			&& remotePlacematPositions.npcs != null
			&& localPlacematPositions.npcs.Length == remotePlacematPositions.npcs.Length;

		Dictionary<string, NpcPlacematData> npcPlacematIdToData = new Dictionary<string, NpcPlacematData>();
		if (localPlacematPositions.npcs != null)
		{
			for (int i = 0; i < localPlacematPositions.npcs.Length; i++)
			{
				// Fills a missing unique id from npcId, gives a missing location villageLocation,
				// and sends entries in locations that are not unlocked to INVENTORY.
				if (string.IsNullOrEmpty(localPlacematPositions.npcs[i].uniqueNpcId))
				{
					localPlacematPositions.npcs[i].uniqueNpcId = localPlacematPositions.npcs[i].npcId;
				}

				string npcUniqueId = localPlacematPositions.npcs[i].uniqueNpcId;

				if (string.IsNullOrEmpty(localPlacematPositions.npcs[i].location))
				{
					localPlacematPositions.npcs[i].location = "villageLocation";
				}

				if (!unlockedLocations.Contains(localPlacematPositions.npcs[i].location))
				{
					localPlacematPositions.npcs[i].location = "INVENTORY";
				}

				if (string.IsNullOrEmpty(npcUniqueId))
				{
					LogIt.Error(this, "Encountered a null or empty npcId");
				}
				else
				{

					// When no side has suffixed ids, a placed decoration whose unique id equals
					// its npcId gets ten Guid characters appended. When suffixed ids exist, such
					// entries are dropped instead. The dictionary key stays the id read before the
					// suffix.
					if (localPlacematPositions.npcs[i].npcId == npcUniqueId && localPlacematPositions.npcs[i].location != "INVENTORY" && SmurfDatabase.Instance.GetNpcType(npcUniqueId) == NpcType.DECORATION)
					{
						if (!hasDupes)
						{
							localPlacematPositions.npcs[i].uniqueNpcId = localPlacematPositions.npcs[i].uniqueNpcId + System.Guid.NewGuid().ToString().Substring(0, 10);
						}
						else
						{
							continue;
						}
					}

					// A repeated local id keeps the first entry and logs the rest; GoldBox ids are
					// never added.
					if (npcPlacematIdToData.ContainsKey(npcUniqueId))
					{
						LogIt.Error(this, "Encountered duplicate npcIds.");
					}
					else if (npcUniqueId.Contains("GoldBox"))
					{
						LogIt.Warn(this, "Its a goldbox, so ignore it. It does not need to be in player placemat positions anymore.");
					}
					else
					{
						npcPlacematIdToData[npcUniqueId] = localPlacematPositions.npcs[i];
					}
				}
			}
		}

		if (remotePlacematPositions.npcs != null)
		{
			for (int i = 0; i < remotePlacematPositions.npcs.Length; i++)
			{
				if (string.IsNullOrEmpty(remotePlacematPositions.npcs[i].uniqueNpcId))
				{
					remotePlacematPositions.npcs[i].uniqueNpcId = remotePlacematPositions.npcs[i].npcId;
				}

				string npcUniqueId = remotePlacematPositions.npcs[i].uniqueNpcId;

				if (string.IsNullOrEmpty(remotePlacematPositions.npcs[i].location))
				{
					remotePlacematPositions.npcs[i].location = "villageLocation";
				}

				if (!unlockedLocations.Contains(remotePlacematPositions.npcs[i].location))
				{
					remotePlacematPositions.npcs[i].location = "INVENTORY";
				}

				if (string.IsNullOrEmpty(npcUniqueId))
				{
					LogIt.Error(this, "Encountered a null or empty npcId");
					continue;
				}
				else
				{

					if (remotePlacematPositions.npcs[i].npcId == npcUniqueId && remotePlacematPositions.npcs[i].location != "INVENTORY" && SmurfDatabase.Instance.GetNpcType(npcUniqueId) == NpcType.DECORATION)
					{
						if (!hasDupes)
						{
							remotePlacematPositions.npcs[i].uniqueNpcId = remotePlacematPositions.npcs[i].uniqueNpcId + System.Guid.NewGuid().ToString().Substring(0, 10);
						}
						else
						{
							continue;
						}
					}

					// Remote GoldBox entries are skipped before the duplicate check, whereas the
					// local loop checks for duplicates first.
					if (npcUniqueId.Contains("GoldBox"))
					{
						LogIt.Warn(this, "Its a goldbox, so ignore it. It does not need to be in player placemat positions anymore.");
						continue;
					}

					if (tieBreaker && npcPlacematIdToData.ContainsKey(npcUniqueId))
					{
						// local wins, keep it
						continue;
					}
					else if (assignPositionByArraySize)
					{
						// Copies location, tile and mat position from the local entry at the same
						// index into the remote entry.
						remotePlacematPositions.npcs[i].location = localPlacematPositions.npcs[i].location;
						remotePlacematPositions.npcs[i].tilePosition = localPlacematPositions.npcs[i].tilePosition;
						remotePlacematPositions.npcs[i].matPosition = localPlacematPositions.npcs[i].matPosition;
					}

					// Remote entries that get past the checks above replace any local entry with
					// the same id.
					npcPlacematIdToData[npcUniqueId] = remotePlacematPositions.npcs[i];
				}
			}
		}

		// The merged array follows the dictionary's enumeration order, and
		// TileSpacesHaveBeenAssigned is true if either side had it set.
		PlacematPlayerData mergedPlacematPositions = new PlacematPlayerData() { npcs = npcPlacematIdToData.Values.ToArray(), TileSpacesHaveBeenAssigned = localPlacematPositions.TileSpacesHaveBeenAssigned || remotePlacematPositions.TileSpacesHaveBeenAssigned };

		return mergedPlacematPositions;
	}

	/// <summary>
	/// Walks the array in order and counts entries per unlocked location; in a location with 34
	/// entries, the 33rd and 34th move to INVENTORY. Locations not in the list are not counted.
	/// Each name must appear once in unlockedLocations, since Dictionary.Add throws on a repeated
	/// key.
	/// </summary>
	public void CorrectPlacematData(PlacematPlayerData currentPlacematPositions, List<string> unlockedLocations)
	{
		//This is a cleanup function. It moves npcs beyond the per-location limit into the inventory

		Dictionary<string, int> spaceCount = new Dictionary<string, int>();
		foreach (string location in unlockedLocations)
		{
			spaceCount.Add(location, 0);
		}

		for (int i = 0; i < currentPlacematPositions.npcs.Length; i++)
		{
			string thisLocation = currentPlacematPositions.npcs[i].location;

			if (spaceCount.ContainsKey(thisLocation))
			{
				if (spaceCount[thisLocation] == 32)
				{
					currentPlacematPositions.npcs[i].location = "INVENTORY";
				}
				else
				{
					spaceCount[thisLocation] += 1;
				}
			}
		}
	}

	/// <summary>
	/// Works on the save passed in, which the sync coroutine calls with the remote data. First
	/// every placed npcId is added to unlockedNPCs, then each unlocked decoration with no placement
	/// entry is appended to INVENTORY.
	/// </summary>
	public void FixUnlockedNpcData(SmurfsPlayerData playerData)
	{
		foreach (NpcPlacematData npcData in playerData.placematPositions.npcs)
		{
			if (!playerData.unlockedNPCs.Contains(npcData.npcId))
			{
				playerData.unlockedNPCs.Add(npcData.npcId);
			}
		}

		List<string> missingData = new List<string>();
		foreach (string unlockedNpc in playerData.unlockedNPCs)
		{
			bool hasData = false;
			for (int i = 0; i < playerData.placematPositions.npcs.Length; i++)
			{
				if (playerData.placematPositions.npcs[i].npcId == unlockedNpc)
				{
					hasData = true;
					break;
				}
			}

			if (!hasData && SmurfDatabase.Instance.GetNpcType(unlockedNpc) == NpcType.DECORATION)
			{
				missingData.Add(unlockedNpc);
			}
		}

		if (missingData.Count > 0)
		{
			// Grows the array by copying: with 10 entries and 2 missing decorations, the new array
			// has 12 slots, and the appended entries use the npc id as both ids at a default
			// position.
			NpcPlacematData[] temp = new NpcPlacematData[playerData.placematPositions.npcs.Length + missingData.Count];
			playerData.placematPositions.npcs.CopyTo(temp, 0);
			for (int i = 0; i < missingData.Count; i++)
			{
				temp[playerData.placematPositions.npcs.Length + i] = new NpcPlacematData(missingData[i], missingData[i], "INVENTORY", new int2(), false);
			}
			playerData.placematPositions.npcs = temp;
		}
	}

	/// <summary>
	/// Goes through the static SmurfsDynamoDB.Instance rather than the Dynamo lookup; the callback
	/// may be null.
	/// </summary>
	public void DeletePlayerDataFromServer(string playerId, Action<bool> callback = null)
	{
		SmurfsDynamoDB.Instance.DeletePlayerById(callback, playerId);
	}

	/// <summary>
	/// Pausing saves locally only and never starts a cloud sync.
	/// </summary>
	protected virtual void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			Save(false);
		}
	}

	/// <summary>
	/// Quitting takes the same path as pausing, so it also saves locally.
	/// </summary>
	protected virtual void OnApplicationQuit()
	{
		OnApplicationPause(true);
	}
}
}
