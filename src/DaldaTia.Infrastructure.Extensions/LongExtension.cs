namespace DaldaTia.Infrastructure.Extensions;

public static class LongExtension
{
    /// <summary>
    /// Convert a file size or data size to a readable text in B, KB, MB, GB, TB, PB, EB, ZB, YB.
    /// </summary>
    /// <param name="fileSize">In "Bytes"</param>
    /// <param name="rounding">Number of decimal places.</param>
    /// <example>
    /// Return "2,00 TB" for value 2199287563776 with rounding 2.
    /// Return "-- N/A --" for value -1.
    /// Return "-- Empty --" for value 0.
    /// </example>
    public static string ToReadableFileSize(this long fileSize, int rounding = 2)
    {
        // Negative sizes are used as "unknown" and zero as "empty". Both return fixed text instead
        // of a number.
        if (fileSize < 0) return "-- N/A --";

        if (fileSize == 0) return "-- Empty --";

        var i = 0;
        var doubleFileSize = (double) fileSize;

        // The test uses the rounded value so 1023.999 with rounding 2 moves up a unit rather than
        // printing "1.024,00 KB". The threshold is 1000 but the divisor is 1024, so 1000 bytes
        // shows as "0,98 KB".
        while (Math.Round(doubleFileSize, rounding) >= 1000 && i < SizeSuffixes.Length - 1)
        {
            doubleFileSize /= 1024;
            i++;
        }

        // The "N" format uses the current culture's separators, hence "2,00" in the example.
        return doubleFileSize.ToString($"N{rounding}") + " " + SizeSuffixes[i];
    }

    public static long ToBytes(this long size, string unit)
    {
        // Unknown or blank units return the size unchanged, as if it were already in bytes.
        // Parsing is case-insensitive.
        if (string.IsNullOrWhiteSpace(unit) || !Enum.TryParse<DaldaTiaFileSizeUnitOptions>(unit.Trim(), true, out var sizeUnit))
            return size;

        // The multiplication is unchecked by default. A large size times the TB factor wraps
        // silently rather than throwing.
        return sizeUnit switch
               {
                   DaldaTiaFileSizeUnitOptions.KB => size * 1024,
                   DaldaTiaFileSizeUnitOptions.MB => size * 1024 * 1024,
                   DaldaTiaFileSizeUnitOptions.GB => size * 1024 * 1024 * 1024,
                   DaldaTiaFileSizeUnitOptions.TB => size * 1024 * 1024 * 1024 * 1024,
                   _ => size
               };
    }

    private static readonly string[] SizeSuffixes = ["B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"];
}

public enum DaldaTiaFileSizeUnitOptions
{
    Byte,
    KB,
    MB,
    GB,
    TB
}
