namespace DaldaTia.Infrastructure.Extensions;

public static class StringExtension
{
    /// <summary>
    /// Splits a (possibly multiline) text into its distinct, trimmed, non-empty lines in sorted order.
    /// </summary>
    public static List<string> ToSortedDistinctLines(this string text)
    {
        // Splitting on '\n' alone is enough here because Trim removes the leftover '\r' of CRLF
        // lines.
        if (string.IsNullOrWhiteSpace(text))
            return [];

        // Distinct and OrderBy use the default comparer, so distinctness is case-sensitive and
        // sorting follows the current culture.
        return text.Split('\n')
                   .Select(line => line.Trim())
                   .Where(line => line.Length > 0)
                   .Distinct()
                   .OrderBy(line => line)
                   .ToList();
    }

    /// <summary>
    /// Splits text into lines. CRLF is matched as a unit; a single LF or CR is also accepted as a
    /// terminator. An empty or null text yields a single empty line.
    /// </summary>
    public static string[] SplitLines(this string text)
    {
        // Returning one empty line keeps callers from handling a zero-length array.
        if (string.IsNullOrEmpty(text))
            return [string.Empty];

        // "\r\n" is listed first so it splits as one terminator, not as CR then LF with an empty
        // line between. A trailing newline gives a trailing empty element.
        return text.Split(["\r\n", "\n", "\r"], StringSplitOptions.None);
    }

    /// <summary>
    /// Removes <paramref name="prefix"/> from the start of <paramref name="value"/> when present (single-prefix cull).
    /// Returns <paramref name="value"/> unchanged when it does not start with <paramref name="prefix"/>,
    /// and <see cref="string.Empty"/> when <paramref name="value"/> is null/empty.
    /// The comparison defaults to ordinal case-sensitive; pass <c>OrdinalIgnoreCase</c> explicitly for case-insensitive matching.
    /// </summary>
    public static string RemovePrefix(this string value, string prefix, StringComparison comparison = StringComparison.Ordinal)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        if (string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, comparison))
            return value;

        // Only one occurrence is removed: "aab" with prefix "a" gives "ab".
        return value.Substring(prefix.Length);
    }
}
