/*
 * Drives the touch operation for one results window. The constructor snapshots the preferences and
 * keeps the caller's folder dictionary. RunTouchAsync hands a delegate to the base class's
 * RunOperationAsync, which supplies the cancellation token and progress sink. Inside that
 * delegate, a FileSearchEngine built from the snapshot's global search settings and the folders
 * performs the touch. The returned items are then loaded in batches, and a summary is reported.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Versioning;
using DaldaTia.Infrastructure.Extensions;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Infrastructure.WPF.Services;
using DaldaTia.Utilities.WinUtils.ApplicationData;
using CommunityToolkit.Mvvm.Input;

namespace DaldaTia.Utilities.WinUtils.ViewModels;

/// <summary>
/// Runs the Windows "touch" operation over the selected first-level folders with the configured
/// date/time options, then lists each touched file with its current Windows dates so the user can
/// verify the result.
/// </summary>
[SupportedOSPlatform("windows")]
public partial class WindowsTouchViewModel : DaldaTiaResultsViewModelBase<TouchResultItem>
{
    private readonly Settings _currentSettings;
    private readonly ConcurrentDictionary<string, string> _firstLevelFolders;

    public WindowsTouchViewModel(string parentTitle, ConcurrentDictionary<string, string> searchFolders,
        IDaldaTiaDialogService dialogService, IDaldaTiaClipboardService clipboardService,
        IDaldaTiaFileOperationService fileOperationService)
        : base($"Windows Touch ({parentTitle})", dialogService, clipboardService, fileOperationService)
    {
        // This is a deep copy, so preference changes made while this window is open affect neither
        // this run nor TouchAgain.
        _currentSettings = Preferences.Current.DeepClone();
        _firstLevelFolders = searchFolders;
    }

    protected override string OperationCancelledStatus => "Touch operation cancelled.";
    /// <summary>
    /// Describes the snapshot, so the options shown match the ones actually used.
    /// </summary>
    protected override string OperationOptionsText => _currentSettings.ToReadable();
    protected override string DirectoryPathOf(TouchResultItem item) => item.DirectoryPath;
    protected override string FullPathOf(TouchResultItem item) => item.FullPath;

    #region [ -- Touch -- ]

    /// <summary>
    /// Touches the selected folders with the configured date/time options, then lists each touched
    /// file with its current Windows dates. No-ops when no folder is selected.
    /// </summary>
    public async Task RunTouchAsync()
    {
        // Returns before RunOperationAsync, so an empty selection starts no operation.
        if (_firstLevelFolders.IsEmpty)
            return;

        await RunOperationAsync(async (cancellationToken, progress) =>
        {
            var search = new FileSearchEngine(_currentSettings.GlobalSearchSettings, _firstLevelFolders);
            var results = await search.TouchFilesAsync(_currentSettings.WindowsTouchSettings, cancellationToken, progress);
            await LoadTouchResultsAsync(results, cancellationToken, progress);
        });
    }

    private async Task LoadTouchResultsAsync(List<TouchResultItem> results, CancellationToken cancellationToken,
        IProgress<string> progress)
    {
        // The percentage is truncated: 333 of 1,000 loaded shows 33%.
        await LoadResultsInBatchesAsync(results, cancellationToken, progress,
            (loaded, total) => $"Loading results... {(int)(loaded * 100.0 / total)}% ({loaded:N0} of {total:N0} item(s))");

        if (results.Count == 0)
            return;

        // Items are counted by exact Type strings; an item with any other Type falls in neither
        // count.
        int fileCount = results.Count(result => result.Type == "File");
        int folderCount = results.Count(result => result.Type == "Folder");
        // The first item's TouchDateTime stands for the whole run, formatted with the current
        // culture's general "G" pattern.
        string touchTime = results[0].TouchDateTime.ToString("G");
        // With 12 files and no folders, the folder clause is left out: "Touched 12 file(s) with
        // ...".
        progress.Report($"Touched {fileCount:N0} file(s){(folderCount == 0 ? "" : $" and {folderCount:N0} folder(s)")} with {touchTime}.");
    }

    #endregion

    #region [ -- Commands -- ]

    /// <summary>
    /// The toolkit generates TouchAgainCommand from this method. Declining the confirmation does
    /// nothing; a rerun uses the same snapshot and folders.
    /// </summary>
    [RelayCommand]
    private async Task TouchAgainAsync()
    {
        if (DialogService.Confirm("Are you sure you want to perform the operation again?", WindowTitle, "Perform", "Don't Perform"))
            await RunTouchAsync();
    }

    #endregion
}
