// Stand-in for the Unity engine's PlayerPrefs: real, kept in one JSON file (PlayerPrefs.json) under
// Application.persistentDataPath, written by Save and at quit. Not the engine: a plain host that lets the game's
// code run headless.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string s_loadedFrom;
        static readonly object s_lock = new object();

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_values == null || s_loadedFrom != path)
                {
                    s_values = new Dictionary<string, object>();
                    s_loadedFrom = path;
                    if (File.Exists(path))
                    {
                        var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path));
                        foreach (var kv in stored)
                            s_values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
                    }
                }
                return s_values;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_lock)
                return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        }

        static void Set(string key, object value)
        {
            lock (s_lock) Values[key] = value;
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); } // the engine keeps a null string as empty

        public static bool HasKey(string key)
        {
            lock (s_lock) return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            lock (s_lock) Values.Remove(key);
        }

        public static void DeleteAll()
        {
            lock (s_lock) Values.Clear();
        }

        public static void Save()
        {
            lock (s_lock)
            {
                var values = Values;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }
}
