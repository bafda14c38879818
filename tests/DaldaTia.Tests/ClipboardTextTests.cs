/*
 * Checks the exact text built for the clipboard and for dialogs from FileItem rows: markdown
 * tables of file details, duplicate-group summaries, path lists grouped by hash, the size-prefixed
 * hash key, and the message listing failed deletions. Each test builds rows with Row, formats
 * them, and compares the whole string or selected lines against text written out by hand.
 */
using DaldaTia.Utilities.WinUtils;

namespace DaldaTia.Tests;

/// <summary>
/// The texts the results windows copy and show, built from rows as the view models pass them.
/// </summary>
public class ClipboardTextTests
{
    private static readonly DateTime Created = new(2024, 1, 2, 3, 4, 5);

    /// <summary>
    /// Every row gets the same fixed creation time so that the expected text can format it once.
    /// Modified is never set, so the formatter's Modified cells come out empty.
    /// </summary>
    private static FileItem Row(string name, string folder, long size, string? checkSum = null) => new()
    {
        FileName = name,
        DirectoryPath = folder,
        FullPath = Path.Combine(folder, name),
        Size = size,
        CreatedDateTime = Created,
        CheckSum = checkSum
    };

    [Fact]
    public void FileDetails_IsAMarkdownTableWithOrWithoutTheSizeColumn()
    {
        using var culture = new CultureScope("en-US");
        FileItem[] rows = [Row("a|b.txt", "/data", 2048)];
        string nl = Environment.NewLine;
        // The formatter prints the created time in the general "G" pattern of the current culture,
        // so the expected cell uses the same call.
        string created = Created.ToString("G");

        // The pipe inside the name is escaped as \| so it does not split the table cell. The size
        // column is right-aligned with ---:, and 2048 bytes reads as 2.00 KB.
        Assert.Equal(
            $"| File Name | Path | File Size | Created | Modified |{nl}| --- | --- | ---: | --- | --- |{nl}" +
            $"| `a\\|b.txt` | `/data` | 2.00 KB | {created} |  |{nl}",
            FileDetailsClipboardFormatter.Format(rows, "File Name"));
        // With includeSizeColumn false, both the File Size header and its ---: alignment cell drop
        // out, and the first header takes the given title.
        Assert.Equal(
            $"| Folder Name | Path | Created | Modified |{nl}| --- | --- | --- | --- |{nl}| `a\\|b.txt` | `/data` | {created} |  |{nl}",
            FileDetailsClipboardFormatter.Format(rows, "Folder Name", includeSizeColumn: false));
    }

    [Fact]
    public void DuplicateDetails_ShowTheFullGroupSizeAndTheHash()
    {
        using var culture = new CultureScope("en-US");
        // The key puts the file size in front of the hash. The details block shows the hash
        // without that prefix.
        string key = CheckSumFormat.Build(4, "AB12");
        FileItem[] group = [Row("one.txt", "/a", 4, key), Row("two.txt", "/b", 4, key), Row("three.txt", "/c", 4, key)];

        // Only one row of the group is copied; the header still counts all three.
        string text = DuplicateClipboardFormatter.FormatDetails([group[1]], group.GroupBy(row => row.CheckSum!));

        string[] lines = text.Split(Environment.NewLine);
        // The duplicate count is the group size minus one: 3 files give 2 duplicates.
        Assert.Equal("### 2 duplicate(s) among 3 file(s)", lines[0]);
        Assert.Contains("- **File Size:** 4.00 B", lines);
        Assert.Contains("- **Hash:** `AB12`", lines);
        Assert.Contains("| File Name | Path | Created | Modified |", lines);
        Assert.Contains(lines, line => line.StartsWith("| `two.txt` | `/b` |"));
    }

    [Fact]
    public void DuplicatePaths_AreListedUnderTheirGroupHeader()
    {
        FileItem[] rows = [Row("one.txt", "/a", 4, "4:X"), Row("two.txt", "/a", 4, "4:X"), Row("big.txt", "/b", 9, "9:Y"), Row("copy.txt", "/c", 9, "9:Y")];
        string nl = Environment.NewLine;

        string text = DuplicateClipboardFormatter.Format(rows, rows.GroupBy(row => row.CheckSum!), row => row.DirectoryPath, deduplicate: true);

        // Each group gets its own header, then its paths, then a blank line. With deduplicate on,
        // the two rows of the first group share /a, so /a is listed once.
        Assert.Equal($"1 duplicate(s) among 2 file(s){nl}/a{nl}{nl}1 duplicate(s) among 2 file(s){nl}/b{nl}/c{nl}{nl}", text);
    }

    [Fact]
    public void CheckSumKey_SeparatesSizesAndGivesTheHashBack()
    {
        // Size 10 with hash AB and size 1 with hash 0AB would both read 10AB if simply joined, so
        // the key must keep the two parts apart.
        Assert.NotEqual(CheckSumFormat.Build(10, "AB"), CheckSumFormat.Build(1, "0AB"));
        // Only the size prefix is removed; the dot inside the hash itself survives.
        Assert.Equal("AB.CD", CheckSumFormat.StripFileSize(CheckSumFormat.Build(10, "AB.CD")));
        Assert.Equal(string.Empty, CheckSumFormat.StripFileSize(string.Empty));
    }

    [Fact]
    public void DeleteFailureMessage_Lists20PathsThenCountsTheRest()
    {
        using var culture = new CultureScope("en-US");
        List<string> failed = Enumerable.Range(1, 25).Select(i => "/data/f" + i).ToList();

        string message = DeleteFailureMessage.Build(failed, "file(s)");

        string nl = Environment.NewLine;
        Assert.StartsWith($"25 of the selected file(s) could not be deleted.{nl}{nl}They may be", message);
        // Of 25 failed paths, the first 20 are listed one per line and the remaining 25 - 20 = 5
        // are only counted.
        Assert.EndsWith(nl + nl + string.Join(nl, failed.Take(20)) + nl + "... and 5 more.", message);
    }
}
