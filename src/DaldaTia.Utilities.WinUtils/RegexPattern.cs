using System;
using System.Text.RegularExpressions;

namespace DaldaTia.Utilities.WinUtils;

/// <summary>
/// Helpers for user-supplied regex patterns. The pattern is validated here and
/// always used with a bounded match timeout so a pathological expression can
/// never stall the UI.
/// </summary>
public static class RegexPattern
{
    /// <summary>Upper bound on a single regex match — guards against catastrophic backtracking.</summary>
    public static readonly TimeSpan MatchTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Creates a match-timeout-bounded regex from <paramref name="pattern"/>.
    /// Returns false when the pattern is null/empty or is not a valid regex.
    /// </summary>
    public static bool TryCreate(string? pattern, RegexOptions options, out Regex? regex)
    {
        regex = null;

        // Blank or whitespace-only patterns are rejected, so an empty filter never creates a regex
        // that matches everything.
        if (string.IsNullOrWhiteSpace(pattern)) return false;

        try
        {
            regex = new Regex(pattern, options, MatchTimeout);
            return true;
        }
        catch (ArgumentException)
        {
            // Invalid pattern
            return false;
        }
    }

    /// <summary>
    /// Safe IsMatch: swallows the pathological-backtrack exception so one bad
    /// match can't tank the whole scan — that entry simply counts as non-matching.
    /// </summary>
    public static bool IsMatchWithinTimeout(Regex regex, string input)
    {
        try
        {
            return regex.IsMatch(input);
        }
        catch (RegexMatchTimeoutException)
        {
            // A timed-out match is taken as no match and the scan goes on.
            return false;
        }
    }

    /// <summary>True if the pattern compiles as a valid .NET regex.</summary>
    public static bool IsValid(string? pattern)
    {
        // Compiles and drops the regex; callers that need it again should use TryCreate.
        return TryCreate(pattern, RegexOptions.None, out _);
    }
}
