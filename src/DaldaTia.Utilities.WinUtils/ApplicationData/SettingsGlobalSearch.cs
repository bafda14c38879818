/*
 * Holds the global search scope and filters: folder source, size limits, name filter, and
 * extension and folder-pattern lists, each list paired with an enabling flag.
 * InitializeDefaultSettings does nothing. ValidateSettings repairs values in place: it clamps
 * sizes, replaces unknown units, resolves conflicting or empty choices and swaps null lists for
 * empty ones, so later readers can use every member without further checks.
 */
using DaldaTia.Infrastructure.Extensions;
using DaldaTia.Infrastructure.Settings;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

public sealed class SettingsGlobalSearch : DaldaTiaSettingsBase<SettingsGlobalSearch>, IDaldaTiaSettings
{
    public bool SelectFoldersFromTree { get; set; } = true;
    public List<string> FolderList { get; set; } = [];
    public bool IgnoreEmptyFiles { get; set; } = true;
    public bool IncludeFoldersSubFolders { get; set; } = true;
    public bool IgnoreFilesSmallerThan { get; set; }

    /// <summary>
    /// The attribute names IgnoreFilesSmallerThan as the flag that this size and its unit are
    /// paired with.
    /// </summary>
    [DaldaTiaSettingsAppliesWhen(nameof(IgnoreFilesSmallerThan))]
    public int IgnoreFilesSmallerThanSize { get; set; }

    [DaldaTiaSettingsAppliesWhen(nameof(IgnoreFilesSmallerThan))]
    public string IgnoreFilesSmallerThanUnit { get; set; } = string.Empty;

    public bool IgnoreFilesLargerThan { get; set; }

    [DaldaTiaSettingsAppliesWhen(nameof(IgnoreFilesLargerThan))]
    public int IgnoreFilesLargerThanSize { get; set; }

    [DaldaTiaSettingsAppliesWhen(nameof(IgnoreFilesLargerThan))]
    public string IgnoreFilesLargerThanUnit { get; set; } = string.Empty;

    public bool NormalSearch { get; set; } = true;
    public string SearchFilter { get; set; } = "*";
    public bool IncludeFilesWithExtensions { get; set; }

    [DaldaTiaSettingsAppliesWhen(nameof(IncludeFilesWithExtensions))]
    public List<string> IncludedFileExtensions { get; set; } = [];

    public bool ExcludeFilesWithExtensions { get; set; }
    [DaldaTiaSettingsAppliesWhen(nameof(ExcludeFilesWithExtensions))]
    public List<string> ExcludedFileExtensions { get; set; } = [];

    public bool IncludeFoldersWithPatterns { get; set; }
    [DaldaTiaSettingsAppliesWhen(nameof(IncludeFoldersWithPatterns))]
    public List<string> IncludedFolderPatterns { get; set; } = [];

    public bool ExcludeFoldersWithPatterns { get; set; }
    [DaldaTiaSettingsAppliesWhen(nameof(ExcludeFoldersWithPatterns))]
    public List<string> ExcludedFolderPatterns { get; set; } = [];

    public void InitializeDefaultSettings()
    {
    }

    public void ValidateSettings()
    {
        // Sizes are kept within 1 to 1023, so the default 0 becomes 1 and 2048 becomes 1023.
        IgnoreFilesSmallerThanSize = Math.Clamp(IgnoreFilesSmallerThanSize, 1, 1023);
        IgnoreFilesLargerThanSize = Math.Clamp(IgnoreFilesLargerThanSize, 1, 1023);

        // A unit name not in DaldaTiaFileSizeUnitOptions, matched without regard to case, falls
        // back to Byte for the lower limit.
        if (!Enum.TryParse(typeof(DaldaTiaFileSizeUnitOptions), IgnoreFilesSmallerThanUnit, true, out _))
            IgnoreFilesSmallerThanUnit = nameof(DaldaTiaFileSizeUnitOptions.Byte);

        // An unknown unit for the upper limit falls back to GB instead.
        if (!Enum.TryParse(typeof(DaldaTiaFileSizeUnitOptions), IgnoreFilesLargerThanUnit, true, out _))
            IgnoreFilesLargerThanUnit = nameof(DaldaTiaFileSizeUnitOptions.GB);

        // A non-normal search with a null or empty filter is turned back into a normal search with
        // the "*" filter, which is the same pair a fresh object starts with.
        if (!NormalSearch && string.IsNullOrEmpty(SearchFilter))
        {
            NormalSearch = true;
            SearchFilter = "*";
        }

        // If both extension modes are on at once, both are turned off; the lists themselves are
        // kept.
        if (IncludeFilesWithExtensions && ExcludeFilesWithExtensions)
        {
            IncludeFilesWithExtensions = false;
            ExcludeFilesWithExtensions = false;
        }

        // A null list turns off its flag and is replaced with an empty list; the three lists below
        // are handled the same way.
        if (IncludedFileExtensions == null)
        {
            IncludeFilesWithExtensions = false;
            IncludedFileExtensions = new List<string>();
        }

        if (ExcludedFileExtensions == null)
        {
            ExcludeFilesWithExtensions = false;
            ExcludedFileExtensions = new List<string>();
        }

        if (IncludedFolderPatterns == null)
        {
            IncludeFoldersWithPatterns = false;
            IncludedFolderPatterns = new List<string>();
        }

        if (ExcludedFolderPatterns == null)
        {
            ExcludeFoldersWithPatterns = false;
            ExcludedFolderPatterns = new List<string>();
        }

        // FolderList has no flag, so only the null is replaced.
        FolderList ??= new List<string>();
    }
}
