/*
 * Loads a table of contents (TOC) of remote content files from one of three environments, fetches
 * the text of files listed in it, and uploads local files. The chosen environment is stored in
 * PlayerPrefs. Start reads it back, and assigning CurrentCdnEnvironment saves it and starts a new
 * TOC download. FetchTOCFromUrlRoutine fills m_cdnElements and raises TOCDownloaded, and
 * GetTextFromFile looks a file name up in that list to download its versioned URL. The shared
 * m_isFetchingData flag makes GetTextFromFile refuse requests while a TOC download runs, so
 * callers should wait for TOCDownloaded before asking for files.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using System;
using System.Text;
using QuameVio.Popups;
using QuameVio;

namespace QuameVio.Lannodex.EventsEditor
{
    public class CDNEventsEditorTool : MonoBehaviour
    {
        public enum CDNEnvironment
        {
            Sandbox,
            Staging,
            Production
        }

        /// <summary>
        /// Set for the whole TOC download, so GetTextFromFile returns a retry message instead of
        /// searching the previous environment's list.
        /// </summary>
        private bool m_isFetchingData;
        private TocResponse m_cdnElements;
        private CDNEnvironment m_currentCdnEnvironment;

        public event Action TOCDownloaded;

        private string m_stagingTOCUrl = "https://cdn.content-host.example/games/smurfs/en-us/content/staging/TOC.json";
        private string m_sandboxTOCUrl = "https://cdn.content-host.example/games/smurfs/en-us/content/test/TOC.json";
        private string m_productionTOCUrl = "https://cdn.content-host.example/games/smurfs/en-us/content/prod/TOC.json";

        /// <summary>
        /// PlayerPrefs key under which the environment is stored as its enum name, for example
        /// "Staging".
        /// </summary>
        private string PlayerPrefsKeyCDNEnvironment = "CurrentCdnEnvironmentForEventsEditor";

        public CDNEnvironment CurrentCdnEnvironment
        {
            get
            {
                return m_currentCdnEnvironment;
            }

            set
            {
                m_currentCdnEnvironment = value;
                PlayerPrefs.SetString(PlayerPrefsKeyCDNEnvironment, m_currentCdnEnvironment.ToString());
                PlayerPrefs.Save();
                // Every assignment, even of the value already held, saves the choice and starts a
                // fresh download.
                FetchLatestData();
            }
        }

        /// <summary>
        /// JsonUtility fills this wrapper, so its single field name must equal the top-level JSON
        /// key "TOC"; a response without that key leaves the list null.
        /// </summary>
        [Serializable]
        private struct TocResponse
        {
            public List<QuameVio.ServerService.PriorityDownloadManager.TocElement> TOC;
        }

        private void Start()
        {
            // With nothing stored, the tool starts in Sandbox; Enum.Parse throws if the stored
            // string is not one of the three member names.
            var cdnEnvironmentFromPrefs = PlayerPrefs.GetString(PlayerPrefsKeyCDNEnvironment, "Sandbox");
            // Assigning through the property rather than the field is what triggers the first TOC
            // download.
            CurrentCdnEnvironment= (CDNEnvironment)Enum.Parse(typeof(CDNEnvironment), cdnEnvironmentFromPrefs);
        }

        public void FetchLatestData()
        {
            // Sandbox is the fallback, so any value other than Staging or Production resolves to
            // the sandbox URL.
            var tocUrl = m_sandboxTOCUrl;
            if (CurrentCdnEnvironment == CDNEnvironment.Staging)
            {
                tocUrl = m_stagingTOCUrl;
            }
            else if (CurrentCdnEnvironment == CDNEnvironment.Production)
            {
                tocUrl = m_productionTOCUrl;
            }

            StartCoroutine(FetchTOCFromUrlRoutine(tocUrl));
        }

        /// <summary>
        /// Shows the loading indicator for the whole download and raises TOCDownloaded whether or
        /// not the request succeeded, so listeners must handle an empty TOC.
        /// </summary>
        private IEnumerator FetchTOCFromUrlRoutine(string _url)
        {
            NewPopupService.Instance.LoadingIndicatorVisible = true;
            m_isFetchingData = true;
            using (WWW request = new WWW(_url))
            {
                yield return request;
                if (string.IsNullOrEmpty(request.error))
                {
                   LogIt.Mukul("New TOC received.");
                    m_cdnElements = JsonUtility.FromJson<TocResponse>(request.text);
                }
                else
                {
                    LogIt.Error(this, "Fetching events from url :" + _url + " failed.");
                    // The previous environment's elements are not this one's.
                    m_cdnElements = new TocResponse();
                }
                m_isFetchingData = false;
            }

            NewPopupService.Instance.LoadingIndicatorVisible = false;
            if (TOCDownloaded != null)
            {
                TOCDownloaded();
            }
        }

        public void GetTextFromFile(string fileName, Action<bool, string> callback)
        {
            if (m_isFetchingData)
            {
                callback(false, "CDNManager is still fetching the data. Try again later.");
                return;
            }
            // Covers a failed download, whose reset TocResponse has a null list, as well as a TOC
            // that listed nothing.
            if (m_cdnElements.TOC == null || m_cdnElements.TOC.Count == 0)
            {
                callback(false, "TOC elements are absent.");
                return;
            }

            // Names are compared exactly and the loop does not stop at a match, so duplicate
            // entries each start a download and invoke the callback again; a name that matches
            // nothing never invokes it.
            for (int i = 0; i < m_cdnElements.TOC.Count; i++)
            {
                if (m_cdnElements.TOC[i].fileName == fileName)
                {
                    StartCoroutine(FetchTextRoutine(m_cdnElements.TOC[i].VersionedCDNURL, callback));
                }
            }
        }

        /// <summary>
        /// Reports success only when the request finished without an error; otherwise the
        /// callback gets false with an empty string.
        /// </summary>
        private IEnumerator FetchTextRoutine(string fileUrl, Action<bool, string> callback)
        {
            var request = new WWW(fileUrl);
            yield return request;
            if (string.IsNullOrEmpty(request.error))
            {
                callback(true, request.text);
            }
            else
            {
                callback(false, string.Empty);
            }
        }

        public void UploadFileToCDN(string filePath)
        {
            StartCoroutine(UploadFileRoutine(filePath));
        }

        private IEnumerator UploadFileRoutine(string filePath)
        {
            WWWForm form = new WWWForm();
            // The file goes into a multipart form field named uploadedfiles under its bare file
            // name; File.ReadAllBytes throws if the path cannot be read, before any request is
            // built.
            form.AddBinaryData("uploadedfiles", File.ReadAllBytes(filePath), Path.GetFileName(filePath));

            string url = "https://cms.content-host.example/games/lz/upload_to_origin.php?uploadedFiles=" + filePath;

            UnityWebRequest www = UnityWebRequest.Post(url, form);

            // Standard HTTP Basic credential: the user:password pair as ASCII bytes, then Base64.
            string authCode = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("UPLOAD_USER:UPLOAD_PASSWORD"));

            www.SetRequestHeader("Authorization", authCode);
            // Sandbox and Staging each send their own GameType header; Production sends none.
            if (CurrentCdnEnvironment == CDNEnvironment.Sandbox)
            {
                www.SetRequestHeader("GameType", "smurfs-sandbox");
            }
            else if (CurrentCdnEnvironment == CDNEnvironment.Staging)
            {
                www.SetRequestHeader("GameType", "smurfs-staging");
            }

            // The routine resumes once the request has finished, then logs the uploaded path.
            yield return www.Send();

            if (www.isDone)
            {
                Debug.Log("Successfully uploaded :" + filePath);
            }
        }
    }
}
