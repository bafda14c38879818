namespace DaldaTia.Utilities.WinUtils;

/// <summary>
/// The duplicate grouping key: the file size and the content hash in one string, so files of
/// different sizes never share a group even when their sampled hashes agree.
/// </summary>
public static class CheckSumFormat
{
    /// <summary>Separates the size from the hash; a hash never contains it.</summary>
    private const char SIZE_SEPARATOR = ':';

    /// <summary>For example, 1024 and "AB12" give "1024:AB12".</summary>
    public static string Build(long size, string hash) => $"{size}{SIZE_SEPARATOR}{hash}";

    /// <summary>
    /// Gives back the hash part of a key; an empty key gives an empty string.
    /// </summary>
    public static string StripFileSize(string checkSum)
    {
        int separatorIndex = checkSum.IndexOf(SIZE_SEPARATOR);
        return separatorIndex < 0 ? checkSum : checkSum[(separatorIndex + 1)..];
    }
}
