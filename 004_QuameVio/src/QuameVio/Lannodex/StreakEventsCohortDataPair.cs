/*
 * JSON pairing of a cohort name with its streak events. OptIn serialization writes only the
 * "cohort" and "events" fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuameVio.Lannodex {

	[System.Serializable]
	[JsonObject (MemberSerialization.OptIn)]
	public struct StreakEventsCohortDataPair {
		[JsonProperty("cohort")]
		public string cohort;
		[JsonProperty("events")]
		public List<StreakEventData> events;
	}
}
