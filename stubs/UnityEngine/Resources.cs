// Stand-in for the Unity engine's Resources: reads the files under every Assets/**/Resources/ folder. A PNG or JPEG
// loads as a Texture2D (or Sprite) of its size, a sound file as an AudioClip, another text or binary file as a
// TextAsset; a ScriptableObject, an AnimationClip or a prefab is a .json file of serialized fields (read as JsonUtility
// reads them; a prefab file lists "components" with their "$type" and "children", and a field may name another part of
// the same prefab as "./path"); a name with no file gives null, as the engine does. Not the engine: a plain host that
// lets the game's code run headless.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }

    public static class Resources
    {
        static Dictionary<string, List<string>> s_index;
        static string s_indexedRoot;
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

        /// <summary>Resource path (no extension, '/' separators) to the files that carry it.</summary>
        static Dictionary<string, List<string>> Index
        {
            get
            {
                string root = Application.dataPath;
                if (s_index != null && s_indexedRoot == root) return s_index;
                s_index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                s_indexedRoot = root;
                s_cache.Clear();
                if (!Directory.Exists(root)) return s_index;
                foreach (var dir in Directory.GetDirectories(root, "Resources", SearchOption.AllDirectories))
                    foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    {
                        if (file.EndsWith(".meta", StringComparison.Ordinal)) continue;
                        string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
                        string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                        if (!s_index.TryGetValue(key, out var list)) s_index[key] = list = new List<string>();
                        list.Add(file);
                    }
                return s_index;
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Trim('/');
            if (!Index.TryGetValue(path, out var files)) return null;
            var key = (path, systemTypeInstance);
            if (s_cache.TryGetValue(key, out var cached) && cached) return cached;
            foreach (var file in files)
            {
                var asset = AssetFile.Read(file, systemTypeInstance);
                if (asset == null) continue;
                asset.name = Path.GetFileName(path);
                s_cache[key] = asset;
                return asset;
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            int readyFrame = Time.frameCount + 1;
            bool loaded = false;
            request.m_isDone = () =>
            {
                if (!loaded && Time.frameCount >= readyFrame)
                {
                    loaded = true;
                    request.m_asset = Load(path, type);
                }
                return loaded;
            };
            return request;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? string.Empty).Trim('/');
            string prefix = path.Length == 0 ? string.Empty : path + "/";
            return Index.Keys.Where(k => k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(k => k, StringComparer.Ordinal)
                .Select(k => Load(k, systemTypeInstance)).Where(o => o != null).ToArray();
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var kv in s_cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).ToArray()) s_cache.Remove(kv.Key);
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        internal static void Clear()
        {
            s_index = null;
            s_cache.Clear();
        }
    }

    /// <summary>Turns an asset file into the engine object a loader asks for.</summary>
    internal static class AssetFile
    {
        internal static Object Read(string file, Type type)
        {
            bool json = file.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && (type == typeof(Object) || typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                texture.LoadImage(File.ReadAllBytes(file));
                return type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : (Object)texture;
            }
            if ((ext == ".wav" || ext == ".ogg" || ext == ".mp3") && (type == typeof(Object) || type == typeof(AudioClip)))
                return new AudioClip { m_length = WavLength(File.ReadAllBytes(file)) };
            if (type == typeof(TextAsset) || (type == typeof(Object) && !json))
                return new TextAsset(File.ReadAllBytes(file));
            if (!json) return null;
            string text = File.ReadAllText(file);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var so = ScriptableObject.CreateUnregistered(type);
                JsonUtility.FromJsonOverwrite(text, so);
                so.Register();
                return so;
            }
            if (type == typeof(AnimationClip))
            {
                var clip = new AnimationClip();
                JsonUtility.FromJsonOverwrite(text, clip);
                return clip;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
            {
                var root = JObject.Parse(text);
                GameObject prefab = root["components"] != null || type == typeof(GameObject) || type == typeof(Object)
                    ? BuildPrefab(root, null)
                    : BuildSingle(root, type);
                return type == typeof(GameObject) || type == typeof(Object) ? prefab : (Object)prefab.GetComponent(type);
            }
            return null;
        }

        /// <summary>Seconds of sound in a PCM WAV file (byte rate from the header); 0 for other formats.</summary>
        internal static float WavLength(byte[] d)
        {
            if (d.Length < 44 || d[0] != 'R' || d[8] != 'W') return 0f;
            int byteRate = BitConverter.ToInt32(d, 28);
            for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
                if (d[i] == 'd' && d[i + 1] == 'a' && d[i + 2] == 't' && d[i + 3] == 'a')
                    return byteRate > 0 ? BitConverter.ToInt32(d, i + 4) / (float)byteRate : 0f;
            return 0f;
        }

        static GameObject NewPrefabObject(string name)
        {
            var go = new GameObject(name);
            GameObject.s_all.Remove(go);
            go.m_building = true;
            return go;
        }

        static GameObject BuildSingle(JObject fields, Type type)
        {
            var go = NewPrefabObject(type.Name);
            var c = go.AddComponent(type);
            JsonUtility.FromJsonOverwrite(fields.ToString(), c);
            return go;
        }

        /// <summary>Builds the objects and components first, then fills the fields, so that a field may name another
        /// part of the same prefab ("./" the root, "./Child/Grandchild" below it).</summary>
        static GameObject BuildPrefab(JObject node, Transform parent)
        {
            var fields = new List<KeyValuePair<Component, JObject>>();
            var root = BuildTree(node, parent, fields);
            var outer = JsonUtility.s_prefabRoot;
            JsonUtility.s_prefabRoot = root.transform;
            try
            {
                foreach (var pair in fields) JsonUtility.FromJsonOverwrite(pair.Value.ToString(), pair.Key);
            }
            finally { JsonUtility.s_prefabRoot = outer; }
            return root;
        }

        static GameObject BuildTree(JObject node, Transform parent, List<KeyValuePair<Component, JObject>> fields)
        {
            var go = NewPrefabObject((string)node["name"] ?? "Prefab");
            if (node["active"] != null) go.m_activeSelf = (bool)node["active"];
            if (parent != null) go.transform.SetParent(parent, false);
            if (node["components"] is JArray components)
                foreach (JObject c in components)
                {
                    var type = JsonUtility.FindType((string)c["$type"]);
                    if (type == null) { Debug.LogError("Prefab component type not found: " + c["$type"]); continue; }
                    fields.Add(new KeyValuePair<Component, JObject>(go.AddComponent(type), c));
                }
            if (node["children"] is JArray children)
                foreach (JObject child in children) BuildTree(child, go.transform, fields);
            return go;
        }
    }
}
