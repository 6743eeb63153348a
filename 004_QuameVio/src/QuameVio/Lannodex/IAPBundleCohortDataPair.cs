/*
 * JSON pairing of a cohort name with its IAP bundle list. OptIn serialization writes only the two
 * marked fields. The list field iapbundles maps to the key "bundles".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuameVio.Lannodex {

	[System.Serializable]
	[JsonObject (MemberSerialization.OptIn)]
	public struct IAPBundleCohortDataPair {
		[JsonProperty("cohort")]
		public string cohort;
		[JsonProperty("bundles")]
		public List<IAPBundleData> iapbundles;
	}
}
