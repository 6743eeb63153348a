// The first scene's persistent objects, built by the start since engine scenes are not part of the source: each
// object as the scene holds it, its components added while it is inactive, then woken in the order listed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Start
{
    public static class FirstScene
    {
        /// <summary>Each line: the object (a child after '/'), then its components' classes, each with the serialized
        /// fields the scene sets (JSON, after a space; an engine object by its Resources path).</summary>
        static readonly string[][] s_objects =
        {
            new[] { "SDK", "Sony.GarriVan {\"logLevel\":1}", "Sony.GarriVanSettings", "GameConstants", "Sony.Advertising", "Sony.SonyUtility", "Sony.Deeplinks",
                "Sony.IapVerification", "Sony.IAM", "Sony.LocalNotifications", "Sony.Analytics {\"m_smurfDatabase\":\"NpcDatabase\"}",
                "Sony.AdService" },
            new[] { "SDK/TapjoyOfferwallManager", "TapjoyOfferwallManager" },
            new[] { "SDK", "Sony.SonyInitializer" }, // its Awake calls Init on the components above
            new[] { "SmurfsDynamoDB", "SmurfsDynamoDB" },
            new[] { "TransactionalManager", "TransactionalManager" },
            new[] { "CoroutineRunner", "CoroutineRunner" },
            new[] { "NetworkServiceErrorHandler", "QuameVio.Lannodex.NetworkServiceErrorHandler" },
            new[] { "SELRONEX_PII", "SELRONEX.EventStore", "SELRONEX.SELRONEX_PII" },
            new[] { "ServiceLoader", "QuameVio.Frameworks.BaseServiceLoader" }, // its Awake starts the services of its children's factories
            new[] { "ServiceLoader/FacebookServiceFactory", "QuameVio.Frameworks.FacebookServiceFactory" },
        };

        /// <summary>Builds the objects when the first scene loads, before the [RuntimeInitializeOnLoadMethod]s that run
        /// after it.</summary>
        public static void BuildWhenLoaded()
        {
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLoaded = null;
            onLoaded = (scene, mode) =>
            {
                SceneManager.sceneLoaded -= onLoaded;
                Build();
            };
            SceneManager.sceneLoaded += onLoaded;
        }

        public static void Build()
        {
            var made = new Dictionary<string, GameObject>();
            foreach (var line in s_objects)
            {
                if (!made.TryGetValue(line[0], out GameObject go))
                {
                    int slash = line[0].LastIndexOf('/');
                    made[line[0]] = go = new GameObject(line[0].Substring(slash + 1));
                    if (slash < 0) go.SetActive(false);
                    else go.transform.SetParent(made[line[0].Substring(0, slash)].transform, false);
                }
                foreach (string entry in line.Skip(1))
                {
                    string name = entry.Split(' ')[0];
                    JsonUtility.FromJsonOverwrite(entry.Substring(name.Length), go.AddComponent(Type.GetType(name, true)));
                }
            }
            foreach (var root in made.Values.Where(g => g.transform.parent == null))
            {
                UnityEngine.Object.DontDestroyOnLoad(root);
                root.SetActive(true);
            }
        }
    }
}
