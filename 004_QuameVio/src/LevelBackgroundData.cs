/// <summary>
/// Serializable background entry: id, location requirement, resource path and asset bundle path.
/// </summary>
[System.Serializable]
public struct LevelBackgroundData
{
    public string id;
    public string locationRequirement;
    public string resourcePath;
    public string assetBundlePath;
}
