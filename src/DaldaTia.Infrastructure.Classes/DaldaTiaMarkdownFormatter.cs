/*
 * Produces a Markdown inline-code span that can sit inside a table cell. Pipes are escaped first,
 * then the text is wrapped in a backtick fence one longer than its longest backtick run, so null
 * or empty input yields an empty string with no fence.
 */
using System;

namespace DaldaTia.Infrastructure.Classes;

public static class DaldaTiaMarkdownFormatter
{
    public static string InlineCode(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        string tableSafeValue = EscapeTableCell(value);

        int longestBacktickRun = 0;
        int currentRun = 0;
        foreach (char c in tableSafeValue)
        {
            if (c == '`')
            {
                currentRun++;
                longestBacktickRun = Math.Max(longestBacktickRun, currentRun);
            }
            else
            {
                currentRun = 0;
            }
        }

        // For a``b the longest run is 2, so the fence is three backticks. A leading or trailing
        // backtick gets a space of padding so it does not merge with the fence.
        string fence = new('`', longestBacktickRun + 1);
        string padding =
            tableSafeValue.StartsWith('`') || tableSafeValue.EndsWith('`')
                ? " "
                : string.Empty;

        return $"{fence}{padding}{tableSafeValue}{padding}{fence}";
    }

    public static string EscapeTableCell(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Table cells cannot represent a literal pipe without this escape.
        return value.Replace("|", "\\|");
    }
}
