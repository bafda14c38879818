/*
 * Searches for files or, when the preferences say so, only for folders under the given first-level
 * folders, and lists what it finds. The engine's results are loaded into `Results` in batches
 * through the base class, with the loading progress reported as a percentage. Deleted rows go to
 * the Recycle Bin and are removed from `Results`, and the status then shows the new count. Labels
 * and headers say "file(s)" or "folder(s)" depending on that setting.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Versioning;
using System.Windows;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Utilities.WinUtils.ApplicationData;
using CommunityToolkit.Mvvm.Input;
using DaldaTia.Infrastructure.WPF.Services;

namespace DaldaTia.Utilities.WinUtils.ViewModels
{
    [SupportedOSPlatform("windows")]
    public partial class FindFilesFoldersViewModel : DaldaTiaResultsViewModelBase<FileItem>
    {
        /// <summary>
        /// Fixed at construction from the live preferences, so the header doesn't change for the
        /// lifetime of the window.
        /// </summary>
        public string NameColumnHeader { get; }

        public string SearchAgainButtonText { get; }

        private readonly Settings _currentSettings;
        private readonly ConcurrentDictionary<string, string> _firstLevelFolders;

        public FindFilesFoldersViewModel(
            string parentTitle,
            ConcurrentDictionary<string, string> searchFolders,
            IDaldaTiaDialogService dialogService,
            IDaldaTiaClipboardService clipboardService,
            IDaldaTiaFileOperationService fileOperationService)
            : base($"{(Preferences.FileFolderSearchSettings.OnlyFindFolders ? "Find Folders" : "Find Files")} ({parentTitle})", dialogService, clipboardService, fileOperationService)
        {
            // Reads the live preference once for the title texts, while `ItemLabel` reads the
            // cloned snapshot.
            var onlyFindFolders = Preferences.FileFolderSearchSettings.OnlyFindFolders;
            NameColumnHeader = onlyFindFolders ? "Folder Name" : "File Name";
            SearchAgainButtonText = onlyFindFolders ? "Find Folders Again" : "Find Files Again";

            // Takes a snapshot of the preferences, so later changes don't affect this window's
            // searches.
            _currentSettings = Preferences.Current.DeepClone();
            _firstLevelFolders = searchFolders;
        }

        protected override string OperationCancelledStatus => "Search cancelled.";
        protected override string OperationOptionsText => _currentSettings.ToReadable();

        protected override string DirectoryPathOf(FileItem item) => item.DirectoryPath;
        protected override string FullPathOf(FileItem item) => item.FullPath;

        public async Task RunSearchAsync()
        {
            // With no folders, the method returns without starting an operation.
            if (_firstLevelFolders.IsEmpty) return;

            await RunOperationAsync(async (cancellationToken, progress) =>
            {
                // This overload also takes the file/folder settings, which the duplicate search
                // does not pass.
                var engine = new FileSearchEngine(
                    _currentSettings.GlobalSearchSettings,
                    _firstLevelFolders,
                    _currentSettings.FileFolderSearchSettings);
                var results = await engine.FindFilesAsync(cancellationToken, progress);

                await LoadSearchResultsAsync(results, cancellationToken, progress);
            });
        }

        private async Task LoadSearchResultsAsync(
            List<FileItem> results,
            CancellationToken cancellationToken,
            IProgress<string> progress)
        {
            var itemLabel = ItemLabel;
            // The message shows percent, loaded count and total; for example, 250 of 1,000 shows
            // "25% (250 of 1,000 file(s))".
            await LoadResultsInBatchesAsync(results, cancellationToken, progress,
                (loaded, total) => $"Loading results... {(int)(loaded * 100.0 / total)}% ({loaded:N0} of {total:N0} {itemLabel})", 100);
            // Reported once loading finishes, replacing the last loading percentage.
            progress.Report($"Found {results.Count:N0} {itemLabel}.");
        }

        [RelayCommand]
        private async Task SearchAgainAsync()
        {
            if (DialogService.Confirm("Are you sure you want to perform the operation again?", WindowTitle, "Perform", "Don't Perform")) await RunSearchAsync();
        }

        [RelayCommand]
        private void CopyFullDetails(IList? items)
        {
            var result = FileDetailsClipboardFormatter.Format(RowsIn(items), NameColumnHeader, true);
            CopyToClipboard(result);
        }

        /// <summary>
        /// Based on the snapshot, so it matches the search that produced the rows.
        /// </summary>
        private string ItemLabel => _currentSettings.FileFolderSearchSettings.OnlyFindFolders ? "folder(s)" : "file(s)";

        public async Task DeleteSelectedFilesAsync(IList<FileItem> selectedFiles)
        {
            // An empty selection returns before the confirmation prompt appears.
            if (selectedFiles.Count == 0) return;

            var itemLabel = ItemLabel;
            if (!ConfirmDelete(itemLabel)) return;

            var (failures, succeeded) = await DeleteItemsAsync(
                selectedFiles.ToList(),
                item => item.FullPath,
                item => FileOperationService.DeleteToRecycleBin(item.FullPath),
                item => Results.Remove(item),
                (processed, total) => $"Deleting {itemLabel}... {processed:N0} of {total:N0}");

            // Uses `Results.Count` after the removals, so it shows how many items are still
            // listed.
            StatusText = failures.Count > 0
                ? $"Deleted {succeeded:N0} {itemLabel}, {failures.Count:N0} failed. Found {Results.Count:N0} {itemLabel}."
                : $"Found {Results.Count:N0} {itemLabel}.";

            if (failures.Count > 0)
            {
                // The details of failed deletions go into a dialog, while the status line only
                // shows their count.
                DialogService.ShowInfo(DeleteFailureMessage.Build(failures, itemLabel), WindowTitle, 1, 1.5);
            }
        }
    }
}
