/*
 * Names the three modes an asset bundle manager can run in.
 */
namespace QuameVio
{
    public enum AssetBundleManagerMode
    {
        normal,
        offline,
        editor
    }
}
