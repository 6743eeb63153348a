/*
 * Creates a persistent singleton that loads the in-app purchase SKU list. It first reads any
 * earlier downloaded copy, then requests the file from the CDN when it is not downloaded and up to
 * date. CreateInstance must run before Start, because Start uses the download manager it stores.
 * The purchase service initializer is created once SKUs are loaded or the file is already current.
 * GetIAPSkus exposes the result statically.
 */
using QuameVio.Lannodex;
using UnityEngine;
using QuameVio.ServerService;

/// <summary>
/// responsible in loading IAP item data locally in runtime
/// </summary>
public class StoreItemManager : MonoBehaviour
{
    public static string IapSkusJsonFile = "IAPSKUs.json";

    private static StoreItemManager s_instance;
    private DownloadManager m_downloadManager;
    private StoreItemDatabase m_storeItemDatabase;
    private string[] m_skus;
    private int cdnFileCount;

    public static void CreateInstance(DownloadManager downloadManager)
    {
        var gameObject = new GameObject("StoreItemManager");
        s_instance = gameObject.AddComponent<StoreItemManager>();
        DontDestroyOnLoad(gameObject);

        // Start runs on a later frame, so assigning this after AddComponent still happens before
        // Start uses it.
        s_instance.m_downloadManager = downloadManager;
    }

    void Start()
    {
        if (m_storeItemDatabase == null)
        {
            m_storeItemDatabase = ScriptableObject.CreateInstance<StoreItemDatabase>();
        }
        TryLoadData();

        // If the manager is not ready yet, the download waits for its initialized event.
        if (m_downloadManager.isInitialized)
        {
            TryDownloadFilesFromCDN();
        }
        else
        {
            m_downloadManager.InitializedEvent += HandleDownloadManagerInitialized;
        }
    }
    
    void HandleDownloadManagerInitialized()
    {
        // Unsubscribes first, so the download is attempted once per initialization.
        m_downloadManager.InitializedEvent -= HandleDownloadManagerInitialized;
        TryDownloadFilesFromCDN();
    }

    void TryDownloadFilesFromCDN()
    {
        // Counts the requested downloads. Only the SKU file is requested, so the count ends as 0
        // or 1.
        cdnFileCount = 0;
        m_downloadManager.DownloadResultEvent += HandleDownloadFiles;
        if (!m_downloadManager.IsDownloadedAndUpToDate(IapSkusJsonFile))
        {
            m_downloadManager.Download(IapSkusJsonFile, DownloadPriority.Blocker);
            cdnFileCount++;
        }
        else
        {
            // The current file was already loaded by TryLoadData in Start, so purchases can be set
            // up without waiting.
            SmurfsPurchaseServiceInitializer.CreateInstance();
        }
    }

    void HandleDownloadFiles(string filename, bool isSuccess)
    {
        // The count is not decremented here, so the handler removes itself only when no download
        // was requested.
        if (cdnFileCount == 0)
        {
            m_downloadManager.DownloadResultEvent -= HandleDownloadFiles;
        }

        //load sku + iap data into database
        if (filename.Contains(IapSkusJsonFile) && m_downloadManager.IsDownloaded(IapSkusJsonFile))
        {
            // Matching uses Contains, so any reported name that includes the SKU filename is
            // accepted.
            m_storeItemDatabase.LoadIAPSKUsFromJson(m_downloadManager.GetDownloadedFilePath(IapSkusJsonFile));
            m_skus = m_storeItemDatabase.GetSkuList();
            SmurfsPurchaseServiceInitializer.CreateInstance();
        }
    }

    private void TryLoadData()
    {
        //load local version in case of no connection/fail to download
        if (m_downloadManager.IsDownloaded(IapSkusJsonFile))
        {
            // Uses the copy from an earlier download, so SKUs are available even if the CDN
            // request never completes.
            m_storeItemDatabase.LoadIAPSKUsFromJson(m_downloadManager.GetDownloadedFilePath(IapSkusJsonFile));
            m_skus = m_storeItemDatabase.GetSkuList();
        }
    }

    public static string[] GetIAPSkus()
    {
        // Returns null before CreateInstance, and also while no SKU file has been loaded.
        return s_instance != null ? s_instance.m_skus : null;
    }
}
