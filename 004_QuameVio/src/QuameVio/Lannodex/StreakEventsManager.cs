/*
 * Owns the single streak event manager and its database, created once through CreateInstance.
 * CreateInstance must run before GetActiveEvent or CompleteCurrentEvent, since both use the
 * statics it sets. The database starts as the copy bundled in Resources and is replaced by the
 * downloaded, encrypted JSON file whenever one is on disk, both at start and after each successful
 * download. GetActiveEvent prefers the event id already stored in save data and otherwise looks
 * one up by server time, cohort and level.
 */
using System;
using DG.Tweening;
using Facebook.Unity;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.ServerService;

namespace QuameVio.Lannodex {
	public class StreakEventsManager : MonoBehaviour {
		static StreakEventsManager s_instance;

		StreakEventsDatabase m_streakEventsDatabase;
		const string jsonFileName = "StreakEventsDatabase.json";

		static DownloadManager s_downloadManager;
		static SmurfsSaveService s_saveService;

		public static StreakEventData? GetActiveEvent() {
			if(s_instance.m_streakEventsDatabase == null) {
				return null;
			}

			string cohortGroup = string.Empty;
			cohortGroup = GameConstants.GetString("STREAK_EVENTS_GROUP");

			// A saved event id takes priority over the scene, time and level checks, so an event
			// the player holds keeps being returned until CompleteCurrentEvent clears the id.
			string currentStreakEventId = s_saveService.playerData.currentStreakEventId;
			if(!string.IsNullOrEmpty(currentStreakEventId)) {
				return s_instance.m_streakEventsDatabase.GetEventDataById(currentStreakEventId);
			}

			// We only want to return an event if the player is at our intended entry point (the Collection Scene).
			// Return null if this is not the case.
			string activeSceneName = SceneManager.GetActiveScene().name;
			if(activeSceneName != "Collection") {
				return null;
			}

			if(!ServerTime.isServerTimeFetched) {
				return null;
			}

			DateTime utcCurrentServerTime = ServerTime.GetCurrentServerDateTime();
			// The index is zero-based, so adding 1 turns a completed index of 4 into level 5 for
			// the RequiredLevel check.
			int currentHighestLevelPlayed = s_saveService.playerData.highestLevelCompletedIndex + 1;
			return s_instance.m_streakEventsDatabase.GetEventByDate(utcCurrentServerTime, currentHighestLevelPlayed, cohortGroup);
		}

		public static void CompleteCurrentEvent() {
			s_saveService.playerData.currentStreakEventId = string.Empty;
			s_saveService.playerData.userViewedStreakProgress = 0;
			s_saveService.playerData.currentStreakProgress = 0;

			s_saveService.Save();
		}

		public static void CreateInstance(SmurfsSaveService saveService, DownloadManager downloadManager) {
			s_saveService = saveService;
			s_downloadManager = downloadManager;

			// The prefab and the bundled database are both loaded from Resources by their type
			// names.
			StreakEventsManager prefab = Resources.Load<StreakEventsManager>(nameof(StreakEventsManager));
			s_instance = Instantiate<StreakEventsManager>(prefab);
			s_instance.m_streakEventsDatabase = Resources.Load<StreakEventsDatabase>(nameof(StreakEventsDatabase));

			// The object survives scene loads, so one instance serves every scene.
			DontDestroyOnLoad(s_instance.gameObject);
			s_instance.Initialize();
		}

		public void Initialize() {
			// Any file downloaded in an earlier session is loaded right away, before checking for
			// a newer one.
			LoadJsonFileFromCDN();

			if(s_downloadManager.isInitialized) {
				TryDownloadFromCDN();
			}
			else {
				// When the download manager is not ready yet, the download check waits for its
				// InitializedEvent.
				s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
			}
		}

		void HandleDownloadManagerInitializedEvent() {
			TryDownloadFromCDN();
		}

		void TryDownloadFromCDN() {
			if(!s_downloadManager.IsDownloadedAndUpToDate(jsonFileName)) {
				// The result handler is attached only when a download is actually needed, and it
				// ignores failed results and other files.
				s_downloadManager.DownloadResultEvent += HandleDownloadEvent;
				s_downloadManager.Download(jsonFileName, DownloadPriority.Normal);
			}
		}

		void HandleDownloadEvent(string fileName, bool isSuccessful) {
			if(isSuccessful && fileName == jsonFileName) {
				LoadJsonFileFromCDN();
			}
		}

		void LoadJsonFileFromCDN() {
			if(s_downloadManager.IsDownloaded(jsonFileName)) {
				// A fresh instance is created for the downloaded data, so the Resources asset
				// itself stays unchanged.
				m_streakEventsDatabase = ScriptableObject.CreateInstance<StreakEventsDatabase>();
				string completeJsonFile = s_downloadManager.GetDownloadedFilePath(jsonFileName);
				m_streakEventsDatabase.LoadFromJsonFile(completeJsonFile);
			}
		}
	}
}
