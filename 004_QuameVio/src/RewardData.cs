/*
 * One weighted reward: a list of booster tuples together with cohort, weight and pool values. A
 * static table maps each listed booster type to a required level, and GetRequiredLevel returns the
 * highest level among the reward's boosters. Roll re-rolls every tuple's quantity.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RewardData
{
	private const int starShowerBoosterRequiredLevel = 6;
	private const int rainbowBubbleBoosterRequiredLevel = 9;
	private const int superFillBoosterRequiredLevel = 13;
	private const int horizontalZapBoosterRequiredLevel = 14;
	private const int moreBubblesBoosterRequiredLevel = 21;
	private const int verticalZapBoosterRequiredLevel = 19;
	private const int paintBucketBoosterRequiredLevel = 23;

	private static Dictionary<BoosterType, int> s_boosterRequiredLevels;
	
	static RewardData() {
		// Each key is added once. A duplicate Add would throw inside the static constructor and
		// leave the type unusable.
		s_boosterRequiredLevels = new Dictionary<BoosterType, int>(7);
		s_boosterRequiredLevels.Add(BoosterType.StarShower, starShowerBoosterRequiredLevel);
		s_boosterRequiredLevels.Add(BoosterType.RainbowBubble, rainbowBubbleBoosterRequiredLevel);
		s_boosterRequiredLevels.Add(BoosterType.SuperFill, superFillBoosterRequiredLevel);
		s_boosterRequiredLevels.Add(BoosterType.HorizontalZap, horizontalZapBoosterRequiredLevel);
		s_boosterRequiredLevels.Add(BoosterType.MoreBubbles, moreBubblesBoosterRequiredLevel);
		s_boosterRequiredLevels.Add(BoosterType.VerticalZap, verticalZapBoosterRequiredLevel);
		s_boosterRequiredLevels.Add(BoosterType.ColorClear, paintBucketBoosterRequiredLevel);
		}
	
	public string cohort;
	public int weight = 1;
	public List<BoosterTouple> boosters = new List<BoosterTouple>();
	public int pool;

	public RewardData() {}

	/// <summary>
	/// Copies pool and weight, and deep-copies the booster list through BoosterTouple's copy
	/// constructor, so changing the copy's tuples leaves the source untouched.
	/// </summary>
	public RewardData(RewardData other)
	{
		this.pool = other.pool;
		this.weight = other.weight;
		this.boosters = new List<BoosterTouple>(other.boosters.Count);
		for(int i=0; i<other.boosters.Count; i++)
		{
			this.boosters.Add(new BoosterTouple(other.boosters[i]));
		}
	}

	public int GetRequiredLevel()
	{
		// Starting at 0 means an empty list, or only unlisted booster types, yields 0. For
		// example, StarShower (6) with SuperFill (13) gives 13.
		int requiredLevel = 0;
		foreach (BoosterTouple tuple in boosters)
		{
			BoosterType boosterType = tuple.booster;
			if (s_boosterRequiredLevels.ContainsKey(boosterType))
			{
				requiredLevel = Mathf.Max(requiredLevel, s_boosterRequiredLevels[boosterType]);
			}
		}

		return requiredLevel;
	}

	public void Roll() {
		foreach(BoosterTouple b in boosters) {
			b.Roll();
		}
	}
}
