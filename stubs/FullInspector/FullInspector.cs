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
            return JsonConvert.DeserializeObject(serializedState, storageType);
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
