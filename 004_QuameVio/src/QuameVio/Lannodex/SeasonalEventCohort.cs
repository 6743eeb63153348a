using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Object used to organize Seasonal Events. Lannodex can have a cohort or segmentation in Compass.
	/// This organizes seasonal events so we can get the right seasonal events
	/// for the right cohort.
	/// </summary>
	[System.Serializable]
	public class SeasonalEventCohort
	{
		/// <summary>
		/// Must match the cohort name the database is asked for; "CONTROL" is the fallback cohort.
		/// </summary>
		public string name = "CONTROL";
		public List<SeasonalEventData> seasonalEvents = new List<SeasonalEventData>();

		public SeasonalEventData GetSeasonalEventInfo(string seasonalEventId)
		{
			if (string.IsNullOrEmpty(seasonalEventId))
			{
				LogIt.Error(this, "Cannot GetSeasonalEventInfo a missing or null seasonalEventId");
				return null;
			}

			// Null and empty lists are both logged as errors and return null, the same as an
			// unknown ID.
			if (seasonalEvents == null || seasonalEvents.Count <= 0)
			{
				string strError = "seasonalEvents doesn't seem to have any SeasonalEventData for " + this.name + ". seasonalEvents.Count: ";
				strError += seasonalEvents != null ? seasonalEvents.Count.ToString() : "null";
				LogIt.Error(this, strError);
				return null;
			}

			// The first event with a matching ID wins, so a duplicate ID later in the list is
			// never returned.
			for (int i = 0; i < seasonalEvents.Count; i++)
			{
				if (seasonalEvents[i].ID == seasonalEventId)
				{
					return seasonalEvents[i];
				}
			}

			UnityEngine.Debug.LogWarning("Cannot find Seasonal event info for " + seasonalEventId);
			return null;
		}

		/// <summary>
		/// Orders by required level, highest first, and within equal levels by ID from Z to A using
		/// ordinal comparison.
		/// </summary>
		public void Sort()
		{
			bool validate = true;

			// Reverse alphabetical
			while (validate)
			{
				validate = false;
				for (int i = 1; i < seasonalEvents.Count; ++i)
				{
					// Sort quests Z-A
					if (string.CompareOrdinal(this.seasonalEvents[i].ID, this.seasonalEvents[i - 1].ID) > 0)
					{
						SeasonalEventData temp = this.seasonalEvents[i - 1];
						this.seasonalEvents[i - 1] = this.seasonalEvents[i];
						this.seasonalEvents[i] = temp;
						validate = true;
					}
				}
			}

			// Sort quests by required level
			validate = true;
			// Swaps only on strictly greater levels, so this bubble sort is stable and keeps the
			// Z-A ID order from the first pass within each level.
			while (validate)
			{
				validate = false;
				for (int i = 1; i < seasonalEvents.Count; ++i)
				{
					// Sort quests by level (highest to lowest)
					if (this.seasonalEvents[i].requiredLevel > this.seasonalEvents[i - 1].requiredLevel)
					{
						SeasonalEventData temp = this.seasonalEvents[i - 1];
						this.seasonalEvents[i - 1] = this.seasonalEvents[i];
						this.seasonalEvents[i] = temp;
						validate = true;
					}
				}
			}
		}
	}
}
