// Stands in for FullInspector: SerializationHelpers with JsonNetSerializer (handed on to Newtonsoft.Json), BaseScriptableObject, and the inspector types the repo's FullInspector interfaces name.
using Newtonsoft.Json;
using UnityEngine;

namespace FullInspector
{
    public abstract class BaseSerializer
    {
        public abstract string Serialize(System.Type storageType, object value);
        public abstract object Deserialize(System.Type storageType, string serializedState);
    }

    public class JsonNetSerializer : BaseSerializer
    {
        public override string Serialize(System.Type storageType, object value)
        {
            return JsonConvert.SerializeObject(value, storageType, null);
        }

        public override object Deserialize(System.Type storageType, string serializedState)
        {
            return JsonConvert.DeserializeObject(serializedState, storageType, s_settings);
        }

        /// <summary>A stored collection replaces the one a constructor filled, as a serialized field is assigned.</summary>
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { ContractResolver = new CollectionsReplaced() };

        class CollectionsReplaced : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (property.PropertyType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType))
                    property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                return property;
            }
        }
    }

    public static class SerializationHelpers
    {
        public static string SerializeToContent<T, TSerializer>(T value) where TSerializer : BaseSerializer, new()
        {
            return new TSerializer().Serialize(typeof(T), value);
        }

        public static T DeserializeFromContent<T, TSerializer>(string content) where TSerializer : BaseSerializer, new()
        {
            return (T)new TSerializer().Deserialize(typeof(T), content);
        }
    }

    public class BaseScriptableObject : ScriptableObject { }

    public class InspectedProperty { }
    public class InspectedMethod { }
    public class fiGraphMetadata { }
    public class fiUnityObjectReference { }
    public class tkControlEditor { }
}
