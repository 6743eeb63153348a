/*
 * Keeps one persistent manager that loads the challenge list, turns each challenge's start and end
 * strings into DateTimes, and picks the challenge whose window contains the server time.
 * CreateInstance must run first, because it stores the save service and download manager in static
 * fields that every other member reads. Start loads any file already downloaded, then either
 * requests a newer copy or waits for the download manager to initialize; each successful load
 * reruns SetupChallenges and CheckWhichChallengeIsActive. The chosen challenge is shared through
 * the static ActiveChallengeData.challengeData. The player's challenge id, progress and reward
 * flag live in the save service's player data, and SaveChallengeProgress also sends progress to
 * the remote score table.
 */
using System;
using System.Globalization;
using System.IO;
using QuameVio.Frameworks;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuameVio.ServerService;

namespace QuameVio.Lannodex {
	public class ChallengeManager : MonoBehaviour {

		/// <summary>
		/// Set only by CreateInstance; static members return null or skip their lookups while it is
		/// unset.
		/// </summary>
		static ChallengeManager m_instance;

		ChallengeModeDatabase m_challengeModeDatabase;
		static DownloadManager s_downloadManager;
		static SmurfsSaveService s_saveService;
		const string jsonFileName = "ChallengeList.json";
		/// <summary>
		/// Filled lazily by the DynamoDB property.
		/// </summary>
		static SmurfsDynamoDB m_dynamoDB;

		/// <summary>
		/// The Resources asset is loaded and set up at once, so challenges exist before any
		/// download finishes. DontDestroyOnLoad keeps the object across scene loads. A second call
		/// makes another GameObject and overwrites m_instance.
		/// </summary>
		public static void CreateInstance(SmurfsSaveService saveService, DownloadManager downloadManager) {
			s_saveService = saveService;
			s_downloadManager = downloadManager;

			var go = new GameObject("ChallengeManager");
			m_instance = go.AddComponent<ChallengeManager>();
			// Resources.Load yields null when the asset is absent; SetupChallenges and
			// GetChallengeModeData both tolerate a null database.
			m_instance.m_challengeModeDatabase = Resources.Load<ChallengeModeDatabase>("ChallengeModeDatabase");
			m_instance.SetupChallenges();
			DontDestroyOnLoad(go);
		}

		/// <summary>
		/// Returns null when there is no database, and GetChallengeInfo also returns null for an
		/// unknown or ineligible id.
		/// </summary>
		internal ChallengeModeData GetChallengeModeData(string challengeId) {
			if (m_challengeModeDatabase == null) {
				LogIt.Warn("ChallengeManager", "Challenge mode database is not found.");
				return null;
			}
			return m_challengeModeDatabase.GetChallengeInfo(challengeId);
		}

		/// <summary>
		/// Checks only the end time, unlike IsChallengeInProgress. For a challenge running 10:00 to
		/// 12:00, a server time of 09:00 gives true here but false there.
		/// </summary>
		public static bool challengeIsInProgress {
			get {
				var result = ServerTime.isServerTimeFetched && ActiveChallengeData.challengeData != null;
				if (result) {
					var current = ServerTime.GetCurrentServerDateTime();
					result = current < ActiveChallengeData.challengeData.parsedEndTime;
				}
				return result;
			}
		}

		/// <summary>
		/// Loading first means a file kept from an earlier session is used even if no new download
		/// happens.
		/// </summary>
		void Start() {
			LoadJsonFileFromCDN();
			if (s_downloadManager.isInitialized) {
				TryDownloadFromCDN();
			} else {
				s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
			}
		}

		private void HandleDownloadManagerInitializedEvent() {
			TryDownloadFromCDN();
		}

		void TryDownloadFromCDN() {
			// The result handler is subscribed before Download starts, so a quick result is not
			// missed.
			if (!s_downloadManager.IsDownloadedAndUpToDate(jsonFileName)) {
				s_downloadManager.DownloadResultEvent += HandleDownloadEvent;
				s_downloadManager.Download(jsonFileName, DownloadPriority.Normal);
			}
		}

		void HandleDownloadEvent(string fileName, bool isSuccessful) {
			// The download manager reports results for any file, so only this file's successful
			// result triggers a reload.
			if (isSuccessful && fileName == jsonFileName) {
				LoadJsonFileFromCDN();
			}
		}

		/// <summary>
		/// Replaces the database with a new instance filled from the downloaded file, which drops
		/// the challenges that came from the Resources asset.
		/// </summary>
		void LoadJsonFileFromCDN() {
			if (s_downloadManager.IsDownloaded(jsonFileName)) {
				m_challengeModeDatabase = ScriptableObject.CreateInstance<ChallengeModeDatabase>();
				var path = s_downloadManager.GetDownloadedFilePath(jsonFileName);
				m_challengeModeDatabase.LoadFromJson(path);
				// create the challenges after reading from the json
				// if no challenges read then no challenges will be created
				SetupChallenges();


				// to debug latest related stuff from js
				var challenges = m_challengeModeDatabase.GetChallenges();
				// Stores "upToDateFlag;fileTimestamp;lastId", where lastId is the ID of the last
				// eligible challenge, or empty when there is none.
				s_saveService.playerData.heftysChallengeLog = string.Format("{0};{1};{2}", s_downloadManager.IsDownloadedAndUpToDate(jsonFileName), s_downloadManager.GetTimeFileTimestamp(jsonFileName), challenges.Count > 0 ? challenges[challenges.Count - 1].ID : string.Empty);
				// debug ends

				s_saveService.Save();
			}
		}

		/// <summary>
		/// GetChallenges returns only eligible challenges, so ineligible ones keep parsedStartTime
		/// and parsedEndTime at MinValue. CheckWhichChallengeIsActive runs even when the list is
		/// empty or the database is null.
		/// </summary>
		void SetupChallenges() {
			// Parse datetime and store values to simplify date comparisons.
			var challenges = m_challengeModeDatabase != null ? m_challengeModeDatabase.GetChallenges() : null;
			if (challenges != null && challenges.Count > 0) {
				foreach (var challenge in challenges) {
					DateTime parsedDate;
					// Both the exact format and the invariant-culture fallback read a time without
					// a zone as UTC; the fallback converts a time with a zone to UTC.
					if (DateTime.TryParseExact(challenge.startDateTime,
						"MM-dd-yyyy HH:mm:ss",
						System.Globalization.CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out parsedDate)) {
						// The exact form is month-day-year with a 24-hour time, for example
						// "MM-dd-yyyy HH:mm:ss"; other invariant-culture forms fall through to
						// TryParse.
						challenge.parsedStartTime = parsedDate;
					} else {
						// Because sometimes setting a date using a date-time picker (UI not text input) will set it in a polymorphic format: 8/20/2018 12:00:00 AM
						if (DateTime.TryParse(challenge.startDateTime, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsedDate)) {
							challenge.parsedStartTime = parsedDate;
						} else {
							// On failure the parsed time keeps DateTime.MinValue, so the challenge
							// counts as started.
							LogIt.Error("ChallengeManager", "Unable to parse date time value from string: " + challenge.startDateTime + " for challenge id: " + challenge.ID);
						}
					}
					if (DateTime.TryParseExact(challenge.endDateTime,
						"MM-dd-yyyy HH:mm:ss",
						System.Globalization.CultureInfo.InvariantCulture,
						System.Globalization.DateTimeStyles.None,
						out parsedDate)) {
						challenge.parsedEndTime = parsedDate;
					} else {
						// Because sometimes setting a date using a date-time picker (UI not text input) will set it in a polymorphic format: 8/20/2018 12:00:00 AM
						if (DateTime.TryParse(challenge.endDateTime, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsedDate)) {
							challenge.parsedEndTime = parsedDate;
						} else {
							// With parsedEndTime left at MinValue, no server time is below it, so
							// the challenge never counts as in progress.
							LogIt.Error("ChallengeManager", "Unable to parse date time value from string:" + challenge.endDateTime + " for challenge id:" + challenge.ID);
						}
					}
				}
			}
			CheckWhichChallengeIsActive();
		}

		/// <summary>
		/// The window is half-open: it includes the start and excludes the end. A null argument
		/// falls back to the shared active challenge. The result is false until server time has
		/// been fetched.
		/// </summary>
		public bool IsChallengeInProgress(ChallengeModeData data = null) {
			if (data == null) {
				data = ActiveChallengeData.challengeData;
			}
			var result = ServerTime.isServerTimeFetched && data != null;
			if (result) {
				var current = ServerTime.GetCurrentServerDateTime();
				result = current >= data.parsedStartTime && current < data.parsedEndTime;
			}
			return result;

		}

		/// <summary>
		/// Returns null when there is no save service, no instance, no saved challenge id, or no
		/// eligible challenge with that id. On success it also overwrites the shared
		/// ActiveChallengeData.challengeData.
		/// </summary>
		public static ActiveChallengeData GetCurrentChallengeState() {
			if (s_saveService == null) {
				return null;
			}
			if (m_instance == null) {
				return null;
			}
			if (string.IsNullOrEmpty(s_saveService.playerData.activeChallengeId)) {
				return null;
			}
			var challengeModeData = m_instance.GetChallengeModeData(s_saveService.playerData.activeChallengeId);
			if (challengeModeData != null) {
				ActiveChallengeData.challengeData = challengeModeData;
			} else {
				Debug.Log("Challenge Mode " + s_saveService.playerData.activeChallengeId + " not found.");
				return null;
			}
			return new ActiveChallengeData(
				s_saveService.playerData.activeChallengeId,
				s_saveService.playerData.challengeProgress,
				s_saveService.playerData.challengeRewardCollected);
		}

		/// <summary>
		/// Starts the challenge afresh: it zeroes progress, clears the reward flag and saves at
		/// once.
		/// </summary>
		public void SetNewChallengeData(ChallengeModeData data) {
			s_saveService.playerData.activeChallengeId = data.ID;
			s_saveService.playerData.challengeProgress = 0;
			s_saveService.playerData.challengeRewardCollected = false;
			s_saveService.Save();
		}

		/// <summary>
		/// The search runs only once the player has reached the last playable level. For example,
		/// with MaxLevelNumber 100, a highestLevelCompletedIndex of 99 gives 99 + 1 &gt;= 100, so
		/// the search runs.
		/// </summary>
		public static void CheckWhichChallengeIsActive() {
			if (s_saveService == null) {
				var scene = SceneManager.GetActiveScene().name;
				// The scene-name check is case-insensitive through ToLower, so scenes containing
				// "leveleditor" do not log this error.
				if (string.IsNullOrEmpty(scene) || !(scene.ToLower().Contains("leveleditor"))) {
					LogIt.Error("Challenge Manager", "Save service not found");
				}
				return;
			}

			if (s_saveService.playerData.highestLevelCompletedIndex + 1 >= MaxPlayableLevel.MaxLevelNumber) {
				// Only logs; challenges then becomes null and the else branch runs.
				if (m_instance == null || m_instance.m_challengeModeDatabase == null) {
					LogIt.Error("ChallengeManager", "m_challengeModeDatabase needs to be assigned.");
				}

				var challenges = m_instance == null || m_instance.m_challengeModeDatabase == null ? null : m_instance.m_challengeModeDatabase.GetChallenges();
				if (challenges != null && challenges.Count > 0) {
					// Challenges are checked in list order, and the first one in progress wins.
					foreach (var challenge in challenges) {
						if (m_instance.IsChallengeInProgress(challenge)) {
							if (s_saveService.playerData.activeChallengeId != challenge.ID) {
								// Saved data switches to the new challenge only when no challenge
								// was saved or the previous reward was collected. Otherwise the
								// old id and progress stay saved, yet challengeData still points
								// at the new challenge.
								if (!string.IsNullOrEmpty(s_saveService.playerData.activeChallengeId)) {
									if (s_saveService.playerData.challengeRewardCollected) {
										m_instance.SetNewChallengeData(challenge);
									}
								} else {
									m_instance.SetNewChallengeData(challenge);
								}
							}
							LogIt.Mukul("Found challenge which is active :" + challenge.ToString());
							ActiveChallengeData.challengeData = challenge;
							return;
						}
					}
				} else {
					LogIt.Garth("ChallengeManager", "Could not find challenges from the ChallengeModeDatabase. challenges == null ? " + (challenges == null));
				}
			}

			// When no challenge was found, challengeData keeps any earlier value and the rank is
			// still fetched for it.
			if (ActiveChallengeData.challengeData != null) {
				// The callback runs asynchronously. Rank and crowns change only on success, and
				// the crowns are not saved here.
				DynamoDB.GetChallengeRankForPlayer(ActiveChallengeData.challengeData.ID, s_saveService.playerData.playerId, (success, data) => {
					LogIt.Mukul("Getting rank for the player:" + s_saveService.playerData.playerId);
					if (success) {
						LogIt.Mukul("GetChallengeRankForPlayer data:" + data.ToString());
						ActiveChallengeData.playerRank = data.playerRank;
						s_saveService.playerData.challengeCrownsAcquired = data.playerCrowns;
					}
				});
			}
		}

		/// <summary>
		/// Saves locally before the network call, so progress survives a failed upload. The reward
		/// flag is left unchanged.
		/// </summary>
		public static void SaveChallengeProgress(ActiveChallengeData data) {
			s_saveService.playerData.activeChallengeId = data.challengeId;
			s_saveService.playerData.challengeProgress = data.progress;
			s_saveService.Save();

			var userId = string.Empty;
			var username = string.Empty;

			// Without a login, userId and username stay empty. With both names, first name "A" and
			// last name "Bcd" give "A B.", while last name "B" gives "A B" with no dot.
			if (FbService.instance.IsLoggedIn) {
				userId = FbService.instance.UserID;
				string fbName = null;
				if (string.IsNullOrEmpty(FbService.instance.FirstName) && string.IsNullOrEmpty(FbService.instance.LastName)) {
					LogIt.Error("Challenge Manager", "Got no first name or last name");
					fbName = string.Empty;
				} else if (string.IsNullOrEmpty(FbService.instance.FirstName) && !string.IsNullOrEmpty(FbService.instance.LastName)) {
					fbName = FbService.instance.LastName;
				} else if (!string.IsNullOrEmpty(FbService.instance.FirstName) && string.IsNullOrEmpty(FbService.instance.LastName)) {
					fbName = FbService.instance.FirstName;
				} else if (!string.IsNullOrEmpty(FbService.instance.FirstName) && !string.IsNullOrEmpty(FbService.instance.LastName)) {
					fbName = FbService.instance.FirstName + " " + FbService.instance.LastName[0];
					if (FbService.instance.LastName.Length > 1) {
						fbName += ".";
					}
				} 
				username = fbName;
			}

			DynamoDB.SetChallengeScoreForPlayer(data.challengeId, s_saveService.playerData.playerId, username, userId, data.progress, (success) => {
				LogIt.Log("Challenge progress save success:" + success);
			});
		}

		/// <summary>
		/// Gives 0 unless challengeIsInProgress. With no reward ranges, any rank up to 100 gives 1
		/// crown, including the default rank 0. Otherwise ranges are inclusive and the last
		/// matching one wins: with {from 1, to 100, amount 1}, rank 50 gives 1 and rank 101 gives
		/// 0.
		/// </summary>
		public static int GetNumberOfCrownsBasedOnRank(int rank = 0) {
			var crownNumber = 0;
			
			if (challengeIsInProgress) {
				if (ActiveChallengeData.challengeData.rewards.Count == 0) {
					if (rank <= 100) {
						crownNumber = 1;
					}
				} else {
					foreach (var reward in ActiveChallengeData.challengeData.rewards) {
						if (rank <= reward.to && rank >= reward.from) {
							crownNumber = reward.amount;
						}
					}
				}
			}

			return crownNumber;
		}


		/// <summary>
		/// Any exception while reading is logged instead of thrown. SetupChallenges is not called
		/// here, so parsed times are not filled.
		/// </summary>
		void LoadJSON(string localPath) {
			if (File.Exists(localPath)) {
				try {
					m_challengeModeDatabase = ScriptableObject.CreateInstance<ChallengeModeDatabase>();
					m_challengeModeDatabase.LoadFromJson(localPath);
				}
				catch (Exception e) {
					LogIt.Error("ChallengeManager", e.Message);
				}
			}
			else {
				LogIt.Error("ChallengeManager", "The file does not exist on the path.");
			}
		}

		/// <summary>
		/// If no SmurfsDynamoDB exists in the scene, the property returns null and searches again
		/// on the next access.
		/// </summary>
		static SmurfsDynamoDB DynamoDB {
			get
			{
				if (m_dynamoDB == null) {
					m_dynamoDB = UnityEngine.Object.FindObjectOfType<SmurfsDynamoDB>();
				}
				return m_dynamoDB;
			}
		}

		/// <summary>
		/// GetCurrentChallengeState also updates the shared challengeData. The result is true only
		/// once server time has reached the end and the reward is still uncollected.
		/// </summary>
		public static bool ShouldRewardPlayerIfChallengeComplete() {
			var current = GetCurrentChallengeState();
			if (current == null || !ServerTime.isServerTimeFetched || m_instance == null) {
				return false;
			}
			LogIt.Garth("ChallengeManager", "currentChallengeData: " + current);
			var mode = m_instance.GetChallengeModeData(current.challengeId);
			var curTime = ServerTime.GetCurrentServerDateTime();
			if (mode != null && curTime >= mode.parsedEndTime && !s_saveService.playerData.challengeRewardCollected) {
				return true;
			}
			return false;
		}
	}
}
