// Stand-in for the Unity engine's AssetBundle. A bundle file is read as a zip archive whose entries are asset
// files, each turned into an engine object the way Resources reads its files; a missing file gives null, as the
// engine does. Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }

    public class AssetBundle : Object
    {
        static readonly Dictionary<string, AssetBundle> s_loaded = new Dictionary<string, AssetBundle>();
        string m_path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            string full = Path.GetFullPath(path);
            if (s_loaded.ContainsKey(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { m_path = full, name = Path.GetFileName(path) };
            s_loaded[full] = bundle;
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(m_path))
                    foreach (var entry in zip.Entries)
                    {
                        string entryName = Path.GetFileNameWithoutExtension(entry.FullName);
                        if (!string.Equals(entryName, name, StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(entry.FullName, name, StringComparison.OrdinalIgnoreCase)) continue;
                        string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(entry.FullName));
                        entry.ExtractToFile(temp);
                        try
                        {
                            var asset = AssetFile.Read(temp, type);
                            if (asset != null) asset.name = entryName;
                            return asset;
                        }
                        finally { File.Delete(temp); }
                    }
            }
            catch (InvalidDataException) { }
            return null;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            request.m_asset = LoadAsset(name, typeof(T));
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_loaded.Remove(m_path);
            m_destroyed = true;
        }
    }
}
