/*
 * Keeps one persistent manager that loads the unlimited-hearts event database from a downloaded
 * JSON file. CreateInstance must run first with a DownloadManager. It loads any copy already
 * downloaded, then requests a fresh download once the manager is initialized, and reloads the
 * database when that download succeeds. GetCurrentEvent looks up UTC now for the cohort named by
 * the UNLIMITED_HEARTS_EVENT_GROUP constant. It returns null until a database has loaded.
 */
using System;
using UnityEngine;
using QuameVio.ServerService;

public class UnlimitedHeartsEventManager : MonoBehaviour
{
    private const string jsonFileName = "UnlimitedHeartsEventDatabase.json";
    private static UnlimitedHeartsEventManager s_instance;
    /// <summary>
    /// Static, so GetCurrentEvent works without an instance. It stays null until a downloaded file
    /// has been found and loaded.
    /// </summary>
    private static UnlimitedHeartsEventDatabase s_unlimitedHeartsEventDatabase;
    private static DownloadManager s_downloadManager;

    public static UnlimitedHeartsEventData GetCurrentEvent()
    {
        if (s_unlimitedHeartsEventDatabase == null)
            return null;

        DateTime dateTime = DateTime.UtcNow;
        string group = string.Empty;

        group = GameConstants.GetString("UNLIMITED_HEARTS_EVENT_GROUP");

        return s_unlimitedHeartsEventDatabase.GetEventByDate(dateTime, group);
    }

    public static void CreateInstance(DownloadManager downloadManager)
    {
        s_downloadManager = downloadManager;
        GameObject gameObject = new GameObject("UnlimitedHeartsEventManager");
        s_instance = gameObject.AddComponent<UnlimitedHeartsEventManager>();
        DontDestroyOnLoad(gameObject);

        s_instance.Initialize();
    }

    public void Initialize()
    {
        LoadJsonFileFromCDN();

        if (s_downloadManager.isInitialized)
        {
            TryDownloadFromCDN();
        }
        else
        {
            s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
        }
    }

    private void HandleDownloadManagerInitializedEvent()
    {
        TryDownloadFromCDN();
    }

    private void TryDownloadFromCDN()
    {
        if (s_downloadManager.IsDownloadedAndUpToDate(jsonFileName) == false)
        {
            s_downloadManager.DownloadResultEvent += HandleDownloadEvent;
            s_downloadManager.Download(jsonFileName, DownloadPriority.Normal);
        }
    }

    private void HandleDownloadEvent(string fileName, bool isSuccessful)
    {
        // The handler receives every download result, so it checks the file name before reloading.
        if (isSuccessful && fileName == jsonFileName)
        {
            LoadJsonFileFromCDN();
        }
    }

    private void LoadJsonFileFromCDN()
    {
        if (s_downloadManager.IsDownloaded(jsonFileName))
        {
            s_unlimitedHeartsEventDatabase = ScriptableObject.CreateInstance<UnlimitedHeartsEventDatabase>();
            string path = s_downloadManager.GetDownloadedFilePath(jsonFileName);
            s_unlimitedHeartsEventDatabase.LoadFromJsonFile(path);
        }
    }
}
