/*
 * Describes pinned quests and serves them from a ScriptableObject database grouped by cohort. Data
 * is read from encrypted JSON through UpdateData, which replaces the cohort list and sorts each
 * cohort's quests by SortOrder. GetQuestDataById and GetLatestPinnedQuestData then walk that
 * sorted list, and both drop quests whose MinVersion the running app does not meet.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	[System.Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public struct PinnedQuestData
	{
		public enum PinnedQuestType
		{
			ReachLevel,
			PlaceStarredNpcs,
		}
		
		[SerializeField]
		[JsonProperty("id")]
		private string m_id;
		[SerializeField]
		[JsonProperty("sortOrder")]
		private int m_sortOrder;
		[SerializeField]
		[JsonProperty("minVersion")]
		private string m_minVersion;
		[SerializeField]
		[JsonProperty("locationId")]
		private string m_locationId;
		[SerializeField]
		[JsonProperty("requiredLevel")]
		private int m_requiredLevel;
		[SerializeField]
		[JsonProperty("lastLevelAvailableOn")]
		private int m_lastLevelAvailableOn;
		[SerializeField]
		[JsonProperty("questHeader")]
		private string m_questTitleLocKey;
		[SerializeField]
		[JsonProperty("questBlurb")]
		private string m_questBlurbLocKey;
		[SerializeField]
		[JsonProperty("pinnedQuestType")]
		private PinnedQuestType m_pinnedQuestType;
		[SerializeField]
		[JsonProperty("pinnedQuestAmount")]
		private int m_pinnedQuestAmount;
		[SerializeField]
		[JsonProperty("starredNpcs")]
		private List<string> m_starredNpcs;
		[SerializeField]
		[JsonProperty("rewardType")]
		private ChestType m_rewardType;

		public PinnedQuestData(
				int _sortOrder,
				string _id,
				string _minVersion,
				string _locationId,
				int _requiredLevel,
				int _lastLevelAvailableOn,
				string _questTitleLocKey,
				string _questBlurbLocKey,
				PinnedQuestType _pinnedQuestType,
				int _pinnedQuestAmount,
				List<string> _starredNpcs,
				ChestType _rewardType
				)
		{
			m_sortOrder = _sortOrder;
			m_id = _id;
			m_minVersion = _minVersion;
			m_locationId = _locationId;
			m_requiredLevel = _requiredLevel;
			m_lastLevelAvailableOn = _lastLevelAvailableOn;
			m_questTitleLocKey = _questTitleLocKey;
			m_questBlurbLocKey = _questBlurbLocKey;
			m_pinnedQuestType = _pinnedQuestType;
			m_pinnedQuestAmount = _pinnedQuestAmount;
			m_starredNpcs = _starredNpcs;
			m_rewardType = _rewardType;
		}
		
		public int SortOrder { get { return m_sortOrder; } }
		public string Id { get { return m_id; } }
		public string MinVersion { get { return m_minVersion; } }
		public string LocationId { get { return m_locationId; } }
		public int RequiredLevel { get { return m_requiredLevel; } }
		public int LastLevelAvailableOn { get { return m_lastLevelAvailableOn; } }
		public string QuestTitleLocKey { get { return m_questTitleLocKey; } }
		public string QuestBlurbLocKey { get { return m_questBlurbLocKey; } }
		public PinnedQuestType PinnedQuestTypeRef { get { return m_pinnedQuestType; } }
		public int PinnedQuestAmount { get { return m_pinnedQuestAmount; } }
		public List<string> StarredNpcs { get { return m_starredNpcs; } }
		public ChestType RewardType { get { return m_rewardType; } }
	}

	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public struct PinnedQuestsCohortDataPair
	{
		[JsonProperty("cohort")] public string cohort;
		[JsonProperty("quests")] public List<PinnedQuestData> quests;

		public PinnedQuestsCohortDataPair(string _cohort, List<PinnedQuestData> _quests)
		{
			cohort = _cohort;
			quests = _quests;
		}
	}

	[CreateAssetMenu]
	public class PinnedQuestsDatabase : ScriptableObject
	{
		[SerializeField]
		string m_spreadSheetId = null;

		[SerializeField]
		string m_tableNameInSheet = null;

		[SerializeField]
		List<PinnedQuestsCohortDataPair> m_cohortDataList = null;

		bool m_stopLogSpam;

		/// <summary>
		/// Returns the first quest with this id across all cohorts, in list order, whose minimum
		/// version is met. Cohort is ignored, and null means there is no such quest or no data is
		/// loaded.
		/// </summary>
		public PinnedQuestData? GetQuestDataById(string eventId)
		{
			if (m_cohortDataList == null)
				return null;

			for (int i = 0; i < m_cohortDataList.Count; ++i)
			{
				for (int j = 0; j < m_cohortDataList[i].quests.Count; ++j)
				{
					PinnedQuestData questData = m_cohortDataList[i].quests[j];
					if (questData.Id == eventId &&
					    MeetsVersionRequirement (questData))
					{
						return questData;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Within cohorts named cohortGroup, picks the first quest in list order that meets four
		/// conditions. It must be unplayed, and its window must contain highestLevel, with
		/// requiredLevel inclusive and lastLevelAvailableOn exclusive. Its required level must also
		/// be at least the highest one already seen.
		/// </summary>
		public PinnedQuestData? GetLatestPinnedQuestData(int highestLevel, string cohortGroup, List<string> pinnedQuestsPlayed)
		{
			PinnedQuestData? latestPinnedQuestData = null;
			int latestRequiredLevelEncountered = Int32.MinValue;

			if (m_cohortDataList == null)
				return null;

			for (int i = 0; i < m_cohortDataList.Count; ++i)
			{
				if (m_cohortDataList [i].cohort != cohortGroup)
					continue;

				for (int j = 0; j < m_cohortDataList[i].quests.Count; ++j)
				{
					PinnedQuestData questData = m_cohortDataList[i].quests[j];
					int requiredLevel = questData.RequiredLevel;
					int lastLevelAvailableOn = m_cohortDataList[i].quests[j].LastLevelAvailableOn;
					if (requiredLevel >= latestRequiredLevelEncountered &&
					    highestLevel >= requiredLevel &&
					    highestLevel <  lastLevelAvailableOn)
					{
						// The level floor rises even when the version check then fails. At level
						// 10, quest A (required 8, too new) followed by B (required 5) yields
						// nothing, while B with required 9 would be chosen.
						if(!pinnedQuestsPlayed.Contains(m_cohortDataList[i].quests[j].Id))
						{
							latestRequiredLevelEncountered = m_cohortDataList[i].quests[j].RequiredLevel;
							if (MeetsVersionRequirement (m_cohortDataList[i].quests[j]))
							{
								latestPinnedQuestData = m_cohortDataList[i].quests[j];
								// Break leaves only this cohort's loop, so a later cohort entry
								// with the same name can still replace the choice.
								break;
							}
						}
					}
				}
			}

			return latestPinnedQuestData;
		}

		public void RetrieveDataFromGoogleSheet()
		{

		}

		/// <summary>
		/// Replaces the stored list with the caller's list and sorts each cohort's quests in place
		/// by ascending SortOrder. List.Sort is not stable, so equal SortOrder values may end in
		/// either order.
		/// </summary>
		public void UpdateData(List<PinnedQuestsCohortDataPair> _cohortDataList)
		{
			m_cohortDataList = _cohortDataList;

			if (m_cohortDataList.Count > 0)
			{
				for (int i = 0; i < m_cohortDataList.Count; i++)
				{
					if (m_cohortDataList[i].quests.Count > 0)
					{
						m_cohortDataList[i].quests.Sort((PinnedQuestData q1, PinnedQuestData q2) =>
							{
								return q1.SortOrder.CompareTo(q2.SortOrder);
							});
					}
				}
			}
		}

		/// <summary>
		/// Writes Json.NET content through FullInspector, encrypts it and saves to filename plus
		/// .json, the form LoadFromJsonString reverses.
		/// </summary>
		public void SaveToJson(string filename)
		{
			string jsonString = FullInspector.SerializationHelpers.SerializeToContent<
				List<PinnedQuestsCohortDataPair>, FullInspector.JsonNetSerializer>(m_cohortDataList);
			jsonString = Encryption.Encrypt(jsonString);
			System.IO.File.WriteAllText(filename + ".json", jsonString);
		}


		public void LoadFromJsonFile(string pathToJsonFileWithExtension)
		{
			string jsonString = System.IO.File.ReadAllText(pathToJsonFileWithExtension);
			LoadFromJsonString(jsonString);
		}

		void LoadFromJsonString(string json)
		{
			json = Encryption.Decrypt (json);
			List<PinnedQuestsCohortDataPair> cohortDataList = null;
			// A parse failure rethrows; cohortDataList stays null, so finally leaves the earlier
			// data in place.
			try
			{
				// we want FI's jsonnet serializer so we'll using their serialization helper to get it done
				cohortDataList = FullInspector.SerializationHelpers.DeserializeFromContent<
					List<PinnedQuestsCohortDataPair>, FullInspector.JsonNetSerializer>(json);
			}
			catch (Exception e)
			{
                cohortDataList = null;
				// throw it again since no nice fail state here
				throw;
			}
			finally
			{
				// if we successfully deserialized from the json string then we'll update the properties from what we just deserialized
				if (cohortDataList != null)
                {
					UpdateData(cohortDataList);
                }
			}
		}

		/// <summary>
		/// Passes when the app version is at least MinVersion, compared per numeric component, so
		/// 1.10.0 meets 1.2. An unparsable or missing MinVersion logs an error and hides the quest.
		/// </summary>
		private bool MeetsVersionRequirement(PinnedQuestData pinnedQuestData)
		{
			Version pinnedQuestMinVersion;
			try
			{
				pinnedQuestMinVersion = new Version(pinnedQuestData.MinVersion);
			}
			catch (Exception e)
			{
				LogIt.Error ("PinnedQuestDatabase", "Unable to parse pinnedQuestMinVersionString. Received " + 
					e + ": " + e.Message);
				return false;
			}

			Version versionToCompare;
			try
			{
				// An unparsable app version is treated as 0.0.0, so only quests with a minimum no
				// higher than that pass.
				versionToCompare = new Version(Application.version);
			}
			catch (Exception e)
			{
				versionToCompare = new Version(0,0,0);
			}

			return (versionToCompare >= pinnedQuestMinVersion);
		}
	}
}
