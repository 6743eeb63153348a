using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using SwrveUnity.Helpers;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Manages Coin Bag NPC related things like spawning the coinbags and the coins.
	/// Keeps track of player visit time to know how many coinbags to award
	/// </summary>
	public class CoinBagController : MonoBehaviour
	{

		[SerializeField]
		private Transform m_coinBagCoinParent;
		[SerializeField]
		private SmurfInventory m_inventory;
		[SerializeField]
		private CollectionHudManager m_hudManager;
		[SerializeField]
		private SmurfDatabase m_mivilinDatabase;

		[SerializeField]
		private GameObject m_bagCoinPrefab;

		[SerializeField]
		[FormerlySerializedAs("m_smurfsPlacematGrid")]
		private PlacematViewModel m_placematViewModel;

		[SerializeField]
		private AudioClip m_coinTapSFX;
		[SerializeField]
		private AudioClip m_coinBagTapSFX;


		private const string NextCoinSpawnKey = "NextCoinSpawnKey";
		private Dictionary<int, int> CoinCountByBagId;


		private List<CoinBag> _mCoinBags;

		private bool _mOpenAllBagsCollectionRoutineIsRunning;


		private SmurfsSaveService SaveService { get { return SmurfsSaveService.Instance; } }

		private void Awake()
		{
			// Both collections are created here rather than at declaration, so any call before
			// Awake would hit null.
			_mCoinBags = new List<CoinBag>();
			CoinCountByBagId = new Dictionary<int, int>();
		}

		private void OnDisable()
		{
			_mOpenAllBagsCollectionRoutineIsRunning = false;
		}

		/// <summary>
		/// Meant to be called when the client enters the collections screen.
		/// This method will first attempt to spawn bags (NPC characters) with coin counts by updating PlayerData if needed
		/// Then it will instantiate the and configure the bags (and their subsequent coins) that are visibly on the placemat
		/// </summary>
		public void SpawnCoinBags()
		{
			// Data is updated first so that bags created for this visit are already in save data
			// when the visible bags are built from it.
			SpawnNewBagsInData();
			InstantiateVisibleTappableBags();
		}

		/// <summary>
		/// Configure those Mivilin NPCs that are on the placemat with a bag and coins
		/// Looks up data in PlayerData for coin counts for those mivilin NPCs that have bags.
		/// Uses PlacematViewModel to find the smurfs visibly on the placemat and uses that to respect
		/// those mivilin NPCs that might not be in PlayerData's npc location save data yet.
		/// </summary>
		private void InstantiateVisibleTappableBags()
		{
			if (m_placematViewModel == null)
			{
				LogIt.Error(this, "InstantiateVisibleTappableBags has a null value");
				return;
			}

			if (m_placematViewModel.GetNpcsCountOnGrid() == 0)
			{
				LogIt.Warn(this, "InstantiateVisibleTappableBags : There are no npcs on the grid to spawn bags on");
				return;
			}

			// placematPositions.npcs is not null-checked here; a null array would throw at the
			// loop below.
			var npcsWithBagData = SaveService.playerData.placematPositions.npcs;
			var placematNpcs = m_placematViewModel.NpcViewModels;
			if (placematNpcs == null)
			{
				LogIt.Error(this, "Unable to GetPlacematNpcs.");
				return;
			}

			// loop through npcsWithBagData
			for (int i = 0; i < npcsWithBagData.Length; i++)
			{
				if (!npcsWithBagData[i].HasCoinBag)
				{
					continue;
				}

				int coinCountForBag = npcsWithBagData[i].CoinsInBag;
				if (coinCountForBag <= 0)
				{
					LogIt.Error(this, "Cannot put an empty bag on an npc.");
					continue;
				}

				string npcIdWithBag = npcsWithBagData[i].npcId;
				if (string.IsNullOrEmpty(npcIdWithBag))
				{
					LogIt.Error(this, "null or empty npcId");
					continue;
				}

				// Find that npc in the placematNpcs
				bool foundNpcOnPlacemat = false;
				// The inner loop does not stop on a match, so a duplicate UniqueNpcId on the
				// placemat would get a bag each, both holding the same coin count.
				for (int j = 0; j < placematNpcs.Length; j++)
				{
					var placematNpc = placematNpcs[j];
					if (placematNpc == null || string.IsNullOrEmpty(placematNpc.UniqueNpcId))
					{
						LogIt.Error(this, "null npc or missing npcId");
						continue;
					}

					if (placematNpc.UniqueNpcId == npcIdWithBag)
					{
						foundNpcOnPlacemat = true;
						// SpawnBag only registers a callback; the bag exists once the view model
						// calls it back.
						SpawnBag(placematNpc, coinCountForBag);
					}
				}

				if (!foundNpcOnPlacemat)
				{
					LogIt.Warn(this, "Unable to find the placematNpc for " + npcIdWithBag + " to spawn a bag on them. The npc might be in the inventory or some other location");
					continue;
				}
			}
		}


		/// <summary>
		/// Check the data in PlayerData to see if we should be spawning coin bags based on the amount of time since we visited
		/// the Collection
		/// </summary>
		private void SpawnNewBagsInData()
		{
			var placematModel = SaveService.playerData.placematPositions;
			// Null means no spawn time has been stored yet, which CalculateCoinsToGive treats as
			// the first visit.
			var nextCoinSpawnTimeOffset = GetNextCoinsSpawnTime();
			var now = DateTimeOffset.Now;

			//See if determine how many coin we should award based on time alone
			int coinsToGive = CalculateCoinsToGive(nextCoinSpawnTimeOffset, now);

			//how many bags and how many coins each bag has
			List<int> coinsPerBag = GetCoinsPerBag(coinsToGive, placematModel.npcs) ?? new List<int>();
			// Shuffling the npc array before the fill spreads new bags across random characters
			// instead of always the first eligible ones.
			SwrveHelper.Shuffle(placematModel.npcs);

			//overwrite 
			if (placematModel.npcs != null)
			{
				for (int bagIndex = 0; bagIndex < coinsPerBag.Count; bagIndex++)
				{
					for (int npcIndex = 0; npcIndex < placematModel.npcs.Length; npcIndex++)
					{

						//skip non mivilin npcs
						string currentNpcId = placematModel.npcs[npcIndex].npcId;
						if (!CanHasCoin(currentNpcId))
						{
							continue;
						}

						//Don't touch those npcs in the inventory
						if (placematModel.npcs[npcIndex].location == "INVENTORY")
						{
							continue;
						}

						//when we find an npc that meets the criteria to have a coinbag, fill in the coin bag data
						NpcPlacematData mutableNpcPlacematData;

						// If npc doesn't have a bag, create one.
						if (placematModel.npcs[npcIndex].HasCoinBag)
						{
							// A bag with zero or fewer coins is cleared and then refilled with
							// this bag's coins, so the npc still counts as a free slot.
							if (placematModel.npcs[npcIndex].CoinsInBag <= 0)
							{
								LogIt.Error(this, "Found coin bag with zero coins.");

								//oops, has bag but no coins cleanup this bag
								mutableNpcPlacematData = placematModel.npcs[npcIndex];
								mutableNpcPlacematData.HasCoinBag = false;
								mutableNpcPlacematData.CoinsInBag = 0;
								placematModel.npcs[npcIndex] = mutableNpcPlacematData;
							}
							else
							{
								continue;
							}
						}


						mutableNpcPlacematData = placematModel.npcs[npcIndex];
						mutableNpcPlacematData.HasCoinBag = true;

						int coinsInBagToSet = coinsPerBag[bagIndex];
						if (coinsInBagToSet <= 0)
						{
							LogIt.Error(this, "Why are we trying to put " + coinsInBagToSet + " coins in the bag?");
						}

						mutableNpcPlacematData.CoinsInBag = coinsPerBag[bagIndex];
						placematModel.npcs[npcIndex] = mutableNpcPlacematData; //set this back in the save file
						break; //break to next bag
					}
				}
			}

			//save the placematModel back to playerdata
			SaveService.playerData.placematPositions = placematModel;
			SaveService.Save(false);
		}

		/// <summary>
		/// Based on how long it has been since we last collected and since now, calculate
		/// how many coins should be given to the player
		/// </summary>
		/// <returns>0 if not enough time has elapsed</returns>
		///<param name="nextCoinSpawnTimeOffset">The next coin spawn time.</param>
		///<param name="now">Now.</param>
		private int CalculateCoinsToGive(DateTimeOffset? nextCoinSpawnTimeOffset, DateTimeOffset now)
		{
			int coinsToGive = 0;

			//First visit to the collection (Assuming it happens after the first match)
			if (nextCoinSpawnTimeOffset == null)
			{
				//No free coins on first visit. Just set the time and exit
				SetNextCoinSpawn(now);
				return coinsToGive;
			}

			// Coins are due once now reaches the stored boundary. Example: 3 coin characters ×
			// COINS_PER_MIVILIN_PER_SLOT of 5 gives 15 coins, however many slots were missed.
			if (nextCoinSpawnTimeOffset != null && now >= nextCoinSpawnTimeOffset)
			{
				PlacematPlayerData placematModel = SaveService.playerData.placematPositions;

				if (placematModel.npcs == null || placematModel.npcs.Length <= 0)
				{
					LogIt.Error(this, "Unable to SpawnExistingBags. Received null placematModel.npcs.");
				}

				int coinBagRecipients = GetCountOfNpcsThatGiveCoins(placematModel.npcs);
				int coinsPerMivilinPerSlot = -1;
				if (!GameConstants.TryGetInt("COINS_PER_MIVILIN_PER_SLOT", out coinsPerMivilinPerSlot))
				{
					LogIt.Error(this, "Unable to get coinsPerMivilinPerSlot");
					return 0;
				}
				if (coinsPerMivilinPerSlot <= 0)
				{
					LogIt.Error(this, "Unexected coinsPerMivilinPerSlot value of " + coinsPerMivilinPerSlot);
					return 0;
				}

				coinsToGive = coinBagRecipients * coinsPerMivilinPerSlot;
				// The next boundary is taken from now, so missed slots do not stack up.
				SetNextCoinSpawn(now);
			}
			return coinsToGive;
		}


		private void SetNextCoinSpawn(DateTimeOffset now)
		{

			// Slots are [0,8), [8,16) and [16,24) in local time. For example, at 09:30 the next
			// spawn is 16:00 today, and at 20:00 it is 23:59:59 today.
			DateTimeOffset rewardTime = DateTimeOffset.MinValue;

			double dayCycleProgress = now.TimeOfDay.TotalHours;

			if (dayCycleProgress >= 0 && dayCycleProgress < 8)
			{
				rewardTime = new DateTimeOffset(now.Year, now.Month, now.Day, 8, 0, 0, now.Offset);
			}
			else if (dayCycleProgress >= 8 && dayCycleProgress < 16)
			{
				rewardTime = new DateTimeOffset(now.Year, now.Month, now.Day, 16, 0, 0, now.Offset);
			}
			else if (dayCycleProgress >= 16 && dayCycleProgress < 24)
			{
				// The third slot ends at 23:59:59 instead of midnight so the date stays on the
				// same day.
				rewardTime = new DateTimeOffset(now.Year, now.Month, now.Day, 23, 59, 59, now.Offset);
			}

			// The time is stored as a culture-dependent string and is read back with
			// DateTimeOffset.TryParse.
			SecurePlayerPrefs.SetString(NextCoinSpawnKey, rewardTime.ToString());
		}

		public DateTimeOffset? GetNextCoinsSpawnTime()
		{
			if (SecurePlayerPrefs.HasKey(NextCoinSpawnKey))
			{
				string nowStr = SecurePlayerPrefs.GetString(NextCoinSpawnKey, null);
				if (string.IsNullOrEmpty(nowStr))
				{
					LogIt.Error(this, "Unexpected empty string in GeNextCoinsSpawnTime");
					// A null return makes the caller treat this as a first visit, so the boundary
					// is reset and no coins are given.
					return null; ;
				}

				//Not recommended generally in the project as this would fail spectacularly on different locales
				DateTimeOffset nowDTOffset;
				if (DateTimeOffset.TryParse(nowStr, out nowDTOffset))
				{
					return nowDTOffset;
				}
				else
				{
					LogIt.Error(this, "Cannot parse DateTimeOffset string " + nowStr);
				}
			}

			return null;
		}

		/// <summary>
		/// Based on how many bags exist already, allocates the coins between the remaining bags to spawn
		/// </summary>
		/// <returns>The coins per bag.</returns>
		/// <param name="coinsToAward">Coins to award.</param>
		/// <param name="npcData">Npc data.</param>
		private List<int> GetCoinsPerBag(int coinsToAward, NpcPlacematData[] npcData)
		{
			int maxBags = -1;
			if (!GameConstants.TryGetInt("MAX_BAGS_AT_A_TIME", out maxBags) || maxBags <= 0)
			{
				LogIt.Error(this, "Unable to determine maximum number of coin bags allowed.");
				return null;
			}

			if (npcData == null)
			{
				LogIt.Error(this, "null npcData. Unable to calculate number of bags to spawn.");
				return null;
			}

			int existingbagCount = CountExistingBags(npcData);
			// The count of existing bags covers every npc with HasCoinBag, including npcs in the
			// inventory, so those bags use up part of the limit.
			int numberOfBagsRemainingToSpawn = maxBags - existingbagCount;

			if (numberOfBagsRemainingToSpawn < 0)
			{
				LogIt.Error(this, "Too many bags spawned already.");
				return null;
			}

			int maxCoinsPerBag = -1;
			if (!GameConstants.TryGetInt("MAX_COINS_PER_BAG", out maxCoinsPerBag))
			{
				LogIt.Error(this, "Unable to get maxCoinsPerBag");
					return null;
			}
			if (maxCoinsPerBag <= 0)
			{
				LogIt.Error(this, "maxCoinsPerBag was zero or less");
				// With a cap of 0, the branches below never add a bag, so the returned list stays
				// empty.
				maxCoinsPerBag = 0;
			}


			List<int> coinsForEachBag = new List<int>();

			// Coins fill the bags greedily up to maxCoinsPerBag each, and any coins beyond the bag
			// limit are lost. Example: 25 coins, a cap of 10 and 2 free bags gives [10, 10].
			for (int i = 0; i < numberOfBagsRemainingToSpawn; i++)
			{
				//no coins to give
				if (coinsToAward <= 0)
				{
					break;
				}

				//only give the rest of the coin to this last bag 
				if (coinsToAward <= maxCoinsPerBag)
				{
					coinsForEachBag.Add(coinsToAward);
					coinsToAward = 0;
				}

				//see how much we can give this bag
				else if (coinsToAward >= maxCoinsPerBag)
				{
					int coinsGivenToBag = maxCoinsPerBag;

					//If the remainder runs out, just fine with the remainder. Don't give spawn it the regular maxCoinsPerBag
					if (coinsGivenToBag <= coinsToAward)
					{
						coinsForEachBag.Add(coinsGivenToBag);
						coinsToAward -= coinsGivenToBag;
					}
				}
			}

			return coinsForEachBag;
		}

		/// <summary>
		/// Counts the existing bags.
		/// </summary>
		/// <returns>The existing bags.</returns>
		/// <param name="npcData">Npc data.</param>
		private int CountExistingBags(NpcPlacematData[] npcData)
		{
			if (npcData == null)
			{
				LogIt.Error(this, "CountExistingBags received a null npcData");
				return 0;
			}

			int count = 0;
			for (int i = 0; i < npcData.Length; i++)
			{
				if (npcData[i].HasCoinBag)
				{
					count++;
				}
			}
			return count;
		}


		/// <summary>
		/// Determines how many mivilin npcs specifically are supposed to have the ability to get coins
		/// </summary>
		private int GetCountOfNpcsThatGiveCoins(NpcPlacematData[] npcs)
		{
			if (npcs == null || npcs.Length <= 0)
			{
				LogIt.Error(this, "GetCountOfNpcsThatGiveCoins is missing npcs");
				return 0;
			}

			if (m_mivilinDatabase == null)
			{
				LogIt.Error(this, "GetCountOfNpcsThatGiveCoins has a null m_mivilinDatabase");
				return 0;
			}

			int coinCharacterCount = 0;
			for (int i = 0; i < npcs.Length; i++)
			{
				string npcId = npcs[i].npcId;
				if (string.IsNullOrEmpty(npcId))
				{
					LogIt.Error(this, "empty npcId in GetCountOfNpcsThatGiveCoins");
					continue;
				}

				if (CanHasCoin(npcs[i].npcId))
				{
					coinCharacterCount++;
				}
			}

			return coinCharacterCount;
		}

		/// <summary>
		/// Only npcs that have mivilin data can contain coins
		/// </summary>
		/// <returns><c>true</c>, if the npc can have coins, <c>false</c> otherwise.</returns>
		/// <param name="npcId">Npc identifier.</param>
		private bool CanHasCoin(string npcId)
		{
			if (string.IsNullOrEmpty(npcId))
			{
				LogIt.Error(this, "CanHasCoin is missing a npcId");
				return false;
			}

			if (m_mivilinDatabase == null)
			{
				LogIt.Error(this, "null m_mivilinDatabase in CanHasCoin");
				return false;
			}

			return m_mivilinDatabase.HasSmurfData(npcId);
		}


		private void CoinReachedHud(CoinBagCoin coin)
		{
			if (coin == null)
			{
				LogIt.Error(this, "null coin");
				return;
			}
			// The bag id is the CoinBag's GetHashCode, taken when it was registered in SpawnBag.
			int coinBagHash = coin.BagId;
			if (coinBagHash == 0)
			{
				LogIt.Error(this, "Unlikely that bag hash is zero.");
			}

			int coinsInBag;
			// Only the first coin of a bag to reach the HUD finds the entry, so the whole bag's
			// total is credited once and the later coins only animate.
			if (CoinCountByBagId.TryGetValue(coinBagHash, out coinsInBag))
			{
				// When opening a lot of bags, or a bag with a lot of coins,
				// this function can be called multiple times per frame.
				// On top of that, each call to add coins causes a save to be made.

				if (m_inventory == null)
				{
					LogIt.Error(this, "Cannot add coins. null m_inventory");
				}
				else
				{
					// Coins go through the static AddCoins; m_inventory is only used in the null
					// check above.
					SmurfInventory.AddCoins(coinsInBag, CoinEffector.COLLECTIONTAP_BURST);
					if (SaveService == null)
					{
						LogIt.Error(this, "null SaveService");
					}
					else
					{
						SaveService.Save(true); //we have more coins now
					}
				}
				CoinCountByBagId.Remove(coinBagHash);
			}
			PoolManager.PoolObject(coin);

			m_hudManager.PlayCoinCollectAnim();

			if (m_coinTapSFX)
				AudioManager.instance.PlaySoundEffect(m_coinTapSFX, 0.8f);
		}


		/// <summary>
		/// Spawn all bags in the environment and insta-collect their coins
		/// </summary>
		/// <param name="startBag">The bag the player tapped on</param>
		private void OpenAllBags(CoinBag startBag)
		{
			StartCoroutine(OpenAllBagsCollectionRoutine(startBag));
		}

		private IEnumerator OpenAllBagsCollectionRoutine(CoinBag startBag)
		{
			// A second tap while the routine is running is ignored, so no bag is opened twice.
			if (_mOpenAllBagsCollectionRoutineIsRunning)
			{
				yield break;
			}
			_mOpenAllBagsCollectionRoutineIsRunning = true;

			//Open the bag that kicked this off
			if (m_coinBagTapSFX)
				AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);

			SpawnBagCoins(startBag);
			RemoveBagFromData(startBag);

			//set the initial spawn delay time so the first spawn after the initial tapped bag is quick, the
			//rest will come fast after.
			float maxWaitTime = 1.5f;
			float minWaitTime = 0.8f;
			// The first wait is 0.8–1.5 s. Each later wait shrinks by a factor of 0.8, so the
			// second is 0.64–1.2 s and the third is 0.512–0.96 s.
			yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime));

			maxWaitTime *= 0.8f;
			minWaitTime *= 0.8f;
			// The loop walks backwards because RemoveBagFromData removes the entry from _mCoinBags
			// while the loop runs.
			for (int i = _mCoinBags.Count - 1; i >= 0; i--)
			{
				if (_mCoinBags[i] == null || _mCoinBags[i].gameObject == null)
				{
					continue;
				}

				if (m_coinBagTapSFX)
					AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);
				
				//pop the bag open, spawn the coins, play the pop animation, and remove it from data
				SpawnBagCoins(_mCoinBags[i]);
				_mCoinBags[i].AnimateBagAway();
				RemoveBagFromData(_mCoinBags[i]);

				//random wait time to make it look semi-natural
				yield return new WaitForSeconds(Random.Range(minWaitTime, maxWaitTime));

				//speed up the spawn time
				maxWaitTime *= 0.8f;
				minWaitTime *= 0.8f;
			}

			// If this object is disabled mid-routine the coroutine stops, and OnDisable clears
			// this flag so later taps still work.
			_mOpenAllBagsCollectionRoutineIsRunning = false;
		}


		private void RemoveBagFromData(CoinBag bag)
		{
			if (bag == null || string.IsNullOrEmpty(bag.NpcId))
			{
				LogIt.Error(this, "npcId must be provided");
				return;
			}

			if (SaveService == null || SaveService.playerData == null || SaveService.playerData.placematPositions.npcs == null)
			{
				LogIt.Error(this, "Unable to get npcs in PlayerData");
				return;
			}

			//clean up the bag gameobject in the UI
			Destroy(bag.gameObject, 60f);

			if (!_mCoinBags.Remove(bag))
			{
				LogIt.Error(this, "Unable to find CoinBag in _mCoinBags");
				Debug.LogError("this one", bag);
			}
			// Zeroing coinCount makes a later SpawnBagCoins on this bag do nothing.
			bag.coinCount = 0;

			// get player data
			string npcId = bag.NpcId;
			for (int i = 0; i < SaveService.playerData.placematPositions.npcs.Length; i++)
			{
				if (npcId != SaveService.playerData.placematPositions.npcs[i].npcId)
				{
					continue;
				}

				if (!SaveService.playerData.placematPositions.npcs[i].HasCoinBag)
				{
					LogIt.Error(this, "Trying to clear bag data but there was no bag to clear.");
				}
				SaveService.playerData.placematPositions.npcs[i].HasCoinBag = false;
				SaveService.playerData.placematPositions.npcs[i].CoinsInBag = 0;

				//now overwite the playerData with the input
				SaveService.Save(false);
				return;
			}
			LogIt.Error(this, "Unable to find npcId " + npcId);
		}

		/// <summary>
		/// Asynchronously spawns a coin bag for the given npcViewModel
		/// </summary>
		private void SpawnBag(IPlacematNpcViewModel npcViewModel, int coinsInBag = 10)
		{
			Action<CoinBag> onBagFresh = new Action<CoinBag>(freshBag =>
			{
				if (freshBag == null)
				{
					LogIt.Error(this, "null freshBag");
					return;
				}

				CoinCountByBagId[freshBag.GetHashCode()] = coinsInBag;
				freshBag.Init(OpenAllBags, npcViewModel.UniqueNpcId, coinsInBag); 
				_mCoinBags.Add(freshBag);
			});

			npcViewModel.RequestSpawnCoinBagAsync = onBagFresh;
		}

		/// <summary>
		/// Spawns the coins that stream out of a bag and into the HUD
		/// </summary>
		private void SpawnBagCoins(CoinBag sourceBag)
		{
			if (sourceBag == null || sourceBag.transform == null)
			{
				LogIt.Error(this, "null sourceBag");
				return;
			}
			var location = sourceBag.transform.position;
			int coinCount = sourceBag.coinCount;
			if (coinCount <= 0)
			{
				LogIt.Error(this, "coinCount was " + coinCount);
				return;
			}

			StartCoroutine(SpawnCoinsRoutine(sourceBag, location, coinCount));
		}

		private IEnumerator SpawnCoinsRoutine(CoinBag sourceBag, Vector3 location, int coinCount)
		{
			// This id must match the CoinCountByBagId key set in SpawnBag, otherwise no coins are
			// credited.
			int bagId = sourceBag.GetHashCode();

			for (int i = 0; i < coinCount; i++)
			{
				SpawnBagCoin(location, bagId);
				yield return new WaitForSeconds(0.05f);
			}
		}

		private void SpawnBagCoin(Vector3 location, int bagId)
		{
			GameObject coinObj = PoolManager.GetInstance(m_bagCoinPrefab);
			CoinBagCoin coin = coinObj.GetComponent<CoinBagCoin>();
			if (coin == null)
			{
				Debug.LogError("coin is null");
				Destroy(coinObj);
				return;
			}

			coinObj.transform.SetParent(m_coinBagCoinParent);
			coinObj.transform.position = location;
			coinObj.transform.localScale = new Vector3(1, 1, 1);

			var bagCanvas = coinObj.GetComponentInChildren<Canvas>();
			if (bagCanvas != null)
				bagCanvas.overrideSorting = true;

			coin.InitAndFlyToHud(bagId, m_hudManager.CoinIconTransformRef, CoinReachedHud);
		}
	}
}
