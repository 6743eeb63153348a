using System;
using System.Collections.Generic;
using System.Text;
using QuameVio;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using UnityEngine;


namespace QuameVio.Lannodex
{
	[Serializable]
	public class SmurfsPlayerData : ExampleProject.PlayerData
	{
		static string s_currencyEarnedSuffix = "_earned";
		static string s_currencySpentSuffix = "_spent";

		/// <summary>
		/// Default ledger keys are tied to the device, so earnings and spendings recorded on
		/// different devices sit under separate keys in the same dictionary.
		/// </summary>
		public static string currencyEarnedKey { get { return SystemInfo.deviceUniqueIdentifier + s_currencyEarnedSuffix; } }
		public static string currencySpentKey { get { return SystemInfo.deviceUniqueIdentifier + s_currencySpentSuffix; } }



		public const string OldNewCoinsGuid = "e474d574"; // For players who bought CB14, CB15, and CB16
		public const string NewCoinsGuid = "NewGame";
		const string ConvertedCoinsGuid = "ConvertedCoins";

		// Built-in stuff

		public override string version
		{
			get
			{
				return Application.version;
			}
		}



		// Built-in stuff we want mapped

		// NOTE: If you add new persisted variables here,
		// you'll also have to add address it in apply/read functions in CloudSaveUtil.cs,
		// as well as MigrateData() implementations.


		public string playerId; // We need separate playerId field and ID, because ID can be facebook Id.

		// We don't really use these anymore, since we switched to using the "Global" infinite gift pool.
		public DateTimeOffset unlimitedHeartsEventTimeStamp = new DateTimeOffset();
		public string currentUnlimitedHeartsEvent = null;

		public bool isTester = false;



		public Dictionary<string, int> coinTransactions = new Dictionary<string, int>();
		public Dictionary<string, int> smurfBerryTransactions = new Dictionary<string, int>();
		public int levelIndexOfLastCollectedMissionReward = -2;
		public int lastLevelCompleted = -1;

		// missionId (Mission.id) -> MissionProgress
		public Dictionary<string, MissionProgress> missionProgress = new Dictionary<string, MissionProgress>();

		// Cookie heart dispensers saved to detect recently gifted hearts: 
		// surname | Summer -> System.DateTimeOffset recievedTime
		public Dictionary<string, System.DateTimeOffset> recentHeartsRecieved = new Dictionary<string, System.DateTimeOffset>();

		public string currentMissionId;

		public int boosterInventoryUpdatedOn;

		public Inventory<BoosterType> boosterInventory = new Inventory<BoosterType>();

		public int currentLevelAttempts;

		public string facebookId;

		public bool earnedFacebookIncent;

		public List<QuestStatus> currentQuestStatusList = new List<QuestStatus>();
		public DateTimeOffset lastQuestRefreshTime = DateTimeOffset.MinValue;
		public DateTimeOffset lastQuestChangeTime = DateTimeOffset.MinValue;

		//Workout what quests a player has seen (and how many times) so they can be excluded when picking daily quests
		//This will help prevent players from seeing the same quests repeatedly (e.g when moving between devices)
		public List<QuestCountPair> encounteredQuests = new List<QuestCountPair>();

		// We've completed the Quest FTUE
		public bool hasSeenQuestFtue = false;

		//Secondchance settings
		public bool usedFreebeeSecondChance = false;
		public bool seenFTUESecondChance = false;

		// Set this to the last time the player was given their daily gift, so we can keep handing them out when
		// they play on subsequent days
		public DateTimeOffset dailyGiftLastTimeAwarded = DateTimeOffset.MinValue;

		// The streak is how many days in a row the player has collected from the daily gift
		public int dailyGiftStreak = 0;

		// Which FTUEs we've seen
		public List<string> completedFtues = new List<string>();
		// How many boosters we've used
		public int totalBoostersUsed = 0;

		public int rvViewsToday = 0;
		public DateTimeOffset rvLastViewTime = new DateTimeOffset();

		public int rvViewsTodayDoubleBerries = 0;
		public DateTime rvLastViewTimeDoubleBerries = new DateTime();

		public int rvCollectionViews = 0;
		public DateTimeOffset rvLastViewTimeCollection = new DateTimeOffset();

		// Hide ads until this time has passed when we receive a "do not sell my data" message
		// If Ticks is 0 then don't hide ads.
		public DateTime interstitialGracePeriodEndDate = DateTime.MinValue;

		public int interstitialViewsToday = 0;
		public int interstitialPlaysSinceView = 0;
		public DateTimeOffset interstitialLastViewTime = new DateTimeOffset();

		public bool UnlockedInfinityMode = false;
		public int highestInfinityLevelCompleted = 0;
		public string currentInfinityLevelInfo = string.Empty;
		/// <summary>
		/// All three difficulties are pre-seeded with empty lists, so lookups by difficulty find a
		/// key.
		/// </summary>
		public Dictionary<InfinityLevelDifficulty, List<int>> infinityLevelsPlayed = new Dictionary<InfinityLevelDifficulty, List<int>>(){{InfinityLevelDifficulty.Easy, new List<int>()}, {InfinityLevelDifficulty.Medium, new List<int>()}, {InfinityLevelDifficulty.Hard, new List<int>()}};
		public string activeChallengeId = string.Empty;
		public int challengeProgress = 0;
		public bool challengeRewardCollected = false;
		public bool allLevelsCompletedPopupShown = false;
		public int challengeCrownsAcquired = 0;


		//Seasonal Event
		public List<string> seasonalEventsPlayed = new List<string>();
		public string activeSeasonalEventId = null;
		public int activeSeasonalEventCohort = 0;
		public string activeSeasonalEventCohortName = null;
		public int activeSeasonalEventProgress = 0;
		public int activeSeasonalEventSeenProgress = 0;
		public bool activeSeasonalEventPlayerHasSeen = false;
		public bool activeSeasonalEventPaidToWin = false;
		public DateTime activeSeasonalEventPlayerStartTime = new DateTime();
		public int activeMinimapEventProgress = 0;
	
		// FTUE
		public bool shopFTUEPopupShown = false;
		public bool coinShopFTUEPopupShown = false;
		public bool activeMinimapEventFTUEPopupShown = false;
		public bool activeMinimapEventTimeOutPopupShown = false;

		//Reward
		public DateTimeOffset activeMinimapEventStartTime = new DateTimeOffset();
		public DateTimeOffset activeMinimapLastLevelOutcomeDate = new DateTimeOffset();
		public bool activeMinimapEventIntroAnimShown = false;
		public bool activeMinimapEventRewardsGiven = false;


		//sales
		public string NewLocationIdForSale;
		public long NewLocationSaleEndTime = 0;
	
		public bool discontinuedBoostersCreditGiven = false;

		//interstitial ads
		public int adSmurfberryReward = 0;
		public int adCoinReward = 0;
		public bool hasOptedInForTargetedAds;

		public string currentStreakEventId = null;
		public int currentStreakProgress = 0;
		public int userViewedStreakProgress = 0;

		[Obsolete]
		public string currentPinnedQuestId = null;
		[Obsolete]
		public bool hasSeenNewPinnedQuest = false;

		[Obsolete]
		public float userViewedPinnedQuestProgress = 0.0f;

		public int highScore = 0;
		public bool smurfberryFTUEShown = false;
		public bool smurfberryDecorationsFTUEShown = false;
		public bool smurfberryCoinConverted = false;
		public bool smurfRequestFTUEShown = false;

		public bool placementStorageFTUEShown = false;
		public bool rewardedAdsFTUEShown = false;
		public bool carouselFTUEShown = false;
		public bool hardDifficultyFTUEShown = false;

		public int pendingOfferwallRewards = 0;

		[Obsolete]
		public string missionNpcNotYetAwarded = null;

		[Obsolete]
		public bool smurfLilyUnlocked = false;
		[Obsolete]
		public bool smurfetteFtueLevelPlayed = false;

		public DateTimeOffset timeOfInstall = DateTimeOffset.Now;

		// Collection
		public List<string> smurfsSeenInventory = new List<string>();

		public List<string> decorationsSeenInventory = new List<string>();

		public List<string> locationsSeenInventory = new List<string>() { "villageLocation" };
		public List<string> locationsSeenFirstTimeInventory = new List<string>() { "villageLocation" };

		public string activeMinimapEventId = string.Empty;
		public string activeMinimapEventLastLevelOutcome = string.Empty;
		public List<string> minimapEventsPlayed = new List<string>();
		
		public string CurrentCollectionLocationId = "villageLocation";
		public List<string> UnlockedCollectionLocations = new List<string>();
		// Characters on the placemat, as the collection's counter last counted them.
		public int unlockedNpcCount;
		
		[Obsolete]
		public List<string> pinnedQuestsPlayed = new List<string>();
		public DateTimeOffset smurfBerriesLastCollectedTime = DateTimeOffset.MinValue;
		public DateTimeOffset smurfLastRequestTime = DateTimeOffset.MinValue;
		public Dictionary<int, LevelScore> levelScores = new Dictionary<int, LevelScore>();
		public Dictionary<string, SmurfDecorRequest> smurfDecorRequests = new Dictionary<string, SmurfDecorRequest>();
		public List<string> RewardedDecorationLocations = new List<string>();

		// Player's Log from Dr. Hefty. Use their activity in Infinity Mode to determine voice line to use.
		public string heftysChallengeLog = string.Empty;
		
		public PlacematPlayerData placematPositions;

		public List<IapPurchaseInfo> iapPurchaseHistory = new List<IapPurchaseInfo>();

		public List<string> unlockedNPCs = new List<string>();
		public List<string> swrveIds = new List<string>();

		public string playerLanguage = string.Empty;

		public int GetTotalBoosters()
		{
			int boosters = 0;

			boosters += boosterInventory.GetQuantity(BoosterType.MoreBubbles);
			boosters += boosterInventory.GetQuantity(BoosterType.QueueExtend);
			boosters += boosterInventory.GetQuantity(BoosterType.RainbowBubble);
			boosters += boosterInventory.GetQuantity(BoosterType.SuperFill);
			boosters += boosterInventory.GetQuantity(BoosterType.VerticalZap);
			boosters += boosterInventory.GetQuantity(BoosterType.HorizontalZap);
			boosters += boosterInventory.GetQuantity(BoosterType.ColorClear);

			return boosters;
		}

		public string Dump()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append( Dump( "playerId", playerId ) );
			sb.Append( Dump( "facebookId", facebookId ) );

			sb.Append( Dump( "highestLevelCompletedIndex", highestLevelCompletedIndex ) );

			string coinTransactionsDump = string.Empty;

			if (coinTransactions == null)
			{
				coinTransactionsDump = "null";
			}
			else
			{
				foreach (KeyValuePair<string, int> kvp in coinTransactions)
				{
					coinTransactionsDump += "(" + kvp.Key + ", " + kvp.Value + "), ";
				}
			}
		
			sb.Append( Dump( "coinTransactions", coinTransactionsDump ) );
			sb.Append( Dump( "hearts", hearts ) );
			sb.Append( Dump( "heartReplenishStartTime", heartReplenishStartTime ) );

			// Dereferences placematPositions, so that field must be set before Dump is called.
			if( placematPositions.npcs != null ) {
				sb.Append( Dump( "Placemat positions count:", placematPositions.npcs.Length.ToString() ) );
			}

			return sb.ToString();
		}

		private string Dump( string name, object value )
		{
			return string.Format( "{0}: {1}\n", name, value );
		}

		/// <summary>
		/// Returns 0 when the streak starts or restarts, the next streak day when the last award
		/// was yesterday, and null when today's gift has already been collected.
		/// </summary>
		public int? GetDailyGiftDay()
		{
			// First time collecting
			if( dailyGiftLastTimeAwarded.Ticks == 0 )
			{
				return 0;
			}

			DateTime lastTime = dailyGiftLastTimeAwarded.LocalDateTime;
			DateTime currentTime = DateTimeOffset.Now.LocalDateTime;

			// Already collected, not eligible
			if( lastTime.Date >= currentTime.Date )
			{
				return null;
			}
			else
			{
				DateTime yesterday = currentTime - new TimeSpan(24, 00, 00);

				// Did they already collect yesterday's?
				if( dailyGiftLastTimeAwarded.Date == yesterday.Date )
				{
					// They'll be getting yesterday's + 1;
					return (dailyGiftStreak + 1);
				}
				else
				{
					// Streak broken, start back at 0
					return 0;
				}
			}
		}

		/// <summary>
		/// This is the raw sum of every ledger entry and can be negative. GetCoins clamps it at
		/// zero for display and spending.
		/// </summary>
		public int GetUnadjustedCoins()
		{
			int unadjustedCoins = 0;
			foreach(KeyValuePair<string, int> transaction in coinTransactions)
			{
				unadjustedCoins += transaction.Value;
			}
			return unadjustedCoins;
		}

		public int GetCoins()
		{
			return Mathf.Max( 0, GetUnadjustedCoins() );
		}

		public void AddCoins( int value, string transactionId = null )
		{
			// A zero amount returns early, so it never creates an empty ledger entry.
			if( value == 0 )
			{
				return;
			}

			// Don't allow # of coins below 0
			int total = GetUnadjustedCoins();
			// A negative ledger is first lifted to exactly zero, and only then is the gain
			// applied. For example, a total of -30 plus 50 adds a +30 pardon entry, leaving a
			// balance of 50.
			if( total < 0 && value > 0 )
			{
				// Fix it
				string index = DateTimeOffset.UtcNow.UtcTicks + "-NEGATIVECOINSPARDON";
				// The key is built from the current tick count, and Dictionary.Add throws if that
				// key already exists.
				coinTransactions.Add( index, -total );
			}

			if( string.IsNullOrEmpty( transactionId ) )
			{
				if( value > 0 )
				{
					transactionId = SmurfsPlayerData.currencyEarnedKey;
				}
				else
				{
					transactionId = SmurfsPlayerData.currencySpentKey;
				}
			}

			if( !coinTransactions.ContainsKey( transactionId ) )
			{
				coinTransactions.Add( transactionId, 0 );
			}

			// Apply the adjustment
			coinTransactions[ transactionId ] = coinTransactions[ transactionId ] + value;
		}

		public int GetUnadjustedSmurfBerries()
		{
			int smurfBerries = 0;
			foreach(KeyValuePair<string, int> transaction in smurfBerryTransactions)
			{
				smurfBerries += transaction.Value;
			}
			return smurfBerries;
		}

		public void AddSmurfBerries( int value, string transactionId = null )
		{
			if( value == 0 )
			{
				return;
			}

			// Don't allow # of berries below 0
			int total = GetUnadjustedSmurfBerries();
			// A negative berry total is first lifted to exactly zero, and only then is the gain
			// applied. Spending never triggers the pardon.
			if( total < 0 && value > 0 )
			{
				// Fix it
				string index = DateTimeOffset.UtcNow.UtcTicks + "-NEGATIVESMURFBERRIESPARDON";
				// The key is built from the current tick count, and Dictionary.Add throws if that
				// key already exists.
				smurfBerryTransactions.Add( index, -total );
			}

			if( string.IsNullOrEmpty( transactionId ) )
			{
				if( value > 0 )
				{
					transactionId = SmurfsPlayerData.currencyEarnedKey;
				}
				else
				{
					transactionId = SmurfsPlayerData.currencySpentKey;
				}
			}

			if( !smurfBerryTransactions.ContainsKey( transactionId ) )
			{
				smurfBerryTransactions.Add( transactionId, 0 );
			}

			// Apply the adjustment
			smurfBerryTransactions[ transactionId ] = smurfBerryTransactions[ transactionId ] + value;
		}

		public int GetSmurfBerries()
		{
			return Mathf.Max( 0, GetUnadjustedSmurfBerries() );
		}

		public void AddEncounteredQuest( string questId )
		{
			if( encounteredQuests == null ) {
				encounteredQuests = new List<QuestCountPair>();
			}

			foreach( QuestCountPair p in encounteredQuests ) {
				if( p.id == questId ) {
					p.count++;
					return;
				}
			}

			QuestCountPair newPair = new QuestCountPair();
			newPair.id = questId;
			newPair.count = 1;

			encounteredQuests.Add( newPair );
		}

		/// <summary>
		/// Tiered conversion rate. 8,000 coins give 8,000 berries. 50,000 give 10,000 + 25,000 =
		/// 35,000. 400,000 give 60,000 + 40,000 = 100,000. Anything above 400,000 returns a flat
		/// 100,000.
		/// </summary>
		private int ConvertCoinsToBerries(int coinValue){
			if(coinValue<=10000) return coinValue;
			if(coinValue<=100000) return (10000+Mathf.CeilToInt(coinValue*0.5f));
			if(coinValue<=400000) return (60000+Mathf.CeilToInt(coinValue*0.1f));
			return 100000;
		}

		/// <summary>
		/// Keeps every saved location and adds any that the reached level now unlocks, so the list
		/// only ever grows. Its order follows the HashSet, not the previous list.
		/// </summary>
		public void CorrectUnlockedLocations( CollectionLocationDatabase locationDatabase )
		{
			HashSet<string> allUnlockedLocations = locationDatabase.GetUnlockedLocations( highestLevelCompletedIndex );

			if( UnlockedCollectionLocations == null )
			{
				UnlockedCollectionLocations = new List<string>(allUnlockedLocations);
			}
			else
			{
				foreach( var location in UnlockedCollectionLocations )
				{
					if( !allUnlockedLocations.Contains( location ) ) {
						allUnlockedLocations.Add( location );
					}
				}
				UnlockedCollectionLocations = new List<string>(allUnlockedLocations);
			}
		}

		/// <summary>
		/// Fills the list only when it is null. It copies UnlockedCollectionLocations, so
		/// CorrectUnlockedLocations should run first.
		/// </summary>
		public void CorrectRewardedDecorationLocation()
		{
			// Conversion. For the players who has reached locaiton 3 prior to this update
			if ( RewardedDecorationLocations == null )
			{
				RewardedDecorationLocations = new List<string>( UnlockedCollectionLocations );
			} 
		}

		public void ConvertCoinsToSmurfberries()
		{
			if (smurfberryCoinConverted)
				return;

			if (coinTransactions != null && coinTransactions.Count > 0)
			{
				var totalCoins = GetCoins();
				var totalSmurfberries = ConvertCoinsToBerries(totalCoins);
				AddSmurfBerries(totalSmurfberries, ConvertedCoinsGuid);
				// Runs only once per player. The flag is set even when there are no coin
				// transactions, so a player who starts with an empty ledger never gets a
				// conversion later.
				Sony.Analytics.Smurfberries_Event(
					BerryEffector.ONETIMECHANGE, 
					GetSmurfBerries(),
					string.Empty);
			}
			smurfberryCoinConverted = true;
		}

		/// <summary>
		/// Returns true only when the score is new for the level or beats the stored one. An equal
		/// or lower score returns false and changes nothing.
		/// </summary>
		public bool AddLevelScore(int levelId, int score)
		{
			if(levelScores == null)
				levelScores = new Dictionary<int, LevelScore>();
			if(levelScores.ContainsKey(levelId))
			{
				var scoreData = levelScores[levelId];
				if(scoreData.score < score)
				{
					// LevelScore is a class, so updating the fetched instance updates the
					// dictionary entry in place.
					scoreData.score = score;
					return true;
				}
			}
			else
			{
				levelScores.Add(levelId, new LevelScore{
					score = score
				});
				return true;
			}
			return false;
		}

		/// <summary>
		/// Smurfs are added at most once. Decorations get a fresh placemat id every time, so
		/// duplicates are allowed. This expects placematPositions.npcs to be non-null.
		/// </summary>
		public void AddNpcToInventory( string npcId, SmurfDatabase npcDatabase, bool wasPurchased )
		{
			BasePlaceableData basePlaceableData;
			if( !npcDatabase.TryGetBasePlaceableData( npcId, out basePlaceableData ) ) {
				return;
			}

			bool isSmurf = npcDatabase.GetNpcType( npcId ) == NpcType.SMURF;

			string placematNpcId = npcId;
			if( isSmurf ) {
				// If smurf, check if it already exists in the inventory, do nothing if it is.
				foreach( NpcPlacematData existing in placematPositions.npcs ) {
					if( existing.npcId == npcId ) {
						return;
					}
				}
			}
			else
			{
				// If not a smurf, it's a decoration. Generate a decoration placematnpcId
				placematNpcId = npcId + System.Guid.NewGuid().ToString().Substring(0,10);
			}

			if( !unlockedNPCs.Contains( npcId ) ) {
				unlockedNPCs.Add( npcId );
				Sony.Analytics.UpdatePlayerInventory();
			}

			// The array grows by one element on every add, with the new item placed last.
			NpcPlacematData[] new_npcs = new NpcPlacematData[ placematPositions.npcs.Length + 1 ];
			placematPositions.npcs.CopyTo( new_npcs, 0 );

			new_npcs[ new_npcs.Length - 1 ] = new NpcPlacematData( placematNpcId, npcId, "INVENTORY", new int2(), wasPurchased );
			placematPositions.npcs = new_npcs;
		}
	}
	
	public class IapPurchaseInfo {
		public DateTime date;
		public string sku;
		public float price;
		public int rewardAmount;

		public IapPurchaseInfo( DateTime date, string sku, float price, int rewardAmount) {
			this.date = date;
			this.sku = sku;
			this.price = price;
			this.rewardAmount = rewardAmount;
		}
			
	}

	public class QuestStatus
	{
		public string id;
		public int progress;
		public bool seen = false;
	}

	public class QuestCountPair
	{
		public string id;
		public int count;
	}

	public class LevelScore
	{
		public int score = 0;
	}

	public class SmurfDecorRequest
	{
		public string requestorLocationId;
		public string requestedDecorId;
		public bool isFulfilled;
	}
}
