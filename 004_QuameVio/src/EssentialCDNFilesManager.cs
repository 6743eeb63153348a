/*
 * Tracks a fixed list of per-platform CDN bundles the game requires, through a DownloadManager
 * handed to CreateInstance. CreateInstance must run first: it instantiates the prefab from
 * Resources, keeps it across scene loads and runs Init, which queues blocker-priority downloads
 * for files not yet on disk and listens for results. Successful results for pending names fill a
 * second set, and AreAllFilesDownloaded and DownloadRatio compare the two set sizes.
 * RequestDownloadOutdatedFilesIfAny later re-queues files that are present but stale.
 */
using System.Collections.Generic;
using UnityEngine;
using QuameVio.ServerService;

public class EssentialCDNFilesManager : MonoBehaviour
{
	private static EssentialCDNFilesManager s_instance;
	private static DownloadManager s_downloadManager;

	private HashSet<string> m_filesDownloaded;

	private List<string> m_requiredFiles;
	private HashSet<string> m_filesToBeDownloaded;

	public static void CreateInstance(DownloadManager downloadManager)
	{
		// Must be assigned before Init runs, since Init subscribes to and queries this manager.
		s_downloadManager = downloadManager;

		EssentialCDNFilesManager prefabManagerInstance = Resources.Load<EssentialCDNFilesManager>("EssentialCDNFilesManager");
		s_instance = Instantiate(prefabManagerInstance);
		DontDestroyOnLoad(s_instance.gameObject);

		s_instance.Init();
	}

	public static bool AreAllFilesDownloaded
	{
		get
		{
			if (s_instance == null || s_instance.m_filesToBeDownloaded == null)
			{
				return false;
			}
			// Counts the pending files that have arrived, each once.
			return s_instance.m_filesDownloaded.Count >= s_instance.m_filesToBeDownloaded.Count;
		}
	}

	public static float DownloadRatio
	{
		get
		{
			if (s_instance == null)
			{
				return 0;
			}
			// With no pending files, for example all three already on disk, the ratio reports
			// complete instead of dividing by zero.
			if (s_instance.m_filesToBeDownloaded.Count <= 0)
			{
				return 1.0f;
			}
			// For example, 2 of 3 pending files arrived gives about 0.67.
			return (float)s_instance.m_filesDownloaded.Count / s_instance.m_filesToBeDownloaded.Count;
		}
	}

	private void Init()
	{
		m_filesToBeDownloaded = new HashSet<string>();
		s_downloadManager.DownloadResultEvent += HandleDownloadResult;
		m_filesDownloaded = new HashSet<string>();
		m_requiredFiles = GetRequiredFiles();

		if (m_requiredFiles.Count > 0)
		{
			for (int i = 0; i < m_requiredFiles.Count; i++)
			{
				string requiredFile = m_requiredFiles[i];

				if (!s_downloadManager.IsDownloaded(requiredFile))
				{
					if (!m_filesToBeDownloaded.Contains(requiredFile))
					{
						m_filesToBeDownloaded.Add(requiredFile);
					}

					s_downloadManager.Download(requiredFile, DownloadPriority.Blocker);
				}
			}
		}
	}

	private void HandleDownloadResult(string fileName, bool isSuccessful)
	{
		// Failures and files outside the pending set are ignored, so a failed download keeps the
		// ratio below 1 until a later success.
		if (isSuccessful && m_filesToBeDownloaded.Contains(fileName))
		{
			m_filesDownloaded.Add(fileName);
		}
	}

	public static void RequestDownloadOutdatedFilesIfAny()
	{
		if (s_downloadManager == null || !s_downloadManager.isInitialized)
		{
			return;
		}

		List<string> requiredFilesList = s_instance.GetRequiredFiles();

		foreach (string requiredFile in requiredFilesList)
		{
			if (!s_downloadManager.IsDownloadedAndUpToDate(requiredFile))
			{
				if (!s_instance.m_filesToBeDownloaded.Contains(requiredFile))
				{
					s_instance.m_filesToBeDownloaded.Add(requiredFile);
				}

				s_downloadManager.Download(requiredFile, DownloadPriority.Blocker);
			}
		}
	}

	private List<string> GetRequiredFiles()
	{
		// Only Android and iOS get a platform suffix.
		string platform = string.Empty;

		if (Application.platform == RuntimePlatform.Android)
		{
			platform = "Android";
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			platform = "iOS";
		}

		List<string> requiredFiles = new List<string>();
		requiredFiles.Add(string.Format("cdn-decoration-thumbnails-2.3.{0}", platform));
		requiredFiles.Add(string.Format("cdn-collection-object-prefab-models-2.3.{0}", platform));
		requiredFiles.Add(string.Format("cdn-collection-bg-textures.{0}", platform));

		return requiredFiles;
	}
}
