/*
 * Runs the file search engine against real folder trees in a TempFolder, set up the way the
 * results view models set it up. Engine loads preferences from the temp folder, applies the test's
 * change to Preferences.Current, then passes sections from a deep clone along with the folder list
 * from AppState. FoundNamesAsync runs a file search and sorts the names, so the assertions do not
 * depend on the order of enumeration. All tests in the Preferences collection share
 * Preferences.Current, so xUnit does not run them in parallel with each other.
 */
using DaldaTia.Utilities.WinUtils;
using DaldaTia.Utilities.WinUtils.ApplicationData;

namespace DaldaTia.Tests;

/// <summary>
/// The rules of the search, duplicate and touch engine, run as the results view models run it:
/// options from a snapshot of the preferences, folders from AppState.
/// </summary>
[Collection("Preferences")]
public class FileSearchEngineTests
{
    /// <summary>
    /// The order matters: the change must land on the loaded settings before DeepClone, or the
    /// engine would never see it. When no folders are given, the whole temp folder is searched.
    /// </summary>
    private static FileSearchEngine Engine(TempFolder temp, Action<Settings>? change = null, params string[] folders)
    {
        TestPreferences.Create(temp).LoadSettings();
        change?.Invoke(Preferences.Current.MySettings);
        Settings snapshot = Preferences.Current.DeepClone();

        return new FileSearchEngine(
            snapshot.GlobalSearchSettings,
            AppState.Instance.GetFirstLevelFolderList(folders.Length > 0 ? folders : [temp.Path]),
            snapshot.FileFolderSearchSettings);
    }

    private static async Task<List<string>> FoundNamesAsync(TempFolder temp, Action<Settings> change)
    {
        List<FileItem> found = await Engine(temp, change).FindFilesAsync(CancellationToken.None);
        return found.Select(item => item.FileName).Order().ToList();
    }

    /// <summary>
    /// SetLength fills the file with zero bytes, so files made this way have equal content unless
    /// one byte is marked with 1.
    /// </summary>
    private static void SparseFile(string path, long size, long? markedByte = null)
    {
        using var stream = File.Create(path);
        stream.SetLength(size);
        if (markedByte is long position)
        {
            stream.Position = position;
            stream.WriteByte(1);
        }
    }

    #region Jobs

    [Fact]
    public void FolderScope_TreeAndTypedList()
    {
        using var temp = new TempFolder();
        string a = temp.Folder("a/inner");
        string b = temp.Folder("b");
        var root = new FolderItem("This PC", "This PC") { IsRootNode = true };
        var aItem = new FolderItem(Path.GetDirectoryName(a)!, "a", root);
        root.SubFolders.Add(aItem);
        root.SubFolders.Add(new FolderItem(b, "b", root));

        // The root is selected from the start and stands for its children.
        Assert.Equal([Path.GetDirectoryName(a)!, b], AppState.Instance.GetFirstLevelFolderList(root).Keys.Order());

        // Clearing first removes the null placeholder before the real subfolders are loaded.
        aItem.SubFolders.Clear();
        aItem.LoadSubFolders();
        aItem.SubFolders[0].IsSelected = true;
        // Once a deeper node is selected, only that folder is returned instead of the root's
        // children.
        Assert.Equal([a], AppState.Instance.GetFirstLevelFolderList(root).Keys);

        string[] typed = [a, Path.Combine(temp.Path, "missing"), temp.Path];
        // The typed list drops the missing folder and folds a into temp.Path, which contains it.
        Assert.Equal([temp.Path], AppState.Instance.GetFirstLevelFolderList(typed).Keys);
    }

    #endregion

    #region Rules

    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 0)]
    public async Task FindDuplicates_IntelligentHashMatchingComparesOnlyTheSampledWindows(bool intelligent, int groups)
    {
        using var temp = new TempFolder();
        const long size = 6L * 1024 * 1024;
        SparseFile(Path.Combine(temp.Path, "first.bin"), size);
        // A byte between the first and the last 1 MB window.
        SparseFile(Path.Combine(temp.Path, "second.bin"), size, markedByte: size / 2);

        var found = await Engine(temp).FindDuplicateFilesAsync(intelligent, CancellationToken.None);

        // The two 6 MB files differ only at the 3 MB mark. Intelligent matching reads only the
        // sampled windows, which miss that byte, so it finds one group; a full hash sees the
        // difference and finds none.
        Assert.Equal(groups, found.Count);
    }

    [Fact]
    public async Task Touch_FilesAndFolders_TouchesEachParentFolderOnce()
    {
        using var temp = new TempFolder();
        temp.File("a/one.txt");
        temp.File("a/two.txt");
        temp.File("b/three.txt");
        var when = new DateTime(2001, 2, 3, 4, 5, 6);
        FileSearchEngine engine = Engine(temp, settings =>
        {
            settings.WindowsTouchSettings.OnlyTouchFiles = false;
            settings.WindowsTouchSettings.TouchDateTime = when;
        });

        // The touch settings are passed separately as their own clone, holding the changed date
        // and the folder switch.
        var results = await engine.TouchFilesAsync(Preferences.Current.DeepClone().WindowsTouchSettings, CancellationToken.None);

        var folders = results.Where(result => result.Type == "Folder").ToList();
        // Folder a holds two files yet appears once. Each touched folder reports temp.Path as its
        // parent directory.
        Assert.Equal(["a", "b"], folders.Select(folder => folder.Name).Order());
        Assert.All(folders, folder => Assert.Equal(temp.Path, folder.DirectoryPath));
        Assert.Equal(when, Directory.GetLastWriteTime(Path.Combine(temp.Path, "a")));
        Assert.Equal(3, results.Count(result => result.Type == "File"));
    }

    [Fact]
    public async Task SubFoldersOff_SearchesTheFirstLevelOnly()
    {
        using var temp = new TempFolder();
        temp.File("top.txt");
        temp.File("sub/below.txt");

        Assert.Equal(["top.txt"], await FoundNamesAsync(temp, settings => settings.GlobalSearchSettings.IncludeFoldersSubFolders = false));
    }

    [Fact]
    public async Task EmptyFilesAndSizeLimits_UseTheirUnits()
    {
        using var temp = new TempFolder();
        temp.File("empty.txt", "");
        temp.File("small.txt", new string('s', 1000));
        temp.File("fits.txt", new string('f', 2048));
        temp.File("large.txt", new string('l', 2049));

        // The limits are 1 KB and 2 kb, where kb counts the same as KB. 1000 bytes is below 1024
        // and 2049 is above 2048, while 2048 passes, so the upper bound is inclusive. The empty
        // file is ignored by default, as the next assertion shows by turning that off.
        Assert.Equal(["fits.txt"], await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.IgnoreFilesSmallerThan = true;
            settings.GlobalSearchSettings.IgnoreFilesSmallerThanSize = 1;
            settings.GlobalSearchSettings.IgnoreFilesSmallerThanUnit = "KB";
            settings.GlobalSearchSettings.IgnoreFilesLargerThan = true;
            settings.GlobalSearchSettings.IgnoreFilesLargerThanSize = 2;
            settings.GlobalSearchSettings.IgnoreFilesLargerThanUnit = "kb";
        }));
        Assert.Contains("empty.txt", await FoundNamesAsync(temp, settings => settings.GlobalSearchSettings.IgnoreEmptyFiles = false));
    }

    [Fact]
    public async Task IncludeAndExcludeExtensions_IgnoreCase()
    {
        using var temp = new TempFolder();
        temp.File("a.TXT");
        temp.File("b.log");
        temp.File("c");

        // The extension match ignores case in both lists. A name with no extension fails an
        // include list but passes an exclude list.
        Assert.Equal(["a.TXT"], await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.IncludeFilesWithExtensions = true;
            settings.GlobalSearchSettings.IncludedFileExtensions = [".txt"];
        }));
        Assert.Equal(["a.TXT", "c"], await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.ExcludeFilesWithExtensions = true;
            settings.GlobalSearchSettings.ExcludedFileExtensions = [".LOG"];
        }));
    }

    [Fact]
    public async Task FolderPatterns_ExcludeHidesTheSubtreeAndIncludeCarriesDownInFileModeOnly()
    {
        using var temp = new TempFolder();
        temp.File("bin/src/hidden.txt");
        temp.File("src/top.txt");
        temp.File("src/deep/below.txt");
        temp.File("other/outside.txt");

        // Excluding BIN hides bin and everything under it, including the src folder inside it.
        Assert.Equal(["below.txt", "outside.txt", "top.txt"], await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.ExcludeFoldersWithPatterns = true;
            settings.GlobalSearchSettings.ExcludedFolderPatterns = ["Equals:BIN"];
        }));

        Action<Settings> includeSrc = settings =>
        {
            settings.GlobalSearchSettings.IncludeFoldersWithPatterns = true;
            settings.GlobalSearchSettings.IncludedFolderPatterns = ["Equals:src", "not a rule"];
        };
        // Without an exclusion, bin/src matches the include rule too.
        Assert.Equal(["below.txt", "hidden.txt", "top.txt"], await FoundNamesAsync(temp, includeSrc));
        // When only folders are wanted, the include rule does not carry down, so the two src
        // folders are returned but src/deep is not.
        Assert.Equal(["src", "src"], await FoundNamesAsync(temp, settings =>
        {
            includeSrc(settings);
            settings.FileFolderSearchSettings.OnlyFindFolders = true;
        }));
        // A list holding only an invalid rule matches no folder, so nothing is found.
        Assert.Empty(await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.IncludeFoldersWithPatterns = true;
            settings.GlobalSearchSettings.IncludedFolderPatterns = ["not a rule"];
        }));
    }

    [Fact]
    public async Task RegularExpressionFilter_MatchesNamesAndAnInvalidOneFindsNothing()
    {
        using var temp = new TempFolder();
        temp.File("a1.txt");
        temp.File("ab.txt");

        Assert.Equal(["a1.txt"], await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.NormalSearch = false;
            settings.GlobalSearchSettings.SearchFilter = @"^a\d\.txt$";
        }));
        // A pattern that does not compile as a regular expression yields an empty result rather
        // than an exception.
        Assert.Empty(await FoundNamesAsync(temp, settings =>
        {
            settings.GlobalSearchSettings.NormalSearch = false;
            settings.GlobalSearchSettings.SearchFilter = "(";
        }));
    }

    [Fact]
    public async Task CancelledToken_EndsInOperationCanceledException()
    {
        using var temp = new TempFolder();
        temp.File("a.txt");

        // A token that is already cancelled ends the duplicate search with
        // OperationCanceledException or a type derived from it.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Engine(temp).FindDuplicateFilesAsync(true, new CancellationToken(true)));
    }

    [Fact]
    public void FolderItem_CheckingANodeClearsItsAncestorsAndDescendants()
    {
        using var temp = new TempFolder();
        temp.Folder("a/inner");
        temp.Folder("Recovery");
        temp.Folder("leaf");
        var root = new FolderItem(temp.Path, "root");

        // A folder with subfolders gets one null placeholder until it is loaded.
        Assert.Equal([null!], root.SubFolders);
        root.SubFolders.Clear();
        root.LoadSubFolders();
        // Recovery is left out as a special folder. leaf has no subfolders, so it gets no
        // placeholder.
        Assert.Equal(["a", "leaf"], root.SubFolders.Select(folder => folder.DisplayName));
        Assert.Empty(root.SubFolders[1].SubFolders);

        FolderItem a = root.SubFolders[0];
        a.SubFolders.Clear();
        a.LoadSubFolders();
        FolderItem inner = a.SubFolders[0];

        inner.IsSelected = true;
        // Selecting a node clears the selection on every ancestor.
        Assert.False(root.IsSelected || a.IsSelected);

        root.IsSelected = true;
        // Selecting a node also clears every descendant below it.
        Assert.False(a.IsSelected || inner.IsSelected);
    }

    #endregion
}
