using System.Security.Cryptography;
using System.Text;
using DaldaTia.Infrastructure.Classes;

namespace DaldaTia.Tests;

public class DaldaTiaAtomicFileWriterTests
{
    [Fact]
    public void WriteAllText_ReplacesTheTargetAndLeavesNoTemporaryFile()
    {
        using var temp = new TempFolder();
        string target = temp.File("settings.json", "old");

        DaldaTiaAtomicFileWriter.WriteAllText(target, "new", Encoding.UTF8);

        Assert.Equal("new", File.ReadAllText(target));
        // Only the target is left, so the temporary file was moved over it and not left beside it.
        Assert.Equal([target], Directory.GetFiles(temp.Path));
    }

    [Fact]
    public void WriteAllText_FailedMove_RethrowsAndCleansUpTheTemporaryFile()
    {
        using var temp = new TempFolder();
        // A folder at the target path makes the move fail after the temp file was written.
        string target = temp.Folder("occupied");

        Assert.ThrowsAny<IOException>(() => DaldaTiaAtomicFileWriter.WriteAllText(target, "text", Encoding.UTF8));
        // After the failed move, no file at all may remain in the folder.
        Assert.Empty(Directory.GetFiles(temp.Path));
    }
}

public class DaldaTiaFileHasherTests
{
    private const long MB = 1024 * 1024;

    [Fact]
    public void ComputeHash_FileUnder5MB_IsTheFullSha256()
    {
        using var temp = new TempFolder();
        string path = temp.File("small.txt", "hello");

        string expected = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("hello")));

        // The second argument is the file size; at 5 bytes nothing is sampled, so the result
        // equals the full hash.
        Assert.Equal(expected, DaldaTiaFileHasher.ComputeHash(path, 5, sampleLargeFiles: true));
        Assert.Equal(expected, DaldaTiaFileHasher.ComputeFullHash(path));
    }

    /// <summary>
    /// The size picks the tier: 5 MB gives 2 segments, 10 MB gives 3, 20 MB gives 5 and 100 MB
    /// gives 14.
    /// </summary>
    [Theory]
    [InlineData(5, 2)]
    [InlineData(10, 3)]
    [InlineData(20, 5)]
    // From 100 MB on, points every 10 MB are added: 10 … 90 MB gives 9 more.
    [InlineData(100, 14)]
    public void ComputeHash_SampledFile_GainsSegmentsAtEachTier(long sizeMb, int segments)
    {
        using var temp = new TempFolder();
        string path = Path.Combine(temp.Path, "sparse.bin");
        // SetLength makes a sparse file, so the large tiers cost no disk.
        using (var stream = File.Create(path))
            stream.SetLength(sizeMb * MB);

        string hash = DaldaTiaFileHasher.ComputeHash(path, sizeMb * MB, sampleLargeFiles: true);

        // Each sampled segment adds one hash, so the number of separator-split parts is the
        // segment count.
        Assert.Equal(segments, hash.Split(DaldaTiaFileHasher.CHUNK_SEPARATOR).Length);
    }

    [Fact]
    public void ComputeHash_SamplingOff_HashesALargeFileWhole()
    {
        using var temp = new TempFolder();
        string path = Path.Combine(temp.Path, "sparse.bin");
        using (var stream = File.Create(path))
            stream.SetLength(6 * MB);

        // A 6 MB file is past the 5 MB line, yet with sampling off it still gets the whole-file
        // hash.
        Assert.Equal(DaldaTiaFileHasher.ComputeFullHash(path), DaldaTiaFileHasher.ComputeHash(path, 6 * MB, sampleLargeFiles: false));
    }

    [Fact]
    public void HashAtPosition_NearTheEnd_HashesOnlyTheBytesRead()
    {
        using var stream = new MemoryStream(Encoding.ASCII.GetBytes("abcdef"));

        // Reading 4 bytes from position 4 of a 6-byte stream returns only "ef", and only those 2
        // bytes are hashed, never the rest of the buffer.
        string hash = DaldaTiaFileHasher.HashAtPosition(stream, new byte[4], 4);

        Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes("ef"))), hash);
    }
}

public class DaldaTiaMarkdownFormatterTests
{
    /// <summary>
    /// A run of two backticks needs a three-backtick fence, a leading backtick needs padding
    /// spaces, a pipe is escaped for tables, and null gives an empty string.
    /// </summary>
    [Theory]
    [InlineData("name.txt", "`name.txt`")]
    [InlineData("a``b", "```a``b```")]
    [InlineData("`tick", "`` `tick ``")]
    [InlineData("a|b", "`a\\|b`")]
    [InlineData(null, "")]
    public void InlineCode_FencesPadsAndEscapes(string? value, string expected)
    {
        Assert.Equal(expected, DaldaTiaMarkdownFormatter.InlineCode(value));
    }
}

public class DaldaTiaOrderedDictionaryTests
{
    [Fact]
    public void Dictionary_KeepsInsertionOrderAndLooksUpByKey()
    {
        var dictionary = new DaldaTiaOrderedDictionary<string, int> { ["b"] = 1, ["a"] = 2 };
        // Setting an existing key replaces its value and keeps its position.
        dictionary["b"] = 3;

        Assert.Equal(["b", "a"], dictionary.Keys);
        Assert.Equal(3, dictionary["b"]);
        Assert.Throws<KeyNotFoundException>(() => dictionary["missing"]);
        Assert.Throws<ArgumentException>(() => dictionary.Add("a", 0));
    }

    [Fact]
    public void RemoveInsertAndCompaction_KeepOrderAndLookups()
    {
        var dictionary = new DaldaTiaOrderedDictionary<int, string>();
        for (int i = 0; i < 10; i++)
            dictionary.Add(i, "v" + i);

        // Leaves tombstones in front of the insert position, then inserts before the live item 1.
        dictionary.Remove(0);
        dictionary.Remove(2);
        // The index counts live entries only, so 100 lands after key 1; counted by raw slot, it
        // would land before key 1.
        dictionary.Insert(1, 100, "inserted");

        Assert.Equal([1, 100, 3, 4, 5, 6, 7, 8, 9], dictionary.Keys);
        Assert.Equal("v3", dictionary[3]);

        // Six more removals make tombstones outnumber live entries, which compacts the slots.
        foreach (int key in new[] { 1, 4, 5, 6, 7, 8 })
            dictionary.Remove(key);

        Assert.Equal([100, 3, 9], dictionary.Keys);
        Assert.Equal(["inserted", "v3", "v9"], dictionary.Values);
        Assert.Equal("v9", dictionary[9]);
        Assert.Equal(3, dictionary.Count);

        // An index equal to Count appends, and anything past it throws.
        dictionary.Insert(3, 200, "end");
        Assert.Equal(200, dictionary.Keys.Last());
        Assert.Throws<ArgumentOutOfRangeException>(() => dictionary.Insert(5, 300, "past the end"));
    }

    [Fact]
    public void Enumeration_ThrowsWhenChangedEvenIfTheCountIsUnchanged()
    {
        var dictionary = new DaldaTiaOrderedDictionary<string, int> { ["a"] = 1, ["b"] = 2 };

        // Add then Remove leaves the count at 2, so the check must rest on a change counter and
        // not on the count.
        Assert.Throws<InvalidOperationException>(() =>
        {
            foreach (var _ in dictionary)
            {
                dictionary.Add("c", 3);
                dictionary.Remove("c");
            }
        });
    }

    [Fact]
    public void CollectionExpression_RepeatedKeyKeepsFirstPositionAndLastValue()
    {
        // A repeated key goes through the indexer, not Add, so it keeps its first position and
        // takes the last value.
        DaldaTiaOrderedDictionary<string, int> dictionary =
            [new("x", 1), new("y", 2), new("x", 3)];

        Assert.Equal([new("x", 3), new("y", 2)], dictionary.ToList());
    }
}

public class DaldaTiaStringMatchRuleTests
{
    [Fact]
    public void Constructor_ParsesTypeCaseInsensitivelyAndKeepsColonsInThePattern()
    {
        // Only the first colon splits type from pattern, and both parts are trimmed.
        var rule = new DaldaTiaStringMatchRule(" contains : a:b ");

        Assert.Equal(DaldaTiaStringMatchTypeOptions.Contains, rule.MatchType);
        Assert.Equal("a:b", rule.Pattern);
        Assert.True(rule.IsMatch("XA:BX"));
    }

    /// <summary>
    /// These fail for three reasons: no colon, an unknown type name, and a pattern that is blank
    /// after trimming.
    /// </summary>
    [Theory]
    [InlineData("nocolon")]
    [InlineData("Matches:bin")]
    [InlineData("Equals:   ")]
    public void TryParse_InvalidRule_Fails(string input)
    {
        Assert.False(DaldaTiaStringMatchRule.TryParse(input, out var rule));
        Assert.Null(rule);
        Assert.Throws<ArgumentException>(() => new DaldaTiaStringMatchRule(input));
    }

    [Fact]
    public void IsMatch_NumericTypeOutsideTheMembersNeverMatches()
    {
        // A number parses as a type even with no member behind it, and such a rule matches
        // nothing.
        Assert.True(DaldaTiaStringMatchRule.TryParse("99:bin", out var rule));
        Assert.False(rule!.IsMatch("bin"));
    }

    /// <summary>
    /// Matching ignores case, so "BIN" equals "bin".
    /// </summary>
    [Theory]
    [InlineData("Equals", "BIN", "bin", true)]
    [InlineData("EndsWith", "yz", "xYZ", true)]
    [InlineData("StartsWith", "ab", "cab", false)]
    [InlineData("Contains", "mn", "nm", false)]
    public void IsMatch_EachNotTypeIsTheNegationOfItsPositive(string type, string pattern, string value, bool positive)
    {
        Assert.Equal(positive, new DaldaTiaStringMatchRule($"{type}:{pattern}").IsMatch(value));
        Assert.Equal(!positive, new DaldaTiaStringMatchRule($"Not{type}:{pattern}").IsMatch(value));
    }
}

public class DaldaTiaTextListFormatterTests
{
    [Fact]
    public void Format_DropsBlanksAndDeduplicatesIgnoringCase()
    {
        // Deduplication ignores case and keeps the first spelling, so "a" wins over "A" and "B"
        // over "b".
        string text = DaldaTiaTextListFormatter.Format(["a", " ", "B", "b", "A"], deduplicate: true);

        Assert.Equal(string.Join(Environment.NewLine, "a", "B"), text);
        Assert.Equal(string.Empty, DaldaTiaTextListFormatter.Format(null));
    }

    [Fact]
    public void FormatGroups_SkipsEmptyGroupsAndEndsEachGroupWithABlankLine()
    {
        string nl = Environment.NewLine;

        string text = DaldaTiaTextListFormatter.FormatGroups(
        [
            ("First", ["1", "1"]),
            ("Empty", [" "]),
            ("", ["2"])
        ], deduplicate: true);

        // The blank-only group is dropped, the empty title writes no header line, and every kept
        // group ends with a blank line.
        Assert.Equal($"First{nl}1{nl}{nl}2{nl}{nl}", text);
    }
}

public class DaldaTiaThrottledProgressTests
{
    private sealed class Recorder : IProgress<string>
    {
        public List<string> Reports { get; } = [];

        public void Report(string value) => Reports.Add(value);
    }

    [Fact]
    public void Report_ForwardsTheFirstReportAndDropsOthersInTheInterval()
    {
        var recorder = new Recorder();
        var progress = new DaldaTiaThrottledProgress(recorder, intervalMilliseconds: 60_000);

        progress.Report("first");
        progress.Report("dropped");
        // ReportImmediate bypasses the interval, so it is forwarded at once.
        progress.ReportImmediate("milestone");

        Assert.Equal(["first", "milestone"], recorder.Reports);
    }

    [Fact]
    public void Report_ZeroIntervalOrNullInner()
    {
        var recorder = new Recorder();
        // A negative interval acts as zero, so every report is forwarded.
        var progress = new DaldaTiaThrottledProgress(recorder, intervalMilliseconds: -5);

        progress.Report("a");
        Thread.Sleep(5);
        progress.Report("b");
        // With a null inner progress, reports go nowhere and nothing throws.
        new DaldaTiaThrottledProgress(null).ReportImmediate("nowhere");

        Assert.Equal(["a", "b"], recorder.Reports);
    }
}

public class DaldaTiaTruncatedListFormatterTests
{
    [Fact]
    public void Build_ListsTheFirstItemsThenCountsTheRest()
    {
        using var culture = new CultureScope("en-US");
        List<string> items = Enumerable.Range(1, 1025).Select(i => "p" + i).ToList();

        string text = DaldaTiaTruncatedListFormatter.Build(items, 2, "more");

        // With 1025 items and a maximum of 2, the rest is 1023, written with the culture's group
        // separator.
        Assert.Equal(string.Join(Environment.NewLine, "p1", "p2", "... and 1,023 more."), text);
    }

    [Fact]
    public void Build_MaxBelowOneFallsBackTo20AndBlanksAreDropped()
    {
        List<string> items = Enumerable.Range(1, 21).Select(i => "p" + i).Append(" ").ToList();

        // A maximum of 0 falls back to 20, and the blank item is dropped before counting, so 21
        // items leave 1 more.
        string text = DaldaTiaTruncatedListFormatter.Build(items, 0);

        Assert.EndsWith("p20" + Environment.NewLine + "... and 1 more.", text);
        Assert.Equal(string.Empty, DaldaTiaTruncatedListFormatter.Build([" ", ""]));
    }
}
