/*
 * Holds serialized settings for locating built-in asset bundles and exposes them through a
 * singleton loaded lazily from Resources. builtInAssetBundlesPath puts the configured folder and
 * the platform folder under StreamingAssets, and bundlesIncludedInBuild lists the bundle file
 * names that ship there.
 */
using System.IO;
using UnityEngine;

namespace QuameVio
{
    public class AssetBundleManagerSettings : ScriptableObject
    {
        private const string assetBundleSettingsAssetName = "AssetBundleManagerSettings";

        /// <summary>
        /// Loaded once from a Resources asset with this name; stays null if that asset is missing.
        /// </summary>
        public static AssetBundleManagerSettings instance
        {
            get
            {
                // While the asset is missing, this check fails on every access, so the Resources
                // lookup is repeated each time.
                if (s_instance == null)
                {
                    s_instance = Resources.Load<AssetBundleManagerSettings>(assetBundleSettingsAssetName);
                }

                return s_instance;
            }
        }

        private static AssetBundleManagerSettings s_instance = null;

        /// <summary>
        /// Recomputed on each call, e.g. on Android:
        /// &lt;streamingAssetsPath&gt;/AssetBundles/Android.
        /// </summary>
        public string builtInAssetBundlesPath
        {
            get
            {
                var platform = AssetBundleUtility.GetPlatformForAssetBundles(Application.platform);
                var path = Path.Combine(Path.Combine(Application.streamingAssetsPath, m_builtInAssetBundlesPath), platform);
                return path;
            }
        }

        public string[] bundlesIncludedInBuild
        {
            get
            {
                return m_bundlesIncludedInBuild;
            }
            set
            {
                m_bundlesIncludedInBuild = value;
            }
        }

        [SerializeField]
        private string m_builtInAssetBundlesPath = "AssetBundles";

        /// <summary>
        /// Entries are matched exactly against file names, so variant bundles must be listed with
        /// their suffix, e.g. "chars.hd".
        /// </summary>
        [SerializeField]
        private string[] m_bundlesIncludedInBuild;
    }
}
