using System;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;

namespace SELRONEX
{

    public class SELRONEX_PII : MonoBehaviour
    {
        // Define event names
        enum Events
        {
            sessionStart = 0,
            appInstall,
            purchase,
            userInfo
        }

        // Define our JSON fields
        enum Fields
        {
            eventUUID = 0,
            timestamp,
            deviceID,
            eventName,
            appName,
            firstName,
            lastName,
            email,
            facebookConnected,
            isMinor,
            advertisingID,
            installAttribution,
            country,
            ipAddress,
            deviceModel,
            deviceOS,
            gender
        }

        private static SELRONEX_PII instance;
        private EventStore eventStore;

        // Change these according to the game
        const string appName = "smurfs";            // app_name
        const string ev = "v1";                     // ev
        const string key = "YOUR_16_BYTE_KEY";          // data encryption key
        static string userID;                       // device_id

        private string jsonPayload;

        #region Public  Functions

        public static bool IsInitialized
        {
            get { return (instance != null); }
        }

        private void Awake()
        {
            if (instance != null)
            {
                GameObject.Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            eventStore = GetComponent<EventStore>();
            eventStore.Init("SELRONEX_PII_EVENT_STORE", "https://events.example/prod/userdb");
        }

        private void Update()
        {
            if (Input.GetKeyUp(KeyCode.A))
            {
                TrackSessionStart("sampleUser");
            }
        }

        public static void TrackSessionStart(string playerId)
        {
            userID = playerId;

            if (!instance.InitPayload(Events.sessionStart))
                return;

            instance.FinalizePayload();
        }

        public static void TrackAppInstall(string attribution = "", string advertisingId = "", string deviceOS = "", string deviceModel = "")
        {
            if (string.IsNullOrEmpty(userID))
            {
                instance.StartCoroutine(instance.DelayCall5s(() =>
                {
                    TrackAppInstall(attribution, advertisingId, deviceOS, deviceModel);
                }));
                return;
            }

            if (!instance.InitPayload(Events.appInstall))
                return;

            // Fields that always gets set
            instance.AddElement(Fields.installAttribution, attribution);

            if (!string.IsNullOrEmpty(advertisingId))
            {
                instance.AddElement(Fields.advertisingID, advertisingId);
            }

            if (!string.IsNullOrEmpty(deviceOS))
            {
                instance.AddElement(Fields.deviceOS, deviceOS);
            }

            if (!string.IsNullOrEmpty(deviceModel))
            {
                instance.AddElement(Fields.deviceModel, deviceModel);
            }

            instance.FinalizePayload();
        }

        public static void TrackFacebookConnected(string email = "", string firstName = "", string lastName = "")
        {
            if (!instance.InitPayload(Events.userInfo))
                return;

            // Fields that always gets set
            instance.AddElement(Fields.facebookConnected, "true");

            if (!string.IsNullOrEmpty(email))
            {
                instance.AddElement(Fields.email, email);
            }

            if (!string.IsNullOrEmpty(firstName))
            {
                instance.AddElement(Fields.firstName, firstName);
            }

            if (!string.IsNullOrEmpty(lastName))
            {
                instance.AddElement(Fields.lastName, lastName);
            }

            instance.FinalizePayload();
        }

        public static void TrackUserMinorStatus(bool isMinor, string country = "")
        {
            if (string.IsNullOrEmpty(userID))
            {
                instance.StartCoroutine(instance.DelayCall5s(() =>
                {
                    TrackUserMinorStatus(isMinor, country);
                }));
                return;
            }

            instance.InitPayload(Events.userInfo);
            instance.AddElement(Fields.isMinor, isMinor.ToString());

            if (!string.IsNullOrEmpty(country))
            {
                instance.AddElement(Fields.country, country);
            }

            instance.FinalizePayload();
        }

        public static void TrackUserInfo(string country = "", string gender = "", string ipAddress = "")
        {
            if (!instance.InitPayload(Events.userInfo))
                return;

            if (!string.IsNullOrEmpty(country))
            {
                instance.AddElement(Fields.country, country);
            }

            if (!string.IsNullOrEmpty(gender))
            {
                instance.AddElement(Fields.gender, gender);
            }

            if (!string.IsNullOrEmpty(ipAddress))
            {
                instance.AddElement(Fields.ipAddress, ipAddress);
            }

            instance.FinalizePayload();
        }

        #endregion

        #region Private Functions and Coroutines

        private bool InitPayload(Events eventName)
        {
            if (string.IsNullOrEmpty(userID))
            {
                Debug.LogError("[SELRONEX PII]\nUserID null or empty. Please assign value with TrackSessionStart() before calling other functions.");

                return false;
            }

            jsonPayload = "{";

            // Fields that always get set
            AddElement(Fields.eventUUID, Guid.NewGuid().ToString().Replace("-", string.Empty).Substring(0, 15));
            AddElement(Fields.timestamp, DateTime.UtcNow.ToString());
            AddElement(Fields.deviceID, userID);
            AddElement(Fields.eventName, eventName.ToString());
            AddElement(Fields.appName, appName);

            return true;
        }

        private void AddElement(Fields key, string value)
        {
            jsonPayload += "\"" + key.ToString() + "\":\"" + EscapeJson(value) + "\",";
        }

        private static string EscapeJson(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            var sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20)
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        private void FinalizePayload()
        {
            // Remove last comma
            jsonPayload = jsonPayload.Substring(0, jsonPayload.Length - 1);
            jsonPayload += "}";

#if UNITY_EDITOR
            Debug.LogWarning("\nJSON PAYLOAD: " + jsonPayload);
#endif

            string encStr = EncryptData(jsonPayload);
            string entry = "{\"ev\":\"" + ev + "\",\"data\":\"" + encStr + "\"}";

            eventStore.Add(entry);

            jsonPayload = string.Empty;
        }

        private string EncryptData(string toEncrypt)
        {
            AesManaged aes = new AesManaged();
            aes.Mode = CipherMode.CBC;
            aes.Key = System.Text.ASCIIEncoding.UTF8.GetBytes(key);

            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            byte[] plainBytes = System.Text.UTF8Encoding.UTF8.GetBytes(toEncrypt);
            byte[] data = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            return Convert.ToBase64String(aes.IV) + ":" + Convert.ToBase64String(data);
        }

        IEnumerator DelayCall5s(Action callback)
        {
            yield return new WaitForSeconds(5);
            callback();
        }

        #endregion
    }
}
