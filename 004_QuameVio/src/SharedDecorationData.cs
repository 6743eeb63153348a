/// <summary>
/// Serializable decoration entry that holds only a graphic resource path.
/// </summary>
[System.Serializable]
public struct SharedDecorationData
{
    public string graphicResourcePath;
}
