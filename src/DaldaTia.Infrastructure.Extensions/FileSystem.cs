using System.Text;

namespace DaldaTia.Infrastructure.Extensions;

/// <summary>Encoding-preserving file I/O.</summary>
public static class FileEncodingStyle
{
    /// <summary>UTF-8 encoding without a byte-order mark.</summary>
    public static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

    /// <summary>
    /// This instance carries a preamble, so writing with it re-emits the UTF-8 BOM the file was
    /// read with.
    /// </summary>
    private static readonly Encoding Utf8Bom = new UTF8Encoding(true);

    /// <summary>
    /// Reads a text file, sniffing the byte-order mark (UTF-8/UTF-16/UTF-32). An absent BOM reads as
    /// UTF-8 without BOM (<see cref="Utf8NoBom"/>); a UTF-8 BOM yields the preamble-carrying
    /// <see cref="Utf8Bom"/>, so a read→write round-trip preserves the file's encoding.
    /// </summary>
    public static string ReadAllText(string path, out Encoding encoding)
    {
        var bytes = File.ReadAllBytes(path);
        encoding = Detect(bytes);
        // The preamble length is skipped so the BOM never appears as a leading U+FEFF in the text.
        // For Utf8NoBom the preamble is empty and nothing is skipped.
        return encoding.GetString(bytes, encoding.GetPreamble().Length, bytes.Length - encoding.GetPreamble().Length);
    }

    public static Encoding Detect(byte[] bytes)
    {
        if (StartsWith(bytes, 0xEF, 0xBB, 0xBF)) return Utf8Bom;
        // UTF-32 LE must be tested before UTF-16 LE because FF FE is a prefix of FF FE 00 00.
        // Swapping the order would misread UTF-32 files as UTF-16.
        if (StartsWith(bytes, 0xFF, 0xFE, 0x00, 0x00)) return new UTF32Encoding(bigEndian: false, byteOrderMark: true);
        if (StartsWith(bytes, 0x00, 0x00, 0xFE, 0xFF)) return new UTF32Encoding(bigEndian: true, byteOrderMark: true);
        if (StartsWith(bytes, 0xFF, 0xFE)) return new UnicodeEncoding(bigEndian: false, byteOrderMark: true);
        if (StartsWith(bytes, 0xFE, 0xFF)) return new UnicodeEncoding(bigEndian: true, byteOrderMark: true);
        // Without a BOM, any other byte content, including an empty file, is assumed to be UTF-8.
        return Utf8NoBom;
    }

    private static bool StartsWith(byte[] bytes, params byte[] prefix)
    {
        // Shorter input cannot match, which also keeps the indexing below in range.
        if (bytes.Length < prefix.Length) return false;
        for (var i = 0; i < prefix.Length; i++)
            if (bytes[i] != prefix[i]) return false;
        return true;
    }
}

/// <summary>Line-ending detection for CRLF, LF and CR.</summary>
public static class LineEndingStyle
{
    public const string Crlf = "\r\n";
    public const string Lf = "\n";
    public const string Cr = "\r";

    /// <summary>Detects the predominant line-ending by token count; falls back to <see cref="Environment.NewLine"/>.</summary>
    public static string Detect(string text)
    {
        // Counts are per terminator: "a\r\nb\nc" gives crlf=1, lf=1, cr=0 and returns CRLF.
        var crlf = 0;
        var lf = 0;
        var cr = 0;

        for (var i = 0; i < text.Length; i++)
        {
            if (text[i] == '\n')
            {
                if (i > 0 && text[i - 1] == '\r')
                    crlf++;
                else
                    lf++;
            }
            else if (text[i] == '\r')
            {
                // A CR followed by LF is left for the LF branch to count as CRLF, so it is not
                // counted twice.
                if (i + 1 >= text.Length || text[i + 1] != '\n')
                    cr++;
            }
        }

        if (crlf == 0 && lf == 0 && cr == 0)
            return Environment.NewLine;

        // Ties favour CRLF, then LF over CR. For example, lf=2 and cr=2 returns LF.
        if (crlf >= lf && crlf >= cr) return Crlf;
        if (lf < cr) return Cr;
        return Lf;
    }
}
