// Stand-in for the Unity engine's JsonUtility, handing on to Newtonsoft.Json with the engine's rules: public and
// [SerializeField] fields, nested values only of [Serializable] types, no properties, no dictionaries. A field that
// holds an engine object is written as its name and read back from Resources by path. Not the engine: a plain host
// that lets the game's code run headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>The prefab being read from Resources, whose parts its fields may name with "./path".</summary>
        [ThreadStatic] internal static Transform s_prefabRoot;

        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Include,
            Converters = { new EngineObjectConverter() },
            Error = (s, e) => e.ErrorContext.Handled = e.ErrorContext.Member != null && e.CurrentObject != null && !(e.ErrorContext.Error is JsonReaderException),
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var format = prettyPrint ? Formatting.Indented : Formatting.None;
            if (!(obj is Object)) return JsonConvert.SerializeObject(obj, format, s_settings);
            // An engine object at the root is written field by field; only nested ones become names.
            var serializer = JsonSerializer.Create(s_settings);
            var fields = new Newtonsoft.Json.Linq.JObject();
            foreach (var f in Cloner.SerializedFields(obj.GetType(), typeof(Object)))
                if (IsSerializableType(f.FieldType))
                {
                    var value = f.GetValue(obj);
                    fields[f.Name] = value == null ? Newtonsoft.Json.Linq.JValue.CreateNull() : Newtonsoft.Json.Linq.JToken.FromObject(value, serializer);
                }
            return fields.ToString(format);
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return JsonConvert.DeserializeObject(json, type, s_settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // This check lets jagged arrays and lists of lists through, because only the element
            // type is tested. Unity's serializer does not handle nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (typeof(IDictionary).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            return t.GetCustomAttribute<SerializableAttribute>() != null;
        }

        sealed class EngineContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                Type stop = typeof(Object).IsAssignableFrom(objectType) ? typeof(Object) : typeof(object);
                foreach (var f in Cloner.SerializedFields(objectType, stop))
                    if (IsSerializableType(f.FieldType)) members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                p.PropertyName = member.Name;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract)
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                c.OverrideCreator = null;
                c.CreatorParameters.Clear();
                return c;
            }
        }

        /// <summary>Engine objects inside a serialized value: written as their name, read as a Resources path.</summary>
        sealed class EngineObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.String)
                {
                    string path = (string)reader.Value;
                    if (s_prefabRoot == null || !(path == "." || path.StartsWith("./", StringComparison.Ordinal)))
                        return Resources.Load(path, objectType);
                    var t = path.Length > 2 ? s_prefabRoot.Find(path.Substring(2)) : s_prefabRoot;
                    if (t == null) return null;
                    return objectType == typeof(GameObject) ? t.gameObject : objectType == typeof(Transform) ? t : (object)t.GetComponent(objectType);
                }
                serializer.Deserialize(reader);
                return existingValue;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                if (o) writer.WriteValue(o.name); else writer.WriteNull();
            }
        }
    }
}
