/*
 * Static reward logic for chests and boosters. For a chest, it filters the current database
 * version's rewards to the chest's pool and the allowed level, then makes a weighted raffle pick.
 * Hefty chests instead get random boosters plus hours of unlimited hearts, and a hardcoded default
 * covers an empty pool. It also reports min/max ranges for display and applies a reward's boosters
 * to coins, the saved booster inventory, hearts and unlocked NPCs. The static rewardDatabase and
 * heartService must be assigned before use. Callers first get a rolled reward, then pass it to
 * UpdateRewardDataInInventory.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;

public static class RewardSystem
{
	/// <summary>
	/// These are compared with RewardData.pool during filtering. GetPoolForChestType maps Wood
	/// through Rainbow to 0–4 and every other chest type, the hefty ones included, to -1.
	/// </summary>
	public const int woodChestPoolNumber = 0;
	public const int silverChestPoolNumber = 1;
	public const int goldChestPoolNumber = 2;
	public const int jeweledChestPoolNumber = 3;
	public const int rainbowChestPoolNumber = 4;
	public const int hefty1ChestPoolNumber = 5;
	public const int hefty2ChestPoolNumber = 6;
	public const int hefty3ChestPoolNumber = 7;

	/// <summary>
	/// Assigned from outside this class. Chest lookups read rewardDatabase.currentVersionData and
	/// UpdateInventory grants hearts through heartService, so both must be set before those calls.
	/// </summary>
	public static RewardDatabase rewardDatabase;
	public static HeartService heartService;

	private static SmurfsSaveService saveService { get { return SmurfsSaveService.Instance; } }
	/// <summary>
	/// A scratch list shared by GetWeightedRandomRewardFromPool and GetPossibleRewardsForChestType.
	/// Each clears and refills it, so its contents only mean something within a single call.
	/// </summary>
	private static readonly List<RewardData> options = new List<RewardData>();


	// return null if no valid PoolList is found based on the parameters
	private static RewardData GetWeightedRandomRewardFromPool(int highestLevel, int pool)
	{
		options.Clear();
		options.AddRange(rewardDatabase.currentVersionData.rewards);
		// The level limit is highestLevel + 1, so 9 keeps rewards requiring up to level 10.
		// int.MaxValue passes through unchanged so the addition cannot wrap negative, and the
		// filter then keeps every level.
		GetRefinedRewards(highestLevel == int.MaxValue ? highestLevel : highestLevel + 1, pool);

		// Weights are set before the empty check. The null returned for an empty list lets
		// GetRewardForChestType fall back to the hardcoded default.
		Raffle<RewardData> raffle = new Raffle<RewardData>();
		for(int i = 0; i < options.Count; i++)
		{
			raffle.SetWeight(options[i], options[i].weight);
		}

		if(options.Count == 0)
		{
			return null;
		}

		// A single remaining option is returned directly, without a raffle draw.
		RewardData won = options[0];
		if(options.Count > 1)
		{
			won = raffle.PickWinner();
		}

		if(won == null)
		{
			return null;
		}
		else
		{
			// Roll is applied to a new RewardData built from the winner, not to the object held in
			// the database list.
			won = new RewardData(won);
			won.Roll();
			return won;
		}
	}

	// used by daily gift because the chest type awarded is a fixed value, and
	// the reward structure is more complicated than a straightforward RewardType
	public static ChestType GetBoxTypeForDay(int streakDay)
	{
		// Maps any streak day onto a 1–7 cycle. Day 8 becomes 7, then 0, then 1 (Wood); day 14
		// becomes 13, 6, 7 (Gold). Day 0 or a negative day ends at 0 or below and falls to the
		// default branch.
		streakDay--;
		streakDay = streakDay % 7;
		streakDay++;

		// Days 1–4 of each cycle give Wood, 5–6 Silver and 7 Gold. The default branch logs and
		// returns ChestType.None.
		switch(streakDay)
		{
		case 1:
		case 2:
		case 3:
		case 4:
			return ChestType.Wood;
		case 5:
		case 6:
			return ChestType.Silver;
		case 7:
			return ChestType.Gold;
		default:
			LogIt.Error("DailyGiveCalculator", "GetBoxTypeForDay(" + streakDay + ") got a bad streak");
			return ChestType.None;
		}
	}


	public static RewardData GetRewardForChestType(int highestLevel, ChestType chestType)
	{
		RewardData reward = null;
		// Hefty chests ignore highestLevel and the database. The two arguments are the random
		// booster count and the hours of unlimited hearts, and they match the fixed values
		// reported by GetPossibleRewardsForChestType.
		if(chestType == ChestType.Hefty3)
		{
			reward = GetRewardForHeftyChest(5, 6);
		}
		else if(chestType == ChestType.Hefty2)
		{
			reward = GetRewardForHeftyChest(6, 12);
		}
		else if(chestType == ChestType.Hefty1)
		{
			reward = GetRewardForHeftyChest(7, 24);
		}
		else
		{
			// All other chest types
			int pool = GetPoolForChestType(chestType);
			// Wood through Rainbow get a weighted pick from their database pool. A null result is
			// replaced by that chest type's hardcoded default.
			reward = GetWeightedRandomRewardFromPool(highestLevel, pool);
			if(reward == null)
			{
				reward = GetDefaultRewardForChestType(chestType);
			}
		}

		// Every branch ends here, so the caller receives a new, rolled RewardData rather than the
		// object built above.
		reward = new RewardData(reward);
		reward.Roll();
		return reward;
	}


	/// <summary>
	/// The seven boosters a hefty chest draws from. UnlimitedHearts is not in this list because it
	/// is added separately with its hour count.
	/// </summary>
	private static BoosterType[] m_boosterTypePool = new BoosterType[]
	{
		BoosterType.StarShower,
		BoosterType.SuperFill,
		BoosterType.MoreBubbles,
		BoosterType.RainbowBubble,
		BoosterType.HorizontalZap,
		BoosterType.VerticalZap,
		BoosterType.ColorClear
	};
	

	// HEFTY REWARDS!!!!!
	private static RewardData GetRewardForHeftyChest(int randomBoosterCount, int unlimitedHeartsHours)
	{
		// The table is static scratch, so it is cleared first. Leftover entries would inflate
		// counts, and the later Add of UnlimitedHearts would throw on a duplicate key.
		s_heftyRewardsTable.Clear();

		// add boosters to returned dictionary
		for (int a = 0; a < randomBoosterCount; a++)
		{
			// Draws uniformly with replacement, since the int overload of Random.Range excludes
			// the upper bound. Repeats add to one entry: the draws StarShower, SuperFill,
			// StarShower, ColorClear, StarShower give StarShower 3, SuperFill 1, ColorClear 1.
			int index = UnityEngine.Random.Range(0, m_boosterTypePool.Length);
			BoosterType boosterTypeRng = m_boosterTypePool[index];

			if (s_heftyRewardsTable.ContainsKey(boosterTypeRng))
				s_heftyRewardsTable[boosterTypeRng] += 1;
			else
				s_heftyRewardsTable.Add(boosterTypeRng, 1);
		}

		// The value stored here is hours; UpdateInventory turns an UnlimitedHearts quantity into a
		// TimeSpan of that many hours.
		s_heftyRewardsTable.Add(BoosterType.UnlimitedHearts, unlimitedHeartsHours);

		RewardData data = new RewardData();
		// Each distinct type gets one BoosterTouple. For the counts 5–7 used here, the list holds
		// 2 to count + 1 entries, and the random quantities always sum to randomBoosterCount.
		data.boosters = new List<BoosterTouple>(s_heftyRewardsTable.Count);
		foreach (KeyValuePair<BoosterType, int> item in s_heftyRewardsTable)
		{
			BoosterType booster = item.Key;
			int value = item.Value;
			BoosterTouple boosterTouple = new BoosterTouple(booster, value, null);
			data.boosters.Add(boosterTouple);
		}

		return data;
	}

	/// <summary>
	/// Shared by every call. A capacity of 10 covers the seven pool boosters plus UnlimitedHearts.
	/// </summary>
	private static readonly Dictionary<BoosterType, int> s_heftyRewardsTable = new Dictionary<BoosterType, int>(10);

	private static RewardData GetDefaultRewardForChestType(ChestType chestType)
	{
		// due to player data messiness and still short development time
		// for proper tot version, GetWeightedRandomRewardFromPool might
		// return null if we did not find any valid items in the pool.
		// Rather than shutting down all the post-game flow and the special
		// day 7 due to an error, we will just throw in this reward hardcode.
		RewardData reward = new RewardData();
		// Coin ranges grow with the chest: Wood 25–50, Silver 51–100, Gold 101–200. Jeweled gives
		// 3 StarShower and 1 hour of unlimited hearts, Rainbow a fixed 100 coins, and any other
		// type a single coin.
		if(chestType == ChestType.Wood)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = true;
			booster.minQuantity = 25;
			booster.maxQuantity = 50;
			reward.boosters.Add(booster);
		}
		else if(chestType == ChestType.Silver)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = true;
			booster.minQuantity = 51;
			booster.maxQuantity = 100;
			reward.boosters.Add(booster);
		}
		else if(chestType == ChestType.Gold)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = true;
			booster.minQuantity = 101;
			booster.maxQuantity = 200;
			reward.boosters.Add(booster);
		}
		else if(chestType == ChestType.Jeweled)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.StarShower;
			booster.quantity = 3;
			reward.boosters.Add(booster);

			booster = new BoosterTouple();
			booster.booster = BoosterType.UnlimitedHearts;
			booster.quantity = 1;
			reward.boosters.Add(booster);
		}
		else if(chestType == ChestType.Rainbow)
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.isQuantityRandom = false;
			booster.quantity = 100;
			reward.boosters.Add(booster);
		}
		else
		{
			BoosterTouple booster = new BoosterTouple();
			booster.booster = BoosterType.CoinsSingle;
			booster.quantity = 1;
			reward.boosters.Add(booster);
		}

		// Rolled before returning; GetRewardForChestType copies this result and rolls it once
		// more.
		reward.Roll();
		return reward;
	}


	private static int GetPoolForChestType(ChestType chestType)
	{
		// Hefty types and None return -1, and RemoveRewardsOutsidePool then keeps only rewards
		// whose pool field is -1.
		switch(chestType)
		{
		case ChestType.Wood:
			return woodChestPoolNumber;
		case ChestType.Silver:
			return silverChestPoolNumber;
		case ChestType.Gold:
			return goldChestPoolNumber;
		case ChestType.Jeweled:
			return jeweledChestPoolNumber;
		case ChestType.Rainbow:
			return rainbowChestPoolNumber;
		default:
			return -1;
		}
	}


	public static PossibleRewards GetPossibleRewardsForChestType(ChestType chestType)
	{
		PossibleRewards possibleRewards = new PossibleRewards();

		// These are the same fixed pairs GetRewardForChestType passes to GetRewardForHeftyChest
		// (5/6, 6/12, 7/24). Min equals max because only the choice of boosters is random, not
		// their total or the hours.
		if (chestType == ChestType.Hefty3)
		{
			possibleRewards.minCoins = 0;
			possibleRewards.maxCoins = 0;
			possibleRewards.minAnyBooster = 5;
			possibleRewards.maxAnyBooster = 5;
			possibleRewards.minUnlimitedHearts = 6;
			possibleRewards.maxUnlimitedHearts = 6;
			possibleRewards.hasNpc = false;
		}
		else if (chestType == ChestType.Hefty2)
		{
			possibleRewards.minCoins = 0;
			possibleRewards.maxCoins = 0;
			possibleRewards.minAnyBooster = 6;
			possibleRewards.maxAnyBooster = 6;
			possibleRewards.minUnlimitedHearts = 12;
			possibleRewards.maxUnlimitedHearts = 12;
			possibleRewards.hasNpc = false;
		}
		else if (chestType == ChestType.Hefty1)
		{
			possibleRewards.minCoins = 0;
			possibleRewards.maxCoins = 0;
			possibleRewards.minAnyBooster = 7;
			possibleRewards.maxAnyBooster = 7;
			possibleRewards.minUnlimitedHearts = 24;
			possibleRewards.maxUnlimitedHearts = 24;
			possibleRewards.hasNpc = false;
		}
		else
		{
			// All other chest types
			bool coinsExist = false;
			// The sentinels start at opposite extremes so the first value found replaces them. An
			// Exist flag left false later turns that range into 0–0.
			int minCoins = int.MaxValue;
			int maxCoins = int.MinValue;

			bool anyBoosterExist = false;
			int minAnyBooster = int.MaxValue;
			int maxAnyBooster = int.MinValue;

			bool unlimitedHeartExist = false;
			int minUnlimitedHearts = int.MaxValue;
			int maxUnlimitedHearts = int.MinValue;

			// No level filter is applied here, so the ranges cover every reward in the pool
			// whatever the player's level.
			options.Clear();
			options.AddRange(rewardDatabase.currentVersionData.rewards);

			// remove the other chests from the options
			int pool = GetPoolForChestType(chestType);
			RemoveRewardsOutsidePool(pool);

			if(options.Count <= 0)
			{
				// An empty pool uses the hardcoded default, so a range is still reported; the
				// database itself is not changed.
				options.Add(GetDefaultRewardForChestType(chestType));
			}

			// scan options last time to look for sum values.
			foreach(RewardData reward in options)
			{
				// Coins and unlimited hearts are ranged per entry across all rewards. Other
				// boosters are first summed within each reward, then ranged across rewards. A
				// reward with StarShower 1 and SuperFill 2 sums to 3, one with MoreBubbles 1–4
				// gives 1–4, so the result is 1 to 4.
				int sumAnyBoosterMin = 0;
				int sumAnyBoosterMax = 0;

				foreach(BoosterTouple touple in reward.boosters)
				{
					BoosterType boosterType = touple.booster;
					if(boosterType == BoosterType.CoinsSingle)
					{
						coinsExist = true;
						if(touple.isQuantityRandom)
						{
							minCoins = Mathf.Min(minCoins, touple.minQuantity);
							maxCoins = Mathf.Max(maxCoins, touple.maxQuantity);
						}
						else
						{
							minCoins = Mathf.Min(minCoins, touple.quantity);
							maxCoins = Mathf.Max(maxCoins, touple.quantity);
						}
					}
					else if(boosterType == BoosterType.UnlimitedHearts)
					{
						unlimitedHeartExist = true;
						if(touple.isQuantityRandom)
						{
							minUnlimitedHearts = Mathf.Min(minUnlimitedHearts, touple.minQuantity);
							maxUnlimitedHearts = Mathf.Max(maxUnlimitedHearts, touple.maxQuantity);
						}
						else
						{
							minUnlimitedHearts = Mathf.Min(minUnlimitedHearts, touple.quantity);
							maxUnlimitedHearts = Mathf.Max(maxUnlimitedHearts, touple.quantity);
						}
					}
					else if (boosterType == BoosterType.NPCUnlock)
					{
						// NPCUnlock is the only really reward we ignore
					}
					else
					{
						anyBoosterExist = true;
						if(touple.isQuantityRandom)
						{
							sumAnyBoosterMin += touple.minQuantity;
							sumAnyBoosterMax += touple.maxQuantity;
						}
						else
						{
							sumAnyBoosterMin += touple.quantity;
							sumAnyBoosterMax += touple.quantity;
						}
					}
				}

				// A reward with no counted boosters contributes a sum of 0, which pulls
				// minAnyBooster down to 0 whenever another reward sets anyBoosterExist.
				minAnyBooster = Mathf.Min(minAnyBooster, sumAnyBoosterMin);
				maxAnyBooster = Mathf.Max(maxAnyBooster, sumAnyBoosterMax);
			}

			possibleRewards.minCoins		= coinsExist		? minCoins			: 0;
			possibleRewards.maxCoins		= coinsExist		? maxCoins			: 0;
			possibleRewards.minAnyBooster	= anyBoosterExist	? minAnyBooster		: 0;
			possibleRewards.maxAnyBooster	= anyBoosterExist	? maxAnyBooster		: 0;
			possibleRewards.minUnlimitedHearts = unlimitedHeartExist ? minUnlimitedHearts : 0;
			possibleRewards.maxUnlimitedHearts = unlimitedHeartExist ? maxUnlimitedHearts : 0;
			// hasNpc depends on the chest type alone, not on any NPCUnlock entries in the pool.
			possibleRewards.hasNpc = chestType == ChestType.Rainbow;
		}
		
		return possibleRewards;
	}


	public static void UpdateRewardDataInInventory(RewardData data, RewardSequenceType rewardSequenceType)
	{
		// Applies each booster in list order through GetRolledQuantity. Every RewardData this
		// class returns has been rolled before being handed out.
		for(int i = 0; i < data.boosters.Count; i++)
		{
			BoosterTouple booster = data.boosters[i];
			UpdateInventory(booster, rewardSequenceType);
		}
	}
	
	
	public static void UpdateInventory(BoosterTouple reward, RewardSequenceType type)
	{
		if(reward == null)
		{
			// A null entry is logged and skipped, and the remaining boosters are still applied.
			LogIt.Error("RewardSystemService", "null reward");
			return;
		}

		switch(reward.booster)
		{
		case BoosterType.CoinsSingle:
			// Coins go to MivilinInventory tagged with an effector chosen by the sequence type.
			// Any unlisted type is tagged OTHER.
			if(type == RewardSequenceType.HEFTYSCHALLENGE)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.HEFTYCHALLENGE);
			}
			else if(type == RewardSequenceType.SEASONAL)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.GIFTSEASONAL);
			}
			else if (type == RewardSequenceType.DAILY_GIFT)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.DAILYGIFT);
			}
			else if(type == RewardSequenceType.PAPAQUEST)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.NORMALPAPAQUESTV2REWARD);
			}
			else if(type == RewardSequenceType.PINNEDQUEST)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.PINNEDPAPAQUESTV2REWARD);
			}
			else if(type == RewardSequenceType.IAP)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.BUYCOINS);
			}
			else if(type == RewardSequenceType.VIDEO_AD)
			{
				MivilinInventory.AddCoins(reward.GetRolledQuantity(), CoinEffector.VIDEO_AD);
			}
			else
			{
				// This block gets hit for database initialization AFTER the level is completed and
				// todays quest coins could be generated
				MivilinInventory.AddCoins(reward.GetRolledQuantity(),CoinEffector.OTHER);
			}
			return;

		case BoosterType.MoreBubbles:
			// Boosters are added to the saved boosterInventory with the rolled count. This method
			// never calls Save itself.
			saveService.playerData.boosterInventory.Add(BoosterType.MoreBubbles, reward.GetRolledQuantity());
			break;

		case BoosterType.RainbowBubble:
			saveService.playerData.boosterInventory.Add(BoosterType.RainbowBubble, reward.GetRolledQuantity());
			break;

		case BoosterType.SuperFill:
			saveService.playerData.boosterInventory.Add(BoosterType.SuperFill, reward.GetRolledQuantity());
			break;

		case BoosterType.UnlimitedHearts:
			// The rolled quantity is read as hours, so 24 grants 24 hours of unlimited hearts.
			heartService.GrantUnlimitedHeartsBooster(new System.TimeSpan(reward.GetRolledQuantity(), 0, 0));
			break;

		case BoosterType.ExtraHearts:
			heartService.AddExtraHeart(reward.GetRolledQuantity());
			break;

		case BoosterType.NPCUnlock:
			// An NPC id that is already present is not added again, so a repeated unlock leaves a
			// single entry.
			if(!saveService.playerData.unlockedNPCs.Contains(reward.NPCID))
			{
				saveService.playerData.unlockedNPCs.Add(reward.NPCID);
			}
			break;

		case BoosterType.None:
			LogIt.Error("RewardSystemService", "Unexpected BoosterType.None");
			break;
		case BoosterType.HorizontalZap:
			saveService.playerData.boosterInventory.Add(BoosterType.HorizontalZap, reward.GetRolledQuantity());
			break;
		case BoosterType.VerticalZap:
			saveService.playerData.boosterInventory.Add(BoosterType.VerticalZap, reward.GetRolledQuantity());
			break;
		case BoosterType.ColorClear:
			saveService.playerData.boosterInventory.Add(BoosterType.ColorClear, reward.GetRolledQuantity());
			break;
		case BoosterType.StarShower:
			saveService.playerData.boosterInventory.Add(BoosterType.StarShower, reward.GetRolledQuantity());
			break;
		// SuperFillInLevel is accepted without touching the inventory, while unrecognized types
		// reach the default and are logged.
		case BoosterType.SuperFillInLevel:
			break;
		default:
			LogIt.Error("DailyGiftAction", "Did not recognize award " + reward);
			break;
		}
	}

	private static void GetRefinedRewards(int highestLevel, int pool)
	{
		options.AddRange(rewardDatabase.currentVersionData.rewards);
		// The pool filter runs before the level filter. Both walk the list from the end so
		// RemoveAt never shifts an item that has not been checked yet.
		RemoveRewardsOutsidePool(pool);
		RemoveRewardsAboveLevel(highestLevel);
	}


	private static void RemoveRewardsOutsidePool(int pool)
	{
		for(int i = options.Count - 1; i >= 0; i--)
		{
			if(options[i].pool != pool)
			{
				options.RemoveAt(i);
			}
		}
	}

	private static void RemoveRewardsAboveLevel(int level)
	{
		for(int i = options.Count - 1; i >= 0; i--)
		{
			RewardData reward = options[i];
			int requiredLevel = reward.GetRequiredLevel();

			// A reward is dropped only when its required level is above the limit, so a limit of
			// int.MaxValue keeps everything.
			if(requiredLevel > level)
			{
				options.RemoveAt(i);
			}
		}
	}


	public static RewardData GetRewardBasedOnRankForHeftysChallenge(int rank)
	{
		RewardData reward;
		// int.MaxValue turns off the level filter. That only matters when the rank falls outside
		// 1–200 and a Wood chest is drawn from the database.
		ChestType rankChestType = GetChestTypeForHeftyRank(rank);
		reward = RewardSystem.GetRewardForChestType(int.MaxValue, rankChestType);
		if(reward == null)
		{
			reward = GetDefaultRewardForChestType(rankChestType);
		}
		return reward;
	}

	public static ChestType GetChestTypeForHeftyRank(int rank)
	{
		ChestType rankChestType;
		// Ranks 1–25 get Hefty1 (7 boosters, 24 hours), 26–50 Hefty2 (6, 12) and 51–200 Hefty3 (5,
		// 6). Rank 0, negative ranks and ranks above 200 get Wood.
		if(rank >= 1 && rank <= 25)
		{
			rankChestType = ChestType.Hefty1;
		}
		else if(rank >= 26 && rank <= 50)
		{
			rankChestType = ChestType.Hefty2;
		}
		else if(rank >= 51 && rank <= 200)
		{
			rankChestType = ChestType.Hefty3;
		}
		else
		{
			rankChestType = ChestType.Wood;
		}
		return rankChestType;
	}
}
