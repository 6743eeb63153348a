/*
 * Value type that pairs a bundle id and a minimum app version string with one BoosterTouple
 * reward. Json.NET reads and writes only the fields marked JsonProperty, under the names bundleId,
 * minVersion and bundleReward, and Unity serializes the same private fields through
 * SerializeField. From code, the values can be read only through the properties and set only
 * through the constructor.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Data structure for IAP bundle rewards.
    /// </summary>
    
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public struct IAPBundleData
    {
        [SerializeField]
        [JsonProperty(PropertyName = "bundleId")]
        string m_bundleId;
        public string BundleId {
            get { return m_bundleId; }
        }

        [JsonProperty(PropertyName = "minVersion")]
        [SerializeField]
        string m_minVersion;
        public string MinVersion {
            get { return m_minVersion; }
        }

        [SerializeField]
        [JsonProperty(PropertyName = "bundleReward")]
        BoosterTouple m_bundleReward;
        public BoosterTouple BundleReward {
            get { return m_bundleReward; }
        }

        /// <summary>
        /// The arguments are stored as given, with no check on null or on the format of the version
        /// string.
        /// </summary>
        public IAPBundleData(
            string _bundleId,
            string _minVersion,
            BoosterTouple _bundleReward)
        {
            this.m_bundleId = _bundleId;
            this.m_minVersion = _minVersion;
            this.m_bundleReward = _bundleReward;
        }
    }
}
