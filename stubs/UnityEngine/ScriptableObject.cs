// Stand-in for the Unity engine's ScriptableObject and TextAsset. Not the engine: a plain host that lets the
// game's code run headless.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_live = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Register();
            return so;
        }

        internal static ScriptableObject CreateUnregistered(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }

        internal void Register()
        {
            s_live.Add(this);
            Message("Awake");
            Message("OnEnable");
        }

        void Message(string name)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
                return;
            }
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            Message("OnDisable");
            Message("OnDestroy");
            s_live.Remove(this);
            m_destroyed = true;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text
        {
            get
            {
                // Like the engine, a byte-order mark at the start is not part of the text.
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }

        public override string ToString() { return text; }
    }
}
