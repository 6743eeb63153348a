/*
 * Runs a single pinned-quest manager. CreateInstance stores the save and download services,
 * instantiates the Resources prefab, keeps it across scenes and loads any downloaded quest file.
 * It must run before the quest methods, which read these statics. The current quest id and played
 * list live in save data, where CheckForNewQuest assigns a quest and CompleteCurrentQuest records
 * one and moves on.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using System;
using System.Collections.Generic;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
	public class PinnedQuestsManager :MonoBehaviour
	{
		static PinnedQuestsManager s_instance;

		[SerializeField]
		PinnedQuestsDatabase m_pinnedQuestsDatabase = null;

		[SerializeField]
		bool m_lockToLocal = false; // if true then uses local database only without checking for updates. Used for development
		const string jsonFileName = "PinnedQuestsDatabase.json";
		const string hasSeenPinnedQuestPlayerPrefsKey = "hasSeenPinnedQuestPlayerPrefsKey";
		private static IPriorityDownloadManager s_downloadManager;
		private static SmurfsSaveService s_saveService;

		public static void CreateInstance(SmurfsSaveService saveService, IPriorityDownloadManager downloadManager)
		{
			s_saveService = saveService;
			s_downloadManager = downloadManager;
			var resPrefab = Resources.Load<PinnedQuestsManager>("PinnedQuestsManager");
			s_instance = Instantiate<PinnedQuestsManager>(resPrefab);
			DontDestroyOnLoad(s_instance.gameObject);
			Init();
		}

		private static void Init()
		{
			s_instance.m_lockToLocal = false;
			if(!s_instance.m_lockToLocal)
				s_instance.FetchRemoteData();
		}

		void FetchRemoteData()
		{
			// A null or empty local path skips loading, and a failed parse is only logged. In both
			// cases the database keeps its existing contents.
			string filepath = s_downloadManager.GetLocalPath(jsonFileName);
			if(!string.IsNullOrEmpty(filepath))
			{
				try
				{
					m_pinnedQuestsDatabase.LoadFromJsonFile(filepath);
				}
				catch
				{
					LogIt.Error(this, "There was a problem parsing PinnedQuestsDatabase.json");
				}
			}
		}

		public static PinnedQuestData? GetActiveEvent()
		{
			string pinnedQuestId = s_saveService.playerData.currentPinnedQuestId;
			if (!String.IsNullOrEmpty(pinnedQuestId))
			{
				return s_instance.m_pinnedQuestsDatabase.GetQuestDataById(pinnedQuestId);
			}
			return null;
		}

		public static void CheckForNewQuest()
		{
			var cohortGroup = string.Empty;
			cohortGroup = GameConstants.GetString("PINNED_QUEST_GROUP");
			
			string currentQuestId = s_saveService.playerData.currentPinnedQuestId;
			if (String.IsNullOrEmpty(currentQuestId))
			{
				// The level passed is one past the highest completed index, so with index 4
				// completed, quests requiring up to level 5 qualify.
				int nextSmurfsLevel = s_saveService.playerData.highestLevelCompletedIndex + 1;
				var latestPinnedQuestData = s_instance.m_pinnedQuestsDatabase
					.GetLatestPinnedQuestData(nextSmurfsLevel,
											  cohortGroup,
											  s_saveService.playerData.pinnedQuestsPlayed);
				if (latestPinnedQuestData.HasValue)
				{
					PinnedQuestData questData = latestPinnedQuestData.Value;
					s_saveService.playerData.currentPinnedQuestId = questData.Id;
					s_saveService.Save(false);
					Sony.Analytics.PinnedQuest_Event (PinnedQuestEffector.STARTED, questData, 0);
				}
			}
		}

		public static float GetProgressForQuest(PinnedQuestData questData)
		{
			float ret = 0;
			if (questData.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.ReachLevel)
			{
				// ReachLevel progress is the next level number. PlaceStarredNpcs counts starred
				// NPCs placed in the quest's location, and an id counts only when AddDistinct
				// accepts it into discoveries.
				ret = s_saveService.playerData.highestLevelCompletedIndex + 1;
			}
			else if(questData.PinnedQuestTypeRef == PinnedQuestData.PinnedQuestType.PlaceStarredNpcs)
			{
				var discoveries = new List<string>();
				if(questData.StarredNpcs.Count > 0)
				{
					for(int i = 0; i < s_saveService.playerData.placematPositions.npcs.Length; i++)
					{
						var npcData = s_saveService.playerData.placematPositions.npcs[i];
						if(questData.StarredNpcs.Contains(npcData.npcId) && 
							npcData.location == questData.LocationId &&
							discoveries.AddDistinct(npcData.npcId))
							ret++;
					}
				}
			}

			return ret;
		}

		public static void SetPlayerSeenQuestValue(int val)
		{
			PlayerPrefs.SetInt(hasSeenPinnedQuestPlayerPrefsKey, val);
			PlayerPrefs.Save();
		}

		public static bool GetPlayerSeenQuestValue()
		{
			// A missing key reads as 0, and any nonzero stored value counts as seen.
			if(PlayerPrefs.GetInt(hasSeenPinnedQuestPlayerPrefsKey, 0)==0)
			{
				return false;
			}

			return true;
		}

		public static void CompleteCurrentQuest()
		{
			var pinData = GetActiveEvent();
			// The seen flag is cleared even when no quest is active. If the saved id no longer
			// resolves to a quest, nothing is recorded and the id stays set.
			PinnedQuestsManager.SetPlayerSeenQuestValue(0);

			if(pinData.HasValue)
			{
				s_saveService.playerData.pinnedQuestsPlayed.Add(pinData.Value.Id);
				s_saveService.playerData.currentPinnedQuestId = string.Empty;
				s_saveService.Save(false);
				// The finished id is already in the played list and the current id is empty, so
				// this can pick and save the next quest.
				CheckForNewQuest();
			}
		}
	}
}
