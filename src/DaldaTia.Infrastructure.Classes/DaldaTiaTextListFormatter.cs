using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DaldaTia.Infrastructure.Classes;

/// <summary>
/// Formats lists of values as multi-line text blocks.
/// </summary>
public static class DaldaTiaTextListFormatter
{
    /// <summary>
    /// Joins values into a newline-separated text block: one value per line,
    /// empty and whitespace-only values dropped.
    /// </summary>
    /// <param name="values">The values to join; may be null (returns
    /// string.Empty).</param>
    /// <param name="deduplicate">
    /// Removes repeated values, comparing case-insensitively (ordinal).
    /// </param>
    public static string Format(IEnumerable<string>? values,
        bool deduplicate = false)
    {
        if (values == null)
            return string.Empty;

        // Blank entries are dropped before deduplication, so they never take part in it.
        IEnumerable<string> lines = values
            .Where(value => !string.IsNullOrWhiteSpace(value));

        if (deduplicate)
            lines = lines.Distinct(StringComparer.OrdinalIgnoreCase);

        // Joined without a trailing newline, so an empty or all-blank input yields string.Empty.
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Formats groups of values - a heading per group, one value per line,
    /// blank line between groups.
    /// </summary>
    /// <param name="groups">
    /// Each heading may be null or whitespace - the heading is then omitted,
    /// but the group still ends with the blank separator line. Groups yielding
    /// no non-whitespace values after filtering are skipped entirely - no
    /// heading, no blank line.
    /// </param>
    public static string FormatGroups(
        IEnumerable<(string Heading, IEnumerable<string> Values)>? groups,
        bool deduplicate = false)
    {
        if (groups == null)
            return string.Empty;

        var clipboard = new StringBuilder();
        foreach ((string heading, IEnumerable<string> values) in groups)
        {
            // Each group is deduplicated on its own; the same value can still appear under two
            // headings.
            string group = Format(values, deduplicate);
            if (group.Length == 0)
                continue;

            if (!string.IsNullOrWhiteSpace(heading))
                clipboard.AppendLine(heading);

            clipboard.AppendLine(group);
            // Every emitted group, including the last, ends with a blank line.
            clipboard.AppendLine();
        }

        return clipboard.ToString();
    }
}
