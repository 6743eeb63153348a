// Stands in for the Swrve SDK (SwrveComponent, SwrveSDK, SwrveUnity.*): the service is not rebuilt. Events, user updates and
// purchases are kept in memory and logged, nothing is sent; no in-app campaign is ever available. The remote settings (resources)
// come from SwrveResources.json beside the program ({"RESOURCE_ID": {"attribute": "value"}}); ResourcesUpdatedCallback is raised
// on the frame after Init, once they are loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using SwrveUnity;
using SwrveUnity.Messaging;
using SwrveUnity.ResourceManager;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent s_instance;

    public static SwrveComponent Instance
    {
        get
        {
            if (!s_instance)
            {
                s_instance = FindObjectOfType<SwrveComponent>();
                if (!s_instance)
                {
                    var go = new GameObject("SwrveComponent");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<SwrveComponent>();
                }
            }
            return s_instance;
        }
    }

    public SwrveSDK SDK { get; } = new SwrveSDK();

    public void Init(int appId, string apiKey, SwrveConfig config) { SDK.Init(appId, apiKey, config); }
}

public class SwrveSDK
{
    public const string ResourcesFile = "SwrveResources.json";

    public readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public Action ResourcesUpdatedCallback;
    public ISwrveMessageListener GlobalMessageListener;
    public ISwrveCustomButtonListener GlobalCustomButtonListener;
    public ISwrvePushNotificationListener PushNotificationListener;

    public SwrveResourceManager ResourceManager { get; } = new SwrveResourceManager();
    public string UserId { get; private set; }

    public void Init(int appId, string apiKey, SwrveConfig config)
    {
        UserId = string.IsNullOrEmpty(config.UserId) ? SystemInfo.deviceUniqueIdentifier : config.UserId;
        string path = Path.Combine(AppContext.BaseDirectory, ResourcesFile);
        if (File.Exists(path))
            ResourceManager.SetResources(JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)));
        else
            Debug.LogError("Swrve: no remote settings file at " + path);
        Debug.Log("Swrve: started for user " + UserId + " with " + ResourceManager.UserResources.Count + " resources (stand-in, nothing is sent)");
        PlayerLoop.Schedule(0f, () => ResourcesUpdatedCallback?.Invoke());
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        Record(name, payload ?? new Dictionary<string, string>());
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        Record("user", attributes);
    }

    public void Purchase(string item, string currency, int cost, int quantity)
    {
        Record("purchase", new Dictionary<string, string> { ["item"] = item, ["currency"] = currency, ["cost"] = cost.ToString(), ["quantity"] = quantity.ToString() });
    }

    public void IapGooglePlay(string productId, double productPrice, string currency, IapRewards rewards, string purchaseData, string dataSignature)
    {
        Record("iap", new Dictionary<string, string> { ["product_id"] = productId, ["cost"] = productPrice.ToString(CultureInfo.InvariantCulture), ["local_currency"] = currency, ["rewards"] = JsonConvert.SerializeObject(rewards.Currencies), ["receipt"] = purchaseData, ["receipt_signature"] = dataSignature });
    }

    // No campaign is ever downloaded, so no trigger has a message.
    public SwrveBaseMessage GetBaseMessage(string eventName, IDictionary<string, string> payload = null) { return null; }

    void Record(string name, Dictionary<string, string> payload)
    {
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, payload));
        Debug.Log("Swrve: event " + name + " " + JsonConvert.SerializeObject(payload));
    }
}

public class IapRewards
{
    public readonly Dictionary<string, long> Currencies = new Dictionary<string, long>();

    public IapRewards(string currencyName, long amount) { Currencies[currencyName] = amount; }
}

public static class SwrveLog
{
    public enum LogLevel { Verbose, Info, Warning, Error, Disabled }

    public static LogLevel Level = LogLevel.Verbose;

    public static void LogWarning(object message)
    {
        if (Level <= LogLevel.Warning)
            Debug.LogWarning(message);
    }
}

namespace SwrveUnity
{
    public class SwrveConfig
    {
        public string UserId;
        public string EventsServer;
        public string ContentServer;
        public string AppStore;
        public string GCMSenderId;
        public string AndroidPushNotificationTitle;
        public string AndroidPushNotificationIconId;
        public bool PushNotificationEnabled;
        public AndroidChannel DefaultAndroidChannel;
    }

    public class AndroidChannel
    {
        public enum ImportanceLevel { Default, High, Low, Max, Min, None }

        // Push is not rebuilt, so the channel is not registered anywhere.
        public AndroidChannel(string id, string name, ImportanceLevel importance) { }
    }

    public class SwrveAssetsQueueItem { }
}

namespace SwrveUnity.REST
{
    public class RESTResponse { }
}

namespace SwrveUnity.Helpers
{
    public static class SwrveHelper
    {
        static readonly System.Random s_random = new System.Random();

        public static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = s_random.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }
}

namespace SwrveUnity.Messaging
{
    public abstract class SwrveBaseMessage { }

    public class SwrveMessage : SwrveBaseMessage
    {
        public List<SwrveMessageFormat> Formats = new List<SwrveMessageFormat>();
    }

    public class SwrveMessageFormat
    {
        public List<SwrveButton> Buttons = new List<SwrveButton>();

        public void Dismiss()
        {
            SwrveComponent.Instance.SDK.GlobalMessageListener?.OnDismiss(this);
        }
    }

    public class SwrveButton
    {
        public string Action;
        public SwrveActionType ActionType;
    }
}

namespace SwrveUnity.ResourceManager
{
    public class SwrveResource
    {
        public SwrveResource(Dictionary<string, string> attributes) { Attributes = attributes; }

        public Dictionary<string, string> Attributes { get; private set; }

        // A missing attribute, or one that does not convert to T, gives the default.
        public T GetAttribute<T>(string attributeName, T defaultValue)
        {
            string value;
            if (!Attributes.TryGetValue(attributeName, out value))
                return defaultValue;
            try { return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return defaultValue; }
        }
    }

    public class SwrveResourceManager
    {
        public Dictionary<string, SwrveResource> UserResources { get; private set; } = new Dictionary<string, SwrveResource>();

        public void SetResources(Dictionary<string, Dictionary<string, string>> resources)
        {
            var loaded = new Dictionary<string, SwrveResource>();
            foreach (var pair in resources)
                loaded[pair.Key] = new SwrveResource(pair.Value);
            UserResources = loaded;
        }

        public SwrveResource GetResource(string resourceId)
        {
            SwrveResource resource;
            return UserResources.TryGetValue(resourceId, out resource) ? resource : null;
        }

        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            SwrveResource resource = GetResource(resourceId);
            return resource == null ? defaultValue : resource.GetAttribute(attributeName, defaultValue);
        }
    }
}
