/*
 * Holds a serialized list of level background entries and answers lookups by id through a
 * dictionary that is built from that list on first access and reused afterwards. GetData returns
 * the type's default value for an unknown id, while TryGetData and HasData report whether the id
 * is present. GetAllData hands back the serialized list itself.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

[CreateAssetMenu(fileName = "LevelBackgroundDatabase", menuName = "LevelBackgroundDatabase")]
public class LevelBackgroundDatabase : ScriptableObject
{
    [SerializeField] List<LevelBackgroundData> m_dataList;

    private Dictionary<string, LevelBackgroundData> m_dataTable;
    private Dictionary<string, LevelBackgroundData> dataTable
    {
        get
        {
            if (m_dataTable == null)
            {
                m_dataTable = new Dictionary<string, LevelBackgroundData>(m_dataList.Count);
                foreach (var data in m_dataList)
                {
                    // Dictionary.Add throws on a repeated key, so every entry in the list needs a
                    // distinct id.
                    m_dataTable.Add(data.id, data);
                }
            }
            return m_dataTable;
        }
    }

    public List<LevelBackgroundData> GetAllData() { return m_dataList; }

    public LevelBackgroundData GetData(string id)
    {
        if (dataTable.ContainsKey(id))
        {
            return m_dataTable[id];
        }
        return default(LevelBackgroundData);
    }

    public bool TryGetData(string id, out LevelBackgroundData data)
    {
        return dataTable.TryGetValue(id, out data);
    }

    public bool HasData(string id)
    {
        return dataTable.ContainsKey(id);
    }
}
