/// <summary>
/// Adds nothing to AbstractNativeAd except an empty public constructor.
/// </summary>
public class FacebookNativeAd : AbstractNativeAd {

	public FacebookNativeAd() {

	}
}
