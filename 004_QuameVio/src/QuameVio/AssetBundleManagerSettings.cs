/*
 * Project-wide settings asset that AssetBundleManager reads to find bundles copied into
 * StreamingAssets and to know which bundle names ship with the build. Both folder properties
 * append the active platform name from AssetBundleUtility, so each platform resolves to its own
 * subfolder.
 */
using System.IO;
using UnityEngine;

namespace QuameVio
{
    public class AssetBundleManagerSettings : ScriptableObject
    {
        private const string assetBundleSettingsAssetName = "AssetBundleManagerSettings";

        private static AssetBundleManagerSettings s_instance;
        
        public static AssetBundleManagerSettings instance
        {
            get
            {
                // Loaded lazily from a Resources asset with this name; if none exists the result
                // is null and the load is retried on the next access.
                if (s_instance == null)
                {
                    s_instance = Resources.Load<AssetBundleManagerSettings>(assetBundleSettingsAssetName);
                }
                return s_instance;
            }
        }

        public string builtInAssetBundlesPath
        {
            get
            {
                var platform = AssetBundleUtility.GetActivePlatform();
                // For example, on Android with the default folder this yields
                // <streamingAssetsPath>/AssetBundles/Android.
                return Path.Combine(Path.Combine(Application.streamingAssetsPath, m_builtInAssetBundlesPath), platform);
            }
        }

        // The directory where the bundles were copied into the streaming assets
        // path for inclusion in the build.
        [SerializeField]
        string m_builtInAssetBundlesPath = "AssetBundles";
        

        [SerializeField]
        string[] m_bundlesIncludedInBuild;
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
        string m_assetBundlesBuildPath = "../AssetBundles";
        public string assetBundlesBuildPath
        {
            get
            {
                var platform = AssetBundleUtility.GetActivePlatform();

                // GetFullPath collapses the default ../, so a data path of Proj/Assets gives
                // Proj/AssetBundles/<platform>, outside the Assets folder.
                return Path.GetFullPath(Path.Combine(Path.Combine(Application.dataPath, m_assetBundlesBuildPath), platform));
            }
        }


        [SerializeField]
        AssetBundleManagerMode m_activeMode;
        public AssetBundleManagerMode activeMode
        {
            get
            {
                return m_activeMode;
            }

            set
            {
                m_activeMode = value;
            }
        }
    }
}
