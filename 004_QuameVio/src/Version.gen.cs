/// <summary>
/// Reports the fixed version string "5.4.1" through the overridden Number property.
/// </summary>
public class MoPubSDKVersion : VersionMoPub
{
    private const string _number = "5.4.1";
    public override string Number { get { return _number; } }
}
