/// <summary>
/// Serializable model setup: gender, whether a prefab is used and its name, and animation atlas,
/// skin and scale.
/// </summary>
[System.Serializable]
public struct ModelData
{
    public QuameVio.Lannodex.NpcGender gender;
    public bool usePrefab;
    public string prefabName;
    public SpineAnimationData spineAnimationData;
}

[System.Serializable]
public struct SpineAnimationData
{
    public string textureAtlasName;
    public string skinName;
    public float modelScale;
}
