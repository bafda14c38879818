/*
 * Parses a "type:pattern" string into a match type and a pattern, then tests values with one of
 * eight ordinal, case-insensitive comparisons, each Not variant being the negation of its positive
 * form. The constructor throws ArgumentException on malformed input, and TryParse turns that into
 * a false result.
 */
using System;

namespace DaldaTia.Infrastructure.Classes;

/// <summary>
/// One match rule, parsed from a "match-type:pattern" string.
/// Matching is case-insensitive (ordinal).
/// </summary>
public class DaldaTiaStringMatchRule
{
    public DaldaTiaStringMatchTypeOptions MatchType { get; }
    public string Pattern { get; }

    public DaldaTiaStringMatchRule(string input)
    {
        // Splits on the first colon only, so the pattern may contain colons: "contains:a:b" yields
        // type "contains" and pattern "a:b".
        string[] parts = input.Split(':', 2);
        if (parts.Length != 2)
            throw new ArgumentException($"Invalid Rule Entry: {input}.");

        // The type name is trimmed and compared ignoring case, so " startswith " parses as
        // StartsWith.
        if (!Enum.TryParse(parts[0].Trim(), ignoreCase: true,
                out DaldaTiaStringMatchTypeOptions matchType))
            throw new ArgumentException($"Unknown Match Type: {parts[0].Trim()}.");

        string pattern = parts[1].Trim();
        // The pattern is trimmed, so surrounding spaces can never be matched and an all-space
        // pattern is rejected.
        if (pattern.Length == 0)
            throw new ArgumentException($"Missing Pattern: {input}.");

        MatchType = matchType;
        Pattern = pattern;
    }

    /// <summary>
    /// Only ArgumentException is caught; a null input fails inside Split with a different
    /// exception, which propagates.
    /// </summary>
    public static bool TryParse(string input, out DaldaTiaStringMatchRule? rule)
    {
        try
        {
            rule = new DaldaTiaStringMatchRule(input);
            return true;
        }
        catch (ArgumentException)
        {
            rule = null;
            return false;
        }
    }

    public bool IsMatch(string value) =>
        MatchType switch
        {
            DaldaTiaStringMatchTypeOptions.Equals =>
                value.Equals(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.NotEquals =>
                !value.Equals(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.StartsWith =>
                value.StartsWith(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.NotStartsWith =>
                !value.StartsWith(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.EndsWith =>
                value.EndsWith(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.NotEndsWith =>
                !value.EndsWith(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.Contains =>
                value.Contains(Pattern, StringComparison.OrdinalIgnoreCase),
            DaldaTiaStringMatchTypeOptions.NotContains =>
                !value.Contains(Pattern, StringComparison.OrdinalIgnoreCase),
            _ => false
        };

    /// <summary>
    /// Gives "StartsWith: abc"; the space after the colon is removed by trimming if the text is
    /// parsed again.
    /// </summary>
    public override string ToString() => $"{MatchType}: {Pattern}";
}

public enum DaldaTiaStringMatchTypeOptions : byte
{
    Equals,
    NotEquals,
    StartsWith,
    NotStartsWith,
    EndsWith,
    NotEndsWith,
    Contains,
    NotContains,
}
