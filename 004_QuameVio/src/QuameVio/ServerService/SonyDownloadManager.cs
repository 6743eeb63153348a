/*
 * Keeps cached local copies of content files in step with a manifest fetched over HTTP. Awake
 * loads stored per-file timestamps, seeds m_fileInfoDictionary from them, then starts a coroutine
 * that fetches TOC.json from a base URI chosen by bundle identifier and repeats every hour. Each
 * manifest entry gets a download URI and server timestamp in its FileInfo, and a DownloadRequest
 * is added to m_downloadQueue. ProcessDownloadQueue starts DoDownload for one file at a time,
 * guarded by IsDownloading, and DoDownload restarts the queue when it ends. Each FileInfo change
 * comes back from a Set call and is written into the dictionary again, so a change is lost unless
 * it is reassigned.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;

namespace QuameVio.ServerService
{
    public class SonyDownloadManager : MonoBehaviour, IDownloadManager, IService
    {
        /// <summary>
        /// Assigned only in CreateInstance, to the component added to a new GameObject that
        /// persists across scene loads.
        /// </summary>
        public static IDownloadManager Instance;

        /// <summary>
        /// Persisted per-file timestamps. They are read at startup and by GetLocalFileInfo, and
        /// written after each successful save, so a file that has not changed is not downloaded
        /// again after a restart.
        /// </summary>
        private FileTimestamps FileTimestamps;

        [System.Serializable]
        public struct TocElement
        {

            /// <summary>
            /// Unversioned URL. FallbackToUnversioned uses it after a versioned download fails.
            /// </summary>
            public string CDNURL;
            public string fileName;
            /// <summary>
            /// Seconds since 1970 as a decimal string. OnManifestDownloaded parses it with
            /// int.TryParse.
            /// </summary>
            public string lastModifiedOn;
            /// <summary>
            /// Preferred over CDNURL whenever it is non-empty.
            /// </summary>
            public string VersionedCDNURL;
        }

        [System.Serializable]
        public struct TocResponse
        {
            /// <summary>
            /// Must match the JSON key. Null after parsing means the key was absent or the parse
            /// threw.
            /// </summary>
            public List<TocElement> TOC;
        }

        /// <summary>
        /// The last manifest that parsed successfully. It is kept only so FallbackToUnversioned can
        /// look up an entry's URLs by fileName.
        /// </summary>
        private static TocElement[] Toc;

        /// <summary>
        /// Keyed by filename with extension. It holds each file's state, local path, download URI,
        /// sizes and both timestamps.
        /// </summary>
        protected Dictionary<string, FileInfo> m_fileInfoDictionary = new Dictionary<string, FileInfo>();
        /// <summary>
        /// First in, first out: ProcessDownloadQueue always takes index 0.
        /// </summary>
        protected List<DownloadRequest> m_downloadQueue = new List<DownloadRequest>();

        /// <summary>
        /// Get the server url relevant to the current bundle id.
        /// </summary>
        private string serverUri
        {
            get
            {
                // Evaluated again on every access, so an unknown identifier logs each time. The
                // URIs end in a slash because "TOC.json" is appended directly.
                var bundleId = Application.identifier;

                switch (bundleId)
                {
                    case "com.tictocgames.smurfs":
                    case "com.sonypicturestelevision.smurfslostvillage":
                        return "https://cdn.content.example/games/smurfs/en-us/content/prod/";
                    case "com.tictocgames.emojipop":
                    case "com.sonypicturestelevision.emojigame":
                        return "https://cdn.content.example/games/emoji/en-us/content/prod/";
                    case "com.sonypicturestelevision.WheelPop":
                    case "com.sonypicturestelevision.WheelPopEnt":
                        return "https://cdn.content.example/games/wheelpop/en-us/content/prod/";
                    case "com.sonypicturestelevision.wofpuzzlepop":
                    case "com.tictocgames.WheelPop":
                        return "https://cdn.content.example/games/wheelpop2/en-us/content/prod/";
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
        /// The order is required: the timestamps must be initialized before
        /// InitializeFileInfoDictionary reads them, and the dictionary must be seeded before the
        /// manifest callback merges entries into it.
        /// </summary>
        void Awake()
        {
            FileTimestamps = new FileTimestamps();
            FileTimestamps.Initialize();
            InitializeFileInfoDictionary();
            StartCoroutine(GetUrlsFromCDNCoroutine(OnManifestDownloaded)); // Manifest download
        }

        /// <summary>
        /// Seeds an UnverifiedLocal entry for each file with a stored timestamp. Both timestamps
        /// are set to that stored value, the sizes to -1 and the URI to null. GetLocalPath can then
        /// serve cached files before any manifest arrives, and the manifest later overwrites the
        /// server timestamp.
        /// </summary>
        private void InitializeFileInfoDictionary()
        {
            if (FileTimestamps == null)
            {
                LogIt.Error(this, "FileTimestamps should exist.");
                return;
            }

            foreach (string filenameWithExtension in FileTimestamps.GetFilenames())
            {
                DateTimeOffset timestamp = FileTimestamps.GetTimestamp(filenameWithExtension);

                FileInfo fileInfo = new FileInfo(filenameWithExtension,
                    downloadUri: null,
                    localPath: GenerateLocalPath(filenameWithExtension),
                    fileState: FileStateEnum.UnverifiedLocal,
                    lastModifiedOnClient: timestamp,
                    lastModifiedOnServer: timestamp,
                    fileSizeOnClient: -1,
                    fileSizeOnServer: -1);

                m_fileInfoDictionary[filenameWithExtension] = fileInfo;
            }
        }

        /// <summary>
        /// A null or empty name is logged and reported as absent instead of reaching ContainsKey,
        /// which would throw on null.
        /// </summary>
        public bool HasFileInfo(string filenameWithExtension)
        {
            if (!string.IsNullOrEmpty(filenameWithExtension))
            {
                return m_fileInfoDictionary.ContainsKey(filenameWithExtension);
            }

            LogIt.Error(this, "Cannot check for FileInfo of a null or empty filename.");
            return false;
        }

        /// <summary>
        /// Returns a path only when the entry is Ready or UnverifiedLocal and the file exists on
        /// disk. An unknown name or any other state returns null without logging. A missing file
        /// logs a warning in the editor and an error elsewhere.
        /// </summary>
        public string GetLocalPath(string filenameWithExtension)
        {
            if (string.IsNullOrEmpty(filenameWithExtension))
            {
                LogIt.Error(this, "Cannot get the local path of a null or empty filename");
                return null;
            }

            FileInfo localFileInfo = default(FileInfo);

            if (m_fileInfoDictionary.TryGetValue(filenameWithExtension, out localFileInfo))
            {
                if (localFileInfo.FileState == FileStateEnum.Ready ||
                    localFileInfo.FileState == FileStateEnum.UnverifiedLocal)
                {
                    if (File.Exists(localFileInfo.LocalPath))
                    {
                        return localFileInfo.LocalPath;
                    }
                    else
                    {
                        string error = filenameWithExtension + " has not been downloaded to the local device.";
                        if (Application.isEditor)
                        {
                            LogIt.Warn(this, error);
                        }
                        else
                        {
                            LogIt.Error(this, error);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// On an empty or unknown name this returns default(FileInfo). Callers that must tell that
        /// apart from a real entry should check HasFileInfo first.
        /// </summary>
        public FileInfo GetFileInfo(string filenameWithExtension)
        {
            FileInfo fileInfoToReturn = default(FileInfo);

            if (string.IsNullOrEmpty(filenameWithExtension))
            {
                LogIt.Error(this, "Cannot GetFileInfo of a null or empty filename.");
                return fileInfoToReturn;
            }

            FileInfo fileInfo = default(FileInfo);

            if (m_fileInfoDictionary.TryGetValue(key: filenameWithExtension, value: out fileInfo))
            {
                return fileInfo;
            }
            else
            {
                LogIt.Error(this, "Cannot find FileInfo for " + filenameWithExtension);
                return fileInfoToReturn;
            }
        }

        /// <summary>
        /// True while a DoDownload holds the single download slot. ProcessDownloadQueue starts
        /// nothing while it is set.
        /// </summary>
        private bool IsDownloading { get; set; }
        private string GetLocalStoragePath()
        {
            // The trailing slash lets a filename be appended directly. GetLocalFileInfo builds the
            // same path in its own way.
            return Application.temporaryCachePath + "/";
        }

        public string GenerateLocalPath(string filenameWithExtension)
        {
            return GetLocalStoragePath() + filenameWithExtension;
        }

        /// <summary>
        /// Rejects manifest names that resolve outside the cache folder, and the folder itself.
        /// With base "/cache/", the name "a/../../b" resolves to "/b" and fails StartsWith. An
        /// empty name resolves to "/cache/", whose length is not greater than the base, so it fails
        /// too.
        /// </summary>
        private bool IsWithinLocalStorage(string filenameWithExtension)
        {
            try
            {
                string basePath = Path.GetFullPath(GetLocalStoragePath());
                string fullPath = Path.GetFullPath(GenerateLocalPath(filenameWithExtension));
                return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // Exceptions from GetFullPath, for example on invalid path characters, count as
                // outside.
                return false;
            }
        }

        /// <summary>
        /// Loops for the component's lifetime. Each pass reports a success flag and the entries to
        /// the callback, then waits an hour. A missing base URI ends the coroutine for good, so no
        /// manifest is ever fetched.
        /// </summary>
        IEnumerator GetUrlsFromCDNCoroutine(Action<bool, TocElement[]> callback)
        {
            while (true)
            {
                if (string.IsNullOrEmpty(serverUri))
                {
                    LogIt.Error(this, "Missing serverUri. DownloadManager will not be downloading anything.");
                    yield break;
                }

                string contentUri = serverUri + "TOC.json";

                WWW request = new WWW(contentUri);

                yield return request;

                if (!string.IsNullOrEmpty(request.error))
                {
                    // Errors are logged only when a network is reachable, so offline starts stay
                    // quiet. The callback still runs so the queue can proceed.
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        LogIt.Error(this, "Url: " + contentUri + " Failed to download CDN manifest. Error: " + request.error);
                    }

                    if (callback != null)
                    {
                        callback(false, null);
                    }

                    request.Dispose();
                }
                else
                {
                    if (string.IsNullOrEmpty(request.text))
                    {
                        LogIt.Error(this, "ToC response error: response text is either empty or null.");
                        if (callback != null)
                        {
                            callback(false, null);
                        }

                        request.Dispose();
                    }
                    else
                    {
                        TocResponse toc;
                        try
                        {
                            // A parse exception falls back to the default struct. Its null TOC is
                            // then handled like a missing key.
                            toc = JsonUtility.FromJson<TocResponse>(request.text);
                        }
                        catch (Exception e)
                        {
                            LogIt.Error(this, "Unable to parse TOC json. Received " + e + ": " + e.Message);
                            toc = default(TocResponse);
                        }


                        if (toc.TOC != null)
                        {
                            var list = toc.TOC;

                            if (callback != null)
                            {
                                callback(true, list.ToArray());
                            }

                            request.Dispose();
                        }
                        else
                        {
                            if (callback != null)
                            {
                                Debug.LogError("ToC response does not contain TOC key.");

                                request.Dispose();

                                callback(false, null);
                            }
                            else
                            {
                                Debug.LogError("Callback not registered.");
                            }
                        }
                    }
                }

                // Every X seconds we will repeat this process to see if any content updates are needed.
                yield return new WaitForSeconds(3600f); // 1 hour
            }
        }

        private static void CreateInstance()
        {
            if (Instance != null)
            {
                LogIt.Error(className: "SonyDownloadManager", errorMessage: "Instance already exists");
            }

            GameObject go = new GameObject("SonyDownloadManager");
			Instance = go.AddComponent<SonyDownloadManager>();
            DontDestroyOnLoad(go);
        }

        /// <summary>
        /// Merges each manifest entry into the dictionary and queues it with no result callback. A
        /// file is queued on every hourly pass; DoDownload then skips files that are up to date.
        /// The queue is processed even after a failure, so requests queued earlier still run.
        /// </summary>
        void OnManifestDownloaded(bool success, TocElement[] toc)
        {
            if (success)
            {
                if (toc == null)
                {
                    LogIt.Error(this, "OnManifestDownloaded received success but no toc");
                    return;
                }

                Toc = toc;

                for (int i = 0; i < toc.Length; i++)
                {
                    // Only logged. An entry with gaps is still processed unless its filename is
                    // empty.
                    if (string.IsNullOrEmpty(toc[i].CDNURL) || string.IsNullOrEmpty(toc[i].fileName) || string.IsNullOrEmpty(toc[i].lastModifiedOn))
                    {
                        LogIt.Error(this, "Missing data from the toc");
                    }

                    // Example: an empty VersionedCDNURL selects CDNURL.
                    string fileCDNPath = (!string.IsNullOrEmpty(toc[i].VersionedCDNURL)) ? toc[i].VersionedCDNURL : toc[i].CDNURL;
                    string fileName = toc[i].fileName;
                    LogIt.Log("**** DownloadManager fetching " + fileName + " - " + fileCDNPath);

                    if (string.IsNullOrEmpty(fileName))
                    {
                        LogIt.Error(this, "Manifest has a null or empty filename");
                        continue;
                    }

                    if (!IsWithinLocalStorage(fileName))
                    {
                        LogIt.Error(this, "Manifest filename resolves outside the local storage folder: " + fileName);
                        continue;
                    }

                    // Does nothing for entries already seeded from stored timestamps.
                    CreateFileInfo(fileName);

                    // An invalid value is read as 0, as a missing one is, so the file is still queued.
                    int secondsSinceNineteenSeventy;
                    if (!int.TryParse(toc[i].lastModifiedOn, out secondsSinceNineteenSeventy))
                    {
                        LogIt.Error(this, "Manifest has an invalid modified value for " + fileName);
                    }
                    // A fallback of 0 gives the epoch itself. That value differs from
                    // default(DateTimeOffset), so DoDownload's default-timestamp check does not
                    // fire for it.
                    DateTimeOffset lastModifiedOnServer = ConvertServerUtcSeconds(secondsSinceNineteenSeventy);

                    m_fileInfoDictionary[fileName] =
                        m_fileInfoDictionary[fileName].SetDownloadUri(fileCDNPath)
                        .SetServerModifiedTimestamp(lastModifiedOnServer);

                    // A null callback means manifest-driven downloads report to no one.
                    DownloadRequest request = new DownloadRequest(fileName, null);

                    m_downloadQueue.Add(request);
                }
            }
            else
            {
                LogIt.Log(this, "Unable to get TOC");
            }

            ProcessDownloadQueue();
        }

        /// <summary>
        /// Adds whole seconds to the UTC epoch. An int holds at most 2^31-1 seconds, and larger
        /// manifest values fail TryParse upstream.
        /// </summary>
        private DateTimeOffset ConvertServerUtcSeconds(int secondsSinceNineteenSeventy)
        {
            DateTimeOffset posixEpoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0));
            return posixEpoch + new TimeSpan(0, 0, 0, secondsSinceNineteenSeventy);
        }

        /// <summary>
        /// StartCoroutine runs DoDownload up to its first yield before the head is removed. Every
        /// DoDownload path yields before it calls this method again, so the head is gone by the
        /// next pick.
        /// </summary>
        private void ProcessDownloadQueue()
        {
            if (IsDownloading == false && m_downloadQueue.Count > 0)
            {
                StartCoroutine(DoDownload(m_downloadQueue[0].Filename, m_downloadQueue[0].ResultCallback));
                m_downloadQueue.RemoveAt(0);
            }
        }

        /// <summary>
        /// Downloads one file when needed, writes it to the cache in chunks, records timestamps and
        /// reports through the callback. Each path that completes or fails normally ends by calling
        /// ProcessDownloadQueue.
        /// </summary>
        IEnumerator DoDownload(string fileNameWithExt, Action<CdnResult> callback)
        {
            if (!(m_fileInfoDictionary.ContainsKey(fileNameWithExt)))
            {
                LogIt.Error(this, "cannot find file info for " + fileNameWithExt);
                yield return new WaitForSeconds(0.5f);
                ProcessDownloadQueue();
                yield break;
            }

            FileInfo fileInfo = m_fileInfoDictionary[fileNameWithExt];
            // A file in the Queued state is skipped after half a second, and the queue moves on.
            if (fileInfo.FileState == FileStateEnum.Queued)
            {
                yield return new WaitForSeconds(0.5f);
                ProcessDownloadQueue();
                yield break;
            }

            m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Processing);
            IsDownloading = true;

            // Refreshes the local path, plus the size and client timestamp when the file exists,
            // before the download decision.
            GetLocalFileInfo(fileNameWithExt);

            // Example: an existing 1200-byte file whose client timestamp equals the server's is
            // not fetched. It is fetched when missing, when zero bytes long, when the server
            // timestamp is default, or when the two timestamps differ.
            bool shouldDownload = true;
            {
                FileInfo localFileInfo = m_fileInfoDictionary[fileNameWithExt];
                if (File.Exists(localFileInfo.LocalPath))
                {
                    shouldDownload = false;

                    FileInfo localInfo = m_fileInfoDictionary[fileNameWithExt];
                    if (localInfo.FileSizeOnClient == 0)
                    {
                        shouldDownload = true;
                    }

                    DateTimeOffset serverTimestamp = m_fileInfoDictionary[fileNameWithExt].LastModifiedOnServer;
                    if (serverTimestamp == default(DateTimeOffset))
                    {
                        LogIt.Error(this, "Why is server timestamp " + default(DateTimeOffset).ToString());
                        shouldDownload = true;
                    }

                    if (serverTimestamp != m_fileInfoDictionary[fileNameWithExt].LastModifiedOnClient)
                    {
                        shouldDownload = true;
                    }
                }
            }

            if (shouldDownload)
            {
                WWW wwwRef = null;
                bool wwwError = false;
                string errorText = string.Empty;

                FileInfo fileInfoToDownload = m_fileInfoDictionary[fileNameWithExt];

                // A missing URI takes the failure path, so the file still gets the fallback and is
                // queued again.
                if (string.IsNullOrEmpty(fileInfoToDownload.DownloadUri))
                {
                    wwwError = true;
                    errorText = "Invalid Download URL.";
                }
                else
                {
                    m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Downloading);
                    {
                        FileInfo localFileInfo = m_fileInfoDictionary[fileNameWithExt];
                        wwwRef = new WWW(localFileInfo.DownloadUri);
                    }

                    wwwRef.threadPriority = ThreadPriority.Low;
                    yield return wwwRef;

                    wwwError = !string.IsNullOrEmpty(wwwRef.error);
                    if (wwwError)
                    {
                        errorText = wwwRef.error;
                    }
                }

                if (!wwwError)
                {
                    {
                        FileInfo localFileInfo = m_fileInfoDictionary[fileNameWithExt];
                        // The old file must be deleted first. FileMode.OpenOrCreate does not
                        // truncate, so a shorter new file would otherwise keep stale trailing
                        // bytes.
                        File.Delete(localFileInfo.LocalPath);
                    }
                    yield return new WaitForEndOfFrame();

                    // Writing 32 KiB per frame spreads the disk work. Example: 100000 bytes take
                    // four frames of 32768, 32768, 32768 and 1696 bytes.
                    int bytesPerFrame = 1024 * 32;

                    m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.SavingLocally);
                    FileInfo localFileInfo2 = m_fileInfoDictionary[fileNameWithExt];
                    FileStream fileStr = new FileStream(localFileInfo2.LocalPath, FileMode.OpenOrCreate);

                    int numberOfBytes = wwwRef.bytes.Length;
                    int currentBytes = 0;
                    do
                    {
                        int bytesToWrite = bytesPerFrame;
                        // Clamps the last chunk to the bytes that remain.
                        if (currentBytes + bytesToWrite > numberOfBytes)
                        {
                            bytesToWrite = numberOfBytes - currentBytes;
                        }

                        try
                        {
                            fileStr.Write(wwwRef.bytes, currentBytes, bytesToWrite);
                        }
                        catch (System.IO.IOException) // Error happens when we run out of space on client or run out of battery.
                        {
                            // A partial file stays on disk. The slot is freed, and the callback
                            // receives the "IOException" error text.
                            fileStr.Close();
                            fileStr.Dispose();

                            if (callback != null)
                            {
                                try
                                {
                                    callback(new CdnResult(fileNameWithExt, null, "IOException"));
                                }
                                catch (Exception e)
                                {
                                    LogIt.Error(this, "callEx " + e + ": " + e.Message);
                                }
                            }

                            IsDownloading = false;
                            yield break;
                        }

                        // Advances by a full chunk even after a short last write. That overshoots
                        // numberOfBytes and ends the loop. With zero bytes the loop runs once and
                        // writes nothing.
                        currentBytes += bytesPerFrame;
                        yield return new WaitForEndOfFrame();
                    } while (currentBytes < numberOfBytes);

                    fileStr.Close();
                    fileStr.Dispose();

                    FileInfo fileInfoToUpdate;
                    fileInfoToUpdate = m_fileInfoDictionary[fileNameWithExt];
                    {
                        fileInfoToUpdate = fileInfoToUpdate.SetClientModified(fileInfoToUpdate.LastModifiedOnServer);
                        fileInfoToUpdate = fileInfoToUpdate.SetState(FileStateEnum.Ready);
                    }

                    m_fileInfoDictionary[fileNameWithExt] = fileInfoToUpdate;

                    this.FileTimestamps.SetTimestamp(fileInfoToUpdate.Filename, fileInfoToUpdate.LastModifiedOnServer);

                    m_fileInfoDictionary[fileNameWithExt] = fileInfoToUpdate;

                    if (callback != null)
                    {
                        try
                        {
                            callback(new CdnResult(fileNameWithExt, m_fileInfoDictionary[fileNameWithExt].LocalPath));
                        }
                        catch (Exception e)
                        {
                            LogIt.Error(this, "callbackEx " + e + ": " + e.Message);
                        }
                    }
                }
                else
                {
                    LogIt.Error(this, "Download has failed.\n" +
                        "File - " + fileNameWithExt + "\n" +
                        "Path - " + m_fileInfoDictionary[fileNameWithExt].DownloadUri + "\n" +
                        "Error - " + errorText);
                    // Afterwards, an older copy left on disk stays usable as UnverifiedLocal, and
                    // without one the entry becomes NotQueued.
                    yield return new WaitForSeconds(0.5f);
                    {
                        FileInfo localFileInfo = m_fileInfoDictionary[fileNameWithExt];
                        if (File.Exists(localFileInfo.LocalPath))
                        {
                            m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
                        }
                        else
                        {
                            m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.NotQueued);
                        }
                    }
                    // After a versioned failure, the retry uses the unversioned URL. A failing
                    // unversioned URL is queued again unchanged.
                    FallbackToUnversioned(fileNameWithExt);

                    DownloadRequest request = new DownloadRequest(fileNameWithExt, null);

                    m_downloadQueue.Add(request);

                    if (callback != null)
                    {
                        try
                        {
                            callback(new CdnResult(fileNameWithExt, null, errorText));
                        }
                        catch (Exception e)
                        {
                            LogIt.Error(this, "e " + e + ": " + e.Message);
                        }
                    }
                }

                if (wwwRef != null)
                {
                    wwwRef.Dispose();
                }
            }
            else
            {
                // Nothing needed downloading, so the existing local copy is marked Ready and
                // reported.
                m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Ready);

                if (callback != null)
                {
                    try
                    {
                        callback(new CdnResult(fileNameWithExt, m_fileInfoDictionary[fileNameWithExt].LocalPath));
                    }
                    catch (Exception e)
                    {
                        LogIt.Error(this, "ex " + e + ": " + e.Message);
                    }
                }
            }

            // Frees the slot one frame later, then starts the next queued request.
            yield return new WaitForEndOfFrame();
            IsDownloading = false;
            ProcessDownloadQueue();
        }

        /// <summary>
        /// Uses the first Toc element whose fileName matches. It switches the URI only when the
        /// current one equals VersionedCDNURL and CDNURL is non-empty. Example: a URI that is
        /// already CDNURL stays unchanged.
        /// </summary>
        private void FallbackToUnversioned(string fileNameWithExt)
        {
            if (m_fileInfoDictionary == null)
            {
                LogIt.Error(this, "Failed to download " + fileNameWithExt + " but these a null m_fileInfoDictionary");
                return;
            }
            FileInfo fileInfo;
            if (!m_fileInfoDictionary.TryGetValue(fileNameWithExt, out fileInfo))
            {
                LogIt.Error(this, "Unable to find FileInfo for " + fileNameWithExt);
                return;
            }

            if (Toc == null || Toc.Length <= 0)
            {
                LogIt.Error(this, "Unable to find Toc");
                return;
            }

            TocElement? optionalTocElement = null;
            for (int i = 0; i < Toc.Length; i++)
            {
                if (Toc[i].fileName == fileNameWithExt)
                {
                    optionalTocElement = Toc[i];
                    break;
                }
            }

            if (!optionalTocElement.HasValue)
            {
                LogIt.Error(this, "Fallback was not able to find a TocElement.");
                return;
            }

            TocElement tocElement = optionalTocElement.Value;

            string downloadUri = fileInfo.DownloadUri;
            string unversionedCdnUrl = tocElement.CDNURL;
            string versionedCdnUrl = tocElement.VersionedCDNURL;

            // If we are using the versioned content uri, then this is the one that failed to download.
            // Fallback to the unversioned content uri.
            if (!string.IsNullOrEmpty(downloadUri) && downloadUri == versionedCdnUrl && !string.IsNullOrEmpty(unversionedCdnUrl))
            {
                m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetDownloadUri(unversionedCdnUrl);
            }
        }

        /// <summary>
        /// Adds an entry only when none exists, then fills in its local data. A file already on
        /// disk becomes UnverifiedLocal, so GetLocalPath can serve it.
        /// </summary>
        private void CreateFileInfo(string fileNameWithExt)
        {
            if (!HasFileInfo(fileNameWithExt))
            {
                FileInfo info = new FileInfo(fileNameWithExt, FileStateEnum.NotQueued);

                m_fileInfoDictionary.Add(fileNameWithExt, info);

                GetLocalFileInfo(fileNameWithExt, true);

                return;
            }
        }

        /// <summary>
        /// The entry must already exist, because the indexer throws on a missing key. The path is
        /// always overwritten. Size and client timestamp change only when the file exists. When the
        /// file is missing, the previous values and state remain.
        /// </summary>
        private void GetLocalFileInfo(string fileNameWithExt, bool isCreate = false)
        {
            string localFilePath = GetLocalStoragePath() + fileNameWithExt;
            m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetLocalPath(localFilePath);

            if (File.Exists(localFilePath))
            {
                System.IO.FileInfo localInfo = new System.IO.FileInfo(localFilePath);

                m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].ChangeClientFileSize(localInfo.Length);

                if (this.FileTimestamps.HasTimestamp(fileNameWithExt))
                {
                    m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetClientModified(FileTimestamps.GetTimestamp(fileNameWithExt));
                }
                else
                {
                    // Logged only. The client timestamp keeps its previous value, which usually
                    // differs from the server's and so leads to a download.
                    LogIt.Error(this, "How do we have " + fileNameWithExt +
                        " from the server, but no associated server timestamp? (Ignore if you just cleared PlayerPrefs!)");
                }

                if (isCreate)
                {
                    m_fileInfoDictionary[fileNameWithExt] = m_fileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
                }
            }
        }

    }
}
