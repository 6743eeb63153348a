// Stand-in for the Unity engine (Component, Behaviour, MonoBehaviour): the script life cycle (Awake, OnEnable,
// Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy), coroutines and Invoke. Not the engine: a plain
// host that lets the game's code run headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }

        public bool CompareTag(string tag) { return m_gameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_gameObject.GetComponentsInChildren(results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_gameObject.GetComponentsInChildren(includeInactive, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return m_gameObject.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_gameObject.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_gameObject.BroadcastMessage(methodName, parameter, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, null, options); }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            // Destroying a Transform takes its whole GameObject in this stub. Unity refuses to
            // destroy a Transform and logs an error.
            if (this is Transform)
            {
                m_gameObject?.DestroyNow();
                return;
            }
            if (m_gameObject != null) m_gameObject.RemoveComponent(this);
            m_destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_awoken;
        internal bool m_onEnabled;
        internal bool m_started;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject == null || !m_gameObject.activeInHierarchy || m_gameObject.m_building) return;
                if (value) Activate(); else Deactivate(false);
            }
        }

        public bool isActiveAndEnabled { get { return this && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }

        internal void Activate()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                PlayerLoop.Register(this);
                Call("Awake");
                if (!this) return;
            }
            if (m_enabled && !m_onEnabled && m_gameObject.activeInHierarchy)
            {
                m_onEnabled = true;
                Call("OnEnable");
            }
        }

        internal void Deactivate(bool objectInactive = true)
        {
            if (m_onEnabled)
            {
                m_onEnabled = false;
                Call("OnDisable");
            }
            if (objectInactive && this is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal void Teardown(bool wasActive)
        {
            if (m_destroyed) return;
            Deactivate();
            if (m_awoken) Call("OnDestroy");
            if (this is MonoBehaviour mb) mb.CancelInvoke();
            PlayerLoop.Unregister(this);
            m_destroyed = true;
        }

        internal object Call(string message, params object[] args)
        {
            var method = MessageCache.Find(GetType(), message, args.Length);
            if (method == null) return null;
            try
            {
                var result = method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
                return null;
            }
        }

        internal bool Has(string message) { return MessageCache.Find(GetType(), message, 0) != null; }
    }

    /// <summary>Finds the engine's magic methods (Awake, Update, ...) on a script type, private ones of base types included.</summary>
    internal static class MessageCache
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_cache)
            {
                if (s_cache.TryGetValue(key, out var found)) return found;
                MethodInfo method = null;
                for (var t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethod
                            && (m.GetParameters().Length == argCount || (argCount > 0 && m.GetParameters().Length == 0)));
                s_cache[key] = method;
                return method;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
        readonly List<PlayerLoop.Timer> m_invokes = new List<PlayerLoop.Timer>();


        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled && !(m_gameObject != null && m_gameObject.activeInHierarchy))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            co.Step(PlayerLoop.Phase.Immediate);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = MessageCache.Find(GetType(), methodName, value == null ? 0 : 1);
            if (method == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co.m_methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in m_coroutines.ToArray()) if (co.Runs(routine)) co.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in m_coroutines.ToArray()) if (co.m_methodName == methodName) co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in m_coroutines.ToArray()) co.Stop();
            m_coroutines.Clear();
        }

        // ---- Invoke ----

        public void Invoke(string methodName, float time)
        {
            AddInvoke(methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            AddInvoke(methodName, time, repeatRate);
        }

        void AddInvoke(string methodName, float time, float repeatRate)
        {
            PlayerLoop.Timer timer = null;
            timer = PlayerLoop.Schedule(time, () =>
            {
                if (!this) return;
                // A name with no matching method is skipped silently here, where Unity logs an
                // error that it could not be called.
                Call(methodName);
                if (repeatRate < 0f) m_invokes.Remove(timer);
            }, repeatRate, this);
            timer.name = methodName;
            m_invokes.Add(timer);
        }

        public void CancelInvoke()
        {
            foreach (var t in m_invokes) t.cancelled = true;
            m_invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            foreach (var t in m_invokes.Where(t => t.name == methodName).ToArray())
            {
                t.cancelled = true;
                m_invokes.Remove(t);
            }
        }

        internal bool ReceiveMessage(string methodName, object value)
        {
            var method = MessageCache.Find(GetType(), methodName, value == null ? 0 : 1);
            if (method == null) return false;
            Call(methodName, value == null ? new object[0] : new[] { value });
            return true;
        }
    }
}
