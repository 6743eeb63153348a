/*
 * Starts background downloads of a fixed set of platform-specific asset bundles once the download
 * manager is ready, either right away or from its initialized event. A file is requested at normal
 * priority only when the manager does not already hold an up-to-date copy.
 */
using UnityEngine;
using System.Collections.Generic;
using QuameVio.ServerService;

public class PredownloadAssets
{
    private static DownloadManager s_downloadManager;

    public static void Initialize(DownloadManager downloadManager)
    {
        s_downloadManager = downloadManager;

        if (s_downloadManager.isInitialized)
        {
            TryDownloadFromCDN();
        }
        else
        {
            s_downloadManager.InitializedEvent += HandleDownloadManagerInitializedEvent;
        }
    }

    private static void HandleDownloadManagerInitializedEvent()
    {
        TryDownloadFromCDN();
    }

    private static void TryDownloadFromCDN()
    {
        var filesToDownload = GetFilesToDownload();

        foreach (var file in filesToDownload)
        {
            if (!s_downloadManager.IsDownloadedAndUpToDate(file))
            {
                s_downloadManager.Download(file, DownloadPriority.Normal);
            }
        }
    }

    private static List<string> GetFilesToDownload()
    {
        // On platforms other than Android and iPhone the suffix stays empty, so the names end in a
        // bare dot. On Android the list is "musicbundle.Android" and "bgtextures-v2.Android.sd".
        string platform = string.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            platform = "Android";
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platform = "iOS";
        }

        var list = new List<string>();
        list.Add(string.Format("musicbundle.{0}", platform));
        list.Add(string.Format("bgtextures-v2.{0}.sd", platform));

        return list;
    }
}
