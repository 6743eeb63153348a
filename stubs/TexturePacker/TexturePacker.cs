// Stand-in for the TexturePacker runtime importer (TPackManager, TPImageEx, TPFameInfo): a blank placeholder.
// A loaded atlas is kept by texture name; nothing is cut into frames or drawn.
using System.Collections.Generic;
using UnityEngine;

public static class TPackManager
{
    static readonly Dictionary<string, KeyValuePair<string, Texture>> s_atlases = new Dictionary<string, KeyValuePair<string, Texture>>();

    public static void load(string data, Texture texture, string textureName)
    {
        s_atlases[textureName] = new KeyValuePair<string, Texture>(data, texture);
    }
}

public class TPFameInfo { }

public class TPImageEx : MonoBehaviour
{
    protected virtual void AssignTexture(Texture2D tpAtlasTexture) { }
}
