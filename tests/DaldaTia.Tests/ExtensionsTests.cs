/*
 * Tests the extension helpers one class per group: assembly attributes, date and time-span text,
 * special and linked folders, byte-order-mark and line-ending detection, readable sizes and unit
 * conversion, path comparison and collapsing, and line handling in strings. Tests that touch the
 * disk build real folders in a TempFolder, and tests whose output depends on number or date
 * formats run under a fixed culture.
 */
using System.Reflection;
using System.Text;
using DaldaTia.Infrastructure.Extensions;

namespace DaldaTia.Tests;

public class AssemblyExtensionTests
{
    [Fact]
    public void Getters_ReadTheAttributesAndFallBackWhenAbsent()
    {
        Assembly assembly = typeof(AssemblyExtensionTests).Assembly;

        // The version getter matches AssemblyName.Version as text, and the file path matches
        // Assembly.Location.
        Assert.Equal(assembly.GetName().Version!.ToString(), assembly.GetAssemblyVersion());
        Assert.Equal("DaldaTia.Tests", assembly.GetProduct());
        Assert.Equal(assembly.Location, assembly.GetFilePath());
        // The test assembly has no GuidAttribute or trademark.
        Assert.Equal(Guid.Empty.ToString(), assembly.GetGuid());
        Assert.Equal(string.Empty, assembly.GetTrademark());
        // A null assembly gives an empty string instead of an exception.
        Assert.Equal(string.Empty, ((Assembly)null!).GetAssemblyVersion());
    }
}

public class DateTimeExtensionTests
{
    [Fact]
    public void ToReadableOrEmpty_UsesTheGeneralFormatOfTheCurrentCulture()
    {
        using var culture = new CultureScope("de-DE");

        // The de-DE general pattern puts the day first with dots and uses a 24-hour clock;
        // default(DateTime) counts as no date and gives an empty string.
        Assert.Equal("02.11.2023 15:14:00", new DateTime(2023, 11, 2, 15, 14, 0).ToReadableOrEmpty());
        Assert.Equal(string.Empty, default(DateTime).ToReadableOrEmpty());
    }
}

public class DirectoryInfoExtensionTests
{
    [Fact]
    public void IsSpecialFolderAndIsSymbolicLink()
    {
        using var temp = new TempFolder();
        string target = temp.Folder("real");
        var link = Directory.CreateSymbolicLink(Path.Combine(temp.Path, "link"), target);

        // A folder named recovery counts as special even two levels down, and so does
        // $RECYCLE.BIN; an ordinary folder does not.
        Assert.True(new DirectoryInfo(temp.Folder("deep/recovery")).IsSpecialFolder());
        Assert.True(new DirectoryInfo(temp.Folder("$RECYCLE.BIN")).IsSpecialFolder());
        Assert.False(new DirectoryInfo(target).IsSpecialFolder());
        // The link counts as a symbolic link, but the real folder it points to does not.
        Assert.True(new DirectoryInfo(link.FullName).IsSymbolicLink());
        Assert.False(new DirectoryInfo(target).IsSymbolicLink());
    }
}

public class FileEncodingStyleTests
{
    /// <summary>
    /// Each row pairs the leading bytes with the code page Detect should choose and whether that
    /// encoding reports a preamble. Rows two and four start alike, so the four-byte mark has to be
    /// checked before the shorter one. The last two rows have no mark and fall back to code page
    /// 65001 with an empty preamble.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0xEF, 0xBB, 0xBF }, 65001, true)]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }, 12000, true)]
    [InlineData(new byte[] { 0x00, 0x00, 0xFE, 0xFF }, 12001, true)]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x41, 0x00 }, 1200, true)]
    [InlineData(new byte[] { 0xFE, 0xFF }, 1201, true)]
    [InlineData(new byte[] { 0x41 }, 65001, false)]
    [InlineData(new byte[0], 65001, false)]
    public void Detect_TellsEachByteOrderMark(byte[] bytes, int codePage, bool hasPreamble)
    {
        Encoding encoding = FileEncodingStyle.Detect(bytes);

        Assert.Equal(codePage, encoding.CodePage);
        Assert.Equal(hasPreamble, encoding.GetPreamble().Length > 0);
    }

    [Fact]
    public void ReadAllText_SkipsTheByteOrderMark()
    {
        using var temp = new TempFolder();
        string path = Path.Combine(temp.Path, "bom.txt");
        File.WriteAllText(path, "text", new UnicodeEncoding(bigEndian: false, byteOrderMark: true));

        // The text comes back without the mark, and the out parameter reports the encoding that
        // was found.
        Assert.Equal("text", FileEncodingStyle.ReadAllText(path, out Encoding encoding));
        Assert.Equal(1200, encoding.CodePage);
    }
}

public class LineEndingStyleTests
{
    /// <summary>
    /// Each terminator is counted once, so \r\n is not also counted as a CR and an LF. Row one ties
    /// one CRLF against one LF and picks Crlf. Row two ties two LF against two CR and picks Lf. Row
    /// three has two CR against one LF, so Cr wins.
    /// </summary>
    [Theory]
    [InlineData("a\r\nb\nc", LineEndingStyle.Crlf)]
    [InlineData("a\nb\rc\nd\re", LineEndingStyle.Lf)]
    [InlineData("a\rb\rc\n", LineEndingStyle.Cr)]
    public void Detect_CountsEachTerminatorOnceAndBreaksTies(string text, string expected)
    {
        Assert.Equal(expected, LineEndingStyle.Detect(text));
    }

    [Fact]
    public void Detect_NoLineEnding_FallsBackToTheEnvironment()
    {
        // Text with no terminator at all falls back to Environment.NewLine.
        Assert.Equal(Environment.NewLine, LineEndingStyle.Detect("one line"));
    }
}

public class LongExtensionTests
{
    [Theory]
    [InlineData(-1L, "-- N/A --")]
    [InlineData(0L, "-- Empty --")]
    [InlineData(999L, "999.00 B")]
    [InlineData(1000L, "0.98 KB")]
    // 1023.999 KB rounds to 1024.00, so it moves up to MB.
    [InlineData(1048575L, "1.00 MB")]
    [InlineData(2199287563776L, "2.00 TB")]
    public void ToReadableFileSize_PicksTheUnitFromTheRoundedValue(long size, string expected)
    {
        using var culture = new CultureScope("en-US");

        Assert.Equal(expected, size.ToReadableFileSize());
    }

    [Fact]
    public void ToReadableFileSize_UsesTheCultureSeparator()
    {
        using var culture = new CultureScope("de-DE");

        // The decimal separator follows the current culture, so de-DE prints a comma.
        Assert.Equal("2,00 TB", 2199287563776L.ToReadableFileSize(2));
    }

    /// <summary>
    /// Unit names are matched without regard to case, so kb multiplies 2 by 1024. Byte and any
    /// unknown or blank unit leave the value at 2.
    /// </summary>
    [Theory]
    [InlineData("kb", 2048L)]
    [InlineData("MB", 2097152L)]
    [InlineData("GB", 2147483648L)]
    [InlineData("TB", 2199023255552L)]
    [InlineData("Byte", 2L)]
    [InlineData("parsec", 2L)]
    [InlineData(" ", 2L)]
    public void ToBytes_ConvertsKnownUnitsAndLeavesOthers(string unit, long expected)
    {
        Assert.Equal(expected, 2L.ToBytes(unit));
    }
}

public class PathExtensionTests
{
    private static readonly char Separator = Path.DirectorySeparatorChar;

    private static string P(params string[] parts) => Separator + string.Join(Separator, parts);

    [Fact]
    public void IsSubPathOf_NeedsASeparatorAfterTheParent()
    {
        // The parent may end with a separator or not. /data/srcX is not under /data/src because
        // the character after the parent prefix must be a separator, and a path is not a subpath
        // of itself.
        Assert.True(P("data", "src", "a").IsSubPathOf(P("data", "src")));
        Assert.True(P("data", "src", "a").IsSubPathOf(P("data", "src") + Separator));
        Assert.False(P("data", "srcX").IsSubPathOf(P("data", "src")));
        Assert.False(P("data", "src").IsSubPathOf(P("data", "src")));
        Assert.False("".IsSubPathOf(P("data")));
    }

    [Fact]
    public void CollapseToOutermostPaths_DropsNestedPathsInFirstSeenOrder()
    {
        // The blank entry is dropped and /b/inner and /a/x/y give way to their outer folders. The
        // result follows where each outer path first appears, so /a comes before /b even though
        // /b/inner is first.
        List<string> collapsed = new[] { P("b", "inner"), P("a"), " ", P("b"), P("a", "x", "y") }.CollapseToOutermostPaths();

        Assert.Equal([P("a"), P("b")], collapsed);
    }

    [Fact]
    public void ExistingDirectories_KeepsExistingOnesTrimmedAndOnce()
    {
        using var temp = new TempFolder();
        string one = temp.Folder("one");

        // The trailing separator is trimmed, so both forms of one collapse into one entry; the
        // missing folder and the empty string are dropped.
        List<string> existing = new[] { one + Separator, Path.Combine(temp.Path, "missing"), "", one }.ExistingDirectories();

        Assert.Equal([one], existing);
    }

    [Fact]
    public void PathEqualsAndToFullPathOrNull_ResolveBeforeComparing()
    {
        // Both sides are resolved to full paths first, so x/.. disappears. A trailing separator
        // still makes the paths differ, and empty input never compares equal.
        Assert.True(P("x", "..", "b").PathEquals(P("b")));
        Assert.False(P("b").PathEquals(P("b") + Separator));
        Assert.False("".PathEquals(""));
        Assert.Null(" ".ToFullPathOrNull());
    }
}

public class StringExtensionTests
{
    [Fact]
    public void ToSortedDistinctLines_TrimsDropsBlanksDeduplicatesAndSorts()
    {
        // Lines are trimmed, blank lines dropped and repeats removed before sorting, so a
        // whitespace-only string gives an empty result.
        Assert.Equal(["a", "b"], "b\r\n  a \n\nb\n".ToSortedDistinctLines());
        Assert.Empty("  ".ToSortedDistinctLines());
    }

    [Fact]
    public void SplitLines_TakesCrlfAsOneTerminator()
    {
        // A final terminator yields a trailing empty line, and an empty string still gives one
        // empty line.
        Assert.Equal(["a", "b", "c", ""], "a\r\nb\rc\n".SplitLines());
        Assert.Equal([""], "".SplitLines());
    }

    [Fact]
    public void RemovePrefix_RemovesOneOccurrence()
    {
        // Only one leading copy is removed, the match is case-sensitive unless a comparison is
        // passed, and null gives an empty string.
        Assert.Equal("ab", "aab".RemovePrefix("a"));
        Assert.Equal("Aab", "Aab".RemovePrefix("a"));
        Assert.Equal("ab", "Aab".RemovePrefix("a", StringComparison.OrdinalIgnoreCase));
        Assert.Equal(string.Empty, ((string)null!).RemovePrefix("a"));
    }
}

public class TimeSpanExtensionTests
{
    [Theory]
    [InlineData(400, 2, 0, "1y 35d 2h")]
    [InlineData(365, 0, 0, "365d")]
    [InlineData(0, 0, 90, "1m 30s")]
    [InlineData(0, 0, 0, "")]
    public void ToReadable_SpellsOutEveryNonZeroPart(int days, int hours, int seconds, string expected)
    {
        Assert.Equal(expected, new TimeSpan(days, hours, 0, seconds).ToReadable());
    }
}
