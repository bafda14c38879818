using System.Globalization;

namespace DaldaTia.Infrastructure.Extensions;

/// <summary>
/// Formatting depends on the calling thread's culture, so output differs between machines.
/// </summary>
public static class DateTimeExtension
{
    /// <summary>
    /// Formats the timestamp as a readable text with the general ("G") format.
    /// Returns `""` for the default `DateTime` (default(DateTime)).
    /// Uses the current culture (CultureInfo.CurrentCulture).
    /// Format "dd.MM.yyyy HH:mm:ss" in Germany; "M/d/yyyy h:mm:ss tt" in many US locales.
    /// </summary>
    /// <example>
    /// If value = 02.11.2023 15:14:00 and the current culture is de-DE: "02.11.2023 15:14:00".
    /// </example>
    public static string ToReadableOrEmpty(this DateTime value) => value == default ? string.Empty : value.ToString("G", CultureInfo.CurrentCulture);
}
