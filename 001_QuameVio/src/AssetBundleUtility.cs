/*
 * Maps the running player platform to the folder name under which its built-in asset bundles are
 * stored.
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

                // Editor and any other unlisted platforms land here: an error is logged and null
                // is returned.
                default:
                    Debug.LogError(string.Format("{0} is not a supported RuntimePlatform.", platform));
                    break;
            }

            return null;
        }
    }
}
