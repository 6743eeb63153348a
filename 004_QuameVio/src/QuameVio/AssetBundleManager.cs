using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio
{
    /// <summary>
    /// Wraps one loaded AssetBundle, caches it by the path the caller passed, and picks the variant
    /// file to load.
    /// </summary>
    public class AssetBundleManager
    {
        /// <summary>
        /// The preferred variant of the Asset Bundle to receive when calling LoadFromFile(). 
        /// An example of a use case is for low resolution textures where the preferred variant can be low.
        /// 
        /// Note: changed will take effect after next time LoadFromFile() is called. Already-cached AssetbundleManager
        /// objects will not change variant.
        /// </summary>
        public static string preferredVariant { get; set; }

        /// <summary>
        /// The fallback variant of the Asset Bundle to receive when calling LoadFromFile(). 
        /// The "preferred variant" will be used, and if not available the "fallback variant" will be used, and if not
        /// available the plain version of the bundle will be used.
        /// 
        /// Note: changed will take effect after next time LoadFromFile() is called. Already-cached AssetbundleManager
        /// objects will not change variant.
        /// </summary>
        public static string fallbackVariant { get; set; }

        //Cache of all AssetBundles in the game build.
        private static HashSet<string> s_bundlesIncludedInBuild;
        
        //The AssetBundleManager acts on this asset bundle.
        private AssetBundle m_assetBundle;
        
        //The path at which this asset bundle was loaded from.
        protected string m_assetBundlePath;

        protected bool m_isUnloaded;

        protected AssetBundleManager(AssetBundle assetBundle, string path)
        {
            m_assetBundle = assetBundle;
            m_assetBundlePath = path;
            m_isUnloaded = false;
        }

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

        //This dictionary of asset bundles is for keeping the assets in memory.
        protected static Dictionary<string,AssetBundleManager> s_loadedAssetBundles;
        protected static Dictionary<string, AssetBundleManager> loadedAssetBundles
        {
            get
            {
                if (s_loadedAssetBundles == null)
                {
                    s_loadedAssetBundles = new Dictionary<string, AssetBundleManager>();
                }
                return s_loadedAssetBundles;
            }
        }

        /// <summary>
        /// Loads an asset bundle from the provided path. This is what should be used for loading `AssetBundleManager`s.  
        /// The provided path is checked against the `bundlesIncludedInBuild` project settings. If that bundle
        /// is included in the game build, then this function checks whether the variant bundle is available
        /// in the built-in path first. Then it checks whether the variant bundle is available in the path relative to the file,
        /// the provided path, falling back to the built-in path again. Then the same check is made with the fall back variant.
        /// 
        /// If the plain (invariant of) the bundle is included in the game build, then the built-in path is checked as the source
        /// for the bundle. Otherwise, lastly, the provided path is used as the source.
        /// </summary>
        /// <param name="path">Path.</param>
        public static AssetBundleManager LoadFromFile(string path)
        {
			// The cache key is the requested path, not the corrected one, so a later change of
			// variant does not affect bundles already cached.
			if (loadedAssetBundles.ContainsKey(path))
            {
                return loadedAssetBundles[path];
            }
            else
            {
                AssetBundleManager result = null;
                bool enableWebClient = false;
                if (!enableWebClient)
                {
                    string p = CorrectPath(path);
                    AssetBundle bundle = AssetBundle.LoadFromFile(p);
                    // A failed load returns null, and nothing is cached, so the next call tries
                    // again.
                    if (bundle)
                    {
                        result = new AssetBundleManager(bundle, path);
                    }
                }
                if (result != null && !loadedAssetBundles.ContainsKey(path))
                {
                    loadedAssetBundles.Add(path, result);
                }
                return result;
            }
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            // Works on a copy because Unload removes entries from the dictionary while it is being
            // iterated.
            var values = new AssetBundleManager[loadedAssetBundles.Count];
            loadedAssetBundles.Values.CopyTo(values, 0);
            foreach (var assetBundleManager in values)
            {
                assetBundleManager.Unload(unloadAllObjects);
            }
        }

        /// <summary>
        /// Unloads the bundle if it exists in the game memory. Will only unload it if it was
        /// loaded via LoadFromFile.
        /// 
        /// </summary>
        /// <param name="assetBundlePath">Asset bundle path.</param>
        public static void UnloadBundleIfExists(string assetBundlePath)
        {
            if (loadedAssetBundles.ContainsKey(assetBundlePath))
            {
                // Unload already removes the entry, so the Remove below has nothing left to
                // remove.
                loadedAssetBundles[assetBundlePath].Unload(true);
                loadedAssetBundles.Remove(assetBundlePath);
            }
        }

        /// <summary>
        /// Loads an asset from the bundle located at the path indicated in the string argument to LoadFromFile.
        /// </summary>
        /// <returns>The asset.</returns>
        /// <param name="name">Name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public virtual T LoadAsset<T>(string name) where T : Object
        {
            // After Unload, m_assetBundle is null, so this check gives a clear exception instead
            // of a null dereference.
            if (m_isUnloaded)
            {
                throw new System.Exception("AssetBundleManager has been unloaded but you're still trying to load an asset from it.");
            }
            return m_assetBundle.LoadAsset<T>(name);
        }
        
        /// <summary>
        /// Loads an asset from the bundle located at the path indicated in the string argument to LoadFromFile.
        /// </summary>
        /// <returns>The asset.</returns>
        /// <param name="name">Name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public virtual AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            if (m_isUnloaded)
            {
                throw new System.Exception("AssetBundleManager has been unloaded but you're still trying to load an asset from it.");
            }
            return m_assetBundle.LoadAssetAsync<T>(name);
        }

        /// <summary>
        /// Unload the AssetBundle and remove it from the cache.
        /// </summary>
        /// <param name="unloadAllLoadedObjects"></param>
        public virtual void Unload(bool unloadAllLoadedObjects)
        {
            // A second call does nothing, because the bundle has already been released.
            if (!m_isUnloaded)
            {
                if (loadedAssetBundles.ContainsKey(m_assetBundlePath))
                {
                    loadedAssetBundles.Remove(m_assetBundlePath);
                }
                m_assetBundle.Unload(unloadAllLoadedObjects);
                m_assetBundle = null;
                m_isUnloaded = true;
            }
        }
        

        /// <summary>
        /// Order of lookup: preferred variant built in, then preferred variant next to path, then
        /// fallback built in, then fallback next to path, then plain built in, then the path
        /// itself. For example "ui" with preferred "hd" first looks for "ui.hd".
        /// </summary>
        private static string CorrectPath(string path)
        {
            AssetBundleManagerSettings environment = AssetBundleManagerSettings.instance;
            string fileName = Path.GetFileName(path);

            string bundleNameWithPreferredVariant;
            // Variants only matter if preferred is set.
            if (!string.IsNullOrEmpty(preferredVariant))
            {
                bundleNameWithPreferredVariant = string.Format("{0}.{1}", fileName, preferredVariant);
                if (bundlesIncludedInBuild.Contains(bundleNameWithPreferredVariant))
                {
                    // Preferred variants are used only if we are in the bundlesIncludedInBuild.
                    return Path.Combine(environment.builtInAssetBundlesPath, bundleNameWithPreferredVariant);
                }
                var fileDirectory = Path.GetDirectoryName(path);
                var withVariant = Path.Combine(fileDirectory, bundleNameWithPreferredVariant);

                // Give the path variant bundle next if it exists
                if (File.Exists(withVariant))
                {
                    return withVariant;
                }
            }
            string bundleNameWithFallbackVariant;
            if (!string.IsNullOrEmpty(fallbackVariant))
            {
                bundleNameWithFallbackVariant = string.Format("{0}.{1}", fileName, fallbackVariant);
                if (bundlesIncludedInBuild.Contains(bundleNameWithFallbackVariant))
                {
                    // Fallback variants are used only if we are in the bundlesIncludedInBuild.
                    return Path.Combine(environment.builtInAssetBundlesPath, bundleNameWithFallbackVariant);
                }
                var fileDirectory = Path.GetDirectoryName(path);
                var withVariant = Path.Combine(fileDirectory, bundleNameWithFallbackVariant);

                // Give the path variant bundle next if it exists
                if (File.Exists(withVariant))
                {
                    return withVariant;
                }
            }
            // The plain name is matched against the build list only by file name, so the directory
            // in path is ignored for built-in bundles.
            if (bundlesIncludedInBuild.Contains(fileName))
            {
                return Path.Combine(environment.builtInAssetBundlesPath, fileName);
            }
            else
            {
                // Use the path if that doesn't work.
                var fileDirectory = Path.GetDirectoryName(path);
                var withVariant = Path.Combine(fileDirectory, fileName);
                if (File.Exists(withVariant))
                {
                    return withVariant;
                }
                else
                {
                    // When nothing matches, the original path is returned and
                    // AssetBundle.LoadFromFile fails on it if no file is there.
                    return path;
                }
            }
        }
    }
}
