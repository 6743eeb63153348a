/*
 * Maps Unity runtime platforms to the folder names used for per-platform asset bundle paths.
 */
using UnityEngine;

namespace QuameVio
{
    public static class AssetBundleUtility
    {
        public static string GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                // Every other platform, including editor platforms such as WindowsEditor, logs an
                // error and returns null, which callers then receive as the platform folder name.
                default:
                    Debug.LogError(string.Format("{0} is not a supported RuntimePlatform.", platform));
                    return null;
            }
        }
		
        public static string GetActivePlatform()
        {
            return GetPlatformForAssetBundles(Application.platform);
        }
    }
}
