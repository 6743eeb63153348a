/*
 * Converts a DateTimeOffset to seconds since the Unix epoch, with fractions kept. It works from
 * UTC ticks, so the offset does not matter, and earlier instants give negative values.
 */
using System;

public static class DateTimeOffsetExtensions
{
    public static double ToEpochTime(this DateTimeOffset dateTimeOffset)
    {
        var epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
        var ticks = dateTimeOffset.UtcTicks - epoch.UtcTicks;
        var duration = new TimeSpan(ticks);

        return duration.TotalSeconds;
    }
}
