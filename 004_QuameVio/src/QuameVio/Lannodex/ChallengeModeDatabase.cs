/*
 * Holds the serialized list of challenge definitions, filled from the Unity asset or overwritten
 * from JSON text, and returns only challenges that pass an eligibility check on crown count and
 * minimum app version. JsonUtility maps ChallengeModeData fields to JSON keys. ChallengeManager
 * later fills parsedStartTime and parsedEndTime from the date strings. GenerateTests replaces the
 * list with back-to-back synthetic challenges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex {
	[Serializable]
	public class ChallengeModeData {
		public string ID = string.Empty;
		public bool drawer = false;

		// specific to mission type
		public List<BubbleColorMask> color = new List<BubbleColorMask>();
		public List<string> superType = new List<string>();
		public List<int> superSelect = new List<int>();

		// multiple quantity add rewards
		public List<RewardDataForCrowns> rewards = new List<RewardDataForCrowns>();
		public EventMissionType missionType;
		/// <summary>
		/// These defaults are patterns, not dates, so both parse attempts in ChallengeManager fail
		/// and the parsed times stay at MinValue.
		/// </summary>
		public string startDateTime = "mm/dd/yyyy hh:mm:ss";
		public string endDateTime = "mm/dd/yyyy hh:mm:ss";
		/// <summary>
		/// Parsed with System.Version, which needs at least major.minor. "0.0.0" is satisfied by
		/// any app version that parses.
		/// </summary>
		public string MinVersion = "0.0.0";
		public DateTime parsedStartTime = DateTime.MinValue; // only intended to be shimmied into this on local instances
		public DateTime parsedEndTime = DateTime.MinValue; // only intended to be shimmied into this on local instances
		public string blurbId = string.Empty;
		/// <summary>
		/// A value of zero or less makes the challenge ineligible in IsEligible.
		/// </summary>
		public int numberOfPlayersToGetCrown = 100;

	    /// <summary>
	    /// One inclusive rank range, from to to, paying amount crowns; read by
	    /// ChallengeManager.GetNumberOfCrownsBasedOnRank.
	    /// </summary>
	    [Serializable]
	    public class RewardDataForCrowns
	    {
	        public int from;
	        public int to;
	        public int amount;
	    }
	}

	public class ChallengeModeDatabase : ScriptableObject {

		static bool stopLogSpam;

		[SerializeField]
		List<ChallengeModeData> data = new List<ChallengeModeData>();

		// place holder method to retrieve data from google sheets
		// it is not expected to return immediately, so callbacks are recommended
		public void RetrieveDataFromGoogleSheet() {
		}

		/// <summary>
		/// A MinVersion that does not parse rejects the challenge, while an app version that does
		/// not parse counts as 0.0.0. With MinVersion "1.3", app "1.2.5" fails. App "1.3.0" passes,
		/// because "1.3" has an undefined build number and so ranks below 1.3.0.
		/// </summary>
		bool IsEligible(ChallengeModeData challenge) {
			if (challenge == null) {
				Debug.LogError("null challenge");
				return false;
			}

			//check numberOfPlayersToGetCrown should be more than 0
			if(challenge.numberOfPlayersToGetCrown <= 0) {
				LogIt.Error(this, "Challenge ID " + challenge.ID + " has numberOfPlayersToGetCrown set to " + challenge.numberOfPlayersToGetCrown);
				return false;
			}

			Version challengeMinVersion;
			try {
				challengeMinVersion = new Version(challenge.MinVersion);
			} catch(Exception e) {
				Debug.LogError("Unable to parse challengeMinVersionString. Received " + e + ": " + e.Message);
				return false;
			}

			var version = default(Version);
			try {
				version = new Version(Application.version);
			} catch (Exception) {
				version = new Version(0, 0, 0);
			}

			return version >= challengeMinVersion;
		}

		/// <summary>
		/// Returns the first entry whose ID matches and that is eligible, so with duplicate IDs an
		/// ineligible earlier entry is skipped.
		/// </summary>
		public ChallengeModeData GetChallengeInfo(string challengeId) {
			if (data == null || data.Count <= 0) {
				Debug.LogWarning("ChallengeModeDatabase doesn't seem to have any Challenge infos.");
				return null;
			}
			for (var i = 0; i < data.Count; ++i) {
				if (data [i].ID == challengeId && IsEligible(data[i])) {
					return data [i];
				}
			}
			Debug.LogWarning("Cannot find Challenge info for " + challengeId);
			return null;
		}

		// Save to JSON file for testing purposes only
		public void SaveToJson(string filename) {
			string json = JsonUtility.ToJson(this);
			// ".json" is appended, so pass the name without an extension.
			File.WriteAllText(filename + ".json", json);
		}

		// Update the object with data from the JSON file
		// If your data structures are different, then FromJsonOverwrite will do what you need.
		public void LoadFromJson(string filename) {
			// File.ReadAllText throws when the file is missing. FromJsonOverwrite changes only the
			// fields present in the JSON, and others keep their current values.
			string json = File.ReadAllText(filename);
			JsonUtility.FromJsonOverwrite (json, this);
		}

		[ContextMenu ("Test Challenge Mode JSON Load")]
		public void TestLoadFromJson() {
			// Relative path, resolved against the process working directory.
			LoadFromJson("ChallengeList.json");
		}

		/// <summary>
		/// Builds a new list on every call, skipping null and ineligible entries. It never returns
		/// null.
		/// </summary>
		public List<ChallengeModeData> GetChallenges() {
			List<ChallengeModeData> availableChallenges = new List<ChallengeModeData>();
			if (data == null) {
				LogIt.Error(this, "Unexpected null data");
				return availableChallenges;
			}
			for(int i = 0; i < data.Count; i++) {
				if(data[i] == null) {
					LogIt.Error(this, "Came across a null data[n].");
					// skip nulls
				} else if(IsEligible(data[i])) {
					availableChallenges.Add(data[i]);
				}
			}
			return availableChallenges;
		}

		/// <summary>
		/// Clears the list, then fills 30 days with 20-minute challenges, each followed by a
		/// 5-minute gap. The count comes from 30 days of ticks divided by 25 minutes of ticks,
		/// giving 43200 / 25 = 1728 challenges.
		/// </summary>
		public void GenerateTests() {
			LogIt.Warn(this, "Need to add support for testing all challenge types. Currently only tests one kind of challenge.");
			if (data == null) {
				data = new List<ChallengeModeData>();
			}
			data.Clear();
			var endTime = DateTimeOffset.Now + TimeSpan.FromDays(30);
			var startTime = DateTimeOffset.Now;
			var challengeLength = TimeSpan.FromMinutes(20);
			var challengeDayLength = TimeSpan.FromMinutes(5);
			var interval = challengeLength + challengeDayLength;

			var generatedTimeRange = endTime - startTime;
			var numCases = generatedTimeRange.Ticks / interval.Ticks;

			LogIt.Log(this, "Generating " + numCases + " challenges.");
			for (var i = 0; i < numCases; ++i) {
				var d = new ChallengeModeData();
				d.ID = "Test " + startTime;
				d.MinVersion = "1.3";
				d.blurbId = "HeftysChallenge_PopBlueBubbles";
				if (d.color == null) {
					d.color = new List<BubbleColorMask>();
				}
				d.color.Clear();
				d.color.Add(BubbleColorMask.blue);
				d.drawer = false;
				var ed = startTime + challengeLength;
				// Written in UTC in the exact format that ChallengeManager tries first.
				d.endDateTime = ed.UtcDateTime.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
				d.missionType = EventMissionType.PopBubbles;
				d.numberOfPlayersToGetCrown = 100;
				d.parsedEndTime = ed.UtcDateTime;
				d.parsedStartTime = startTime.UtcDateTime;
				d.startDateTime = startTime.UtcDateTime.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
				d.rewards = new List<ChallengeModeData.RewardDataForCrowns>();
				d.rewards.Add(new ChallengeModeData.RewardDataForCrowns() {
					from = 1,
					to = 100,
					amount = 1
				});

				data.Add(d);

				startTime = startTime + interval;
			}
		}
	}
}
