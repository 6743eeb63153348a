/*
 * Serializable list of reward entries with a version string, first-match lookup by id, and
 * in-place bubble sorting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RewardDataVersion
{
	[NonSerialized]
	public bool drawer;

	public string version = "1.12";
	public List<RewardData> rewards = new List<RewardData>();

	public RewardDataVersion()
	{
		// Runs after the field initializers, so a constructed instance reports UNVERSIONED, not
		// 1.12.
		version = "UNVERSIONED";
		rewards = new List<RewardData>();
	}

	public RewardData GetReward(string rewardID)
	{
		if (rewards == null || rewards.Count <= 0)
		{
			LogIt.Warn("MissionDatabase doesn't seem to have any MissionInfos.");
			return null;
		}
		for (int j = 0; j < rewards.Count; j++)
		{
			if (rewards[j].id == rewardID)
			{
				return rewards[j];
			}
		}
		LogIt.Warn("Cannot find MissionInfo for " + rewardID);
		return null;
	}

	public void Sort()
	{
		Sort(rewards);
		// The second pass orders by pool, highest first. It swaps only on strictly greater pool,
		// so entries with equal pool keep their order from the comparer pass.
		bool sorted = true;
		while (sorted)
		{
			sorted = false;
			for (int i = 1; i < rewards.Count; i++)
			{
				if (rewards[i].pool > rewards[i - 1].pool)
				{
					RewardData prev = rewards[i - 1];
					rewards[i - 1] = rewards[i];
					rewards[i] = prev;
					sorted = true;
				}
			}
		}
	}

	public void Sort<T>(List<T> listing) where T : IComparer<T>
	{
		bool sorted = true;
		while (sorted)
		{
			sorted = false;
			for (int i = 1; i < listing.Count; i++)
			{
				// Passes repeat until one makes no swap; an element moves ahead whenever its own
				// comparer rates it above its predecessor.
				if (listing[i].Compare(listing[i], listing[i - 1]) > 0)
				{
					T prev = listing[i - 1];
					listing[i - 1] = listing[i];
					listing[i] = prev;
					sorted = true;
				}
			}
		}
	}
}
