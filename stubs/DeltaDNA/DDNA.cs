// Stands in for the DeltaDNA analytics SDK: StartSDK starts it, events and transactions are kept in memory and logged; nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    public class DDNA
    {
        public static DDNA Instance { get; } = new DDNA();

        public readonly List<Dictionary<string, object>> RecordedEvents = new List<Dictionary<string, object>>();
        public bool HasStarted { get; private set; }
        public string ClientVersion { get; set; }

        /// <summary>
        /// An empty body in this stub; in the DeltaDNA SDK this sets how much the SDK logs.
        /// </summary>
        public void SetLoggingLevel(Logger.Level level) { }

        /// <summary>
        /// The keys and URLs are ignored in this stub; the DeltaDNA SDK sends recorded events to
        /// collectURL.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            HasStarted = true;
            Debug.Log("DeltaDNA: started for user " + userID + " (stand-in, nothing is sent)");
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            RecordedEvents.Add(gameEvent.AsDictionary());
            Debug.Log("DeltaDNA: recorded " + gameEvent.Name);
        }
    }

    public static class Logger
    {
        public enum Level { DEBUG, INFO, WARN, ERROR }
    }

    public static class ClientInfo
    {
        public static string DeviceName { get { return SystemInfo.deviceModel; } }
    }

    public class GameEvent
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();

        public GameEvent(string name) { Name = name; }

        public string Name { get; private set; }

        public GameEvent AddParam(string key, object value)
        {
            m_params[key] = value;
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object> { ["eventName"] = Name, ["eventParams"] = new Dictionary<string, object>(m_params) };
        }
    }

    public class Transaction : GameEvent
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived.AsDictionary());
            AddParam("productsSpent", productsSpent.AsDictionary());
        }

        public Transaction SetProductId(string productId) { AddParam("productID", productId); return this; }
        public Transaction SetServer(string server) { AddParam("transactionServer", server); return this; }
    }

    public class Product
    {
        readonly Dictionary<string, object> m_contents = new Dictionary<string, object>();

        public Product AddItem(string name, string type, int amount)
        {
            List(m_contents, "items").Add(new Dictionary<string, object> { ["item"] = new Dictionary<string, object> { ["itemName"] = name, ["itemType"] = type, ["itemAmount"] = amount } });
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            List(m_contents, "virtualCurrencies").Add(new Dictionary<string, object> { ["virtualCurrency"] = new Dictionary<string, object> { ["virtualCurrencyName"] = name, ["virtualCurrencyType"] = type, ["virtualCurrencyAmount"] = amount } });
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            m_contents["realCurrency"] = new Dictionary<string, object> { ["realCurrencyType"] = type, ["realCurrencyAmount"] = amount };
            return this;
        }

        internal Dictionary<string, object> AsDictionary() { return new Dictionary<string, object>(m_contents); }

        static List<object> List(Dictionary<string, object> contents, string key)
        {
            object list;
            if (!contents.TryGetValue(key, out list))
                contents[key] = list = new List<object>();
            return (List<object>)list;
        }
    }
}
