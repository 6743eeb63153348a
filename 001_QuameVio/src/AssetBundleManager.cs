/*
 * Finds an asset bundle file, trying variants first and bundles shipped with the build before
 * other folders, then wraps the loaded Unity AssetBundle so assets can be read from it and it can
 * be unloaded. LoadFromFile passes the path through CorrectPath, which tries the preferred
 * variant, then the fallback variant, then the plain name. For each name it picks the built-in
 * StreamingAssets folder when the settings list that name, or else the caller's directory when a
 * file exists there. The two variant properties are shared static state, so set them before
 * loading.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuameVio
{
    public class AssetBundleManager
    {
        /// <summary>
        /// Appended after a dot to the bundle file name, e.g. "hd" turns "chars" into "chars.hd";
        /// null or empty skips this step.
        /// </summary>
        public static string preferredVariant { get; set; }

        /// <summary>
        /// Tried only when the preferred variant is unset or no file for it is found.
        /// </summary>
        public static string fallbackVariant { get; set; }

        /// <summary>
        /// Built once on first access and cached; if the settings asset or its list is missing, an
        /// empty set is cached, so every bundle is then looked up on disk only.
        /// </summary>
        private static HashSet<string> bundlesIncludedInBuild
        {
            get
            {
                if (s_bundlesIncludedInBuild == null)
                {
                    if (AssetBundleManagerSettings.instance != null && AssetBundleManagerSettings.instance.bundlesIncludedInBuild != null)
                    {
                        s_bundlesIncludedInBuild = new HashSet<string>(AssetBundleManagerSettings.instance.bundlesIncludedInBuild);
                    }
                    else
                    {
                        s_bundlesIncludedInBuild = new HashSet<string>();
                    }
                }

                return s_bundlesIncludedInBuild;
            }
        }

        private static HashSet<string> s_bundlesIncludedInBuild = null;

        private AssetBundle m_assetBundle;

        protected AssetBundleManager(AssetBundle assetBundle)
        {
            m_assetBundle = assetBundle;
        }

        /// <summary>
        /// Returns null when no file is found at the resolved path or Unity fails to load it.
        /// </summary>
        public static AssetBundleManager LoadFromFile(string path)
        {
            // The corrected path may point into StreamingAssets, where File.Exists can report
            // false on some platforms, so built-in bundles skip that check.
            path = CorrectPath(path);
            if (bundlesIncludedInBuild.Contains(Path.GetFileName(path)) || File.Exists(path))
            {
                var assetBundle = AssetBundle.LoadFromFile(path);
                // UnityEngine.Object converts to false when null, which is what
                // AssetBundle.LoadFromFile returns on failure.
                if (assetBundle)
                {
                    return new AssetBundleManager(assetBundle);
                }
            }

            return null;
        }

        public virtual T LoadAsset<T>(string name) where T : Object
        {
            return m_assetBundle.LoadAsset<T>(name);
        }

        /// <summary>
        /// Passing true also destroys assets already loaded from this bundle.
        /// </summary>
        public virtual void Unload(bool unloadAllLoadedObjects)
        {
            m_assetBundle.Unload(unloadAllLoadedObjects);
        }

        /// <summary>
        /// Example: path "Downloads/chars" with preferred variant "hd" first checks whether
        /// "chars.hd" is listed as built in, giving
        /// &lt;streamingAssets&gt;/AssetBundles/&lt;platform&gt;/chars.hd; if not, it returns
        /// Downloads/chars.hd when that file exists. Only then are the fallback variant and the
        /// plain name tried the same way. settings is only dereferenced after a name matches the
        /// built-in set, which can be non-empty only when the settings asset loaded.
        /// </summary>
        private static string CorrectPath(string path)
        {
            var settings = AssetBundleManagerSettings.instance;
            var fileName = Path.GetFileName(path);

            // Replace with preferred variant.
            if (!string.IsNullOrEmpty(preferredVariant))
            {
                var variant = string.Format("{0}.{1}", fileName, preferredVariant);
                if (bundlesIncludedInBuild.Contains(variant))
                {
                    return Path.Combine(settings.builtInAssetBundlesPath, variant);
                }
                else
                {
                    // Can only check if file exists outside of StreamingAssets path.
                    var directoryName = Path.GetDirectoryName(path);
                    var variantPath = Path.Combine(directoryName, variant);
                    if (File.Exists(variantPath))
                    {
                        return variantPath;
                    }
                }
            }

            // Replace with fallback variant.
            if (!string.IsNullOrEmpty(fallbackVariant))
            {
                var variant = string.Format("{0}.{1}", fileName, fallbackVariant);
                if (bundlesIncludedInBuild.Contains(variant))
                {
                    return Path.Combine(settings.builtInAssetBundlesPath, variant);
                }
                else
                {
                    // Can only check if file exists outside of StreamingAssets path.
                    var directoryName = Path.GetDirectoryName(path);
                    var variantPath = Path.Combine(directoryName, variant);
                    if (File.Exists(variantPath))
                    {
                        return variantPath;
                    }
                }
            }

            // For built-in bundles the directory of the input path is dropped and only the file
            // name is kept.
            if (bundlesIncludedInBuild.Contains(fileName))
            {
                return Path.Combine(settings.builtInAssetBundlesPath, fileName);
            }
            else
            {
                // Can only check if file exists outside of StreamingAssets path.
                var directoryName = Path.GetDirectoryName(path);
                var bundlePath = Path.Combine(directoryName, fileName);
                if (File.Exists(bundlePath))
                {
                    return bundlePath;
                }
            }

            // Bundle file is not yet found, return original path.
            return path;
        }
    }
}
