/*
 * Looks up sprites by string id. IconData pairs one id with its sprite.
 */
using UnityEngine;

public interface IIconDatabase
{
    Sprite GetIcon(string iconId);
}

[System.Serializable]
public struct IconData
{
    public string id;
    public Sprite icon;
}
