/// <summary>
/// Serializable group of rewards with a lookup and an in-place sort. GetReward scans the list for a
/// matching id, warning and returning null when the list is empty or nothing matches. Sort first
/// runs the generic bubble sort, then a second bubble sort that orders rewards by pool, highest
/// first. That second sort repeats full passes until one makes no swap, and rewards with equal
/// pools keep their order from the first pass.
/// </summary>
[System.Serializable]
public class RewardCohort
{
	public string name = "CONTROL";
	public bool drawer;

	public System.Collections.Generic.List<RewardData> rewards = new System.Collections.Generic.List<RewardData>();

	public RewardData GetReward(string rewardID)
	{
		if (rewards == null || rewards.Count <= 0)
		{
			LogIt.Warn("MissionDatabase doesn't seem to have any MissionInfos.");
			return null;
		}

		for (int i = 0; i < rewards.Count; ++i)
		{
			if (rewards[i].id == rewardID)
			{
				return rewards[i];
			}
		}

		LogIt.Warn("Cannot find MissionInfo for " + rewardID);
		return null;
	}

	public void Sort()
	{
		Sort(rewards);

		bool isSwapping = true;
		while (isSwapping)
		{
			isSwapping = false;
			for (int i = 1; i < rewards.Count; ++i)
			{
				if (rewards[i].pool > rewards[i - 1].pool)
				{
					RewardData temp = rewards[i - 1];
					rewards[i - 1] = rewards[i];
					rewards[i] = temp;

					isSwapping = true;
				}
			}
		}
	}

	public void Sort<T>(System.Collections.Generic.List<T> listing) where T : System.Collections.Generic.IComparer<T>
	{
		bool isSwapping = true;
		while (isSwapping)
		{
			isSwapping = false;
			for (int i = 1; i < listing.Count; ++i)
			{
				if (listing[i].Compare(listing[i], listing[i-1]) > 0)
				{
					T temp = listing[i - 1];
					listing[i - 1] = listing[i];
					listing[i] = temp;

					isSwapping = true;
				}
			}
		}
	}
}
