/*
 * Holds cohort event lists as a ScriptableObject asset and answers which event is running at a
 * given time for a cohort. Data arrives through UpdateData, or from a file that is decrypted and
 * then deserialized from JSON. SaveToJson does the reverse, serializing then encrypting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FullInspector;
using Newtonsoft.Json;
using QuameVio;
using UnityEngine;

[CreateAssetMenu]
public class UnlimitedHeartsEventDatabase : ScriptableObject
{
    [SerializeField] private string m_spreadSheetId;

    [SerializeField] private string m_tableNameInSheet;

    [SerializeField] private List<UnlimitedHeartsCohortDataPair> m_cohortDataList;

    public UnlimitedHeartsEventData GetEventByDate(DateTime dateTime, string cohortGroup)
    {
        if (m_cohortDataList == null)
            return null;

        // Returns the first event, in list order, whose window [start, start + hourDuration)
        // contains the time. For example, a 10:00 start with 24 hours matches until just before
        // 10:00 the next day.
        for (int i = 0; i < m_cohortDataList.Count; i++)
        {
            // Only entries whose cohort exactly equals cohortGroup are searched. Repeated cohort
            // names are all searched, in order.
            if (m_cohortDataList[i].cohort != cohortGroup)
                continue;

            for (int j = 0; j < m_cohortDataList[i].events.Count; j++)
            {
                var eventData = m_cohortDataList[i].events[j];
                DateTime start = eventData.startDate;
                DateTime end = start.Add(new TimeSpan(eventData.hourDuration, 0, 0));

                if (dateTime >= start && dateTime < end)
                {
                    return eventData;
                }
            }
        }

        return null;
    }

    public void SaveToJson(string filename)
    {
        string toJson = SerializationHelpers.SerializeToContent<List<UnlimitedHeartsCohortDataPair>, JsonNetSerializer>(m_cohortDataList);
        toJson = Encryption.Encrypt(toJson);
        File.WriteAllText(filename + ".json", toJson);
    }

    public void LoadFromJsonFile(string pathToJsonFileWithExtension)
    {
        string fileContents = File.ReadAllText(pathToJsonFileWithExtension);
        LoadFromJsonString(fileContents);
    }

    private void LoadFromJsonString(string json)
    {
        json = Encryption.Decrypt(json);
        List<UnlimitedHeartsCohortDataPair> dataList = null;

        try
        {
            dataList = SerializationHelpers.DeserializeFromContent<List<UnlimitedHeartsCohortDataPair>, JsonNetSerializer>(json);
        }
        catch (Exception ex)
        {
            dataList = null;
            throw ex;
        }
        finally
        {
            // The list is replaced only when deserialization produces one, so a failure keeps the
            // previous data while the exception still propagates.
            if (dataList != null)
            {
                m_cohortDataList = dataList;
            }
        }
    }

    public void RetrieveDataFromGoogleSheet()
    {
    }

    public void UpdateData(List<UnlimitedHeartsCohortDataPair> _cohortDataList)
    {
        m_cohortDataList = _cohortDataList;
    }
}
