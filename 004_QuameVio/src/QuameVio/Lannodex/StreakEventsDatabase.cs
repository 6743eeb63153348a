/*
 * Holds streak events grouped by cohort and answers two lookups: the first event that is live at a
 * given time for a player's cohort, level and app version, and any event by id. The list can be
 * replaced directly, written out as encrypted JSON, or read back from such a file. A read that
 * fails to deserialize leaves the current list in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullInspector;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex {
	[CreateAssetMenu]
	public class StreakEventsDatabase : ScriptableObject {
		[SerializeField]
		string m_spreadSheetId;

		[SerializeField]
		string m_tableNameInSheet;

		[SerializeField]
		List<StreakEventsCohortDataPair> m_cohortDataList;

		bool m_stopLogSpam;

		// Returns a null StreakEventData if the date does not land within any event
		public StreakEventData? GetEventByDate(DateTime dateTime, int highestLevelPlayed, string cohortGroup) {
			if(m_cohortDataList is null) {
				return null;
			}

			for(int i = 0; i < m_cohortDataList.Count; ++i) {
				StreakEventsCohortDataPair cohortData = m_cohortDataList[i];

				// Cohorts are matched by exact string, so events in other cohorts are never
				// returned by date, though GetEventDataById still finds them.
				if(cohortData.cohort != cohortGroup) {
					continue;
				}

				for(int j = 0; j < m_cohortDataList[i].events.Count; j++) {
					StreakEventsCohortDataPair cohortDataPair = m_cohortDataList[i];
					StreakEventData streakEventData = cohortDataPair.events[j];
					DateTime eventStartTime = streakEventData.parsedStartDate;
					DateTime eventEndTime = eventStartTime.Add(new TimeSpan(streakEventData.HourDuration, 0, 0));

					if(highestLevelPlayed < streakEventData.RequiredLevel) {
						continue;
					}
					if(!MeetsVersionRequirement(streakEventData)) {
						continue;
					}

					// The window includes its start and excludes its end: an event starting at
					// 10:00 with HourDuration 24 matches at 10:00 but not at 10:00 the next day.
					// The first matching event in list order wins.
					if(dateTime >= eventStartTime && dateTime < eventEndTime) {
						return streakEventData;
					}
				}
			}

			return null;
		}

		// Returns a null StreakEventData if no event has the given id
		public StreakEventData? GetEventDataById(string eventId) {
			if(m_cohortDataList is null) {
				return null;
			}

			for(int i = 0; i < m_cohortDataList.Count; ++i) {
				for(int j = 0; j < m_cohortDataList[i].events.Count; j++) {
					StreakEventsCohortDataPair cohortDataPair = m_cohortDataList[i];
					StreakEventData streakEventData = cohortDataPair.events[j];

					if(streakEventData.Id == eventId) {
						return streakEventData;
					}
				}
			}

			return null;
		}

		public void RetrieveDataFromGoogleSheet() {
		}

		public void UpdateData(List<StreakEventsCohortDataPair> _cohortDataList) {
			m_cohortDataList = _cohortDataList;
		}

		public void SaveToJson(string filename) {
			// Content is serialized with Json.NET and then encrypted, and ".json" is appended to
			// the name, so LoadFromJsonFile must be given the name with that extension.
			string rawContent = SerializationHelpers.SerializeToContent<List<StreakEventsCohortDataPair>, JsonNetSerializer>(m_cohortDataList);
			rawContent = Encryption.Encrypt(rawContent);

			File.WriteAllText(filename + ".json", rawContent);
		}

		public void LoadFromJsonFile(string pathToJsonFileWithExtension) {
			string rawFileContent = File.ReadAllText(pathToJsonFileWithExtension);

			LoadFromJsonString(rawFileContent);
		}

		void LoadFromJsonString(string json) {
			// Input must be in the form SaveToJson writes, since it is decrypted before it is
			// deserialized.
			json = Encryption.Decrypt(json);
			List<StreakEventsCohortDataPair> readCohortData = null;

			try {
				readCohortData = SerializationHelpers.DeserializeFromContent<List<StreakEventsCohortDataPair>, JsonNetSerializer>(json);
			}
			catch(Exception) {
				readCohortData = null;
				// The exception goes on to the caller, and the finally block then sees null and
				// keeps the existing list.
				throw;
			}
			finally {
				if(readCohortData is object) {
					m_cohortDataList = readCohortData;
				}
			}
		}

		bool MeetsVersionRequirement(StreakEventData streakEventData) {
			// The app version is trimmed. An empty value falls back to 0.0.0 after logging, as
			// does a value that fails to parse.
			string appVersionString = Application.version.Trim();

			if(string.IsNullOrEmpty(appVersionString)) {
				LogIt.Error("StreakEventDatabase", "Unexpected appVersionString " + appVersionString);
				appVersionString = "0.0.0";
			}

			Version appVersion;
			try {
				appVersion = new Version(appVersionString);
			}
			catch(Exception e) {
				LogIt.Error("StreakEventDatabase", "Unable to parse appVersionString " + appVersionString + ". Received " + e + ": " + e.Message);
				appVersion = new Version(0, 0, 0);
			}

			var minMinimapVersionString = streakEventData.MinVersion;

			// An event with no minimum version is open to every app version, while a minimum that
			// cannot be parsed excludes the event.
			if(string.IsNullOrEmpty(minMinimapVersionString)) {
				return true;
			}

			Version minappVersion;
			try {
				minappVersion = new Version(minMinimapVersionString);
			}
			catch(Exception e) {
				LogIt.Error("StreakEventDatabase", "Unable to parse minimapMinVersionString. Received " + e + ": " + e.Message);
				return false;
			}

			// System.Version compares each component as a number, so app 1.10.0 meets a minimum of
			// 1.9.0.
			return (appVersion >= minappVersion);
		}
	}
}
