/// <summary>
/// Result of a file fetch: the file name with either a local path or an error text.
/// </summary>
public struct CdnResult {

	public CdnResult(string filename, string localPath, string error) : this() {
		Filename = filename;
		LocalPath = localPath;
		Error = error;
	}

	public CdnResult(string filename, string localPath) : this() {
		Filename = filename;
		LocalPath = localPath;
	}

	public string Error { get; private set; }

	public string LocalPath { get; private set; }

	/// <summary>
	/// True only with no error and a non-empty path, so the timeout result with a null path is
	/// false.
	/// </summary>
	public bool Success {
		get {
			return string.IsNullOrEmpty(Error) && !string.IsNullOrEmpty(LocalPath);
		}
	}

	public string Filename { get; private set; }
}
