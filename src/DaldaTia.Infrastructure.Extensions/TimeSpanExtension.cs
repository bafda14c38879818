namespace DaldaTia.Infrastructure.Extensions;

public static class TimeSpanExtension
{
    /// <summary>
    /// Converts a readable time span with all days, hours, minutes etc in the TimeSpan to a text instead of overflow 2 days to 2.00:00:00!
    /// </summary>
    public static string ToReadable(this TimeSpan ts)
    {
        var result = string.Empty;

        try
        {
            var days = ts.Days;

            // A year counts as 365 days, leap days ignored. Exactly 365 days prints "365d", not
            // "1y".
            if (days > 365)
            {
                result += (days / 365) + "y ";
                days %= 365;
            }

            // Zero components are omitted, so TimeSpan.Zero gives an empty string. Negative spans
            // have negative parts and print nothing at all.
            if (days > 0)
                result += days + "d ";

            if (ts.Hours > 0)
                result += ts.Hours + "h ";

            if (ts.Minutes > 0)
                result += ts.Minutes + "m ";

            if (ts.Seconds > 0)
                result += ts.Seconds + "s ";

            if (ts.Milliseconds > 0)
                result += ts.Milliseconds + "ms ";
        }
        catch
        {
            // This fallback only applies if the code above throws.
            result = ts.ToString();
        }

        return result.Trim();
    }
}
