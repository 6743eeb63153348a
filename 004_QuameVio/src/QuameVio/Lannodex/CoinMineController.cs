/*
 * Turns elapsed time into coin bags on placemat NPCs and pays out their coins when a bag is
 * tapped. SpawnCoinBags first works out how many coins are owed since the last saved spawn time.
 * It splits them into bag sizes with GetCoinsPerBag and writes the bags into the save data, then
 * creates a bag object for each NPC whose data holds one. Tapping a bag spawns one pooled coin per
 * coin in it, each tagged with the bag's hash code; the first coin to reach the HUD adds the whole
 * bag's count through CoinCountByBagId. The pending next-bag size, leftover coins and last spawn
 * time live in SecurePlayerPrefs and are shared by the spawning and timing methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using SwrveUnity.Helpers;
using QuameVio.BubbleShooter;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex {
	public class CoinMineController : MonoBehaviour {
		[SerializeField, Obsolete(message: "Can we get this from the CollectionHudManager?")]
		Transform m_coinHudLocation;

		[SerializeField]
		Transform m_placemat;

		[SerializeField]
		SmurfInventory m_inventory;

		[SerializeField]
		CollectionHudManager m_hudManager;

		[SerializeField]
		SmurfDatabase m_smurfDatabase;

		[SerializeField, Space(8.0f)]
		GameObject m_coinPrefab;

		[SerializeField]
		GameObject m_bagCoinPrefab;

		[SerializeField]
		GameObject m_bagPrefab;

		[SerializeField, Space(8.0f)]
		Transform m_placematLeft;

		[SerializeField]
		Transform m_placematRight;

		[SerializeField]
		Transform m_placematUp;

		[SerializeField]
		Transform m_placematDown;

		[SerializeField]
		PlacematPresenter m_placematPresenter;

		[SerializeField]
		AudioClip m_coinTapSFX;

		[SerializeField]
		AudioClip m_coinBagTapSFX;

		/// <summary>
		/// Key for the time of the last spawn pass, stored as a string by SetLastTimeCoinsSpawned
		/// and parsed back by GetLastTimeCoinsSpawned.
		/// </summary>
		const string SingleCoinsLastSpawnedKey = "SingleCoinsLastSpawned";

		/// <summary>
		/// Maps a spawned bag's hash code to its coin count. SpawnBag fills it and the first
		/// CoinReachedHud call for that bag removes the entry, so a bag pays out once.
		/// </summary>
		Dictionary<int, int> CoinCountByBagId;

		/// <summary>
		/// Key for the size of the next bag, chosen ahead of time so GetNextBagSpawn can predict
		/// when that bag fills.
		/// </summary>
		const string BagKey = "SMURF_COINMINE_BAG";

		/// <summary>
		/// Key for coins owed but not yet put in a bag; they are added back in the next
		/// GetCoinsPerBag call and capped at MAX_COINS_PER_BAG.
		/// </summary>
		const string ExtraBagCoinsKey = "ExtraBagCoins";

		SmurfsSaveService SaveService => SmurfsSaveService.Instance;

		void Awake() {
			CoinCountByBagId = new Dictionary<int, int>();
		}

		/// <summary>
		/// Predicts when the pending bag fills: the coins still missing from it times the per-coin
		/// interval, counted from now. Example: 24 coins per day gives one hour per coin, so a
		/// pending bag of 10 with 4 extra coins saved gives now plus 6 hours. Returns null when no
		/// bag is pending, its size is not positive, saved coins already cover it, or no interval
		/// can be derived.
		/// </summary>
		public DateTimeOffset? GetNextBagSpawn() {
			if (SecurePlayerPrefs.HasKey(key: BagKey) == false) {
				// no bag queued up
				return null;
			}

			var coinsInNextBag = SecurePlayerPrefs.GetInt(key: BagKey, defaultValue: -1);
			if (coinsInNextBag <= 0) {
				LogIt.Error(this, "Negative or zero coinsInNextBag");
				return null;
			}

			var extraBagCoins = SecurePlayerPrefs.GetInt(key: ExtraBagCoinsKey, defaultValue: 0);
			var coinsLeftInBag = coinsInNextBag - extraBagCoins;
			if (coinsLeftInBag <= 0) {
				// the player is waiting to tap on a bag. There is no future bag at the moment
				return null;
			}

			var timeBetweenCoinSpawns = GetTimeBetweenIndividualCoinSpawns();
			if (timeBetweenCoinSpawns == null) {
				return null;
			}

			var fractionalTimeToNextBag = new TimeSpan(timeBetweenCoinSpawns.Value.Ticks * coinsLeftInBag);
			return DateTimeOffset.Now + fractionalTimeToNextBag;
		}

		/// <summary>
		/// Gives the longest a bag can take to fill, the per-coin interval times MAX_COINS_PER_BAG;
		/// for example, 1 hour times 20 gives 20 hours. Returns null if the interval or the setting
		/// is unavailable or the setting is not positive.
		/// </summary>
		public TimeSpan? GetCurrentMaxTimeToNextBag() {
			var timeBetweenCoinSpawns = GetTimeBetweenIndividualCoinSpawns();
			if (timeBetweenCoinSpawns == null) {
				return null;
			}

			if (GameConstants.TryGetInt("MAX_COINS_PER_BAG", out int maxPossibleNeededCoins)) {
				if (maxPossibleNeededCoins <= 0) {
					LogIt.Error(this, "unexpected maxPOssibleNeededCoins " + maxPossibleNeededCoins);
					return null;
				}

				return new TimeSpan(timeBetweenCoinSpawns.Value.Ticks * maxPossibleNeededCoins);
			}

			return null;
		}

		/// <summary>
		/// The data step must run first so newly placed bags are among those instantiated; bags
		/// already in the save data are instantiated as well.
		/// </summary>
		public void SpawnCoinBags() {
			SpawnNewBagsInData();
			InstantiateVisibleTappableBags();
		}

		/// <summary>
		/// Creates a bag object for each NPC data entry marked with a bag, matched to placemat NPC
		/// objects by npcId. The inner loop does not stop at a match, so every object with that id
		/// gets a bag. A mission giver counts as found, so no error is logged, but it gets no bag.
		/// </summary>
		void InstantiateVisibleTappableBags() {
			if (m_placematPresenter == null || m_placematPresenter.Model.npcs == null) {
				LogIt.Error(this, "InstantiateVisibleTappableBags has a null value");
				return;
			}

			var placematModel = m_placematPresenter.Model;
			var placematData = placematModel.npcs;

			var placematNpcObjects = m_placematPresenter.GetPlacematNpcs();
			if (placematNpcObjects == null) {
				LogIt.Error(this, "Unable to GetPlacematNpcs.");
				return;
			}

			for (int i = 0; i < placematData.Length; i++) {
				if (placematData[i].HasCoinBag == false) {
					continue;
				}

				int coinsInBag = placematData[i].CoinsInBag;
				if (coinsInBag <= 0) {
					LogIt.Error(this, "Cannot put an empty bag on an npc.");
					continue;
				}

				// we must have a bag
				string placematNpcDataId = placematData[i].npcId;
				if (string.IsNullOrEmpty(placematNpcDataId)) {
					LogIt.Error(this, "null or empty npcId");
					continue;
				}

				bool foundTheNpcObject = false;
				for (int j = 0; j < placematNpcObjects.Length; j++) {
					PlacematNpc placematNpcObject = placematNpcObjects[j];
					if (placematNpcObject == null || string.IsNullOrEmpty(placematNpcObject.npcId)) {
						LogIt.Error(this, "null npc or missing npcId");
						continue;
					}

					if (placematNpcObject.npcId != placematNpcDataId) {
						continue;
					}

					foundTheNpcObject = true;

					// found a npc with a bag
					if (placematNpcObject.isMissionGiver) {
						// do not spawn bags for a mission giver for nows
						continue;
					}

					SpawnBag(npc: placematNpcObject, coinsInBag: coinsInBag);
				}

				if (foundTheNpcObject == false) {
					LogIt.Error(this, "Unable to find the placematNpc to spawn a bag on them.");
				}
			}
		}

		/// <summary>
		/// Adds bags to the save data for coins earned since the last spawn pass. It then stores
		/// the model in both the save data and the presenter, records now as the new spawn time and
		/// saves. The timestamp advances even when no bag is placed; coins that did not fit are
		/// carried through ExtraBagCoinsKey instead.
		/// </summary>
		void SpawnNewBagsInData() {
			PlacematPlayerData placematModel = m_placematPresenter.Model;
			NpcPlacematData[] placematData = placematModel.npcs;

			if (placematData == null || placematData.Length <= 0) {
				LogIt.Error(this, "Unable to SpawnExistingBags. Received null placematModel.npcs.");
			}

			if (PlacematPlayerData.ContainsVectorZeroPosition(placematModel)) {
				LogIt.Error(this, "Placemat NPCs have zero positions");
			}

			// figure out how many coins to hit the sauce
			int npcCount = GetCountOfNpcsThatGiveCoins(npcs: placematData);
			var coinsPerSmurfPerDay = -1;
			if (GameConstants.TryGetInt("COINS_PER_SMURF_PER_DAY", out coinsPerSmurfPerDay) == false) {
				LogIt.Error(this, "Unable to get CoinsPerSmurfPerDay");
				return;
			}

			if (coinsPerSmurfPerDay <= 0) {
				LogIt.Error(this, "Unexected coinsPerSmurfPerDay value of " + coinsPerSmurfPerDay);
				return;
			}

			// Example: 3 eligible NPCs at 8 coins each give 24 coins per day.
			int coinsPerDay = npcCount * coinsPerSmurfPerDay;

			DateTimeOffset? lastTimeSingleCoinsSpawned = GetLastTimeCoinsSpawned();
			DateTimeOffset now = DateTimeOffset.Now;
			int coinsToAward = CalculateCoinsToGive(coinsPerDay: coinsPerDay, lastTimeSingleCoinsSpawned: lastTimeSingleCoinsSpawned, now: now);
			List<int> coinsPerBag = GetCoinsPerBag(coinsToAward: coinsToAward, npcData: placematData);

			// randomize who gets the coins
			SwrveHelper.Shuffle(placematData);

			// Each bag size goes to the first NPC, in shuffled order, that can give coins and
			// holds no bag. An existing bag with no coins is cleared and then reused for the new
			// bag.
			if (placematData != null && coinsPerBag != null) {
				for (int i = 0; i < coinsPerBag.Count; i++) {
					for (int j = 0; j < placematData.Length; j++) {
						string npcId = placematData[j].npcId;
						if (CanHasCoin(npcId) == false) {
							continue;
						}

						if (placematData[j].HasCoinBag) {
							if (placematData[j].CoinsInBag <= 0) {
								LogIt.Error(this, "Found coin bag with zero coins.");
								// The entry is read into a local, changed and stored back, so the
								// change reaches the array element even when the element type is a
								// value type.
								NpcPlacematData npcPlacemat = placematData[j];
								npcPlacemat.HasCoinBag = false;
								npcPlacemat.CoinsInBag = 0;
								placematData[j] = npcPlacemat;
							} else {
								continue;
							}
						}

						// found one
						var bigDaddyBags1 = placematData[j];
						bigDaddyBags1.HasCoinBag = true;
						int coinsInNewBag = coinsPerBag[i];
						if (coinsInNewBag <= 0) {
							LogIt.Error(this, "Why are we trying to put " + coinsInNewBag + " coins in the bag?");
						}

						bigDaddyBags1.CoinsInBag = coinsPerBag[i];
						placematData[j] = bigDaddyBags1;
						LogIt.Garth(this, "Putting a bag with " + bigDaddyBags1.CoinsInBag + " coins in it on NPC " + bigDaddyBags1.npcId);
						break;
					}
				}
			}

			// Both the save data and the presenter receive the updated model before Save persists
			// it.
			SaveService.playerData.placematPositions = placematModel;
			m_placematPresenter.Model = placematModel;
			SetLastTimeCoinsSpawned(now: now);
			SaveService.Save();
		}

		/// <summary>
		/// Splits the coins owed, plus saved leftovers, into bag sizes for the free slots, which
		/// are MAX_BAGS_AT_A_TIME minus the bags already placed. Each size is random between
		/// MIN_COINS_PER_BAG and MAX_COINS_PER_BAG; the first uses the pending size under BagKey
		/// when one exists. Sizes are taken while the remaining coins cover them, and the first
		/// size that does not fit becomes the pending bag and stops the loop.
		/// </summary>
		List<int> GetCoinsPerBag(int coinsToAward, NpcPlacematData[] npcData) {
			coinsToAward += SecurePlayerPrefs.GetInt(ExtraBagCoinsKey, 0);

			int maxCoinBags = -1;
			// Returns null on missing config. The caller then places no bags.
			if (GameConstants.TryGetInt(name: "MAX_BAGS_AT_A_TIME", outValue: out maxCoinBags) == false || maxCoinBags <= 0) {
				LogIt.Error(this, "Unable to determine maximum number of coin bags allowed.");
				return null;
			}

			if (npcData == null) {
				LogIt.Error(this, "null npcData. Unable to calculate number of bags to spawn.");
				return null;
			}

			int currentBags = CountExistingBags(npcData: npcData);
			LogIt.Garth(this, "Got currentBags count of " + currentBags);
			int bagsToSpawn = maxCoinBags - currentBags;
			if (bagsToSpawn < 0) {
				LogIt.Error(this, "Too many bags spawned already.");
				return null;
			}

			LogIt.Garth(this, "Got bagsToSpawn count of " + bagsToSpawn);

			int minCoinsPerBag = -1;
			int maxCoinsPerBag = -1;
			if (GameConstants.TryGetInt(name: "MIN_COINS_PER_BAG", outValue: out minCoinsPerBag) == false) {
				LogIt.Error(this, "Unable to get minCoinsPerBag");
				return null;
			}

			if (GameConstants.TryGetInt(name: "MAX_COINS_PER_BAG", outValue: out maxCoinsPerBag) == false) {
				LogIt.Error(this, "Unable to get maxCoinsPerBag");
				return null;
			}

			// Non-positive limits are forced to zero and min is lowered to max, so the
			// Random.Range call below always gets an ordered range; with both at zero, every bag
			// size is zero.
			if (minCoinsPerBag <= 0) {
				LogIt.Error(this, "minCoinsPerBag was zero or less");
				minCoinsPerBag = 0;
			}

			if (maxCoinsPerBag <= 0) {
				LogIt.Error(this, "maxCoinsPerBag was zero or less");
				maxCoinsPerBag = 0;
			}

			if (minCoinsPerBag > maxCoinsPerBag) {
				LogIt.Error(this, "minCoinsPerBag was greater than maxCoinsPerBag");
				minCoinsPerBag = maxCoinsPerBag;
			}

			// distribute the remaining coins across the new bags
			var coinsPerBag = new List<int>();
			var foundBag = SecurePlayerPrefs.HasKey(BagKey);
			for (int index = 0; index < bagsToSpawn; index++) {
				// The integer overload of Random.Range excludes its upper bound, hence the +1 so
				// MAX_COINS_PER_BAG itself can be drawn.
				int coinCountForThisBag = UnityEngine.Random.Range(minInclusive: minCoinsPerBag, maxExclusive: maxCoinsPerBag + 1);
				if (foundBag) {
					coinCountForThisBag = SecurePlayerPrefs.GetInt(key: BagKey, defaultValue: coinCountForThisBag);
					SecurePlayerPrefs.DeleteKey(key: BagKey);
					foundBag = false;
				}

				// Example: 5 new coins plus 4 saved make 9. With two free slots and a pending size
				// of 7, the first bag takes 7, leaving 2. If the second draws 6, it does not fit,
				// so 6 becomes the pending size and 2 is saved as extra.
				if (coinCountForThisBag <= coinsToAward) {
					coinsPerBag.Add(coinCountForThisBag);
					coinsToAward -= coinCountForThisBag;
				} else {
					SecurePlayerPrefs.SetInt(key: BagKey, value: coinCountForThisBag);
					break;
				}
			}

			// After the loop a pending size always exists, either the one that did not fit or a
			// fresh draw, so GetNextBagSpawn has a bag to time.
			foundBag = SecurePlayerPrefs.HasKey(BagKey);
			if (foundBag == false) {
				SecurePlayerPrefs.SetInt(key: BagKey, value: UnityEngine.Random.Range(minInclusive: minCoinsPerBag, maxExclusive: maxCoinsPerBag + 1));
			}

			// Leftover coins are capped at one full bag, so any excess beyond that, such as when
			// every bag slot is taken, is dropped.
			if (coinsToAward > maxCoinsPerBag) {
				coinsToAward = maxCoinsPerBag;
			}

			SecurePlayerPrefs.SetInt(ExtraBagCoinsKey, coinsToAward);

			return coinsPerBag;
		}

		/// <summary>
		/// Counts entries flagged HasCoinBag whatever their coin count; null input logs and counts
		/// as zero.
		/// </summary>
		int CountExistingBags(NpcPlacematData[] npcData) {
			if (npcData == null) {
				LogIt.Error(this, "CountExistingBags received a null npcData");
				return 0;
			}

			int existingBags = 0;
			for (int i = 0; i < npcData.Length; i++) {
				if (npcData[i].HasCoinBag) {
					existingBags++;
				}
			}

			return existingBags;
		}

		/// <summary>
		/// Uses the default DateTimeOffset.ToString format, which GetLastTimeCoinsSpawned reads
		/// back with TryParse; both sides use the current culture.
		/// </summary>
		void SetLastTimeCoinsSpawned(DateTimeOffset now) {
			SecurePlayerPrefs.SetString(key: SingleCoinsLastSpawnedKey, value: now.ToString());
		}

		/// <summary>
		/// Counts the coin slots of the current day that fall after the last spawn and no later
		/// than now. Slots start at 00:00:01 in now's offset and repeat every interval, so only
		/// today's slots count even if the last spawn was on an earlier day. With no saved time it
		/// returns 1, so a first visit yields a coin.
		/// </summary>
		int CalculateCoinsToGive(int coinsPerDay, DateTimeOffset? lastTimeSingleCoinsSpawned, DateTimeOffset now) {
			if (coinsPerDay <= 0) {
				LogIt.Error(this, "Unexpected coinsPerDay value of " + coinsPerDay);
			}

			if (lastTimeSingleCoinsSpawned.HasValue == false) {
				// first time ever
				return 1;
			}

			if (coinsPerDay <= 0) {
				return 0;
			}

			TimeSpan timeBetweenCoinSpawns = GetTimeBetweenIndividualCoinSpawns(coinsPerDay);

			// Make an array of all of the times that a coin should have been spawned today
			DateTimeOffset[] coinsSpawnedToday = new DateTimeOffset[coinsPerDay];
			// Example: 24 coins per day gives slots at 00:00:01, 01:00:01 and so on up to
			// 23:00:01. A last spawn at 09:30 and a check at 12:15 count the 10:00:01, 11:00:01
			// and 12:00:01 slots, giving 3.
			var timeZero = new DateTimeOffset(now.Year, now.Month, now.Day, 0, 0, 1, now.Offset);
			for (int i = 0; i < coinsSpawnedToday.Length; i++) {
				var fractionalTime = new TimeSpan(timeBetweenCoinSpawns.Ticks * i);
				coinsSpawnedToday[i] = timeZero + fractionalTime;
			}

			int missedCoinCount = 0;
			for (int i = 0; i < coinsSpawnedToday.Length; i++) {
				if (lastTimeSingleCoinsSpawned.Value < coinsSpawnedToday[i] && coinsSpawnedToday[i] <= DateTimeOffset.Now) {
					++missedCoinCount;
				}
			}

			return missedCoinCount;
		}

		/// <summary>
		/// Example: 24 coins per day gives 1 hour. Zero coinsPerDay throws DivideByZeroException.
		/// Callers check for zero before calling.
		/// </summary>
		static TimeSpan GetTimeBetweenIndividualCoinSpawns(int coinsPerDay) {
			var dayOfTime = new TimeSpan(1, 0, 0, 0);
			return new TimeSpan(ticks: dayOfTime.Ticks / coinsPerDay);
		}

		/// <summary>
		/// Derives the per-coin interval from the number of NPCs that can give coins times
		/// COINS_PER_SMURF_PER_DAY. It returns null instead of dividing when that product, or the
		/// setting, is not positive.
		/// </summary>
		TimeSpan? GetTimeBetweenIndividualCoinSpawns() {
			PlacematPlayerData placematModel = m_placematPresenter.Model;
			NpcPlacematData[] placematData = placematModel.npcs;

			// figure out how many coins to hit the sauce
			int npcCount = GetCountOfNpcsThatGiveCoins(npcs: placematData);
			var coinsPerSmurfPerDay = -1;
			if (GameConstants.TryGetInt("COINS_PER_SMURF_PER_DAY", out coinsPerSmurfPerDay) == false) {
				LogIt.Error(this, "Unable to get CoinsPerSmurfPerDay");
				return null;
			}

			if (coinsPerSmurfPerDay <= 0) {
				LogIt.Error(this, "Unexected coinsPerSmurfPerDay value of " + coinsPerSmurfPerDay);
				return null;
			}

			int coinsPerDay = npcCount * coinsPerSmurfPerDay;
			if (coinsPerDay <= 0) {
				return null;
			}

			return GetTimeBetweenIndividualCoinSpawns(coinsPerDay: coinsPerDay);
		}

		/// <summary>
		/// Returns null when no time was saved, and also when the saved text is empty or cannot be
		/// parsed; CalculateCoinsToGive then treats the visit as a first visit.
		/// </summary>
		DateTimeOffset? GetLastTimeCoinsSpawned() {
			DateTimeOffset? lastTime = null;
			if (SecurePlayerPrefs.HasKey(key: SingleCoinsLastSpawnedKey)) {
				string lastItemSpawnedString = SecurePlayerPrefs.GetString(key: SingleCoinsLastSpawnedKey);
				if (string.IsNullOrEmpty(lastItemSpawnedString)) {
					LogIt.Error(this, "Unexpected empty string in GetLastTimeSingleCoinsSpawned");
					return null;
				}

				if (DateTimeOffset.TryParse(lastItemSpawnedString, out DateTimeOffset lastTimeOffset)) {
					lastTime = lastTimeOffset;
				} else {
					LogIt.Error(this, "Cannot parse DateTimeOffset string " + lastItemSpawnedString);
					return null;
				}
			}

			return lastTime;
		}

		/// <summary>
		/// Counts NPC entries with a non-empty id that CanHasCoin accepts; this count scales the
		/// daily coin rate and so the spawn interval.
		/// </summary>
		int GetCountOfNpcsThatGiveCoins(NpcPlacematData[] npcs) {
			if (npcs == null || npcs.Length <= 0) {
				LogIt.Error(this, "GetCountOfNpcsThatGiveCoins is missing npcs");
				return 0;
			}

			if (m_smurfDatabase == null) {
				LogIt.Error(this, "GetCountOfNpcsThatGiveCoins has a null m_smurfDatabase");
				return 0;
			}

			int count = 0;
			for (int i = 0; i < npcs.Length; i++) {
				string npcId = npcs[i].npcId;
				if (string.IsNullOrEmpty(npcId)) {
					LogIt.Error(this, "empty npcId in GetCountOfNpcsThatGiveCoins");
					continue;
				}

				if (CanHasCoin(npcs[i].npcId)) {
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Accepts an NPC only if the database knows its id and its supressCoins flag is off;
		/// unknown ids are refused after logging.
		/// </summary>
		bool CanHasCoin(string npcId) {
			if (string.IsNullOrEmpty(npcId)) {
				LogIt.Error(this, "CanHasCoin is missing a npcId");
				return false;
			}

			if (m_smurfDatabase == null) {
				LogIt.Error(this, "null m_smurfDatabase in CanHasCoin");
				return false;
			}

			SmurfData smurfData;
			bool found = m_smurfDatabase.TryGetSmurfData(npcId, out smurfData);
			if (found) {
				return (smurfData.supressCoins == false);
			}

			LogIt.Error(this, "CanHasCoin doesn't recognize npcId " + npcId);
			return false;
		}

		/// <summary>
		/// Runs when a coin finishes its flight to the HUD and, for bag coins, when a level is
		/// about to load. Only the first coin of a bag finds its entry in CoinCountByBagId; it adds
		/// the bag's whole count, saves and removes the entry. Later coins of that bag, and coins
		/// whose id was never registered, add nothing. Every coin is still returned to the pool and
		/// plays the HUD collect animation.
		/// </summary>
		void CoinReachedHud(CoinMineCoin coin) {
			if (coin == null) {
				LogIt.Error(this, "null coin");
				return;
			}

			int bagHash;
			CoinMineCoinData coinData = coin.Data;
			bagHash = coinData.BagId;
			if (bagHash == 0) {
				LogIt.Error(this, "Unlikely that bag hash is zero.");
			}

			int bagValue;
			if (CoinCountByBagId.TryGetValue(bagHash, out bagValue)) {
				if (m_inventory == null) {
					LogIt.Error(this, "Cannot add coins. null m_inventory");
				} else {
					SmurfInventory.AddCoins(bagValue, CoinEffector.COLLECTIONTAP_BURST);
					if (SaveService == null) {
						LogIt.Error(this, "null SaveService");
					} else {
						SaveService.Save();
					}
				}

				CoinCountByBagId.Remove(bagHash);
			}

			PoolManager.PoolObject(poolable: coin);

			m_hudManager.PlayCoinCollectAnim();
		}

		/// <summary>
		/// Tap handler given to each bag coin: plays the tap sound when one is set and flies the
		/// coin to the HUD marker, calling CoinReachedHud on arrival.
		/// </summary>
		void StartCollecting(CoinMineCoin coin) {
			if (m_coinTapSFX) {
				AudioManager.instance.PlaySoundEffect(m_coinTapSFX);
			}

			coin.LerpToTarget(target: m_coinHudLocation, onFinished: CoinReachedHud);
		}

		void OpenBag(CoinBag bag) {
			StartCoroutine(CoinBagCollectionRoutine(bag: bag));
		}

		/// <summary>
		/// The coins are spawned from the bag before its save entry is cleared, and both steps run
		/// before the single yield, in the frame the coroutine starts.
		/// </summary>
		IEnumerator CoinBagCollectionRoutine(CoinBag bag) {
			if (m_coinBagTapSFX) {
				AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);
			}

			SpawnBagCoins(sourceBag: bag);
			RemoveBagFromData(bag: bag);
			yield return null;
		}

		/// <summary>
		/// Clears the bag on the first save entry whose npcId matches and saves. A missing bag flag
		/// or a mismatched coin count is logged, but the entry is still cleared.
		/// </summary>
		void RemoveBagFromData(CoinBag bag) {
			if (bag == null || string.IsNullOrEmpty(bag.NpcId)) {
				LogIt.Error(this, "npcId must be provided");
				return;
			}

			if (SaveService == null || SaveService.playerData == null || SaveService.playerData.placematPositions.npcs == null) {
				LogIt.Error(this, "Unable to get npcs in PlayerData");
				return;
			}

			// remove it from the PlayerData
			string npcId = bag.NpcId;
			for (int i = 0; i < SaveService.playerData.placematPositions.npcs.Length; i++) {
				if (npcId == SaveService.playerData.placematPositions.npcs[i].npcId) {
					if (SaveService.playerData.placematPositions.npcs[i].HasCoinBag == false) {
						LogIt.Error(this, "Trying to clear bag data but there was no bag to clear.");
					}

					if (bag.coinCount != SaveService.playerData.placematPositions.npcs[i].CoinsInBag) {
						LogIt.Error(this, "Clearing bag data but found that coinCount did not match");
					}

					SaveService.playerData.placematPositions.npcs[i].HasCoinBag = false;
					SaveService.playerData.placematPositions.npcs[i].CoinsInBag = 0;
					SaveService.Save();
					return;
				}
			}

			LogIt.Error(this, "Unable to find npcId " + npcId);
		}

		/// <summary>
		/// Places a bag under the NPC's gift anchor at three-quarter scale. It records the bag's
		/// coin count under the bag's hash code, the same key SpawnBagCoins gives that bag's coins.
		/// </summary>
		void SpawnBag(PlacematNpc npc, int coinsInBag = 10) {
			var bagObject = Instantiate(original: m_bagPrefab);
			var bag = bagObject.GetComponent<CoinBag>();
			if (bag == null) {
				Debug.LogError("bag is null");
				Destroy(bagObject);
				return;
			}

			bagObject.transform.SetParent(npc.GiftPlacement);
			bagObject.transform.localPosition = Vector3.zero;
			bagObject.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

			CoinCountByBagId[bag.GetHashCode()] = coinsInBag;
			bag.Init(onTap: OpenBag, npcId: npc.npcId, coinsInBag: coinsInBag);
		}

		/// <summary>
		/// Spawns one coin per coin in the bag, all at the bag's world position and all carrying
		/// the bag's hash code, so a single HUD arrival pays for the whole group.
		/// </summary>
		void SpawnBagCoins(CoinBag sourceBag) {
			if (sourceBag == null || sourceBag.transform == null) {
				LogIt.Error(this, "null sourceBag");
				return;
			}

			Vector3 source = sourceBag.transform.position;
			int coinCount = sourceBag.coinCount;
			if (coinCount <= 0) {
				LogIt.Error(this, "coinCount was " + coinCount);
				return;
			}

			// a grouping of coins is visually identified by a unique bag-identifier
			int bagHash = sourceBag.GetHashCode();
			for (int i = 0; i < coinCount; i++) {
				SpawnBagCoin(location: source, bagId: bagHash);
			}
		}

		/// <summary>
		/// Takes a coin from the pool and parents it to the placemat, then sets the bag's world
		/// position so the coin starts on the bag under its new parent.
		/// </summary>
		void SpawnBagCoin(Vector3 location, int bagId) {
			var coinObject = PoolManager.GetInstance(prefab: m_bagCoinPrefab);
			var coin = coinObject.GetComponent<CoinMineCoin>();
			if (coin == null) {
				Debug.LogError("coin is null");
				Destroy(coinObject);
				return;
			}

			coinObject.transform.SetParent(m_placemat);
			coinObject.transform.position = location;
			coinObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			var coinData = new CoinMineCoinData() {npc = null, type = CoinMineCoinType.SAD, BagId = bagId};
			coin.Init(onTap: StartCollecting, data: coinData);
			var tempCoin = coin as CoinMineSadCoin;
			if (tempCoin == null) {
				Debug.LogError("coin is not a CoinMineSadCoin");
				return;
			}

			var canvas = coinObject.GetComponentInChildren<Canvas>();
			if (canvas != null) {
				// Lets the coin's canvas set its own sorting order instead of inheriting its
				// parent's.
				canvas.overrideSorting = true;
			}

			// CoinMineSadCoin invokes this from its level preload event, so the bag still pays out
			// if a level load starts before a coin reaches the HUD.
			tempCoin.OnLevelChanged = CoinReachedHud;
			AnimateBagCoin(coin: tempCoin);
		}

		/// <summary>
		/// Builds a rectangle from the local positions of the four placemat edge markers and hands
		/// it to the coin's drop animation.
		/// </summary>
		void AnimateBagCoin(CoinMineSadCoin coin) {
			var bounds = new Rect {
				xMin = m_placematLeft.localPosition.x,
				xMax = m_placematRight.localPosition.x,
				yMin = m_placematDown.localPosition.y,
				yMax = m_placematUp.localPosition.y
			};
			coin.DropFromBag(bounds);
		}

		/// <summary>
		/// Public static bag count over the given entries; returns 0 for null input without
		/// logging.
		/// </summary>
		public static int GetBagCount(NpcPlacematData[] placematPositionsNpcs) {
			if (placematPositionsNpcs == null) {
				return 0;
			}

			int count = 0;
			for (int i = 0; i < placematPositionsNpcs.Length; i++) {
				if (placematPositionsNpcs[i].HasCoinBag) {
					count++;
				}
			}

			return count;
		}

		[Serializable]
		public struct SavedBag {
			public string npcId;
			public int coinCount;
		}
	}
}
