using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuameVio.ServerService;
using Servers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuameVio.Tests
{
    /// <summary>Each test starts with a fresh engine stand-in and its own persistent data folder.</summary>
    public abstract class EngineTest : IDisposable
    {
        static readonly string[] s_settings = { "UNITY_HOSTS", "UNITY_APP_IDENTIFIER", "UNITY_APP_VERSION", "UNITY_PLATFORM", "UNITY_DATA_PATH", "UNITY_SCREEN", "QUAMEVIO_CDN_FOLDER" };

        readonly System.Globalization.CultureInfo m_culture = System.Globalization.CultureInfo.CurrentCulture;

        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "quamevio-tests", Guid.NewGuid().ToString("N"));

        /// <summary>The static state of the game and its stand-ins as a run starts: each field that starts as null or as a
        /// value, with that value. A test puts them back, as a new run of the program would start.</summary>
        static readonly (FieldInfo field, object value)[] s_startState = StartState();

        static (FieldInfo, object)[] StartState()
        {
            var state = new System.Collections.Generic.List<(FieldInfo, object)>();
            Type[] types;
            try { types = typeof(LogIt).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types.Where(t => !t.ContainsGenericParameters && t.Namespace != "QuameVio.Tests"))
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    try
                    {
                        object value = f.GetValue(null);
                        if (value == null || f.FieldType.IsValueType) state.Add((f, value));
                    }
                    catch (Exception) { }
                }
            return state.ToArray();
        }

        protected EngineTest()
        {
            foreach (var (field, value) in s_startState) field.SetValue(null, value);
            Directory.CreateDirectory(DataPath);
            foreach (var name in s_settings) Environment.SetEnvironmentVariable(name, null);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            Offline();
            PlayerLoop.Reset();
            PlayerLoop.RealTime = false;
        }

        /// <summary>Every host of the stand-in servers leads nowhere (a closed local port): no test reaches a real server.</summary>
        protected static void Offline()
        {
            var servers = new StandInServers();
            Environment.SetEnvironmentVariable("UNITY_HOSTS", string.Join(";", servers.All.SelectMany(s => s.Hosts).Select(h => h + "=127.0.0.1:9")));
            servers.Dispose();
        }

        /// <summary>The stand-in servers, started as the start starts them.</summary>
        protected static StandInServers Servers()
        {
            Environment.SetEnvironmentVariable("UNITY_HOSTS", null);
            return StandInServers.Start();
        }

        /// <summary>Starts the program as the start does: every [RuntimeInitializeOnLoadMethod] of the game.</summary>
        protected static void StartProgram()
        {
            PlayerLoop.RunRuntimeInitializeMethods(typeof(LogIt).Assembly);
        }

        /// <summary>Launches the program as the start does (the first scene's objects, every [RuntimeInitializeOnLoadMethod],
        /// ServiceInitializer's services among them) for a player whose age the title's gate has set; returns once the
        /// remote settings, the CDN's TOC and the server time are in.</summary>
        protected static void Launch()
        {
            bool loaded = false;
            GameConstants.ConstantsLoadedEvent += () => loaded = true;
            CoppaCompliance.SetAge(20);
            QuameVio.Start.FirstScene.BuildWhenLoaded();
            StartProgram();
            Assert.True(PlayerLoop.RunUntil(() => loaded && DownloadManager.Instance.isInitialized && ServerTime.isServerTimeFetched, 30), "the launch did not finish");
        }

        /// <summary>Sets Application.identifier to the game's own, as the start does.</summary>
        protected static void UseCdnIdentifier()
        {
            Environment.SetEnvironmentVariable("UNITY_APP_IDENTIFIER", QuameVio.Start.Program.GameIdentifier);
        }

        /// <summary>A content folder for the stand-in CDN holding the files given (name, then content; a byte[] or a
        /// string), with the modification times given in seconds before now (default 1 hour).</summary>
        protected string CdnFolder(params object[] nameThenContent)
        {
            string folder = Path.Combine(DataPath, "cdn");
            Directory.CreateDirectory(folder);
            for (int i = 0; i < nameThenContent.Length; i += 2)
                WriteCdnFile((string)nameThenContent[i], nameThenContent[i + 1]);
            Environment.SetEnvironmentVariable("QUAMEVIO_CDN_FOLDER", folder);
            return folder;
        }

        protected void WriteCdnFile(string name, object content, int secondsAgo = 3600)
        {
            string path = Path.Combine(DataPath, "cdn", name);
            if (content is byte[] bytes) File.WriteAllBytes(path, bytes); else File.WriteAllText(path, (string)content);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(-secondsAgo));
        }

        /// <summary>An Assets folder of the test's own (Application.dataPath): the shipped one with these Resources files
        /// added or replaced (path under Resources with its extension, then content: a byte[] or a string).</summary>
        protected void ResourcesFolder(params object[] pathThenContent)
        {
            string assets = Path.Combine(DataPath, "Assets"), shipped = Path.Combine(AppContext.BaseDirectory, "Assets");
            foreach (var file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(assets, Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                if (!File.Exists(copy)) File.Copy(file, copy);
            }
            for (int i = 0; i < pathThenContent.Length; i += 2)
            {
                string path = Path.Combine(assets, "Resources", (string)pathThenContent[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (pathThenContent[i + 1] is byte[] bytes) File.WriteAllBytes(path, bytes); else File.WriteAllText(path, (string)pathThenContent[i + 1]);
            }
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", assets);
        }

        /// <summary>The download manager as ServiceInitializer creates it, once its TOC has been read.</summary>
        protected static DownloadManager StartDownloadManager()
        {
            DownloadManager.CreateInstance();
            Assert.True(PlayerLoop.RunUntil(() => DownloadManager.Instance.isInitialized, 50), "the TOC was not read");
            return DownloadManager.Instance;
        }

        /// <summary>Runs frames until the TOC is read and the download queue is empty.</summary>
        protected static void RunDownloads()
        {
            Assert.True(PlayerLoop.RunUntil(() => PriorityDownloadManager.Instance.IsInitialized, 50), "the TOC was not read");
            Assert.True(PlayerLoop.RunUntil(() => PriorityDownloadManager.Instance.DownloadCount == 0, 400), "downloads did not finish");
        }

        /// <summary>Loads the remote settings as the program does: the first scene's SDK object starts Swrve once the
        /// player's age is known (set here as the title's age gate sets it), with GameConstants on its update callback.</summary>
        protected static void LoadConstants()
        {
            bool loaded = false;
            GameConstants.ConstantsLoadedEvent += () => loaded = true;
            CoppaCompliance.SetAge(20);
            QuameVio.Start.FirstScene.Build();
            Assert.True(PlayerLoop.RunUntil(() => loaded, 10), "the remote settings did not load");
        }

        /// <summary>Serves new remote settings (resource id, then attribute and value pairs) as Swrve does on an
        /// update: the shipped ones with these added or replaced, then the resources callback.</summary>
        protected static void UpdateRemoteSettings(params (string id, string[] attributes)[] resources)
        {
            var manager = SwrveComponent.Instance.SDK.ResourceManager;
            var all = manager.UserResources.ToDictionary(r => r.Key, r => r.Value.Attributes);
            foreach (var (id, attributes) in resources)
            {
                all[id] = new System.Collections.Generic.Dictionary<string, string>();
                for (int i = 0; i < attributes.Length; i += 2) all[id][attributes[i]] = attributes[i + 1];
            }
            manager.SetResources(all);
            SwrveComponent.Instance.SDK.ResourcesUpdatedCallback();
        }

        /// <summary>Puts the device in the region of the culture (its country decides the GDPR rules), as the SDK start
        /// reads it.</summary>
        protected static void SetRegion(string culture)
        {
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            GDPRCompliance.CheckIfInEU();
        }

        /// <summary>Runs frames for this much game time.</summary>
        protected static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end) PlayerLoop.Frame();
        }

        /// <summary>Clears a static field of the game, as a new run of the program starts without it.</summary>
        protected static void ResetStatic(Type type, string field)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, null);
        }

        public virtual void Dispose()
        {
            PlayerLoop.Reset();
            SetRegion("en-US");
            System.Globalization.CultureInfo.CurrentCulture = m_culture;
            foreach (var name in s_settings) Environment.SetEnvironmentVariable(name, null);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
