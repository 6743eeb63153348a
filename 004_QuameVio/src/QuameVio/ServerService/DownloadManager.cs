namespace QuameVio.ServerService {

	/// <summary>
	/// Thin pass-through to the priority download manager singleton; it keeps no state of its own.
	/// </summary>
	public class DownloadManager : IPriorityDownloadManager, IDownloadManager, IService {

		public DownloadManager() {

		}

		public static IPriorityDownloadManager Instance {
			get {
				return QuameVio.ServerService.PriorityDownloadManager.Instance;
			}
		}

		/// <summary>
		/// Synchronous lookup is kept only for older callers; new code should yield a CdnRequest.
		/// </summary>
		[System.Obsolete("Use CdnRequest in a coroutine!")]
		public string GetLocalPath(string filenameWithExtension) {
			return Instance.GetLocalPath(filenameWithExtension);
		}

		public void GetLocalPathAsync(DownloadRequest request) {
			Instance.GetLocalPathAsync(request);
		}

		public string GenerateLocalPath(string filenameWithExtension) {
			return Instance.GenerateLocalPath(filenameWithExtension);
		}
	}
}
