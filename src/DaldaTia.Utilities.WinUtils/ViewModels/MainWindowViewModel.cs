/*
 * View model for a shell window that holds folder search and file touch options as observable
 * properties bound to the UI. Paired booleans are kept mutually exclusive by the generated change
 * handlers. LoadSettings copies values from Preferences into the properties, and SaveSettings
 * writes them back and persists them. ValidateSearchOptions gathers every problem into one dialog
 * before an operation starts. Search folders come either from the drive tree built by
 * LoadTreeView, held in RootFolderItem, or from lines of free text, depending on UseFolderTree.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DaldaTia.Infrastructure.WPF.Services;
using DaldaTia.Utilities.WinUtils.ApplicationData;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Infrastructure.Classes;
using System.Collections.ObjectModel;
using System.Collections;
using System.IO;
using DaldaTia.Infrastructure.Extensions;
using DaldaTia.Infrastructure.Constants;
using System.Collections.Concurrent;

namespace DaldaTia.Utilities.WinUtils.ViewModels;

public partial class MainWindowViewModel : DaldaTiaShellViewModelBase
{
    /// <summary>
    /// Shared message, used both when the typed folder list has no lines and when the tree yields
    /// no folders.
    /// </summary>
    private const string NO_FOLDER_PROBLEM = "Please select/enter at least one folder.";

    #region FolderSearch

    /// <summary>
    /// Paired with UseFolderList; OnUseFolderTreeChanged and OnUseFolderListChanged clear the
    /// partner when one becomes true.
    /// </summary>
    [ObservableProperty]
    private bool _useFolderTree = true;

    [ObservableProperty]
    private bool _useFolderList;

    [ObservableProperty]
    private string _folderListText = "";

    /// <summary>
    /// Computed; it refreshes in the UI only because OnlyFindFolders declares
    /// NotifyPropertyChangedFor on it.
    /// </summary>
    public string FindFilesButtonText => OnlyFindFolders ? "Find Folders" : "Find Files";


    [ObservableProperty]
    private bool _ignoreEmptyFiles = true;

    [ObservableProperty]
    private bool _includeFoldersSubFolders = true;

    [ObservableProperty]
    private bool _ignoreFilesSmallerThan;

    /// <summary>
    /// Kept as a string because it is bound to a text box; SaveSettings parses it with int.TryParse
    /// and falls back to 1.
    /// </summary>
    [ObservableProperty]
    private string _ignoreFilesSmallerThanSize = "0";

    /// <summary>
    /// Holds one of the names in FileSizeUnits; it is stored as text and not checked here.
    /// </summary>
    [ObservableProperty]
    private string _ignoreFilesSmallerThanUnit = "Byte";

    [ObservableProperty]
    private bool _ignoreFilesLargerThan;

    [ObservableProperty]
    private string _ignoreFilesLargerThanSize = "0";

    [ObservableProperty]
    private string _ignoreFilesLargerThanUnit = "GB";

    [ObservableProperty]
    private bool _normalSearch = true;

    [ObservableProperty]
    private bool _regularExpressionSearch;

    /// <summary>
    /// Default "*"; if it is blank at save time, SaveSettings restores "*" and switches back to
    /// normal search.
    /// </summary>
    [ObservableProperty]
    private string _searchFilter = "*";

    [ObservableProperty]
    private bool _includeFilesWithExtensions;

    [ObservableProperty]
    private string _includeFilesWithExtensionsText = "";

    [ObservableProperty]
    private bool _excludeFilesWithExtensions;

    [ObservableProperty]
    private string _excludeFilesWithExtensionsText = "";

    [ObservableProperty]
    private bool _includeFoldersWithPatterns;

    [ObservableProperty]
    private string _includeFoldersWithPatternsText = "";

    [ObservableProperty]
    private bool _excludeFoldersWithPatterns;

    [ObservableProperty]
    private string _excludeFoldersWithPatternsText = "";
    
    /// <summary>
    /// The generated setter also raises a change for FindFilesButtonText, so the button caption
    /// follows this flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FindFilesButtonText))]
    private bool _onlyFindFolders;

    [ObservableProperty]
    private bool _intelligentHashMatching = true;

    /// <summary>
    /// Not generated, so OnIntelligentHashMatchingChanged raises its change notification by hand.
    /// </summary>
    public string IntelligentHashMatchingLabel => "Intelligent Hash Matching" + (IntelligentHashMatching ? " (Fast, Good Accuracy)" : " (Slow, High Accuracy)");

    [ObservableProperty]
    private bool _onlyTouchFiles = true;

    [ObservableProperty]
    private bool _touchFilesAndFolders;

    [ObservableProperty]
    private bool _touchDateAccessed = true;

    [ObservableProperty]
    private bool _touchDateModified = true;

    [ObservableProperty]
    private bool _touchDateCreated = true;

    [ObservableProperty]
    private bool _touchDateLastWritten = true;

    /// <summary>
    /// Nullable so the date picker can be cleared; TouchProblems reports a null date, and
    /// SaveSettings then leaves the stored touch date as it was.
    /// </summary>
    [ObservableProperty]
    private DateTime? _touchDate = DateTime.Today;

    /// <summary>
    /// Time of day, joined with TouchDate when saving.
    /// </summary>
    [ObservableProperty]
    private TimeSpan _touchTime;

    /// <summary>
    /// Names of the DaldaTiaFileSizeUnitOptions members, built once for all instances and used as
    /// the unit choices.
    /// </summary>
    public static List<string> FileSizeUnits { get; } = Enum.GetNames<DaldaTiaFileSizeUnitOptions>().ToList();
    #endregion

    /// <summary>
    /// Null until LoadTreeView runs; in tree mode GetSearchFolders passes it to AppState as the
    /// source of selected folders.
    /// </summary>
    public FolderItem? RootFolderItem { get; private set; }

    /// <summary>
    /// LoadTreeView replaces the whole collection rather than clearing it, and the generated setter
    /// notifies the bound tree.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<FolderItem> _treeViewItems = new ObservableCollection<FolderItem>();

    public MainWindowViewModel(string windowTitle, 
        string toolTipSmartHelpHeader, 
        IDaldaTiaDialogService dialogService) : base(windowTitle, toolTipSmartHelpHeader, dialogService)
    {
        
    }

    /// <summary>
    /// Only a true value clears the partner. The partner's handler then receives false and does
    /// nothing, so the two handlers never loop. Both flags can still be false at once.
    /// </summary>
    partial void OnUseFolderTreeChanged(bool value)
    {
        if (value)
            UseFolderList = false;
    }

    partial void OnUseFolderListChanged(bool value)
    {
        if (value)
            UseFolderTree = false;
    }

    partial void OnNormalSearchChanged(bool value)
    {
        if (value)
            RegularExpressionSearch = false;
    }

    partial void OnRegularExpressionSearchChanged(bool value)
    {
        if (value)
            NormalSearch = false;
    }

    partial void OnIncludeFilesWithExtensionsChanged(bool value)
    {
        if (value)
            ExcludeFilesWithExtensions = false;
    }

    partial void OnExcludeFilesWithExtensionsChanged(bool value)
    {
        if (value)
            IncludeFilesWithExtensions = false;
    }

    partial void OnIncludeFoldersWithPatternsChanged(bool value)
    {
        if (value)
            ExcludeFoldersWithPatterns = false;
    }

    partial void OnExcludeFoldersWithPatternsChanged(bool value)
    {
        if (value)
            IncludeFoldersWithPatterns = false;
    }

    /// <summary>
    /// Refreshes the computed label each time the flag flips.
    /// </summary>
    partial void OnIntelligentHashMatchingChanged(bool value)
    {
        OnPropertyChanged(nameof(IntelligentHashMatchingLabel));
    }

    partial void OnOnlyTouchFilesChanged(bool value)
    {
        if (value)
            TouchFilesAndFolders = false;
    }

    partial void OnTouchFilesAndFoldersChanged(bool value)
    {
        if (value)
            OnlyTouchFiles = false;
    }

    /// <summary>
    /// Preferences.Current.LoadSettings must run first so that every read below sees freshly loaded
    /// values.
    /// </summary>
    public void LoadSettings()
    {   
        Preferences.Current.LoadSettings();

        #region FolderSearch
        // Both flags are set from one stored value, so exactly one ends up true. When the stored
        // value is false, the second line sets UseFolderList true and its handler clears
        // UseFolderTree again.
        UseFolderTree = Preferences.GlobalSearchSettings.SelectFoldersFromTree;
        UseFolderList = !Preferences.GlobalSearchSettings.SelectFoldersFromTree;
        // Stored lists become one line per entry; SaveSettings turns the text back into a list
        // with ToSortedDistinctLines.
        FolderListText = string.Join("\n", Preferences.GlobalSearchSettings.FolderList);

        IgnoreEmptyFiles = Preferences.GlobalSearchSettings.IgnoreEmptyFiles;
        IncludeFoldersSubFolders = Preferences.GlobalSearchSettings.IncludeFoldersSubFolders;

        IgnoreFilesSmallerThan = Preferences.GlobalSearchSettings.IgnoreFilesSmallerThan;
        IgnoreFilesSmallerThanSize = Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanSize.ToString();
        IgnoreFilesSmallerThanUnit = Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanUnit;

        IgnoreFilesLargerThan = Preferences.GlobalSearchSettings.IgnoreFilesLargerThan;
        IgnoreFilesLargerThanSize = Preferences.GlobalSearchSettings.IgnoreFilesLargerThanSize.ToString();
        IgnoreFilesLargerThanUnit = Preferences.GlobalSearchSettings.IgnoreFilesLargerThanUnit;

        NormalSearch = Preferences.GlobalSearchSettings.NormalSearch;
        RegularExpressionSearch = !Preferences.GlobalSearchSettings.NormalSearch;

        SearchFilter = Preferences.GlobalSearchSettings.SearchFilter;

        // Include and exclude are loaded independently. If both are stored as true, the exclude
        // assignment runs later and its handler clears include, so exclude wins.
        IncludeFilesWithExtensions = Preferences.GlobalSearchSettings.IncludeFilesWithExtensions;
        IncludeFilesWithExtensionsText = string.Join("\n", Preferences.GlobalSearchSettings.IncludedFileExtensions);

        ExcludeFilesWithExtensions = Preferences.GlobalSearchSettings.ExcludeFilesWithExtensions;
        ExcludeFilesWithExtensionsText = string.Join("\n", Preferences.GlobalSearchSettings.ExcludedFileExtensions);

        IncludeFoldersWithPatterns = Preferences.GlobalSearchSettings.IncludeFoldersWithPatterns;
        IncludeFoldersWithPatternsText = string.Join("\n", Preferences.GlobalSearchSettings.IncludedFolderPatterns);
        ExcludeFoldersWithPatterns = Preferences.GlobalSearchSettings.ExcludeFoldersWithPatterns;
        ExcludeFoldersWithPatternsText = string.Join("\n", Preferences.GlobalSearchSettings.ExcludedFolderPatterns);

        OnlyFindFolders = Preferences.FileFolderSearchSettings.OnlyFindFolders;
        IntelligentHashMatching = Preferences.DuplicateFileSearchSettings.IntelligentHashMatching;
        #endregion

        #region TouchFiles

        OnlyTouchFiles = Preferences.WindowsTouchSettings.OnlyTouchFiles;
        TouchFilesAndFolders = !Preferences.WindowsTouchSettings.OnlyTouchFiles;

        TouchDateAccessed = Preferences.WindowsTouchSettings.TouchDateAccessed;
        TouchDateModified = Preferences.WindowsTouchSettings.TouchDateModified;
        TouchDateCreated = Preferences.WindowsTouchSettings.TouchDateCreated;
        TouchDateLastWritten = Preferences.WindowsTouchSettings.TouchDateLastWritten;

        // Splits one stored value into the separate date and time pickers; a stored value at 14:30
        // gives that day at midnight and a TouchTime of 14:30.
        DateTime touchDateTime = Preferences.WindowsTouchSettings.TouchDateTime;
        TouchDate = touchDateTime.Date;
        TouchTime = touchDateTime.TimeOfDay;
        #endregion

    }

    /// <summary>
    /// Writes every property into Preferences, then persists everything with one
    /// Preferences.Current.SaveSettings call at the end.
    /// </summary>
    public void SaveSettings()
    {
        #region FolderSearch
        Preferences.GlobalSearchSettings.SelectFoldersFromTree = UseFolderTree;
        Preferences.GlobalSearchSettings.FolderList = FolderListText.ToSortedDistinctLines();

        Preferences.GlobalSearchSettings.IgnoreEmptyFiles = IgnoreEmptyFiles;
        Preferences.GlobalSearchSettings.IncludeFoldersSubFolders = IncludeFoldersSubFolders;

        Preferences.GlobalSearchSettings.IgnoreFilesSmallerThan = IgnoreFilesSmallerThan;
        // Text that does not parse, such as "abc", stores 1; the bound string itself is left
        // unchanged until the next load.
        Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanSize = int.TryParse(IgnoreFilesSmallerThanSize, out int smallerThanNumeric) ? smallerThanNumeric : 1;
        Preferences.GlobalSearchSettings.IgnoreFilesSmallerThanUnit = IgnoreFilesSmallerThanUnit;

        Preferences.GlobalSearchSettings.IgnoreFilesLargerThan = IgnoreFilesLargerThan;
        // The fallback here is 1023; as with the smaller-than size, the text box keeps its
        // unparsed value.
        Preferences.GlobalSearchSettings.IgnoreFilesLargerThanSize = int.TryParse(IgnoreFilesLargerThanSize, out int largerThanNumeric) ? largerThanNumeric : 1023;
        Preferences.GlobalSearchSettings.IgnoreFilesLargerThanUnit = IgnoreFilesLargerThanUnit;

        // This correction happens before storing, so the UI and Preferences agree. Setting
        // NormalSearch true also clears RegularExpressionSearch through its handler.
        if (string.IsNullOrWhiteSpace(SearchFilter))
        {
            NormalSearch = true;
            SearchFilter = "*";
        }

        Preferences.GlobalSearchSettings.NormalSearch = NormalSearch;
        Preferences.GlobalSearchSettings.SearchFilter = SearchFilter;

        Preferences.GlobalSearchSettings.IncludeFilesWithExtensions = IncludeFilesWithExtensions;
        Preferences.GlobalSearchSettings.IncludedFileExtensions = IncludeFilesWithExtensionsText.ToSortedDistinctLines();

        Preferences.GlobalSearchSettings.ExcludeFilesWithExtensions = ExcludeFilesWithExtensions;
        Preferences.GlobalSearchSettings.ExcludedFileExtensions = ExcludeFilesWithExtensionsText.ToSortedDistinctLines();


        Preferences.GlobalSearchSettings.IncludeFoldersWithPatterns = IncludeFoldersWithPatterns;
        Preferences.GlobalSearchSettings.IncludedFolderPatterns = IncludeFoldersWithPatternsText.ToSortedDistinctLines();

        Preferences.GlobalSearchSettings.ExcludeFoldersWithPatterns = ExcludeFoldersWithPatterns;
        Preferences.GlobalSearchSettings.ExcludedFolderPatterns = ExcludeFoldersWithPatternsText.ToSortedDistinctLines();

        Preferences.FileFolderSearchSettings.OnlyFindFolders = OnlyFindFolders;
        Preferences.DuplicateFileSearchSettings.IntelligentHashMatching = IntelligentHashMatching;
        #endregion

        #region TouchFiles
        // Only this flag is stored; LoadSettings derives TouchFilesAndFolders as its negation.
        Preferences.WindowsTouchSettings.OnlyTouchFiles = OnlyTouchFiles;

        Preferences.WindowsTouchSettings.TouchDateAccessed = TouchDateAccessed;
        Preferences.WindowsTouchSettings.TouchDateModified = TouchDateModified;
        Preferences.WindowsTouchSettings.TouchDateCreated = TouchDateCreated;
        Preferences.WindowsTouchSettings.TouchDateLastWritten = TouchDateLastWritten;

        // Joins the day with the time picker, so a chosen day plus a TouchTime of 09:15 stores
        // that day at 09:15.
        if (TouchDate.HasValue)
            Preferences.WindowsTouchSettings.TouchDateTime = TouchDate.Value.Date.Add(TouchTime);
        #endregion

        Preferences.Current.SaveSettings();
    }

    /// <summary>
    /// Collects every problem before showing anything. It returns true only when the list is empty;
    /// on false, the user has already seen one dialog listing the problems. Touch checks run only
    /// when validateTouchOptions is set.
    /// </summary>
    public bool ValidateSearchOptions(bool validateTouchOptions = false)
    {
        List<string> problems = new List<string>();

        // In list mode, each distinct line must name an existing directory. In tree mode, the only
        // check is that GetSearchFolders returns at least one entry.
        if (UseFolderList)
        {
            List<string> folderList = FolderListText.ToSortedDistinctLines();

            if (folderList.Count == 0)
            {
                problems.Add(NO_FOLDER_PROBLEM);
            }
            else
            {
                problems.AddRange(folderList
                    .Where(folder => !Directory.Exists(folder))
                    .Select(folder => "This folder does not exist: " + folder));
            }
        }
        else if (GetSearchFolders().IsEmpty)
        {
            problems.Add(NO_FOLDER_PROBLEM);
        }

        // The regex check runs only in regex mode, and the path check only in normal mode, because
        // each mode reads the filter differently.
        if (RegularExpressionSearch && !RegexPattern.IsValid(SearchFilter))
        {
            problems.Add("Search Filter is not a valid regular expression: " + SearchFilter);
        }

        if (NormalSearch && FilterCarriesAPath(SearchFilter))
        {
            problems.Add("Search Filter must be a file name pattern without a folder path: " + SearchFilter);
        }

        if (validateTouchOptions)
        {
            problems.AddRange(TouchProblems());
        }

        // Rule problems are kept apart so the MatchType:Pattern hint below is added only when a
        // folder pattern failed to parse.
        List<string> ruleProblems = new List<string>();

        if (IncludeFoldersWithPatterns)
        {
            ruleProblems.AddRange(InvalidRulesIn(IncludeFoldersWithPatternsText, "Include Folder(s) With Pattern(s)"));
        }

        if (ExcludeFoldersWithPatterns)
        {
            ruleProblems.AddRange(InvalidRulesIn(ExcludeFoldersWithPatternsText, "Exclude Folder(s) With Pattern(s)"));
        }

        problems.AddRange(ruleProblems);

        if (problems.Count == 0)
        {
            return true;
        }

        // A single problem is shown on its own; two or more appear under a heading, one per line.
        string information = problems.Count == 1
            ? problems[0]
            : "The operation cannot start until the following option(s) are corrected:" + DaldaTiaConstants.DOUBLE_LINE + string.Join(Environment.NewLine, problems);

        if (ruleProblems.Count > 0)
        {
            // The valid match types are listed from DaldaTiaStringMatchTypeOptions, so the hint
            // follows any change to that enum.
            information += DaldaTiaConstants.DOUBLE_LINE
                + "Folder pattern(s) must be written as MatchType:Pattern "
                + Environment.NewLine
                + "\t- one of "
                + string.Join(", ", Enum.GetNames<DaldaTiaStringMatchTypeOptions>()) + " "
                + Environment.NewLine
                + "\t- for example Equals:FolderName.";
        }

        DialogService.ShowInfo(information, WindowTitle, 1.5, 1.5, "Got It!");

        return false;
    }

    /// <summary>
    /// The folder source follows UseFolderTree. Validation relies on the dictionary's IsEmpty to
    /// detect that no folders were chosen.
    /// </summary>
    public ConcurrentDictionary<string, string> GetSearchFolders()
    {
        if (UseFolderTree)
        {
            return AppState.Instance.GetFirstLevelFolderList(RootFolderItem);
        }

        return AppState.Instance.GetFirstLevelFolderList(FolderListText.ToSortedDistinctLines());
    }


    /// <summary>
    /// The generated command is ResetFolderTreeOrListCommand. In tree mode it rebuilds the tree
    /// through LoadTreeView, which drops all selections; in list mode it empties the text. Nothing
    /// changes unless the user confirms.
    /// </summary>
    [RelayCommand]
    private void ResetFolderTreeOrList()
    {
        if (UseFolderTree)
        {
            if (DialogService.Confirm("Resetting the Folder Tree will clear all selected folders/sub-folders."
                + DaldaTiaConstants.DOUBLE_LINE
                + "Are you sure you want to Reset Folder Tree?",
                WindowTitle,
                "Reset",
                "Don't Reset"))
            {
                LoadTreeView();
            }

            return;
        }

        if (DialogService.Confirm("Resetting the Folder List will clear all folders you have entered."
            + DaldaTiaConstants.DOUBLE_LINE
            + "Are you sure you want to Reset Folder List?",
            WindowTitle,
            "Reset",
            "Don't Reset"))
        {
            FolderListText = string.Empty;
        }
    }

    /// <summary>
    /// The stored preferences are reset first, and LoadSettings then pushes the resulting values
    /// into the bound properties.
    /// </summary>
    [RelayCommand]
    private void ResetOptions()
    {
        if (DialogService.Confirm("Are you sure you want to reset all options to their original defaults?",
             WindowTitle,
             "Reset",
             "Don't Reset"))
        {
            Preferences.Current.ResetSettings();
            LoadSettings();
        }
    }

    private static bool FilterCarriesAPath(string filter)
    {
        return !string.IsNullOrEmpty(filter)
            && (Path.IsPathRooted(filter)
                || filter.Contains(Path.DirectorySeparatorChar)
                || filter.Contains(Path.AltDirectorySeparatorChar));
    }

    /// <summary>
    /// Lazy iterator, so the date problem and a date-selection problem can both be yielded. In
    /// files-only mode Date Last Written does not count, so checking only that box still fails; in
    /// files-and-folders mode any of the four boxes is enough.
    /// </summary>
    private IEnumerable<string> TouchProblems()
    {
        if (!TouchDate.HasValue)
        {
            yield return "Please choose the date to touch the file(s)/folder(s) with.";
        }

        if (OnlyTouchFiles
            && !TouchDateAccessed
            && !TouchDateModified
            && !TouchDateCreated)
        {
            yield return "Only Touch File(s) needs at least one of Date Accessed, Date Modified or Date Created."
                + Environment.NewLine
                + "\t- Date Last Written applies only to folder(s).";
        }
        else if (!TouchDateAccessed
            && !TouchDateModified
            && !TouchDateCreated
            && !TouchDateLastWritten)
        {
            yield return "Please select at least one date to touch.";
        }
    }

    /// <summary>
    /// Every distinct line must parse through DaldaTiaStringMatchRule.TryParse; each line that
    /// fails becomes one message tagged with the option's label.
    /// </summary>
    private static IEnumerable<string> InvalidRulesIn(string text, string label)
    {
        return text.ToSortedDistinctLines()
            .Where(line => !DaldaTiaStringMatchRule.TryParse(line, out _))
            .Select(line => label + " has an invalid pattern: " + line);
    }


    /// <summary>
    /// Builds a new tree with a "This PC" root and one child node per drive. Children below the
    /// drives are not created here.
    /// </summary>
    public void LoadTreeView()
    {
        FolderItem rootFolderItem = new FolderItem("This PC", "This PC")
        {
            IsRootNode = true
        };

        // IsReady skips drives that cannot be read, such as an empty removable drive.
        foreach (var drive in DriveInfo.GetDrives().Where(d => d.IsReady))
        {
            // Reading drive properties such as VolumeLabel can throw; any drive that fails is left
            // out instead of stopping the whole tree.
            try
            {
                // The display text is the volume label plus the drive name without its separator,
                // so a drive "C:\" labelled "System" shows as "System (C:)".
                FolderItem driveFolderItem = new FolderItem(drive.Name, drive.VolumeLabel + " (" + drive.Name.Replace(Path.DirectorySeparatorChar.ToString(), string.Empty) + ")", rootFolderItem)
                {
                    IsDriveNode = true,
                    DriveType = drive.DriveType
                };

                rootFolderItem.SubFolders.Add(driveFolderItem);
            }
            catch { }
        }

        // RootFolderItem is set before the bound collection is swapped, so GetSearchFolders
        // already uses the new root when the tree view refreshes.
        RootFolderItem = rootFolderItem;
        TreeViewItems = new ObservableCollection<FolderItem>() { rootFolderItem };
    }
}
