using System.IO;

namespace DaldaTia.Infrastructure.Extensions;

public static class PathExtension
{
    /// <summary>
    /// String comparison for in-process (in-memory) path processing. Ordinal on case-sensitive
    /// filesystems (Linux/macOS — `sample/DEMO.cs` and `sample/demo.cs` are DISTINCT files there);
    /// `OrdinalIgnoreCase` on Windows.
    /// </summary>
    public static StringComparison PathComparison => OperatingSystem.IsWindows()
        ? StringComparison.OrdinalIgnoreCase
        : StringComparison.Ordinal;

    /// <summary>
    /// String comparer for path keys: `OrdinalIgnoreCase` on Windows, `Ordinal` elsewhere.
    /// </summary>
    public static StringComparer PathComparer => OperatingSystem.IsWindows()
        ? StringComparer.OrdinalIgnoreCase
        : StringComparer.Ordinal;

    /// <summary>
    /// Path normalization to a full path. Returns null for a blank path or a syntactically
    /// invalid or too long one.
    /// </summary>
    public static string? ToFullPathOrNull(this string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;

        try
        {
            // GetFullPath resolves relative paths against the current working directory, so
            // results change if it changes.
            return Path.GetFullPath(path);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }
    }

    public static bool PathEquals(this string path, string other)
    {
        var left = path.ToFullPathOrNull();
        var right = other.ToFullPathOrNull();
        // Two invalid or blank paths are never equal, even to each other.
        if (left is null || right is null) return false;

        // Both sides are fully resolved first, so "a/../b" equals "b". Trailing separators are not
        // trimmed, so "C:\x" and "C:\x\" differ.
        return string.Equals(left, right, PathComparison);
    }

    /// <summary>
    /// True when <paramref name="path"/> starts with <paramref name="candidateParent"/> followed by a
    /// directory separator (separator-complete boundary — "…srcX" never matches parent "…src"; case
    /// rules per <see cref="PathComparison"/>). No normalization is applied. False for either blank side.
    /// </summary>
    public static bool IsSubPathOf(this string path, string candidateParent)
    {
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(candidateParent))
            return false;

        // Appending the separator keeps "…/srcX" from matching parent "…/src". A path equal to its
        // parent is never a sub path of it.
        return path.StartsWith(candidateParent.EndsWith(Path.DirectorySeparatorChar)
                                   ? candidateParent
                                   : candidateParent + Path.DirectorySeparatorChar,
                               PathComparison);
    }

    /// <summary>
    /// Returns the directories of a path collection that exist right now, each normalized via
    /// <see cref="Path.TrimEndingDirectorySeparator"/>, deduplicated case-insensitively, in first-seen
    /// order. Blank paths are skipped; access and I/O errors skip the path.
    /// </summary>
    public static List<string> ExistingDirectories(this IEnumerable<string> paths)
    {
        var result = new List<string>();
        if (paths is null) return result;

        foreach (var raw in paths)
        {
            if (string.IsNullOrWhiteSpace(raw)) continue;

            try
            {
                // Directory.Exists returns false rather than throwing for most bad input. The
                // catches cover whatever it or the trim still raises.
                if (!Directory.Exists(raw)) continue;

                var normalized = Path.TrimEndingDirectorySeparator(raw);
                // Deduplication is case-insensitive on every OS, unlike PathComparer. On Linux,
                // "/A" and "/a" collapse to the first one seen.
                if (!result.Contains(normalized, StringComparer.OrdinalIgnoreCase))
                    result.Add(normalized);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (PathTooLongException)
            {
            }
            catch (IOException)
            {
            }
        }

        // Contains makes this O(n²), which is acceptable for short path lists.
        return result;
    }

    /// <summary>
    /// Collapses a set of candidate directory paths to its outermost paths — a path nested inside
    /// another candidate is dropped; first-seen order preserved. Blank paths are dropped.
    /// </summary>
    public static List<string> CollapseToOutermostPaths(this IEnumerable<string>? paths)
    {
        // Materialised once because it is enumerated again for every candidate below.
        var candidates = paths?.Where(path => !string.IsNullOrWhiteSpace(path)).ToList() ?? [];

        return candidates
               .Where(path => !candidates.Any(other => !string.Equals(other, path, PathComparison)
                                                   && path.IsSubPathOf(other)))
               .ToList();
    }
}
