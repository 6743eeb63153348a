using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Scriptable Object Database.
	/// This object is created in the editor to help us to fill our own seasonal event database
	/// with data from GoogleSheets.
	/// </summary>
	public class SeasonalEventDatabase : ScriptableObject
	{
		/// <summary>
		/// Editor-side settings for a sheet import; nothing shown here reads them.
		/// </summary>
		[SerializeField]
		private string m_spreadSheetId;
		[SerializeField]
		private string m_tableNameInSheet;

		public List<SeasonalEventCohort> cohorts = new List<SeasonalEventCohort>();

		/// <summary>
		/// Whenever we create a SeasonalEventDatabase in the editor and click on Grab/Parse data from real spreadsheet
		/// this function is called to do it.
		/// </summary>
		public void RetrieveDataFromGoogleSheet()
		{
		}

		/// <summary>
		/// Only grab the seasonal events for a specific cohort.
		/// </summary>
		/// <param name="cohortName"></param>
		/// <returns>List of seasonal events for the give cohort</returns>
		public List<SeasonalEventData> GetSeasonalEventsForCohort(string cohortName)
		{
			if (string.IsNullOrEmpty(cohortName))
			{
				LogIt.Error(this, "Cannot GetSeasonalEventsForCohort for a missing cohortName");
				return new List<SeasonalEventData>();
			}

			if (cohorts == null || cohorts.Count <= 0)
			{
				Debug.LogWarning("SeasonalEventDatabase doesn't seem to have any Cohorts.");
				return new List<SeasonalEventData>();
			}

			for (int i = 0; i < cohorts.Count; ++i)
			{
				if (cohorts[i].name == cohortName)
				{
					// Returns the cohort's own list, not a copy, so changes made by callers also
					// change the database.
					return cohorts[i].seasonalEvents;
				}
			}

			LogIt.Warn(this, "Could not find cohortName " + cohortName);
			return new List<SeasonalEventData>();
		}

		/// <summary>
		/// Retrieves the seasonal event data based on the seasonal ID.
		/// cohortName is an optional parameter.
		/// </summary>
		/// <param name="seasonalEventId">String ID of the Seasonal Event.</param>
		/// <returns>The GetSeasonalEventInfo.</returns>
		public SeasonalEventData GetSeasonalEventInfo(string seasonalEventId, string cohortName= "CONTROL")
		{
			if (string.IsNullOrEmpty(seasonalEventId))
			{
				LogIt.Error(this, "Cannot GetSeasonalEventInfo of a missing seasonalEventId");
				return null;
			}

			if (string.IsNullOrEmpty(cohortName))
			{
				LogIt.Error(this, "Missing cohortName.");
				cohortName = "CONTROL";
			}

			if (cohorts == null || cohorts.Count <= 0)
			{
				Debug.LogWarning("SeasonalEventDatabase doesn't seem to have any Cohorts.");
				return null;
			}

			for (int i = 0; i < cohorts.Count; ++i)
			{
				if (cohorts[i].name != cohortName)
				{
					continue;
				}

				SeasonalEventData sData = cohorts[i].GetSeasonalEventInfo(seasonalEventId);

				if (sData == null)
				{
					string ids = GetIdsString(cohorts[i]);
					LogIt.Error(this, "Could not find sData for seasonalEventId " + seasonalEventId + " and cohortName " + cohortName + ". ids: " + ids);
					// The CONTROL guard stops the retry from calling itself forever.
					if (cohortName != "CONTROL")
					{
						return GetSeasonalEventInfo(seasonalEventId);
					}
					return null;
				}

				return sData;
			}

			LogIt.Error(this, Time.frameCount + " Cannot find Seasonal Event Info for " + seasonalEventId);
			return null;
		}

		private static string GetIdsString(SeasonalEventCohort cohort)
		{
			if (cohort == null || cohort.seasonalEvents == null)
			{
				return "null";
			}

			if (cohort.seasonalEvents.Count <= 0)
			{
				return "empty";
			}

			string ids = string.Empty;
			for (int i = 0; i < cohort.seasonalEvents.Count; ++i)
			{
				ids += cohort.seasonalEvents[i].ID;
				if (i < cohort.seasonalEvents.Count - 1)
				{
					ids += ", ";
				}
			}

			return ids;
		}
		
		private void ParseDateTimesInData()
		{
			foreach (SeasonalEventCohort cohort in cohorts)
			{
				foreach (SeasonalEventData sData in cohort.seasonalEvents)
				{
					//parse date times
					DateTime temp;
					// Parses with the current culture; a string that will not parse leaves the
					// previous value untouched.
					if (DateTime.TryParse(sData.startDateTime, out temp))
					{
						// ToUniversalTime treats an unspecified parsed time as local, so the
						// stored value depends on the device time zone.
						sData.parsedStartTime = temp.ToUniversalTime();
					}
					if (DateTime.TryParse(sData.endDateTime, out temp))
					{
						sData.parsedEndTime = temp.ToUniversalTime();
					}
				}
			}
		}

		//Saving And Loading
		/// <summary>
		/// Save SeasonalEventDatabase to json.
		/// </summary>
		/// <param name="filename">Name of SeasonalEventDatabase to save. Do not include extension.</param>
		public void SaveToJson(string filename)
		{
			// Saves the whole object, including the cohorts and the sheet settings, then encrypts
			// it; Decrypt in LoadFromJson must undo this.
			string texfile = JsonUtility.ToJson(this);
			texfile = Encryption.Encrypt(texfile);
			// Adds the ".json" extension here, but LoadFromJson reads the name it is given as it
			// stands.
			File.WriteAllText(filename + ".json", texfile); //make sure to add json extension to this filename
		}

		/// <summary>
		/// Load SeasonalEventDatabase from json.
		/// </summary>
		/// <param name="filename">Name of SeasonalEventDatabase to load. Do not include extension.</param>
		public void LoadFromJson(string filename)
		{
			string json = File.ReadAllText(filename);
			json = Encryption.Decrypt(json);
			// Overwrites only the fields present in the json, then fills the parsed times; it must
			// run before any time is read.
			JsonUtility.FromJsonOverwrite(json, this);
			ParseDateTimesInData();
		}

		/// <summary>
		/// Gets the seasonal events for each cohort that have the same Seasonal ID.
		/// </summary>
		/// <remarks>
		/// This is only used while debugging in the editor and on automation tests to validate that
		/// compass is putting control in control and experiences in their own cohorts.
		/// </remarks>
		/// <param name="seasonalEventId">ID</param>
		/// <returns>Dictionary with the key being the cohort name and the data as the data.</returns>
		public Dictionary<string, SeasonalEventData> GetSeasonalEventsFromAnyCohort(string seasonalEventId)
		{
			Dictionary<string, SeasonalEventData> seasonalEventDataDict = new Dictionary<string, SeasonalEventData>();

			if (string.IsNullOrEmpty(seasonalEventId))
			{
				LogIt.Error(this, "Cannot GetSeasonalEventsFromAnyCohort of a null or empty seasonalEventId");
				return seasonalEventDataDict;
			}

			for (int c = 0; c < cohorts.Count; ++c)
			{
				SeasonalEventCohort cohort = cohorts[c];
				if (cohort == null || cohort.seasonalEvents == null)
				{
					LogIt.Error(this, "cohortIndex " + c + " gave a null cohort or seasonalEvents");
					continue;
				}

				for (int e = 0; e < cohort.seasonalEvents.Count; ++e)
				{
					if (cohort.seasonalEvents[e].ID == seasonalEventId)
					{
						// If a cohort name appears twice, the later cohort replaces the earlier
						// entry, and a repeated ID within one cohort keeps its last match.
						seasonalEventDataDict[cohort.name] = cohort.seasonalEvents[e];
					}
				}
			}

			return seasonalEventDataDict;
		}
	}
}
