/*
 * Describes one timed streak event as a value type filled from JSON or the constructor, and
 * derives its UTC start, remaining time and display strings from those fields. The start date
 * string is parsed on the first read of parsedStartDate and cached. TimeRemaining depends on that
 * parse and on ServerTime having been fetched. TimeRemainingText and BoostersInOrder format the
 * results for the UI, and the three reward fields line up with the fixed MaxStreakCount of 3.
 */
using System;
using System.Globalization;
using System.Text;
using FullSerializer;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex {
	/// <summary>
	/// OptIn means Json.NET reads and writes only members that carry JsonProperty, so the private
	/// fields below form the JSON contract.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public struct StreakEventData {
		public enum StreakLoseType {
			CompleteDrop = 0,
			OneDrop = 1
		}

		//THIS VALUE IS CONSTANT
		public int MaxStreakCount { get { return 3; } }

		[SerializeField]
		[JsonProperty("id")]
		string m_id;

		[JsonProperty("minVersion")]
		[SerializeField]
		string m_minVersion;

		[JsonProperty("requiredLevel")]
		[SerializeField]
		int m_requiredLevel;

		[SerializeField]
		[JsonProperty("startDate")]
		string m_startDate;

		[JsonProperty("hourDuration")]
		[SerializeField]
		int m_hourDuration;

		[SerializeField]
		[JsonProperty("streakLoseType")]
		StreakEventData.StreakLoseType m_streakLoseType;

		[SerializeField]
		[JsonProperty("firstStreakReward")]
		BoosterTouple m_firstStreakReward;

		[SerializeField]
		[JsonProperty("secondStreakReward")]
		BoosterTouple m_secondStreakReward;

		[JsonProperty("thirdStreakReward")]
		[SerializeField]
		BoosterTouple m_thirdStreakReward;

		/// <summary>
		/// Lazily filled cache of m_startDate as UTC; it has no JsonProperty, so it is never
		/// written to or read from JSON.
		/// </summary>
		DateTime? m_parsedStartDate;

		public StreakEventData(string _id, string _minVersion, int _requiredLevel, string _startDate, int _hourDuration, StreakEventData.StreakLoseType _streakLoseType, BoosterTouple _firstStreakReward, BoosterTouple _secondStreakReward, BoosterTouple _thirdStreakReward) {
			m_id = _id;
			m_minVersion = _minVersion;
			m_requiredLevel = _requiredLevel;
			m_startDate = _startDate;
			m_hourDuration = _hourDuration;
			m_streakLoseType = _streakLoseType;
			m_firstStreakReward = _firstStreakReward;
			m_secondStreakReward = _secondStreakReward;
			m_thirdStreakReward = _thirdStreakReward;

			// A struct constructor must assign every field, so the cache starts empty and is
			// filled on the first read of parsedStartDate.
			m_parsedStartDate = null;
		}

		public DateTime parsedStartDate {
			get {
				if(m_parsedStartDate == null) {
					DateTime parsedDateTime;
					// AssumeUniversal treats a string with no offset as UTC and AdjustToUniversal
					// converts one with an offset, so 10:00 stays 10:00 UTC while 12:00+02:00 also
					// becomes 10:00 UTC.
					if(DateTime.TryParse(m_startDate, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsedDateTime)) {
						m_parsedStartDate = parsedDateTime.ToUniversalTime();
					}
				}

				return m_parsedStartDate.Value;
			}
		}

		public string Id { get { return m_id; } }
		public string MinVersion { get { return m_minVersion; } }
		public int RequiredLevel { get { return m_requiredLevel; } }
		public int HourDuration { get { return m_hourDuration; } }
		public StreakEventData.StreakLoseType LoseType { get { return m_streakLoseType; } }
		public BoosterTouple FirstStreakReward { get { return m_firstStreakReward; } }
		public BoosterTouple SecondStreakReward { get { return m_secondStreakReward; } }
		public BoosterTouple ThirdStreakReward { get { return m_thirdStreakReward; } }

		public TimeSpan? TimeRemaining {
			get {
				if(!ServerTime.isServerTimeFetched) {
					return null;
				}

				// The end is the start plus HourDuration whole hours, so a duration of 48 puts the
				// end two days after the start.
				DateTimeOffset endTime = this.parsedStartDate + new TimeSpan(this.HourDuration, 0, 0); 
				TimeSpan remainingTime = endTime - ServerTime.GetCurrentServerDateTime();

				// An event that has ended reports null, the same as when server time is missing,
				// so callers see no remaining time in either case.
				if(remainingTime <= TimeSpan.Zero) {
					return null;
				}

				return remainingTime;
			}
		}

		public string TimeRemainingText {
			get {
				string result = string.Empty;

				if(TimeRemaining != null && TimeRemaining.Value.TotalSeconds > 0f) {
					// Hours include whole days so the clock never wraps: 1 day, 2 hours, 5 minutes
					// and 9 seconds shows as 26:05:09.
					result = string.Format("{0:00}:{1:00}:{2:00}", TimeRemaining.Value.Hours + (TimeRemaining.Value.Days * 24), TimeRemaining.Value.Minutes, TimeRemaining.Value.Seconds);
				}
				else {
					result = "00:00:00";
				}

				return result;
			}
		}

		public string BoostersInOrder {
			get {
				// Joins the three rewards' booster values with "+" in first, second, third order,
				// so boosters A, B and C give "A+B+C".
				StringBuilder sb = new StringBuilder(FirstStreakReward.booster.ToString());
				sb.Append("+");
				sb.Append(SecondStreakReward.booster.ToString());
				sb.Append("+");
				sb.Append(ThirdStreakReward.booster.ToString());

				return sb.ToString();
			}
		}
	}
}
