// Stand-in for the Unity engine (UnityEngine.Object): identity, names, the "destroyed means null" test,
// Instantiate as a deep copy of the object tree, Destroy at the end of the frame, DontDestroyOnLoad and
// FindObjectOfType(s). Not the engine: a plain host that lets the game's code run headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextInstanceId = 1;
        readonly int m_instanceId = s_nextInstanceId++;
        string m_name;
        internal bool m_destroyed;
        internal bool m_destroyPending;

        public virtual string name
        {
            get { return m_name ?? string.Empty; }
            set { m_name = value; }
        }

        public int GetInstanceID() { return m_instanceId; }

        public override string ToString()
        {
            return (object)this == null || m_destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && (object)o == null) return false;
            return this == o;
        }

        public override int GetHashCode() { return m_instanceId; }

        static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- destruction ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f)
            {
                PlayerLoop.Schedule(t, () => Destroy(obj));
                return;
            }
            obj.m_destroyPending = true;
            PlayerLoop.QueueDestroy(obj);
        }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // ---- lookup ----

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in GameObject.s_all.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_components)
                {
                    if (!c || !type.IsInstanceOfType(c)) continue;
                    var b = c as Behaviour;
                    if (b != null && !b.enabled) continue;
                    result.Add(c);
                }
            }
            foreach (var so in ScriptableObject.s_live)
                if (so && type.IsInstanceOfType(so)) result.Add(so);
            return result.ToArray();
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }

        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = Instantiate(original, parent, false);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var clone = (Object)Cloner.CreateLike(original);
                Cloner.CopyFields(original, clone, new Dictionary<object, object>());
                clone.name = original.name + "(Clone)";
                if (clone is ScriptableObject so) so.Register();
                return clone;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = Cloner.CloneTree(sourceGo, map);
            copy.name = sourceGo.name + "(Clone)";
            Transform src = sourceGo.transform;
            if (parent != null) copy.transform.SetParent(parent, instantiateInWorldSpace);
            if (parent == null || !instantiateInWorldSpace)
            {
                if (!(src is RectTransform)) copy.transform.localPosition = src.localPosition;
                copy.transform.localRotation = src.localRotation;
                copy.transform.localScale = src.localScale;
            }
            if (parent != null && instantiateInWorldSpace)
            {
                copy.transform.position = src.position;
                copy.transform.rotation = src.rotation;
            }
            Cloner.Awaken(copy);
            return original is Component ? (Object)map[original] : copy;
        }
    }

    /// <summary>Copies serialized state the way the engine's serializer would for Instantiate.</summary>
    internal static class Cloner
    {
        internal static object CreateLike(object original)
        {
            return Activator.CreateInstance(original.GetType(), true);
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<KeyValuePair<GameObject, GameObject>>();
            GameObject copy = CloneShell(source, null, map, pairs);
            foreach (var pair in pairs)
                for (int i = 0; i < pair.Key.m_components.Count; i++)
                {
                    var from = pair.Key.m_components[i];
                    if (from is Transform) continue;
                    CopyFields(from, map[from], map);
                }
            foreach (var pair in pairs)
            {
                var ft = pair.Key.transform;
                var tt = pair.Value.transform;
                CopyFields(ft, tt, map);
            }
            return copy;
        }

        static GameObject CloneShell(GameObject source, Transform parent, Dictionary<object, object> map,
            List<KeyValuePair<GameObject, GameObject>> pairs)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_building = true;
            go.m_activeSelf = source.m_activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            pairs.Add(new KeyValuePair<GameObject, GameObject>(source, go));
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.m_components)
            {
                if (c is Transform || !c) continue;
                var clone = (Component)CreateLike(c);
                clone.m_gameObject = go;
                clone.name = go.name;
                go.m_components.Add(clone);
                if (c is Behaviour b) ((Behaviour)clone).m_enabled = b.m_enabled;
                map[c] = clone;
            }
            foreach (Transform child in source.transform.Children.ToArray())
                CloneShell(child.gameObject, go.transform, map, pairs);
            return go;
        }

        /// <summary>Wakes a freshly built tree: Awake, then OnEnable, on every active component.</summary>
        internal static void Awaken(GameObject root)
        {
            var all = new List<GameObject>();
            Collect(root, all);
            foreach (var go in all) go.m_building = false;
            foreach (var go in all) go.RefreshActivation();
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.Children) Collect(child.gameObject, all);
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null) return false;
            if (f.IsPublic) return true;
            return f.GetCustomAttribute<SerializeField>() != null
                || f.GetCustomAttribute<SerializeReference>() != null;
        }

        /// <summary>The fields the engine's serializer keeps, base class fields first, each class in declared order.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            var chain = new Stack<Type>();
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType) chain.Push(t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            Type stop = from is Object ? typeof(Object) : typeof(object);
            foreach (var f in SerializedFields(from.GetType(), stop))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Transform ft && to is Transform tt) ft.CopyLocalTo(tt);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null in the clone; Unity's serializer, outside
            // SerializeReference, gives a plain serializable class field a new default instance
            // instead.
            if (value == null) return null;
            if (value is Object uo)
                return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            var type = value.GetType();
            // Delegates are handed over as they are; Unity does not serialize them, so its clone
            // keeps its own field value.
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (type.IsArray)
            {
                var src = (Array)value;
                var dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map), i);
                return dst;
            }
            if (value is IList list && type.IsGenericType)
            {
                var dst = (IList)Activator.CreateInstance(type);
                foreach (var item in list) dst.Add(CopyValue(item, map));
                return dst;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            // A class without Serializable is shared with the clone by reference; Unity leaves
            // such a field as the new object's initializer set it.
            if (type.GetCustomAttribute<SerializableAttribute>() == null && !type.IsValueType) return value;
            // Dictionaries are shared by reference too; Unity does not serialize them, so its
            // clone keeps its own.
            if (value is IDictionary) return value;
            var copy = type.IsValueType ? MemberwiseCopy(value) : Activator.CreateInstance(type, true);
            foreach (var f in SerializedFields(type, typeof(object)))
                f.SetValue(copy, CopyValue(f.GetValue(value), map));
            return copy;
        }

        static object MemberwiseCopy(object boxed)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(boxed, null);
        }
    }
}
