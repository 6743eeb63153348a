/// <summary>
/// Base of the native ad types.
/// </summary>
public abstract class AbstractNativeAd {
}
