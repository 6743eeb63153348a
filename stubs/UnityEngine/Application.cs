// Stand-in for the Unity engine's Application, SystemInfo and their enums. Paths, platform, identifier and
// version are settings read from environment variables (README); SystemInfo reports this machine. Not the
// engine: a plain host that lets the game's code run headless.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string Setting(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        /// <summary>UNITY_PERSISTENT_DATA_PATH; by default a folder of the user's data directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Setting("UNITY_PERSISTENT_DATA_PATH",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuameVio"));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>The Assets folder shipped beside the program (UNITY_DATA_PATH overrides it).</summary>
        public static string dataPath { get { return Setting("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "Assets")); } }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>UNITY_PLATFORM: a RuntimePlatform name; Android by default.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                return Enum.TryParse(Setting("UNITY_PLATFORM", "Android"), true, out RuntimePlatform p) ? p : RuntimePlatform.Android;
            }
        }

        public static bool isEditor { get { return false; } }

        /// <summary>UNITY_APP_VERSION.</summary>
        public static string version { get { return Setting("UNITY_APP_VERSION", "1.0.0"); } }

        /// <summary>UNITY_APP_IDENTIFIER: the application's bundle identifier.</summary>
        public static string identifier { get { return Setting("UNITY_APP_IDENTIFIER", "com.example.game"); } }

        [Obsolete("Use Application.identifier")]
        public static string bundleIdentifier { get { return identifier; } }

        [Obsolete("Use SceneManager.GetActiveScene().name")]
        public static string loadedLevelName { get { return SceneManagement.SceneManager.ActiveSceneName; } }

        /// <summary>UNITY_REACHABILITY: a NetworkReachability name; the local network by default.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                return Enum.TryParse(Setting("UNITY_REACHABILITY", "ReachableViaLocalAreaNetwork"), true, out NetworkReachability r)
                    ? r : NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.EnglishName;
                foreach (SystemLanguage l in Enum.GetValues(typeof(SystemLanguage)))
                    if (name.StartsWith(l.ToString(), StringComparison.OrdinalIgnoreCase)) return l;
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only logs in this stub. The engine opens the URL in the browser or the app that handles
        /// it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>Ends the frame loop after the current frame.</summary>
        public static void Quit() { PlayerLoop.s_quitRequested = true; }

        internal static void OnQuit() { PlayerPrefs.Save(); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (var sha = SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// The machine name in this stub. The engine reports the device's hardware model.
        /// </summary>
        public static string deviceModel { get { return Environment.MachineName; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
