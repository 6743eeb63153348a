// Stand-in for the Unity engine's UnityEngine.SceneManagement. Engine scenes are not written, so a loaded scene
// holds no objects of its own: loading one destroys every object not kept by DontDestroyOnLoad, sets the active
// scene's name and raises sceneUnloaded and sceneLoaded. Not the engine: a plain host that lets the game's code
// run headless.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string m_name;

        internal Scene(string name) { m_name = name; }

        public string name { get { return m_name; } }
        public bool IsValid() { return m_name != null; }

        public static bool operator ==(Scene a, Scene b) { return a.m_name == b.m_name; }
        public static bool operator !=(Scene a, Scene b) { return a.m_name != b.m_name; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return m_name == null ? 0 : m_name.GetHashCode(); }
    }

    public static class SceneManager
    {
        /// <summary>The scene the program starts in; UNITY_FIRST_SCENE names it.</summary>
        const string FirstSceneSetting = "UNITY_FIRST_SCENE";
        static string s_active = string.Empty;
        static string s_pending;
        static LoadSceneMode s_pendingMode;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static string ActiveSceneName { get { return s_active; } }

        public static Scene GetActiveScene() { return new Scene(s_active); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            s_pending = sceneName;
            s_pendingMode = mode;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            var op = new AsyncOperation();
            bool done = false;
            op.m_isDone = () => done;
            s_onLoaded = () => done = true;
            return op;
        }

        static Action s_onLoaded;

        /// <summary>Loads the scene asked for during this frame, as the engine does at the end of the frame.</summary>
        internal static void ProcessPendingLoad()
        {
            if (s_pending == null) return;
            string name = s_pending;
            var mode = s_pendingMode;
            var onLoaded = s_onLoaded;
            s_pending = null;
            s_onLoaded = null;
            Activate(name, mode);
            onLoaded?.Invoke();
        }

        static void Activate(string name, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                // Objects made before the first scene (BeforeSceneLoad) are in that scene, as in the engine.
                foreach (var go in GameObject.s_all.ToArray())
                    if (old.name.Length == 0) go.m_sceneName = name;
                    else if (go && go.transform.parent == null && !go.m_dontDestroyOnLoad) go.DestroyNow();
                if (old.IsValid() && old.name.Length > 0) sceneUnloaded?.Invoke(old);
                s_active = name;
            }
            sceneLoaded?.Invoke(new Scene(name), mode);
        }

        internal static void LoadFirstScene()
        {
            Activate(Environment.GetEnvironmentVariable(FirstSceneSetting) ?? "Main", LoadSceneMode.Single);
        }

        internal static void ResetScenes()
        {
            s_active = string.Empty;
            s_pending = null;
            s_onLoaded = null;
        }
    }
}
