using System;

namespace DaldaTia.Infrastructure.Classes;

public static class DaldaTiaMarkdownFormatter
{
    public static string InlineCode(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Pipes are escaped first so the backtick scan and padding test see the text that is
        // actually emitted.
        string table_safe_value = EscapeTableCell(value);

        int longest_backtick_run = 0;
        int current_run = 0;
        foreach (char c in table_safe_value)
        {
            if (c == '`')
            {
                current_run++;
                longest_backtick_run = Math.Max(longest_backtick_run, current_run);
            }
            else
            {
                current_run = 0;
            }
        }

        // The fence is one backtick longer than the longest run inside, so no inner run can close
        // the span. For example, "a``b" gets a ``` fence.
        string fence = new('`', longest_backtick_run + 1);
        // A leading or trailing backtick would merge with the fence. Markdown strips one space
        // from each side of a code span, so the padding does not show.
        string padding =
            table_safe_value.StartsWith('`') || table_safe_value.EndsWith('`')
                ? " "
                : string.Empty;

        return $"{fence}{padding}{table_safe_value}{padding}{fence}";
    }

    public static string EscapeTableCell(string? value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        // Table cells cannot represent a literal pipe without this escape.
        return value.Replace("|", "\\|");
    }
}
