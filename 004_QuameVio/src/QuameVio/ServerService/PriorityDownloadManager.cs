/*
 * Reads a JSON table of contents from a CDN base address picked by the app identifier, then keeps
 * a per-file state record and downloads the listed files one at a time, highest priority first,
 * into a folder under persistent storage. Awake starts Initialize, which seeds the records from
 * timestamps stored outside the file system and starts a coroutine that fetches the table now and
 * again every hour. OnManifestDownloaded turns each fetch into the static Toc, download URIs and
 * server timestamps, queues a request per file, moves files out of the old cache folder, deletes
 * unlisted files, and raises InitializedEvent after the first success. ProcessDownloadQueue starts
 * DoDownload for the queue head, and DoDownload calls ProcessDownloadQueue again when it ends, so
 * downloads form one chain guarded by IsDownloading. FileInfo changes are always written back to
 * FileInfoDictionary from the value each setter returns.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.Networking;

#endregion

namespace QuameVio.ServerService
{
    /// <summary>
    /// PriorityDownloadManager implements a specific policy for file download via TOC (table of contents).
    /// </summary>
    public class PriorityDownloadManager : MonoBehaviour, IPriorityDownloadManager
    {
        /// <summary>
        /// Assigned only by CreateInstance; a component added any other way runs Awake and fetches
        /// the table but leaves this unchanged.
        /// </summary>
        public static PriorityDownloadManager Instance;

        /// <summary>
        /// Set only after the first table that parses with a TOC key, and never cleared.
        /// </summary>
        private bool m_isInitialized;
        /// <summary>
        /// Set by Initialize and cleared by OnManifestDownloaded on success or failure, so a failed
        /// fetch lets Initialize start a second fetch loop; if serverUri is empty the callback
        /// never runs and this stays true.
        /// </summary>
        private bool m_isInitializing;

        // Getting unity to guarantee lastModified dates using local storage
        // is a ticket for frustration. Instead, let's stick them into PlayerPrefs. :-/
        private FileTimestamps FileTimestamps;

        #region IDownloadManager

        /// <summary>
        /// True from the start of a DoDownload pass until its final frame wait;
        /// ProcessDownloadQueue starts nothing while it is set, which keeps downloads to one at a
        /// time.
        /// </summary>
        public bool IsDownloading { get; private set; }

        public bool IsInitialized { get { return m_isInitialized; } }

        /// <summary>
        /// Raised once, when the TOC is first read.
        /// </summary>
        public event Action InitializedEvent;

        /// <summary>
        /// The TOC by file name; null until it has been read.
        /// </summary>
        public Dictionary<string, TocElement> Manifest { get { return Toc; } }

        /// <summary>
        /// Holds the error text of the latest failed table fetch or file download, and serves as
        /// the callback's error text when no other text was set.
        /// </summary>
        public string LastErrorMsg { get; private set; }

        #region internal fields

        /// <summary>
        /// JsonUtility fills these fields from JSON keys of the same names, which is why the struct
        /// is Serializable. lastModifiedOn is read as whole seconds since the Unix epoch, and
        /// VersionedCDNURL is used in place of CDNURL whenever it is non-empty.
        /// </summary>
        [Serializable]
        public struct TocElement
        {
            public string CDNURL;
            public string fileName;
            public string lastModifiedOn;
            public string VersionedCDNURL;
        }

        /// <summary>
        /// JsonUtility needs a top-level object, so the table's list sits under the TOC key; a
        /// response without that key leaves TOC null.
        /// </summary>
        [Serializable]
        struct TocResponse
        {
            public List<TocElement> TOC;
        }

        #endregion

        /// <summary>
        /// Maps the running app's identifier to a base address ending in a slash, to which
        /// "TOC.json" is appended. A null result makes the fetch coroutine log and stop, so no
        /// table and no downloads follow.
        /// </summary>
        private string serverUri
        {
            get
            {
                switch (Application.identifier)
                {
                    case "com.tictocgames.smurfs":
                    case "com.sonypicturestelevision.smurfslostvillage":
                        return "https://cdn.game-content.example/games/smurfs/en-us/content/prod/";
                    case "com.tictocgames.emojipop":
                    case "com.sonypicturestelevision.emojigame":
                        return "https://cdn.game-content.example/games/emoji/en-us/content/prod/";
                    case "com.sonypicturestelevision.WheelPop":
                    case "com.sonypicturestelevision.WheelPopEnt":
                        return "https://cdn.game-content.example/games/wheelpop/en-us/content/prod/";
                    case "com.tictocgames.WheelPop":
                    case "com.sonypicturestelevision.wofpuzzlepop":
                        return "https://cdn.game-content.example/games/wheelpop2/en-us/content/prod/";
                    case "com.tictocgames.common":
                        LogIt.Warn(this, "No CDN available for com.tictocgames.common");
                        return null;
                    default:
                        LogIt.Error(this, "Unrecognized bundle id. Returning a bad URI.");
                        return null;
                }
            }
        }

        /// <summary>
        /// Keyed by file name with extension; entries come from stored timestamps at startup and
        /// from each table through CreateFileInfo.
        /// </summary>
        protected Dictionary<string, FileInfo> FileInfoDictionary = new Dictionary<string, FileInfo>();

        // ToC
        private static Dictionary<string, TocElement> Toc;
        /// <summary>
        /// Built once on first use by GetLocalStoragePath.
        /// </summary>
        protected string CachedLocalStoragePath;

        /// <summary>
        /// Kept unordered; ProcessDownloadQueue sorts it by priority every time before taking the
        /// head.
        /// </summary>
        protected List<DownloadRequest> DownloadQueue = new List<DownloadRequest>();

        /// <summary>
        /// Runs when the component is added, so CreateInstance starts the table fetch at once.
        /// </summary>
        private void Awake()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Repeated calls do nothing while a fetch is pending or after the first successful
            // one.
            if (!m_isInitialized && !m_isInitializing)
            {
                m_isInitializing = true;

                IsDownloading = false;

                // The timestamps are loaded first because InitializeFileInfoDictionary reads them.
                FileTimestamps = new FileTimestamps();
                FileTimestamps.Initialize();

                InitializeFileInfoDictionary();

                // OnManifestDownloaded runs on the main thread from inside the coroutine, once per
                // hourly pass.
                StartCoroutine(GetUrlsFromCdnCoroutine(OnManifestDownloaded));
            }
        }

        private void InitializeFileInfoDictionary()
        {
            if (FileTimestamps == null)
            {
                LogIt.Error(this, "FileTimestamps should exist.");
                return;
            }

            foreach (var filename in FileTimestamps.GetFilenames())
            {
                var timestamp = FileTimestamps.GetTimestamp(filename);
                // The entry has no download URI until a table supplies one; its UnverifiedLocal
                // state already lets GetLocalPath hand out the file, if it exists, before any
                // table arrives.
                var fileInfo = new FileInfo(filename,
                    null,
                    GenerateLocalPath(filename),
                    FileStateEnum.UnverifiedLocal,
                    timestamp,
                    timestamp,
                    -1,
                    -1);
                FileInfoDictionary[filename] = fileInfo;
            }
        }

        #region IDownloadManager

        /// <summary>
        /// A null or empty name is logged and gives false rather than throwing.
        /// </summary>
        public bool HasFileInfo(string filenameWithExtension)
        {
            if (!string.IsNullOrEmpty(filenameWithExtension)) return FileInfoDictionary.ContainsKey(filenameWithExtension);
            LogIt.Error(this, "Cannot check for FileInfo of a null or empty filename.");
            return false;
        }

        /// <summary>
        /// Gives a path only for a known file in the Ready or UnverifiedLocal state that also
        /// exists on disk; a file being processed or downloaded, or an unknown name, gives null.
        /// </summary>
        public string GetLocalPath(string filenameWithExtension)
        {
            if (string.IsNullOrEmpty(filenameWithExtension))
            {
                LogIt.Error(this, "Cannot get the local path of a null or empty filename");
                return null;
            }

            FileInfo fileInfo;


            if (FileInfoDictionary.TryGetValue(filenameWithExtension, out fileInfo))
            {
                if (fileInfo.FileState == FileStateEnum.Ready || fileInfo.FileState == FileStateEnum.UnverifiedLocal)
                {
                    if (File.Exists(fileInfo.LocalPath))
                    {
                        return fileInfo.LocalPath;
                    }

                    var errorStr = $"{filenameWithExtension} has not been downloaded to the local device.";

                    // the editor isn't currently downloading assets, so let's not error out in play mode.
                    if (Application.isEditor)
                        LogIt.Warn(this, errorStr);
                    else
                        LogIt.Error(this, errorStr);
                }
            }

            return null;
        }

        /// <summary>
        /// The name must not be null, since Dictionary.TryGetValue throws on a null key.
        /// </summary>
        public bool TryGetFileInfo(string filenameWithExtension, out FileInfo fileInfo)
        {
            return FileInfoDictionary.TryGetValue(filenameWithExtension, out fileInfo);
        }

        /// <summary>
        /// Queues the request even when a copy is on the device, so an outdated copy is replaced.
        /// </summary>
        public void QueueDownload(DownloadRequest request)
        {
            // Before the table arrives ProcessDownloadQueue returns at once, so the request waits
            // in the queue until OnManifestDownloaded runs the queue.
            DownloadQueue.Add(request);
            ProcessDownloadQueue();
        }

        public string GenerateLocalPath(string filenameWithExtension)
        {
            // Plain concatenation; names that climb out of the folder are screened by
            // IsWithinLocalStorage.
            return GetLocalStoragePath() + filenameWithExtension;
        }

        #endregion

        private string GetLocalStoragePath()
        {
            if (CachedLocalStoragePath == null)
            {
                // For example the persistent data path followed by "/Downloads/", with the
                // trailing slash that GenerateLocalPath relies on.
                CachedLocalStoragePath = Application.persistentDataPath + "/Downloads/";
            }

            return CachedLocalStoragePath;
        }

        /// <summary>
        /// Each pass calls the callback with either success and the entries or false and null, then
        /// waits an hour, so a failed fetch is retried only on the next hourly pass.
        /// </summary>
        private IEnumerator GetUrlsFromCdnCoroutine(Action<bool, TocElement[]> callback)
        {
            while (true)
            {
                if (string.IsNullOrEmpty(serverUri))
                {
                    LogIt.Error(this, "Missing serverUri. DownloadManager will not be downloading anything.");
                    yield break;
                }

                var contentUri = serverUri + "TOC.json";

                // Yielding the WWW object suspends the coroutine until the response has arrived or
                // failed.
                var request = new WWW(contentUri);
                yield return request;

                if (!string.IsNullOrEmpty(request.error))
                {
                    // The log is skipped while the device has no network, but LastErrorMsg is
                    // still set and the callback still runs.
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                        LogIt.Error(this, "Url: " + contentUri + " Failed to download CDN manifest. Error: " + request.error);

                    LastErrorMsg = request.error;
                    callback?.Invoke(false, null);
                    request.Dispose();
                }
                else if (string.IsNullOrEmpty(request.text))
                {
                    LogIt.Error(this, "ToC response error: response text is either empty or null.");
                    callback?.Invoke(false, null);
                    request.Dispose();
                }
                else
                {
                    // yield after a potentially large memory allocation
                    yield return null;

                    // parse the response
                    TocResponse response;
                    // A parse exception leaves an empty response whose TOC is null, which then
                    // takes the missing-key branch.
                    try
                    {
                        response = JsonUtility.FromJson<TocResponse>(request.text);
                    }
                    catch (Exception ex)
                    {
                        LogIt.Error(this, "Unable to parse TOC json. Received " + ex + ": " + ex.Message);
                        response = new TocResponse();
                    }

                    // yield again after another potentially large memory allocation
                    yield return null;

                    // An empty list still counts as success here; ProcessDownloadQueue then finds
                    // an empty Toc and does nothing.
                    if (response.TOC != null)
                    {
                        var toc = response.TOC;
                        callback?.Invoke(true, toc.ToArray());
                        request.Dispose();
                    }
                    else if (callback != null)
                    {
                        LogIt.Error(this, "ToC response does not contain TOC key.");
                        request.Dispose();
                        callback(false, null);
                    }
                    else
                    {
                        // Only in this case does the coroutine end and stop the hourly refresh;
                        // with the key present, a null callback simply skips the call.
                        LogIt.Error(this, "Callback not registered.");
                        yield break;
                    }
                }

                // 3600 seconds, so the table and every listed file are checked again hourly for as
                // long as the component lives.
                yield return new WaitForSeconds(3600f); // wait for 1 hour
            }
        }

        /// <summary>
        /// Each call makes a new GameObject and replaces Instance; DontDestroyOnLoad keeps the
        /// object alive across scene loads.
        /// </summary>
        public static void CreateInstance()
        {
            GameObject gameObject = new GameObject("PriorityDownloadManager");
            Instance = gameObject.AddComponent<PriorityDownloadManager>();

            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Rebuilds Toc from scratch on every successful fetch, then updates the records and queues
        /// every listed file; whether a file is really fetched again is decided later in
        /// DoDownload.
        /// </summary>
        private void OnManifestDownloaded(bool success, TocElement[] toc)
        {
            m_isInitializing = false;

            if (success)
            {
                // This early return skips ProcessDownloadQueue and the initialized event.
                if (toc == null)
                {
                    LogIt.Error(this, "OnManifestDownloaded received success but no toc");
                    return;
                }

                // Names rejected below are kept out of Toc, so DeleteOldDownloadedFiles later
                // removes any such file found in the folder.
                Toc = new Dictionary<string, TocElement>(toc.Length);
                foreach (var tocElement in toc)
                {
                    if (tocElement.fileName == null)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(tocElement.fileName) && !IsWithinLocalStorage(tocElement.fileName))
                    {
                        LogIt.Error(this, "Manifest filename resolves outside the download folder: " + tocElement.fileName);
                        continue;
                    }

                    // A name listed twice keeps its last entry here, while the loop below visits
                    // both and queues the file twice.
                    Toc[tocElement.fileName] = tocElement;
                }

                // Walks the raw array rather than Toc, applying the same path check again.
                for (var i = 0; i < toc.Length; i++)
                {
                    if (string.IsNullOrEmpty(toc[i].CDNURL) ||
                        string.IsNullOrEmpty(toc[i].fileName) ||
                        string.IsNullOrEmpty(toc[i].lastModifiedOn)
                    )
                    {
                        // Only logged; the entry is still processed with whatever fields it has.
                        LogIt.Error(this, "Missing data from the toc");
                    }

                    // Prefers the versioned address; FallbackToUnversioned switches to CDNURL
                    // after a failed download.
                    var cdnUri = !string.IsNullOrEmpty(toc[i].VersionedCDNURL) ? toc[i].VersionedCDNURL : toc[i].CDNURL;
                    var filenameWithExtension = toc[i].fileName;

                    if (string.IsNullOrEmpty(filenameWithExtension))
                    {
                        LogIt.Error(this, "Manifest has a null or empty filename");
                        continue;
                    }

                    if (!IsWithinLocalStorage(filenameWithExtension))
                    {
                        continue;
                    }

                    // Adds a record only for names not yet known, so records seeded from stored
                    // timestamps keep their local data.
                    CreateFileInfo(filenameWithExtension);

                    // An invalid value is read as 0, as a missing one is, so the file is still queued.
                    int secondsSinceNineteenSeventy;
                    // For example "3600" parses to 3600, which becomes the epoch plus one hour.
                    int.TryParse(toc[i].lastModifiedOn, out secondsSinceNineteenSeventy);
                    var serverModifiedTimestamp = ConvertServerUtcSeconds(secondsSinceNineteenSeventy);

                    // Overwrites the URI and server timestamp on every refresh, which also undoes
                    // any earlier fallback to the unversioned address.
                    FileInfoDictionary[filenameWithExtension] = FileInfoDictionary[filenameWithExtension]
                        .SetDownloadUri(cdnUri)
                        .SetServerModifiedTimestamp(serverModifiedTimestamp);

                    // Every listed file is queued without a callback on each refresh.
                    DownloadQueue.Add(new DownloadRequest(filenameWithExtension, null));
                }

                // Moving comes before deleting so moved files sit in the new folder, are listed in
                // Toc and survive the cleanup.
                MigrateFilesFromOldToNewDirectory();
                DeleteOldDownloadedFiles();

                // The event fires once; later hourly refreshes skip it.
                if (!m_isInitialized)
                {
                    m_isInitialized = true;
                    InitializedEvent?.Invoke();
                }
            }
            else
            {
                LogIt.Warn(this, "Unable to get TOC");
            }

            // Also runs after a failed fetch, where it does nothing unless an earlier table is
            // still in Toc.
            ProcessDownloadQueue();
        }

        /// <summary>
        /// Resolves both paths fully and requires the file path to start with the folder path and
        /// be longer than it. For example "../x.bin" resolves next to the folder and is rejected,
        /// and "." resolves to the folder itself and fails the length test; a path that cannot be
        /// resolved also gives false.
        /// </summary>
        private bool IsWithinLocalStorage(string filenameWithExtension)
        {
            try
            {
                var basePath = Path.GetFullPath(GetLocalStoragePath());
                var fullPath = Path.GetFullPath(GenerateLocalPath(filenameWithExtension));
                return fullPath.Length > basePath.Length &&
                       fullPath.StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private DateTimeOffset ConvertServerUtcSeconds(int secondsSinceNineteenSeventy)
        {
            var unixEpoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            // For example 86400 seconds gives one day after the epoch; negative values give times
            // before it.
            return unixEpoch + new TimeSpan(0, 0, 0, secondsSinceNineteenSeventy);
        }

        /// <summary>
        /// Starts at most one download per call; the chain continues only because DoDownload calls
        /// back here when it ends.
        /// </summary>
        private void ProcessDownloadQueue()
        {
            // Make sure we're initialized
            if (FileInfoDictionary == null
                || FileInfoDictionary.Count <= 0
                || Toc == null
                || Toc.Count <= 0)
            {
                Debug.LogWarning(
                    $"Not Initialized yet. FileInfoDictionary.Count: {(FileInfoDictionary != null ? FileInfoDictionary.Count.ToString() : "null")} and Toc.Length: {(Toc != null ? Toc.Count.ToString() : "null")}");
                return;
            }

            if (!IsDownloading && DownloadQueue.Count > 0)
            {
                // Highest priority first; List.Sort is not stable, so requests of equal priority
                // may change order.
                DownloadQueue.Sort(PriorityComparison);
                StartCoroutine(DoDownload(DownloadQueue[0].Filename, DownloadQueue[0].ResultCallback));
                // The head is removed after StartCoroutine, which has already run DoDownload up to
                // its first yield.
                DownloadQueue.RemoveAt(0);
            }
        }

        /// <summary>
        /// Gives -1 before a table exists, the number of waiting requests when any wait (the
        /// running one not counted), 1 when only a download runs, and 0 when idle. For example
        /// three queued plus one running gives 3.
        /// </summary>
        public int DownloadCount
        {
            get
            {
                if (Toc == null || Toc.Count <= 0)
                {
                    // -1 aren't even initialized yet
                    return -1;
                }

                if (DownloadQueue.Count == 0)
                {
                    if (IsDownloading)
                    {
                        // 1 is downloading
                        return 1;
                    }
                }
                else
                {
                    return DownloadQueue.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Creating the folder here also matters for DeleteOldDownloadedFiles, whose
        /// Directory.GetFiles throws when the folder is missing, and for the files DoDownload
        /// writes.
        /// </summary>
        private void MigrateFilesFromOldToNewDirectory()
        {
            var oldDownloadPath = Application.temporaryCachePath + "/";

            // Create our new download directory
            var downloadDirectory = GetLocalStoragePath();
            if (!Directory.Exists(downloadDirectory))
            {
                Directory.CreateDirectory(downloadDirectory);
            }

            foreach (var toc in Toc)
            {
                var filename = toc.Key;
                var oldDownloadFilePath = oldDownloadPath + filename;
                var newDownloadFilePath = GenerateLocalPath(filename);

                // Only names in the current Toc are looked for in the old temporary cache folder.
                if (File.Exists(oldDownloadFilePath))
                {
                    // migrate it
                    if (!File.Exists(newDownloadFilePath))
                    {
                        // When both copies exist the one in the new folder is kept and the old one
                        // is deleted below.
                        File.Move(oldDownloadFilePath, newDownloadFilePath);
                    }

                    // Cleanup
                    if (File.Exists(oldDownloadFilePath))
                    {
                        File.Delete(oldDownloadFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at files directly in the download folder and deletes each whose name is not a
        /// Toc key, including files of names rejected by the path check.
        /// </summary>
        private void DeleteOldDownloadedFiles()
        {
            // Get list of all new downloads
            var files = Directory.GetFiles(GetLocalStoragePath());
            foreach (var file in files)
            {
                var filename = Path.GetFileName(file);
                if (!Toc.ContainsKey(filename))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Arguments are compared in reverse, giving descending order: a request of priority 5
        /// sorts before one of priority 1.
        /// </summary>
        private int PriorityComparison(DownloadRequest firstRequest, DownloadRequest secondRequest)
        {
            return ((int) secondRequest.Priority).CompareTo(((int) firstRequest.Priority));
        }

        /// <summary>
        /// Stuff the FileInfo from our static Toc, and then perform the
        /// download itself.
        /// </summary>
        /// <param name="fileNameWithExt">file name with extension</param>
        /// <param name="callback">callback object to invoke after completion</param>
        /// <returns></returns>
        private IEnumerator DoDownload(string fileNameWithExt, Action<CdnResult> callback)
        {
            // An unknown name gets an error result, a one-frame pause and a restart of the queue,
            // without ever setting IsDownloading.
            if (!FileInfoDictionary.ContainsKey(fileNameWithExt))
            {
                LogIt.Warn(this, "cannot find file info for " + fileNameWithExt);
                callback?.Invoke(new CdnResult(null, string.Empty, "file info not found for " + fileNameWithExt));
                yield return null;
                ProcessDownloadQueue();
                yield break;
            }

            // Leaving Ready or UnverifiedLocal makes GetLocalPath return null for this file while
            // the pass runs.
            FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Processing);

            IsDownloading = true;

            // Refreshes the local path, size on disk and stored client timestamp before the checks
            // below.
            GetLocalFileInfo(fileNameWithExt);

            var shouldDownload = true;

            // if the file exists let's do some extra verifications
            var localFileInfo = FileInfoDictionary[fileNameWithExt];
            // A file not on disk is always downloaded; one on disk is kept only if every check
            // below passes.
            if (File.Exists(localFileInfo.LocalPath))
            {
                // assume that we're not going to download, unless verification fails
                shouldDownload = false;

                // 0. Was the file downloaded all the way previously, or is it just a metadata file?
                if (FileInfoDictionary[fileNameWithExt].FileSizeOnClient == 0)
                {
                    // Assume it's not the complete file, and try to download it again to let it finish (or fail again!)
                    shouldDownload = true;
                }

                // default(DateTimeOffset) is year 1, not the epoch, so a table time that parsed as
                // 0 does not trigger this check.
                if (FileInfoDictionary[fileNameWithExt].LastModifiedOnServer == default(DateTimeOffset))
                {
                    // We don't have a Last modified timestamp, so probably don't have server information; download fresh
                    LogIt.Error(this, "Why is server timestamp " + default(DateTimeOffset));
                    shouldDownload = true;
                }

                // Any difference, older or newer, triggers a download; for example a server time
                // of epoch plus 3600 seconds against a stored client time of epoch plus 0.
                if (FileInfoDictionary[fileNameWithExt].LastModifiedOnServer !=
                    FileInfoDictionary[fileNameWithExt].LastModifiedOnClient)
                {
                    shouldDownload = true;
                }
            }

            if (shouldDownload)
            {
                UnityWebRequest webRequest = null;
                var downloadError = false;
                var errorText = string.Empty;

                var fileInfo = FileInfoDictionary[fileNameWithExt];
                // Without a URI no request is made and the pass goes straight to the failure
                // handling.
                if (!string.IsNullOrEmpty(fileInfo.DownloadUri))
                {
                    FileInfoDictionary[fileNameWithExt] =
                        FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Downloading);

                    {
                        var localFileInfo1 = FileInfoDictionary[fileNameWithExt];
                        // UnityWebRequest built from a URL alone uses GET.
                        webRequest = new UnityWebRequest(localFileInfo1.DownloadUri);
                    }

                    // per Unity: It's best to delete the file ourselves before downloading,
                    // or else risk corrupting it midway
                    {
                        var localFileInfo1 = FileInfoDictionary[fileNameWithExt];
                        // File.Delete does not throw when the file is absent, so this is safe for
                        // first downloads too.
                        File.Delete(localFileInfo1.LocalPath);
                    }

                    yield return new WaitForEndOfFrame();

                    // The response body is written straight to the local path.
                    webRequest.downloadHandler = new DownloadHandlerFile(FileInfoDictionary[fileNameWithExt].LocalPath, 4096, FileShare.ReadWrite);

                    FileInfoDictionary[fileNameWithExt] =
                        FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.SavingLocally);

                    // Yielding the send suspends the coroutine until the request finishes.
                    yield return webRequest.Send();

                    // HTTP status codes of 400 or more count as failure as well as transport
                    // errors, for example a 404.
                    if (webRequest.isError || webRequest.responseCode >= 400)
                    {
                        LastErrorMsg = webRequest.error;
                        downloadError = true;
                        // What the failed request left is no copy of the file (it was deleted above)
                        File.Delete(FileInfoDictionary[fileNameWithExt].LocalPath);
                    }
                }
                else
                {
                    downloadError = true;
                    errorText = "Invalid Download URL.";
                }

                if (!downloadError)
                {
                    // On success the client time is set to the server time and saved in
                    // FileTimestamps, so the next hourly check finds them equal and skips the
                    // file.
                    var oldFileInfo3 = FileInfoDictionary[fileNameWithExt];
                    var oldFileInfo2 = oldFileInfo3.SetClientModified(oldFileInfo3.LastModifiedOnServer);
                    oldFileInfo3 = oldFileInfo2.SetState(FileStateEnum.Ready);
                    FileInfoDictionary[fileNameWithExt] = oldFileInfo3;
                    FileTimestamps.SetTimestamp(oldFileInfo3.Filename, oldFileInfo3.LastModifiedOnServer);
                    FileInfoDictionary[fileNameWithExt] = oldFileInfo3;

                    try
                    {
                        if (callback != null)
                        {
                            var response = new CdnResult(fileNameWithExt, FileInfoDictionary[fileNameWithExt].LocalPath);
                            callback(response);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogIt.Error(this, "cdnDownloadException " + ex + ": " + ex.Message);
                    }
                }
                else
                {
                    // Waits half a second before requeueing, so a file that keeps failing is
                    // retried about twice a second while nothing else is queued.
                    yield return new WaitForSeconds(0.5f);
                    var localFileInfo1 = FileInfoDictionary[fileNameWithExt];
                    // After an HTTP failure the file was deleted above, so UnverifiedLocal arises
                    // only when the URI was missing and an older copy is still on disk.
                    if (File.Exists(localFileInfo1.LocalPath))
                    {
                        FileInfoDictionary[fileNameWithExt] =
                            FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
                    }
                    else
                    {
                        FileInfoDictionary[fileNameWithExt] =
                            FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Queued);
                    }

                    // Runs before requeueing so the retry uses the unversioned address when one
                    // exists.
                    FallbackToUnversioned(fileNameWithExt);
                    // The retry keeps the same callback, so a caller can be called once per failed
                    // attempt and again when one succeeds.
                    DownloadQueue.Add(new DownloadRequest(fileNameWithExt, callback));

                    try
                    {
                        if (callback != null)
                        {
                            // A copy already on the device is still handed out; with none, the download failed.
                            var response = File.Exists(localFileInfo1.LocalPath) ? new CdnResult(fileNameWithExt, localFileInfo1.LocalPath) : new CdnResult(fileNameWithExt, null, string.IsNullOrEmpty(errorText) ? LastErrorMsg : errorText);
                            callback(response);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogIt.Error(this, "cachedException " + ex + ": " + ex.Message);
                    }
                }

                // Null when no URI was present, hence the null-conditional call.
                webRequest?.Dispose();
            }
            else
            {
                // The copy on disk passed every check and is treated as current.
                FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Ready);

                try
                {
                    if (callback != null)
                    {
                        var response = new CdnResult(fileNameWithExt, FileInfoDictionary[fileNameWithExt].LocalPath);
                        callback(response);
                    }
                }
                catch (Exception ex)
                {
                    LogIt.Error(this, "cacheException " + ex + ": " + ex.Message);
                }
            }

            // IsDownloading is cleared only after this frame wait, and the chain then moves to the
            // next request.
            yield return new WaitForEndOfFrame();

            IsDownloading = false;

            ProcessDownloadQueue();
        }

        /// <summary>
        /// Switches to CDNURL only while the current URI still equals the versioned one, so after
        /// one switch further failures keep the plain address until the next table refresh restores
        /// the versioned one.
        /// </summary>
        private void FallbackToUnversioned(string fileNameWithExt)
        {
            if (FileInfoDictionary == null)
            {
                LogIt.Error(this, $"Failed to download {fileNameWithExt} but these a null m_fileInfoDictionary");
                return;
            }

            FileInfo OldFileInfo;
            if (!FileInfoDictionary.TryGetValue(fileNameWithExt, out OldFileInfo))
            {
                LogIt.Error(this, $"Unable to find FileInfo for {fileNameWithExt}");
                return;
            }

            if (Toc == null || Toc.Count <= 0)
            {
                LogIt.Error(this, "Unable to find Toc");
                return;
            }

            // The nullable lets a name missing from Toc end the method without a default element.
            TocElement? tocElement;
                tocElement = null;
            if (Toc.ContainsKey(fileNameWithExt))
                tocElement = Toc[fileNameWithExt];

            if (!tocElement.HasValue)
            {
                return;
            }

            var toc = tocElement.Value;


            var downloadUri = OldFileInfo.DownloadUri;
            var cdnUri = toc.CDNURL;
            var versionUri = toc.VersionedCDNURL;

            // Fallback if we can:
            if (!string.IsNullOrEmpty(downloadUri) &&
                downloadUri == versionUri &&
                !string.IsNullOrEmpty(cdnUri))
            {
                FileInfoDictionary[fileNameWithExt] =
                    FileInfoDictionary[fileNameWithExt].SetDownloadUri(cdnUri);
            }
        }

        /// <summary>
        /// Existing records are left alone; a new one starts as NotQueued and becomes
        /// UnverifiedLocal through GetLocalFileInfo if the file is already on disk.
        /// </summary>
        private void CreateFileInfo(string fileNameWithExt)
        {
            if (!HasFileInfo(fileNameWithExt))
            {
                var fileInfo = new FileInfo(fileNameWithExt, FileStateEnum.NotQueued);
                FileInfoDictionary.Add(fileNameWithExt, fileInfo);

                GetLocalFileInfo(fileNameWithExt, true);
            }
        }

        /// <summary>
        /// Always sets the local path, but size and client time only when the file exists, so a
        /// missing file keeps whatever values the record had.
        /// </summary>
        private void GetLocalFileInfo(string fileNameWithExt, bool isCreate = false)
        {
            var localPath = GetLocalStoragePath() + fileNameWithExt;

            FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetLocalPath(localPath);
            if (File.Exists(localPath))
            {
                var fi = new System.IO.FileInfo(localPath);
                FileInfoDictionary[fileNameWithExt] =
                    FileInfoDictionary[fileNameWithExt].ChangeClientFileSize(fi.Length);

                // Without a stored time the client time stays as it was, which the timestamp
                // comparison in DoDownload usually turns into a fresh download.
                if (FileTimestamps.HasTimestamp(fileNameWithExt))
                {
                    FileInfoDictionary[fileNameWithExt] =
                        FileInfoDictionary[fileNameWithExt].SetClientModified(
                            FileTimestamps.GetTimestamp(fileNameWithExt));
                }
                else
                {
                    LogIt.Warn(this,
                        $"How do we have downloaded file {fileNameWithExt} from the server, but no associated server timestamp? (Ignore if you just cleared PlayerPrefs!)");
                }

                // Only record creation promotes the state; DoDownload calls this with isCreate
                // false so its Processing state is kept.
                if (isCreate)
                {
                    FileInfoDictionary[fileNameWithExt] =
                        FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
                }
            }
        }

        /// <summary>
        /// Answers at once through the callback when GetLocalPath finds a usable copy, and queues a
        /// download otherwise.
        /// </summary>
        public void GetLocalPathAsync(DownloadRequest request)
        {
            if (String.IsNullOrEmpty(request.Filename))
            {
                LogIt.Error(this, "Cannot download a null or empty filename.");
                return;
            }

            var cachedLocalPath = GetLocalPath(request.Filename);

            if (!String.IsNullOrEmpty(cachedLocalPath))
            {
                // With a usable copy but no callback, the request is still queued, since the early
                // return sits only in the callback branch.
                if (request.ResultCallback == null)
                {
                    LogIt.Warn(this, "null request.ResultCallback for " + request.Filename);
                }
                else
                {
                    var response = new CdnResult(request.Filename, cachedLocalPath);
                    try
                    {
                        request.ResultCallback(response);
                    }
                    catch (Exception ex)
                    {
                        LogIt.Error(this, "Received " + ex + ": " + ex.Message);
                    }

                    return;
                }
            }

            DownloadQueue.Add(request);
            ProcessDownloadQueue();
        }

        #endregion
    }
}
