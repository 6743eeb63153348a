using System;
using System.Collections.Generic;
using System.IO;

namespace QuameVio.ServerService {

	/// <summary>
	/// The game's face of the priority download manager singleton, which does the work; it keeps no
	/// state of its own but the result event of the downloads it asked for.
	/// </summary>
	public class DownloadManager : IPriorityDownloadManager, IDownloadManager, IService {

		public DownloadManager() {

		}

		public static DownloadManager Instance { get; private set; }

		/// <summary>
		/// Starts the priority download manager (which fetches the TOC) and this face of it.
		/// </summary>
		public static void CreateInstance() {
			if (PriorityDownloadManager.Instance == null) {
				PriorityDownloadManager.CreateInstance();
			}
			Instance = new DownloadManager();
		}

		/// <summary>
		/// True once the TOC has been read.
		/// </summary>
		public bool isInitialized {
			get { return PriorityDownloadManager.Instance.IsInitialized; }
		}

		/// <summary>
		/// Raised once, when the TOC is first read.
		/// </summary>
		public event Action InitializedEvent {
			add { PriorityDownloadManager.Instance.InitializedEvent += value; }
			remove { PriorityDownloadManager.Instance.InitializedEvent -= value; }
		}

		/// <summary>
		/// The file name and whether it is on the device, for each download asked with Download.
		/// </summary>
		public event Action<string, bool> DownloadResultEvent;

		/// <summary>
		/// Queues the file; an outdated copy on the device is replaced.
		/// </summary>
		public void Download(string filenameWithExtension, DownloadPriority priority) {
			Priority queuePriority = priority == DownloadPriority.Blocker ? Priority.PlayerBlocked : (Priority)priority;
			PriorityDownloadManager.Instance.QueueDownload(new DownloadRequest(filenameWithExtension, result => {
				DownloadResultEvent?.Invoke(filenameWithExtension, result.Success);
			}, queuePriority));
		}

		public bool IsDownloaded(string filenameWithExtension) {
			return !string.IsNullOrEmpty(GetDownloadedFilePath(filenameWithExtension));
		}

		/// <summary>
		/// On the device, with the TOC's modification time.
		/// </summary>
		public bool IsDownloadedAndUpToDate(string filenameWithExtension) {
			FileInfo fileInfo;
			return PriorityDownloadManager.Instance.TryGetFileInfo(filenameWithExtension, out fileInfo)
				&& fileInfo.LastModifiedOnServer != default(DateTimeOffset)
				&& fileInfo.LastModifiedOnServer == fileInfo.LastModifiedOnClient
				&& File.Exists(fileInfo.LocalPath);
		}

		/// <summary>
		/// Null when the file is not on the device.
		/// </summary>
		public string GetDownloadedFilePath(string filenameWithExtension) {
			return PriorityDownloadManager.Instance.GetLocalPath(filenameWithExtension);
		}

		/// <summary>
		/// The TOC by file name; null until it has been read.
		/// </summary>
		public Dictionary<string, PriorityDownloadManager.TocElement> GetManifest() {
			return PriorityDownloadManager.Instance.Manifest;
		}

		/// <summary>
		/// The server modification time of the copy on the device.
		/// </summary>
		public DateTimeOffset GetTimeFileTimestamp(string filenameWithExtension) {
			FileInfo fileInfo;
			PriorityDownloadManager.Instance.TryGetFileInfo(filenameWithExtension, out fileInfo);
			return fileInfo.LastModifiedOnClient;
		}

		/// <summary>
		/// Synchronous lookup is kept only for older callers; new code should yield a CdnRequest.
		/// </summary>
		[System.Obsolete("Use CdnRequest in a coroutine!")]
		public string GetLocalPath(string filenameWithExtension) {
			return PriorityDownloadManager.Instance.GetLocalPath(filenameWithExtension);
		}

		public void GetLocalPathAsync(DownloadRequest request) {
			PriorityDownloadManager.Instance.GetLocalPathAsync(request);
		}

		public string GenerateLocalPath(string filenameWithExtension) {
			return PriorityDownloadManager.Instance.GenerateLocalPath(filenameWithExtension);
		}
	}
}
