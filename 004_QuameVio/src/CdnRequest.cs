public class CdnRequest : UnityEngine.CustomYieldInstruction {

	private float? _mTimeoutSeconds;

	public CdnRequest(string filenameWithExtension, Priority priority) {
		Filename = filenameWithExtension;
		Priority = priority;
		// The request is sent last so that Filename, Priority and any callback are already set,
		// even if the manager answers before the constructor returns.
		QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPathAsync(ToDownloadRequest());
	}

	public CdnRequest(string filenameWithExtension) {
		Filename = filenameWithExtension;
		QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPathAsync(ToDownloadRequest());
	}

	public CdnRequest(string filenameWithExtension, System.Action<CdnResult> resultCallback) {
		Filename = filenameWithExtension;
		ResultCallback = resultCallback;
		QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPathAsync(ToDownloadRequest());
	}

	public CdnRequest(string filenameWithExtension, Priority priority, System.Action<CdnResult> resultCallback) {
		Filename = filenameWithExtension;
		Priority = priority;
		ResultCallback = resultCallback;
		QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPathAsync(ToDownloadRequest());
	}

	public CdnRequest(string filenameWithExtension, float timeoutSeconds) {
		Filename = filenameWithExtension;
		TimeoutSeconds = timeoutSeconds;
		TimeoutTime = UnityEngine.Time.time + timeoutSeconds;
		QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPathAsync(ToDownloadRequest());
	}

	public CdnRequest(string filenameWithExtension, Priority priority, float timeoutSeconds) {
		Filename = filenameWithExtension;
		Priority = priority;
		TimeoutSeconds = timeoutSeconds;
		TimeoutTime = UnityEngine.Time.time + timeoutSeconds;
		QuameVio.ServerService.PriorityDownloadManager.Instance.GetLocalPathAsync(ToDownloadRequest());
	}

	public string Filename { get; private set; }

	public string LocalPath { get; private set; }

	public string Error { get; private set; }

	public Priority Priority { get; private set; }

	private System.Action<CdnResult> ResultCallback { get; set; }

	/// <summary>
	/// Setting a value also fixes the deadline from the current game time; for example, Time.time
	/// 12 and 5 seconds give a deadline of 17. Null clears both.
	/// </summary>
	public float? TimeoutSeconds {
		get {
			return _mTimeoutSeconds;
		}
		private set {
			if (value == null) {
				_mTimeoutSeconds = null;
				TimeoutTime = null;
			} else {
				_mTimeoutSeconds = value;
				TimeoutTime = UnityEngine.Time.time + value.Value;
			}
		}
	}

	private float? TimeoutTime { get; set; }

	/// <summary>
	/// A path is checked before an error, and both are checked before the deadline. The comparison
	/// is strict, so with a deadline of 17 the coroutine still waits at exactly 17.0.
	/// </summary>
	public override bool keepWaiting {
		get {
			if (!string.IsNullOrEmpty(LocalPath)) {
				return false;
			}

			if (!string.IsNullOrEmpty(Error)) {
				return false;
			}

			if (TimeoutTime != null) {
				if (UnityEngine.Time.time > TimeoutTime.Value) {
					// Setting Error makes later polls stop at the error check, so the timeout
					// callback runs only once from here.
					Error = "Timeout";
					if (ResultCallback != null) {
						// A throwing callback is only logged, so keepWaiting still returns false
						// and the coroutine resumes.
						try {
							ResultCallback(new CdnResult(null, null, "Timeout"));
						} catch (System.Exception ex) {
							LogIt.Error(this, "Received " + ex + ": " + ex.Message);
						}
					}
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// A result with neither a path nor an error is still stored, and keepWaiting then keeps
	/// waiting because both fields are empty.
	/// </summary>
	private void HandleResult(CdnResult result) {
		if (string.IsNullOrEmpty(result.LocalPath) && string.IsNullOrEmpty(result.Error)) {
			LogIt.Error(this, "result has neither a local path nor an error. It should have at least one.");
		}

		LocalPath = result.LocalPath;
		Error = result.Error;
		if (ResultCallback != null) {
			try {
				ResultCallback(result);
			} catch (System.Exception ex) {
				LogIt.Error(this, "Received " + ex + ": " + ex.Message);
			}
		}
	}

	/// <summary>
	/// Constructors without a priority argument pass the enum's default value here.
	/// </summary>
	private DownloadRequest ToDownloadRequest() {
		return new DownloadRequest(Filename, HandleResult, Priority);
	}
}
