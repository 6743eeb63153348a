using System;

/// <summary>
/// Countdown texts.
/// </summary>
public static class TimeSpanExtensions
{
    /// <summary>
    /// Hours (all of them, days included), minutes and seconds, e.g. "26:05:09".
    /// </summary>
    public static string ToColonSeparatedString(this TimeSpan timeSpan)
    {
        return string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
    }

    /// <summary>
    /// The two largest units, e.g. "1h 05m", "4m 30s" or "30s".
    /// </summary>
    public static string ToPrettyString(this TimeSpan timeSpan)
    {
        if (timeSpan.TotalHours >= 1)
            return string.Format("{0}h {1:00}m", (int)timeSpan.TotalHours, timeSpan.Minutes);
        if (timeSpan.TotalMinutes >= 1)
            return string.Format("{0}m {1:00}s", timeSpan.Minutes, timeSpan.Seconds);
        return string.Format("{0}s", Math.Max(0, timeSpan.Seconds));
    }
}
