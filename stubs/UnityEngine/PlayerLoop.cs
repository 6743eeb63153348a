// Stand-in for the Unity engine's player loop: runs the [RuntimeInitializeOnLoadMethod] methods, then frames
// (Start, FixedUpdate, Update, coroutines, Invoke timers, LateUpdate, end of frame, deferred Destroy) with a
// fixed time step, until Application.Quit. Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public enum Phase { Idle, Immediate, Start, FixedUpdate, Update, LateUpdate, EndOfFrame }

        internal sealed class Timer
        {
            internal float due;
            internal float repeat;
            internal Action action;
            internal bool cancelled;
            internal string name;
            internal Object owner;
        }

        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Timer> s_timers = new List<Timer>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Stopwatch s_clock = Stopwatch.StartNew();

        /// <summary>Seconds of game time that one frame advances (scaled by Time.timeScale).</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>When true, Run paces frames to the wall clock; tests leave it false and run frames back to back, each
        /// waiting for the web requests in flight, so that a request is answered by the next frame.</summary>
        public static bool RealTime;

        internal static Phase CurrentPhase { get; private set; }
        internal static int s_frameCount;
        internal static float s_time, s_unscaledTime, s_fixedTime, s_timeScale = 1f;
        internal static bool s_quitRequested, s_quitDone;

        /// <summary>The thread that runs frames; the engine's main thread.</summary>
        public static Thread MainThread { get; private set; } = Thread.CurrentThread;

        // ---- start ----

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] of the assemblies: BeforeSceneLoad ones first,
        /// then the first scene is "loaded", then the rest.</summary>
        public static void RunRuntimeInitializeMethods(params Assembly[] assemblies)
        {
            MainThread = Thread.CurrentThread;
            var methods = new List<(MethodInfo method, RuntimeInitializeLoadType when)>();
            foreach (var asm in assemblies)
                foreach (var type in SafeTypes(asm))
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && m.GetParameters().Length == 0) methods.Add((m, attr.loadType));
                    }
            foreach (var (method, _) in methods.Where(m => m.when == RuntimeInitializeLoadType.BeforeSceneLoad))
                InvokeStatic(method);
            SceneManagement.SceneManager.LoadFirstScene();
            foreach (var (method, _) in methods.Where(m => m.when != RuntimeInitializeLoadType.BeforeSceneLoad))
                InvokeStatic(method);
        }

        static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static void InvokeStatic(MethodInfo method)
        {
            try { method.Invoke(null, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---- frames ----

        /// <summary>Runs frames until Application.Quit, the frame limit, the time limit (seconds of game time) or cancellation.</summary>
        public static int Run(int maxFrames = 0, float maxSeconds = 0f, CancellationToken cancel = default(CancellationToken))
        {
            int frames = 0;
            long start = s_clock.ElapsedTicks;
            while (!s_quitRequested && !cancel.IsCancellationRequested)
            {
                if (maxFrames > 0 && frames >= maxFrames) break;
                if (maxSeconds > 0f && s_unscaledTime >= maxSeconds) break;
                Frame();
                frames++;
                if (RealTime)
                {
                    double due = frames * (double)FrameStep;
                    double elapsed = (s_clock.ElapsedTicks - start) / (double)Stopwatch.Frequency;
                    if (due > elapsed) Thread.Sleep(TimeSpan.FromSeconds(due - elapsed));
                }
            }
            if (s_quitRequested) Quit();
            return frames;
        }

        /// <summary>Runs frames until the condition holds or maxFrames pass; true when the condition held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>One frame of the engine.</summary>
        public static void Frame()
        {
            MainThread = Thread.CurrentThread;
            s_frameCount++;
            float step = FrameStep;
            s_unscaledTime += step;
            s_time += step * s_timeScale;

            CurrentPhase = Phase.Start;
            foreach (var b in Snapshot())
                if (!b.m_started && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    b.Call("Start");
                }

            CurrentPhase = Phase.FixedUpdate;
            if (s_timeScale > 0f)
                while (s_fixedTime + Time.fixedDeltaTime <= s_time)
                {
                    s_fixedTime += Time.fixedDeltaTime;
                    Dispatch("FixedUpdate");
                    RunCoroutines(Phase.FixedUpdate);
                }

            CurrentPhase = Phase.Update;
            if (!RealTime) Networking.Http.AwaitInFlight();
            Dispatch("Update");
            RunCoroutines(Phase.Update);
            RunTimers();
            SceneManagement.SceneManager.ProcessPendingLoad();

            CurrentPhase = Phase.LateUpdate;
            Dispatch("LateUpdate");

            CurrentPhase = Phase.EndOfFrame;
            RunCoroutines(Phase.EndOfFrame);
            FlushDestroyQueue();
            CurrentPhase = Phase.Idle;
        }

        static Behaviour[] Snapshot()
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            return s_behaviours.ToArray();
        }

        static void Dispatch(string message)
        {
            foreach (var b in Snapshot())
                if (b.m_started && b.isActiveAndEnabled && b.Has(message)) b.Call(message);
        }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in s_coroutines.ToArray())
                if (!co.Step(phase)) s_coroutines.Remove(co);
        }

        static void RunTimers()
        {
            foreach (var t in s_timers.ToArray())
            {
                if (t.cancelled) { s_timers.Remove(t); continue; }
                if (s_time < t.due) continue;
                if (t.owner is Object o && !o) { s_timers.Remove(t); continue; }
                if (t.repeat > 0f) t.due += t.repeat; else s_timers.Remove(t);
                try { t.action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void FlushDestroyQueue()
        {
            while (s_destroyQueue.Count > 0)
            {
                var batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (var o in batch) if (o) o.DestroyNow();
            }
        }

        // ---- registration, used by the other stand-in types ----

        internal static void Register(Behaviour b) { if (!s_behaviours.Contains(b)) s_behaviours.Add(b); }
        internal static void Unregister(Behaviour b) { s_behaviours.Remove(b); }
        internal static void AddCoroutine(Coroutine co) { s_coroutines.Add(co); }
        internal static void QueueDestroy(Object o) { s_destroyQueue.Add(o); }

        internal static Timer Schedule(float delay, Action action, float repeat = -1f, Object owner = null)
        {
            var t = new Timer { due = s_time + Math.Max(0f, delay), repeat = repeat, action = action, owner = owner };
            s_timers.Add(t);
            return t;
        }

        /// <summary>Sends a message (OnApplicationPause, OnApplicationFocus, ...) to every live script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Snapshot())
                if (b && b.m_awoken) b.Call(message, args);
        }

        /// <summary>Ends the run as the engine does: OnApplicationQuit on every script, then PlayerPrefs saved. Runs once.</summary>
        public static void Quit()
        {
            if (s_quitDone) return;
            s_quitDone = true;
            Broadcast("OnApplicationQuit");
            Application.OnQuit();
        }

        /// <summary>Destroys every object, clears the clock and the queues: a fresh engine, as a new run would see it.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_all.ToArray()) if (go) go.DestroyNow();
            GameObject.s_all.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_timers.Clear();
            s_destroyQueue.Clear();
            ScriptableObject.s_live.Clear();
            s_frameCount = 0;
            Input.s_keys.Clear(); // their frames count from the loop's start
            s_time = s_unscaledTime = s_fixedTime = 0f;
            s_timeScale = 1f;
            s_quitRequested = s_quitDone = false;
            CurrentPhase = Phase.Idle;
            MainThread = Thread.CurrentThread;
            SceneManagement.SceneManager.ResetScenes();
        }
    }

    public static class Time
    {
        public static float time { get { return PlayerLoop.s_time; } }
        public static float deltaTime { get { return PlayerLoop.FrameStep * PlayerLoop.s_timeScale; } }
        public static float unscaledTime { get { return PlayerLoop.s_unscaledTime; } }
        public static float unscaledDeltaTime { get { return PlayerLoop.FrameStep; } }
        public static float fixedTime { get { return PlayerLoop.s_fixedTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup { get { return PlayerLoop.s_unscaledTime; } }
        public static int frameCount { get { return PlayerLoop.s_frameCount; } }

        public static float timeScale
        {
            get { return PlayerLoop.s_timeScale; }
            set { PlayerLoop.s_timeScale = Math.Max(0f, value); }
        }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; set; }
        public RuntimeInitializeOnLoadMethodAttribute() { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
