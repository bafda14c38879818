/*
 * Joins the non-blank items one per line, listing at most maxListed of them and ending with a line
 * counting the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldaTia.Infrastructure.Classes;

public static class DaldaTiaTruncatedListFormatter
{
    public const int DEFAULT_MAX_LISTED = 20;

    public static string Build(IEnumerable<string>? items,
        int maxListed = DEFAULT_MAX_LISTED, string moreSuffix = "more")
    {
        List<string> all = items?
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .ToList() ?? new List<string>();

        if (all.Count == 0)
            return string.Empty;

        // Zero or negative limits fall back to 20: 25 items with maxListed 0 list 20 and add "...
        // and 5 more.".
        if (maxListed < 1)
            maxListed = DEFAULT_MAX_LISTED;

        string text = string.Join(Environment.NewLine, all.Take(maxListed));

        if (all.Count > maxListed)
            text += $"{Environment.NewLine}... and {all.Count - maxListed:N0} {moreSuffix}.";

        return text;
    }
}
