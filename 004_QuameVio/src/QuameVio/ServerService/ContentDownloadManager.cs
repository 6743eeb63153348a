using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.ServerService
{
    /// <summary>
    /// Hands out CDN content as engine assets: a music file (mp3) is downloaded when it is not on the
    /// device yet, then loaded as an AudioClip.
    /// </summary>
    public class ContentDownloadManager : MonoBehaviour
    {
        private static ContentDownloadManager s_instance;
        private DownloadManager m_downloadManager;

        public static void CreateInstance(DownloadManager downloadManager)
        {
            var gameObject = new GameObject("ContentDownloadManager");
            DontDestroyOnLoad(gameObject);
            s_instance = gameObject.AddComponent<ContentDownloadManager>();
            s_instance.m_downloadManager = downloadManager;
        }

        /// <summary>
        /// The callback gets null when the file cannot be had or read.
        /// </summary>
        public static void GetAudioClip(string filenameWithExtension, Action<AudioClip> callback)
        {
            // CreateInstance must have run first.
            s_instance.StartCoroutine(s_instance.GetAudioClipRoutine(filenameWithExtension, callback));
        }

        private IEnumerator GetAudioClipRoutine(string filenameWithExtension, Action<AudioClip> callback)
        {
            if (!m_downloadManager.IsDownloaded(filenameWithExtension))
            {
                bool? downloaded = null;
                // The event reports every download, so results for other files are ignored.
                Action<string, bool> handleResult = (fileName, success) => { if (fileName == filenameWithExtension) downloaded = success; };
                // Subscribed before Download so a result raised during that call is not missed.
                m_downloadManager.DownloadResultEvent += handleResult;
                m_downloadManager.Download(filenameWithExtension, DownloadPriority.Normal);
                // Waits one frame at a time with no timeout; a download that never reports keeps
                // this waiting.
                while (downloaded == null)
                    yield return null;
                m_downloadManager.DownloadResultEvent -= handleResult;
                if (downloaded == false)
                {
                    callback(null);
                    yield break;
                }
            }

            var request = new WWW("file://" + m_downloadManager.GetDownloadedFilePath(filenameWithExtension));
            yield return request;
            if (!string.IsNullOrEmpty(request.error))
            {
                LogIt.Error(this, "Unable to load " + filenameWithExtension + ": " + request.error);
                callback(null);
            }
            else
            {
                // Decoded as MPEG, as a 2D clip that is not streamed.
                callback(request.GetAudioClip(false, false, AudioType.MPEG));
            }
            // Disposed after the callback, on both paths.
            request.Dispose();
        }
    }
}
