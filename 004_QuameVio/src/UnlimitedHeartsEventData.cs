/*
 * Defines the JSON-mapped data for timed unlimited-hearts events: a cohort name paired with its
 * event list. Each event holds an id, start date text, a duration in hours and a message
 * localization id. An event parses its start date on first access and caches the UTC result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class UnlimitedHeartsCohortDataPair
{
    [SerializeField]
    [JsonProperty("cohort")]
    public string cohort;

    [JsonProperty("events")]
    public List<UnlimitedHeartsEventData> events;
}

[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class UnlimitedHeartsEventData
{
    [SerializeField]
    [JsonProperty("id")]
    private string m_id;

    [JsonProperty("startDate")]
    [SerializeField]
    private string m_startDate;

    [JsonProperty("hourDuration")]
    [SerializeField]
    private int m_hourDuration;

    [JsonProperty("messageLocalizationId")]
    [SerializeField]
    private string m_messageLocalizationId;

    /// <summary>
    /// Stays null until startDate parses successfully. A failed parse leaves it null, so parsing is
    /// retried on every access.
    /// </summary>
    private DateTime? m_parsedStartDate;

    public string id
    {
        get { return m_id; }
    }

    /// <summary>
    /// The text is parsed with the device's culture, then the invariant culture, and converted to UTC, so it can be compared
    /// with DateTime.UtcNow.
    /// </summary>
    public DateTime startDate
    {
        get
        {
            if (m_parsedStartDate == null)
            {
                DateTime dateTime;
                if (DateTime.TryParse(m_startDate, out dateTime) ||
                    DateTime.TryParse(m_startDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                {
                    // ToUniversalTime treats a date with no stated kind as local, so such a date
                    // is shifted by the device's time zone offset.
                    m_parsedStartDate = dateTime.ToUniversalTime();
                }
            }

            // Missing or unparseable text yields DateTime.MinValue, the earliest possible start.
            return m_parsedStartDate.GetValueOrDefault(DateTime.MinValue);
        }
    }

    public int hourDuration
    {
        get { return m_hourDuration; }
    }

    public string messageLocalizationId
    {
        get { return m_messageLocalizationId; }
    }

    public UnlimitedHeartsEventData(string _id, string _startDate, int _hourDuration, string _messageLocId)
    {
        m_id = _id;
        m_startDate = _startDate;
        m_hourDuration = _hourDuration;
        m_messageLocalizationId = _messageLocId;
    }
}
