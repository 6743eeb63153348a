/*
 * Asset that finds a sprite by comparing the given id with each sprite's name in order, returning
 * the first match or logging an error and returning null.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SmurfThumbnailIconDatabase", menuName = "SmurfThumbnailIconDatabase")]
public class SmurfThumbnailIconDatabase : ScriptableObject
{
    [SerializeField]
    Sprite[] m_entries;

    public Sprite GetSprite(string id)
    {
        for (int i = 0; i < m_entries.Length; i++)
        {
            if (id == m_entries[i].name)
                return m_entries[i];
        }
        Debug.LogError("Can't find " + id);
        return null;
    }
}
