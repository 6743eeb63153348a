/*
 * Static access point for IAP bundle data. CreateInstance stores the download manager, creates a
 * persistent object and initializes it: the bundled database asset is loaded from Resources and
 * then replaced by any downloaded copy, and a fresh download is requested once the download
 * manager is ready and the file is not up to date. GetIapBundleData looks up a bundle in the
 * current database, using the cohort named by the IAP_BUNDLE_DATA_GROUP game constant.
 */
using QuameVio.Lannodex;
using UnityEngine;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
    public class IAPBundleManager : MonoBehaviour
    {
        static IAPBundleManager s_instance;

        static IAPBundleDatabase s_iapBundleDatabase;

        const string jsonFileName = "IAPBundleDatabase.json";

        const string databaseFilePath = "IAPBundleDatabase";

        static DownloadManager s_downloadManager;

        /// <summary>
        /// CreateInstance must run first, since s_iapBundleDatabase is only assigned during
        /// initialization.
        /// </summary>
        public static IAPBundleData? GetIapBundleData(string iapId)
        {
            string cohortKey = string.Empty;

            cohortKey = GameConstants.GetString("IAP_BUNDLE_DATA_GROUP");

            return s_iapBundleDatabase.GetIapBundleDataById(iapId, cohortKey);
        }

        public static void CreateInstance(DownloadManager downloadManager)
        {
            s_downloadManager = downloadManager;

            GameObject go = new GameObject("IAPBundleManager");
            s_instance = go.AddComponent<IAPBundleManager>();
            GameObject.DontDestroyOnLoad(go);
            s_instance.Initialize();
        }

        public void Initialize()
        {
            s_iapBundleDatabase = Resources.Load<IAPBundleDatabase>(databaseFilePath);

            // A copy downloaded earlier is loaded right away, so it takes the place of the
            // Resources asset even before any new download finishes.
            LoadJsonFileFromCDN();

            if (s_downloadManager.isInitialized)
            {
                TryDownloadFromCDN();
            }
            else
            {
                // When the download manager is not ready yet, the CDN check waits for its
                // InitializedEvent.
                s_downloadManager.InitializedEvent += () => HandleDownloadManagerInitializedEvent();
            }
        }

        private void HandleDownloadManagerInitializedEvent()
        {
            TryDownloadFromCDN();
        }

        void TryDownloadFromCDN()
        {
            if (!s_downloadManager.IsDownloadedAndUpToDate(jsonFileName))
            {
                s_downloadManager.DownloadResultEvent += HandleDownloadEvent;
                s_downloadManager.Download(jsonFileName, DownloadPriority.Normal);
            }
        }

        private void HandleDownloadEvent(string fileName, bool isSuccessful)
        {
            // DownloadResultEvent reports other files too, so only a successful result for this
            // JSON name triggers a reload.
            if (isSuccessful && fileName == jsonFileName)
            {
                LoadJsonFileFromCDN();
            }
        }

        private void LoadJsonFileFromCDN()
        {
            if (s_downloadManager.IsDownloaded(jsonFileName))
            {
                // Each load creates a new database instance rather than writing into the asset
                // loaded from Resources.
                s_iapBundleDatabase = ScriptableObject.CreateInstance<IAPBundleDatabase>();
                string path = s_downloadManager.GetDownloadedFilePath(jsonFileName);
                s_iapBundleDatabase.LoadFromJsonFile(path);
            }
        }
    }
}
