/// <summary>
/// Its static SetNativeAppValue ignores its argument and does nothing.
/// </summary>
public class UnityFacebookExtrasManager {

	public UnityFacebookExtrasManager() {

	}

	public static void SetNativeAppValue(bool tempVal) {
	}
}
