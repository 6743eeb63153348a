/*
 * Backs a date-and-time editor: Date and Time group the input fields for each component, and
 * DatePickerHelper keeps a working DateTime that step buttons change one component at a time. Each
 * step rebuilds the value with the DateTime constructor, which throws when a component leaves its
 * range (day 32, hour 24, month 0). The step catches this, logs it and, for months and years,
 * tries a shorter day, so values stop at component limits instead of rolling over. After every
 * change UpdateDateTimeInInputFields writes each component into its field and publishes the value
 * as CurrentDate, which Update renders into dateText every frame in the selected format.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuameVio.Lannodex.EventsEditor
{
    /// <summary>
    /// Lets the day, month and year fields be assigned in the inspector; any of them may be left
    /// unassigned and is then skipped.
    /// </summary>
    [Serializable]
    public class Date
    {
        public InputField day;
        public InputField month;
        public InputField year;
    }

    /// <summary>
    /// Same pattern for the hour, minute and second fields.
    /// </summary>
    [Serializable]
    public class Time
    {
        public InputField hour;
        public InputField minute;
        public InputField second;
    }

    public class DatePickerHelper : MonoBehaviour
    {
        public Date inputFieldDate;
        public Time inputFieldTime;
        public Text dateText;

        /// <summary>
        /// Value drawn into dateText and read by other components; DateTime.MinValue means no date
        /// yet, and Update draws nothing while it holds.
        /// </summary>
        public DateTime CurrentDate = DateTime.MinValue;

        /// <summary>
        /// Apart from Default and custom, each member name becomes a format string once its
        /// underscores are replaced by the separator, so renaming a member changes the displayed
        /// format.
        /// </summary>
        private enum DateFormats
        {
            Default,
            dd_MM_yyyy,
            MM_dd_yyyy,
            yyyy_MM_dd,
            yyyy_dd_MM,
            HH_mm,
            HH_mm_ss,
            custom
        }

        [SerializeField]
        private DateFormats currentFormat;
        [SerializeField]
        private string customFormat = "MM/dd/yyyy HH:mm:ss";
        /// <summary>
        /// ':' is the time-separator specifier in .NET custom formats, so the culture's time
        /// separator is what appears, even between day, month and year.
        /// </summary>
        private char separator = ':';

        /// <summary>
        /// Working value changed by the step methods. It starts at DateTime.MinValue (1 January of
        /// year 1, midnight), which Start writes into the fields until another value arrives.
        /// </summary>
        private DateTime m_currentChangedDateTime = DateTime.MinValue;

        private void Start()
        {
            UpdateDateTimeInInputFields();
        }

        private void Update()
        {
            // Skipping MinValue leaves whatever dateText already holds, so no year-1 placeholder
            // is drawn.
            if (CurrentDate == DateTime.MinValue)
            {
                return;
            }
            if (dateText != null)
            {
                if (currentFormat == DateFormats.Default)
                {
                    dateText.text = CurrentDate.ToString();
                }
                else if (currentFormat == DateFormats.custom)
                {
                    // An empty custom format falls back to the culture's general format, the same
                    // as Default.
                    if (customFormat == string.Empty)
                    {
                        dateText.text = CurrentDate.ToString();
                    }
                    else
                    {
                        dateText.text = CurrentDate.ToString(customFormat);
                    }
                }
                else
                {
                    // Example: with dd_MM_yyyy, 5 March 2024 uses the format "dd:MM:yyyy" and
                    // shows as 05:03:2024 under a culture whose time separator is a colon.
                    dateText.text = CurrentDate.ToString(currentFormat.ToString().Replace('_', separator));
                }
            }
        }

        private void UpdateDateTimeInInputFields()
        {
            if (inputFieldDate.day != null)
            {
                // Components are written without padding, so 5 March shows as 5 and 3.
                inputFieldDate.day.text = string.Empty + m_currentChangedDateTime.Day;
            }
            if (inputFieldDate.month != null)
            {
                inputFieldDate.month.text = string.Empty + m_currentChangedDateTime.Month;
            }
            if (inputFieldDate.year != null)
            {
                inputFieldDate.year.text = string.Empty + m_currentChangedDateTime.Year;
            }

            if (inputFieldTime.hour != null)
            {
                inputFieldTime.hour.text = string.Empty + m_currentChangedDateTime.Hour;
            }
            if (inputFieldTime.minute != null)
            {
                inputFieldTime.minute.text = string.Empty + m_currentChangedDateTime.Minute;
            }
            if (inputFieldTime.second != null)
            {
                inputFieldTime.second.text = string.Empty + m_currentChangedDateTime.Second;
            }
            // CurrentDate changes only here, so every step and every external update reaches
            // dateText through this method.
            CurrentDate = m_currentChangedDateTime;
        }

        /// <summary>
        /// Days do not carry into the next month: on January 31 the constructor rejects day 32, the
        /// error is logged and the value stays unchanged.
        /// </summary>
        public void IncreaseDay()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day + 1, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                Debug.LogError("Increase Day failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void DecreaseDay()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day - 1, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                Debug.LogError("Decrease Day failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void IncreaseMonth()
        {
            try
            {
                // January days 29 to 31 are first clamped to 28, so January 31 becomes February
                // 28, even in a leap year.
                if (m_currentChangedDateTime.Day > 28 && m_currentChangedDateTime.Month == 1)
                {
                    m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                28, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
                }
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month + 1,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                // Any other month followed by a shorter month fails here. The day steps back one
                // and the error is logged, so March 31 takes two presses: March 30, then April 30.
                // DecreaseDay refreshes the fields itself, so this path refreshes them twice.
                // December is excluded and stays put.
                if (m_currentChangedDateTime.Day > 1 && m_currentChangedDateTime.Month < 12)
                {
                    DecreaseDay();
                }
                Debug.LogError("Increase Month failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void DecreaseMonth()
        {
            try
            {
                // March days 29 to 31 are clamped to 28 first, so March 31 steps back to February
                // 28.
                if (m_currentChangedDateTime.Day > 28 && m_currentChangedDateTime.Month == 3)
                {
                    m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                28, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
                }
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month - 1,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                // Same one-day backoff as IncreaseMonth; January is excluded, so at month 1 the
                // value does not change.
                if (m_currentChangedDateTime.Day > 1 && m_currentChangedDateTime.Month > 1)
                {
                    DecreaseDay();
                }
                Debug.LogError("Decrease Month failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void IncreaseYear()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year + 1, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                // Only February 29 into a non-leap year, or stepping past year 9999, can fail.
                // Below the maximum year the day steps back to the 28th and the year is retried,
                // so 2024-02-29 becomes 2025-02-28; at 9999 nothing changes.
                if (m_currentChangedDateTime.Year < DateTime.MaxValue.Year)
                {
                    DecreaseDay();
                    m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year + 1, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
                }
                Debug.LogError("Increase Year failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void DecreaseYear()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year - 1, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                // Mirror of IncreaseYear: 2024-02-29 becomes 2023-02-28, and year 1 stays put
                // because year 0 is out of range.
                if (m_currentChangedDateTime.Year > 1)
                {
                    DecreaseDay();
                    m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year - 1, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
                }
                Debug.LogError("Decrease Year failed");
            }

            UpdateDateTimeInInputFields();
        }

        /// <summary>
        /// Hours, minutes and seconds do not carry either: hour 23 plus one, or second 0 minus one,
        /// is rejected and leaves the value unchanged.
        /// </summary>
        public void IncreaseHour()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour + 1, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                Debug.LogError("Increase Hour failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void DecreaseHour()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour - 1, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second);
            }
            catch
            {
                Debug.LogError("Decrease Hour failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void IncreaseMinute()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute + 1, m_currentChangedDateTime.Second);
            }
            catch
            {
                Debug.LogError("Increase Minute failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void DecreaseMinute()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute - 1, m_currentChangedDateTime.Second);
            }
            catch
            {
                Debug.LogError("Decrease Minute failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void IncreaseSeconds()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second + 1);
            }
            catch
            {
                Debug.LogError("Increase Seconds failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void DecreaseSeconds()
        {
            try
            {
                m_currentChangedDateTime = new DateTime(m_currentChangedDateTime.Year, m_currentChangedDateTime.Month,
                m_currentChangedDateTime.Day, m_currentChangedDateTime.Hour, m_currentChangedDateTime.Minute, m_currentChangedDateTime.Second - 1);
            }
            catch
            {
                Debug.LogError("Decrease Seconds failed");
            }

            UpdateDateTimeInInputFields();
        }

        public void MarkChangedDateToNow()
        {
            // Device local time, including the current seconds.
            m_currentChangedDateTime = DateTime.Now;

            UpdateDateTimeInInputFields();
        }

        /// <summary>
        /// Entry point for other components: the given value replaces the working value and becomes
        /// CurrentDate at once.
        /// </summary>
        public void UpdateDateTime(DateTime _updatedDateTime)
        {
            m_currentChangedDateTime = _updatedDateTime;
            UpdateDateTimeInInputFields();
        }
    }
}
