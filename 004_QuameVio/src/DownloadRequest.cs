/// <summary>
/// Request handed to the priority download manager: the file, its priority, and the callback that
/// receives the CdnResult.
/// </summary>
public struct DownloadRequest {
	/// <summary>
	/// Priority stays at the enum's default.
	/// </summary>
	public DownloadRequest(string filenameWithExt, System.Action<CdnResult> callback) : this() {
		Filename = filenameWithExt;
		ResultCallback = callback;
	}

	public DownloadRequest(string filenameWithExt, System.Action<CdnResult> callback, Priority priority) : this() {
		Filename = filenameWithExt;
		ResultCallback = callback;
		Priority = priority;
	}

	public string Filename { get; private set; }

	public System.Action<CdnResult> ResultCallback { get; private set; }

	public Priority Priority { get; private set; }
}
