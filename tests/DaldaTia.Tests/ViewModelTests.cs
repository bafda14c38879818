/*
 * Runs the main-window and results view models the way the windows do. MainWindow points the
 * preferences at a temporary folder, loads the settings and picks the typed folder list. Start
 * stores the options, checks them and takes the search folders. A results view model then runs its
 * job inside SingleThreadContext.Run, so every posted progress report has been applied before the
 * asserts read StatusText or Results. Preferences.Current is one per process, so the class joins
 * the Preferences collection. Each test makes its own TempFolder, which its using statement
 * deletes.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using DaldaTia.Utilities.WinUtils;
using DaldaTia.Utilities.WinUtils.ApplicationData;
using DaldaTia.Utilities.WinUtils.ViewModels;

namespace DaldaTia.Tests;

/// <summary>
/// The jobs as the windows run them: the main window's view model saves and checks the options and
/// hands on the folders, and a results view model runs on a snapshot of the preferences.
/// </summary>
[Collection("Preferences")]
public class ViewModelTests
{
    /// <summary>
    /// Fakes shared by the view models of one test. xUnit builds a new instance of the class for
    /// each test, so recorded messages, clipboard text and a failing path never carry over between
    /// tests.
    /// </summary>
    private readonly TestDialogService _dialog = new();
    private readonly TestClipboardService _clipboard = new();
    private readonly TestFileOperationService _files = new();

    /// <summary>The main window after Loaded, with the typed folder list chosen.</summary>
    private MainWindowViewModel MainWindow(TempFolder temp, string folderListText)
    {
        // Building the Preferences makes it Preferences.Current, as the options test checks, so it
        // has to come before the view model loads its settings from the temporary location.
        TestPreferences.Create(temp);
        var main = new MainWindowViewModel("WinUtils", "Smart Help", _dialog);
        main.LoadSettings();
        // Picks the typed list over the folder tree. The list text that follows is what
        // GetSearchFolders later reads.
        main.UseFolderList = true;
        main.FolderListText = folderListText;
        return main;
    }

    /// <summary>What a button of the main window does before it opens a results window.</summary>
    private static ConcurrentDictionary<string, string> Start(MainWindowViewModel main, bool touch = false)
    {
        // The results view model works on a snapshot of the stored preferences, so options changed
        // on the view model must be saved before validation and before the results window is
        // built.
        main.SaveSettings();
        // A failed validation fails the test here. touch adds the checks that only the touch job
        // needs.
        Assert.True(main.ValidateSearchOptions(touch));
        return main.GetSearchFolders();
    }

    /// <summary>
    /// Two groups, one split across x and y and one wholly in x, and a file of the first group's
    /// size with no twin.
    /// </summary>
    private FindDuplicateFilesViewModel SearchDuplicates(TempFolder temp)
    {
        // "same" is 4 bytes and "other content" is 13, giving a three-file group across x and y
        // and a two-file group in x. single.txt is also 4 bytes but differs in content, so only a
        // content comparison leaves it out.
        temp.File("data/x/alpha.txt", "same");
        temp.File("data/x/gamma.txt", "same");
        temp.File("data/y/omega.txt", "same");
        temp.File("data/x/beta.txt", "other content");
        temp.File("data/x/zeta.txt", "other content");
        temp.File("data/y/single.txt", "diff");
        MainWindowViewModel main = MainWindow(temp, temp.Folder("data"));

        var results = new FindDuplicateFilesViewModel(main.WindowTitle, Start(main), _dialog, _clipboard, _files);
        // The method group serves as the Func<Task> that Run awaits on its own thread.
        SingleThreadContext.Run(results.RunSearchAsync);
        return results;
    }

    /// <summary>
    /// Names are compared rather than items, so asserts stay readable and ignore the item
    /// instances.
    /// </summary>
    private static List<string> Names(IEnumerable<FileItem> items) => items.Select(item => item.FileName).ToList();

    #region Jobs

    [Fact]
    public void FindFiles_ListsWhatTheOptionsLetThroughAndCopiesTheirPaths()
    {
        using var temp = new TempFolder();
        // "hello" is 5 bytes, which is the Size asserted below. notes.LOG has an upper-case
        // extension, and skip.tmp is the file the exclusion must drop.
        string report = temp.File("data/report.txt", "hello");
        string notes = temp.File("data/old/notes.LOG");
        temp.File("data/skip.tmp");
        MainWindowViewModel main = MainWindow(temp, temp.Folder("data"));
        main.ExcludeFilesWithExtensions = true;
        main.ExcludeFilesWithExtensionsText = ".tmp";

        var results = new FindFilesFoldersViewModel(main.WindowTitle, Start(main), _dialog, _clipboard, _files);
        SingleThreadContext.Run(results.RunSearchAsync);

        Assert.Equal(("Find Files (WinUtils)", "File Name"), (results.WindowTitle, results.NameColumnHeader));
        // Results arrive in no fixed order, so both sides are sorted before comparing.
        Assert.Equal([notes, report], results.Results.Select(item => item.FullPath).Order());
        Assert.Equal("Found 2 file(s).", results.StatusText);
        FileItem item = results.Results.Single(file => file.FullPath == report);
        Assert.Equal((Path.GetDirectoryName(report)!, 5L, File.GetLastWriteTime(report)), (item.DirectoryPath, item.Size, item.ModifiedDateTime));
        // No registry here: the type falls back to the lowercased extension.
        Assert.Equal("log", results.Results.Single(file => file.FullPath == notes).FileType);

        // Passing a one-item list checks that exactly that path, with no separator, reaches the
        // clipboard.
        results.CopyFullPathsCommand.Execute(results.Results.Where(item => item.FullPath == report).ToList());
        Assert.Equal(report, _clipboard.Text);
    }

    [Fact]
    public void FindFolders_ListsTheFoldersUnderTheTypedFolder()
    {
        using var temp = new TempFolder();
        temp.File("data/docs/old/notes.log");
        MainWindowViewModel main = MainWindow(temp, temp.Folder("data"));
        main.OnlyFindFolders = true;

        var results = new FindFilesFoldersViewModel(main.WindowTitle, Start(main), _dialog, _clipboard, _files);
        SingleThreadContext.Run(results.RunSearchAsync);

        Assert.Equal(("Find Folders (WinUtils)", "Folder Name"), (results.WindowTitle, results.NameColumnHeader));
        // The typed folder itself counts as a result, so data, docs and old make three.
        Assert.Equal(["data", "docs", "old"], Names(results.Results).Order());
        // Folders carry a size of -1 in place of a byte count.
        Assert.All(results.Results, item => Assert.Equal(-1, item.Size));
        Assert.Equal("Found 3 folder(s).", results.StatusText);
    }

    [Fact]
    public void FindDuplicates_GroupsThenDeletesAndRegroups()
    {
        using var temp = new TempFolder();
        FindDuplicateFilesViewModel results = SearchDuplicates(temp);

        // Group sizes are sorted in descending order so the assert does not depend on the order of
        // the groups.
        Assert.Equal([3, 2], results.DuplicateGroups.Select(group => group.Count()).Order().Reverse());
        Assert.Equal(5, results.Results.Count);
        // Duplicates are 5 files minus the one copy kept per group: 5 − 2 = 3.
        Assert.Equal("3 duplicate(s) among 5 total file(s) in 2 group(s).", results.StatusText);

        // One file of each group stays out of the selection.
        List<FileItem> selected = results.GetAllDuplicateFiles();
        Assert.Equal(3, selected.Count);
        Assert.All(results.DuplicateGroups, group => Assert.Single(group.Except(selected)));

        // Size 4 picks one of the two selected copies in the three-file group. single.txt is also
        // 4 bytes, but it was never a result.
        FileItem failing = selected.First(item => item.Size == 4);
        _files.FailingPath = failing.FullPath;
        // Of the three deletions, one from each group succeeds and the 4-byte one throws. The
        // three-file group keeps two copies and stays a group, while the two-file group is left
        // with one file and drops out.
        SingleThreadContext.Run(() => results.DeleteSelectedFilesAsync(selected));

        // The group wholly in x lost one copy, so its survivor is no duplicate any more.
        Assert.Equal(Names(results.DuplicateGroups.Single()).Order(), Names(results.Results).Order());
        Assert.Equal(2, results.Results.Count);
        Assert.Contains(failing, results.Results);
        // The two deleted files are really gone from disk, because the fake file service deletes
        // for real.
        Assert.Equal(2, selected.Count(item => !File.Exists(item.FullPath)));
        Assert.Equal("Deleted 2 file(s), 1 failed. 1 duplicate(s) among 2 total file(s) in 1 group(s).", results.StatusText);
        // The one failure produces a single dialog that names its path.
        Assert.Contains(failing.FullPath, Assert.Single(_dialog.Shown));
    }

    [Fact]
    public void WindowsTouch_SetsTheChosenDateAndTimeOnEachFile()
    {
        using var temp = new TempFolder();
        string first = temp.File("data/a/one.txt");
        string second = temp.File("data/two.txt");
        MainWindowViewModel main = MainWindow(temp, temp.Folder("data"));
        main.TouchDate = new DateTime(2001, 2, 3);
        main.TouchTime = new TimeSpan(4, 5, 6);
        // The chosen date and time are combined into one value, which both the last write and the
        // last access time of every file must carry.
        var when = new DateTime(2001, 2, 3, 4, 5, 6);

        var results = new WindowsTouchViewModel(main.WindowTitle, Start(main, touch: true), _dialog, _clipboard, _files);
        SingleThreadContext.Run(results.RunTouchAsync);

        Assert.All(new[] { first, second }, path => Assert.Equal((when, when), (File.GetLastWriteTime(path), File.GetLastAccessTime(path))));
        Assert.Equal([first, second], results.Results.Select(item => item.FullPath).Order());
        // The status text formats with the current culture's "G" pattern, and so does the expected
        // string, so the assert holds in any culture.
        Assert.Equal($"Touched 2 file(s) with {when:G}.", results.StatusText);
    }

    [Fact]
    public void Options_SavedAreLoadedByANewPreferences()
    {
        using var temp = new TempFolder();
        // The duplicate /media line checks that the saved list is de-duplicated. It reloads as
        // "/data\n/media".
        MainWindowViewModel main = MainWindow(temp, "/media\n/data\n/media");
        main.IgnoreEmptyFiles = false;
        main.IgnoreFilesLargerThan = true;
        main.IgnoreFilesLargerThanSize = "5";
        main.IgnoreFilesLargerThanUnit = "MB";
        main.RegularExpressionSearch = true;
        main.SearchFilter = @"\.txt$";
        main.ExcludeFoldersWithPatterns = true;
        main.ExcludeFoldersWithPatternsText = "Equals:bin";
        main.OnlyFindFolders = true;
        main.IntelligentHashMatching = false;
        main.TouchFilesAndFolders = true;
        main.TouchDateCreated = false;
        main.TouchDate = new DateTime(2020, 2, 29);
        main.TouchTime = new TimeSpan(13, 14, 15);
        main.SaveSettings();

        // A second Preferences in the same folder replaces Preferences.Current and reads back the
        // file that SaveSettings wrote.
        Preferences reloaded = TestPreferences.Create(temp);
        var next = new MainWindowViewModel("WinUtils", "Smart Help", _dialog);
        next.LoadSettings();

        Assert.Same(reloaded, Preferences.Current);
        Assert.Equal((false, true), (next.UseFolderTree, next.UseFolderList));
        Assert.Equal("/data\n/media", next.FolderListText);
        Assert.False(next.IgnoreEmptyFiles);
        Assert.Equal((true, "5", "MB"), (next.IgnoreFilesLargerThan, next.IgnoreFilesLargerThanSize, next.IgnoreFilesLargerThanUnit));
        // Normal and regular-expression search exclude each other, so turning on the regex option
        // reloads NormalSearch as false.
        Assert.Equal((false, true, @"\.txt$"), (next.NormalSearch, next.RegularExpressionSearch, next.SearchFilter));
        Assert.Equal((true, "Equals:bin"), (next.ExcludeFoldersWithPatterns, next.ExcludeFoldersWithPatternsText));
        Assert.Equal((true, false), (next.OnlyFindFolders, next.IntelligentHashMatching));
        // Likewise, choosing to touch folders as well reloads OnlyTouchFiles as false.
        Assert.Equal((false, true, false), (next.OnlyTouchFiles, next.TouchFilesAndFolders, next.TouchDateCreated));
        Assert.Equal((new DateTime(2020, 2, 29), new TimeSpan(13, 14, 15)), (next.TouchDate, next.TouchTime));
    }

    [Fact]
    public void Resets_GoAheadOnlyWhenConfirmed()
    {
        using var temp = new TempFolder();
        MainWindowViewModel main = MainWindow(temp, "/data");
        main.IgnoreEmptyFiles = false;
        main.TouchFilesAndFolders = true;
        main.SaveSettings();

        // With the confirmation refused, neither reset may change the options or the folder list.
        _dialog.ConfirmAnswer = false;
        main.ResetOptionsCommand.Execute(null);
        main.ResetFolderTreeOrListCommand.Execute(null);
        Assert.Equal((false, true, "/data"), (main.IgnoreEmptyFiles, main.TouchFilesAndFolders, main.FolderListText));

        _dialog.ConfirmAnswer = true;
        main.ResetFolderTreeOrListCommand.Execute(null);
        Assert.Equal("", main.FolderListText);
        // The options reset brings back the defaults asserted below, including the folder tree as
        // the folder source.
        main.ResetOptionsCommand.Execute(null);
        Assert.Equal((true, true, false), (main.IgnoreEmptyFiles, main.OnlyTouchFiles, main.TouchFilesAndFolders));
        Assert.True(main.UseFolderTree);

        // The reset reached the file.
        TestPreferences.Create(temp).LoadSettings();
        // The static GlobalSearchSettings reflects the freshly loaded Preferences, which shows the
        // reset was stored and not only shown.
        Assert.True(Preferences.GlobalSearchSettings.IgnoreEmptyFiles);
    }

    #endregion

    #region Rules

    [Fact]
    public void ValidateSearchOptions_ShowsEachProblemAndStopsTheRun()
    {
        using var temp = new TempFolder();
        string data = temp.Folder("data");

        // Every case builds a fresh main window so changes never add up. It also checks that a
        // failed validation shows exactly one message and a passed one shows none, and returns
        // that message or null.
        string? Problem(Action<MainWindowViewModel> change, bool touch = false)
        {
            MainWindowViewModel main = MainWindow(temp, data);
            change(main);
            _dialog.Shown.Clear();
            bool valid = main.ValidateSearchOptions(touch);
            Assert.Equal(valid, _dialog.Shown.Count == 0);
            return _dialog.Shown.SingleOrDefault();
        }

        // A missing touch date is only a problem for the touch job, so the search job passes.
        Assert.Null(Problem(main => main.TouchDate = null));
        // Lines holding only white space do not count as folders.
        Assert.Equal("Please select/enter at least one folder.", Problem(main => main.FolderListText = " \n "));
        // The tree with nothing loaded has no folder selected.
        Assert.Equal("Please select/enter at least one folder.", Problem(main => main.UseFolderTree = true));
        string missing = Path.Combine(temp.Path, "missing");
        // With one existing and one missing folder, the message names the missing one.
        Assert.Equal("This folder does not exist: " + missing, Problem(main => main.FolderListText = data + "\n" + missing));
        Assert.Equal("Search Filter is not a valid regular expression: (", Problem(main =>
        {
            main.RegularExpressionSearch = true;
            main.SearchFilter = "(";
        }));
        // In normal search, a filter with a folder separator is rejected.
        Assert.Equal("Search Filter must be a file name pattern without a folder path: sub/*.txt", Problem(main => main.SearchFilter = "sub/*.txt"));

        string patterns = Problem(main =>
        {
            main.IncludeFoldersWithPatterns = true;
            // The first line is well formed. The bare "bin" without a MatchType prefix is the one
            // reported.
            main.IncludeFoldersWithPatternsText = "Equals:src\nbin";
        })!;
        Assert.StartsWith("Include Folder(s) With Pattern(s) has an invalid pattern: bin" + Environment.NewLine + Environment.NewLine + "Folder pattern(s) must be written as MatchType:Pattern", patterns);
        Assert.Contains("Equals:FolderName", patterns);

        // Date Last Written alone touches nothing when only files are touched.
        Assert.StartsWith("Only Touch File(s) needs at least one of", Problem(main =>
        {
            main.TouchDateAccessed = main.TouchDateModified = main.TouchDateCreated = false;
        }, touch: true));
        // When folders are touched too, Date Last Written alone is enough.
        Assert.Null(Problem(main =>
        {
            main.TouchFilesAndFolders = true;
            main.TouchDateAccessed = main.TouchDateModified = main.TouchDateCreated = false;
        }, touch: true));

        // Two problems at once become one message: a heading, a blank line, then one line per
        // problem in the order shown.
        string[] lines = Problem(main =>
        {
            main.TouchDate = null;
            main.TouchFilesAndFolders = true;
            main.TouchDateAccessed = main.TouchDateModified = main.TouchDateCreated = main.TouchDateLastWritten = false;
        }, touch: true)!.Split(Environment.NewLine);
        Assert.Equal(["The operation cannot start until the following option(s) are corrected:", "",
            "Please choose the date to touch the file(s)/folder(s) with.", "Please select at least one date to touch."], lines);
    }

    [Fact]
    public void SaveSettings_FallsBackOnSizesThatDoNotParseAndOnABlankFilter()
    {
        using var temp = new TempFolder();
        MainWindowViewModel main = MainWindow(temp, "/data");
        main.IgnoreFilesSmallerThanSize = "5";
        main.IgnoreFilesLargerThanSize = "7";
        main.SaveSettings();
        Assert.Equal((5, 7), (Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanSize, Preferences.GlobalSearchSettings.IgnoreFilesLargerThanSize));

        // A size that does not parse and an empty size each fall back to their own value, 1 and
        // 1023 as asserted below.
        main.IgnoreFilesSmallerThanSize = "abc";
        main.IgnoreFilesLargerThanSize = "";
        main.RegularExpressionSearch = true;
        // A blank regular expression is saved as a normal search for "*".
        main.SearchFilter = "  ";
        main.SaveSettings();

        Assert.Equal((1, 1023), (Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanSize, Preferences.GlobalSearchSettings.IgnoreFilesLargerThanSize));
        // The options on screen change with the stored ones.
        Assert.Equal((true, false, "*"), (main.NormalSearch, main.RegularExpressionSearch, main.SearchFilter));
        Assert.Equal((true, "*"), (Preferences.GlobalSearchSettings.NormalSearch, Preferences.GlobalSearchSettings.SearchFilter));
    }

    [Fact]
    public void GetSortedResults_KeepsEachGroupTogether()
    {
        using var temp = new TempFolder();
        FindDuplicateFilesViewModel results = SearchDuplicates(temp);

        // Sorted flat, beta and zeta would stand between the others.
        Assert.Equal(["alpha.txt", "gamma.txt", "omega.txt", "beta.txt", "zeta.txt"],
            Names(results.GetSortedResults(nameof(FileItem.FileName), ListSortDirection.Ascending)));
        // In descending order the groups are ordered by their largest name, and each group is
        // sorted the same way inside.
        Assert.Equal(["zeta.txt", "beta.txt", "omega.txt", "gamma.txt", "alpha.txt"],
            Names(results.GetSortedResults(nameof(FileItem.FileName), ListSortDirection.Descending)));
        // Without a direction, the results keep the order of DuplicateGroups.
        Assert.Equal(Names(results.DuplicateGroups.SelectMany(group => group)), Names(results.GetSortedResults(nameof(FileItem.FileName), null)));
    }

    [Fact]
    public void GetFilesWithFolderPath_LeavesOneCopyOfAGroupWhollyInTheFolder()
    {
        using var temp = new TempFolder();
        FindDuplicateFilesViewModel results = SearchDuplicates(temp);

        // Within x, alpha and gamma can both go because omega in y keeps the group alive. The
        // group wholly in x must keep one of beta and zeta, which gives three.
        List<string> selected = Names(results.GetFilesWithFolderPath(Path.Combine(temp.Path, "data", "x")));

        Assert.Equal(3, selected.Count);
        Assert.Contains("alpha.txt", selected);
        Assert.Contains("gamma.txt", selected);
        Assert.Single(selected, name => name is "beta.txt" or "zeta.txt");
    }

    #endregion
}
