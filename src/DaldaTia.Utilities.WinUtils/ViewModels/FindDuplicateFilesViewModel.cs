/*
 * Finds duplicate files under the chosen first-level folders and shows them as one flat list, with
 * each group's files kept together in `Results` while `DuplicateGroups` holds the same files
 * grouped. `RunSearchAsync` gets the groups from `FileSearchEngine` and then streams them into
 * `Results` ten groups at a time, yielding to the dispatcher between batches. After a deletion,
 * the groups are rebuilt from the surviving rows by `CheckSum`, and any file that no longer has a
 * twin is dropped. The selection helpers return every copy except one per group, so a group is
 * never fully selected. Sorting, clipboard output and the summary all read `DuplicateGroups`, so
 * it must stay in step with `Results`.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Utilities.WinUtils.ApplicationData;
using CommunityToolkit.Mvvm.Input;
using DaldaTia.Infrastructure.WPF.Services;

namespace DaldaTia.Utilities.WinUtils.ViewModels
{
    [SupportedOSPlatform("windows")]
    public partial class FindDuplicateFilesViewModel : DaldaTiaResultsViewModelBase<FileItem>
    {
        /// <summary>
        /// The property is replaced as a whole, never edited in place. Its group order decides the
        /// row order in `Results`, and sorting, clipboard output and the summary all rely on it.
        /// </summary>
        public List<IGrouping<string, FileItem>> DuplicateGroups { get; private set; } = new();

        private readonly Settings _currentSettings;
        private readonly ConcurrentDictionary<string, string> _firstLevelFolders;

        public FindDuplicateFilesViewModel(
            string parentTitle,
            ConcurrentDictionary<string, string> searchFolders,
            IDaldaTiaDialogService dialogService,
            IDaldaTiaClipboardService clipboardService,
            IDaldaTiaFileOperationService fileOperationService)
            : base($"Find Duplicate Files ({parentTitle})", dialogService, clipboardService, fileOperationService)
        {
            // Takes a snapshot of the preferences, so a later change to them doesn't affect this
            // window's searches, including "search again". The options text reports the same
            // snapshot.
            _currentSettings = Preferences.Current.DeepClone();
            // Holds the caller's dictionary instance. Its emptiness is checked again at the start
            // of every search.
            _firstLevelFolders = searchFolders;
        }

        protected override string OperationCancelledStatus => "Search cancelled.";
        protected override string OperationOptionsText => _currentSettings.ToReadable();

        protected override string DirectoryPathOf(FileItem item) => item.DirectoryPath;
        protected override string FullPathOf(FileItem item) => item.FullPath;

        /// <summary>
        /// Gives the formatter the current groups alongside the rows, so it can place each row
        /// within its duplicate group.
        /// </summary>
        protected override string FormatPathsForClipboard(IEnumerable<FileItem> items, Func<FileItem, string> pathSelector, bool deduplicate)
            => DuplicateClipboardFormatter.Format(items, DuplicateGroups, pathSelector, deduplicate);

        /// <summary>
        /// Clears both the rows and the groups, so a partly loaded list never remains paired with
        /// groups that don't match it.
        /// </summary>
        protected override void OnOperationCancelled()
        {
            Results            = new ObservableCollection<FileItem>();
            DuplicateGroups    = new List<IGrouping<string, FileItem>>();
        }

        public async Task RunSearchAsync()
        {
            // With no folders, the method returns without starting an operation, and the existing
            // rows and status stay as they are.
            if (_firstLevelFolders.IsEmpty) return;

            await RunOperationAsync(async (cancellationToken, progress) =>
            {
                var engine = new FileSearchEngine(_currentSettings.GlobalSearchSettings, _firstLevelFolders);
                // Groups are stored before loading, because `BuildSummary` reads this property
                // rather than the local result.
                DuplicateGroups = await engine.FindDuplicateFilesAsync(
                    _currentSettings.DuplicateFileSearchSettings.IntelligentHashMatching,
                    cancellationToken,
                    progress);

                await LoadGroupedResultsAsync(DuplicateGroups, cancellationToken, progress);
            });
        }

        private async Task LoadGroupedResultsAsync(
            List<IGrouping<string, FileItem>> duplicateGroups,
            CancellationToken cancellationToken,
            IProgress<string> progress)
        {
            // Flattens the groups in order and records each group's cumulative end row. For group
            // sizes 3, 2 and 4 the boundaries are 3, 5 and 9, so rows 0–2 belong to the first
            // group.
            var rows = duplicateGroups.SelectMany(group => group).ToList();
            var groupBoundaries = new List<int>(duplicateGroups.Count);
            var runningTotal = 0;
            foreach (var group in duplicateGroups)
            {
                runningTotal += group.Count();
                groupBoundaries.Add(runningTotal);
            }
            var totalGroups = duplicateGroups.Count;

            // With no groups, the method returns before the summary is reported, so the status
            // keeps the engine's last progress message.
            if (totalGroups == 0)
            {
                Results = new ObservableCollection<FileItem>();
                return;
            }

            // The collection is assigned before it is filled, so the view binds to it once and
            // shows rows as they are added.
            var loadedResults = new ObservableCollection<FileItem>();
            Results = loadedResults;

            const int groupsPerUiBatch = 10;
            var loadedRows = 0;

            // Each pass adds ten whole groups and never splits one. With 25 groups, the passes end
            // at groups 9, 19 and 24, reporting 40%, 80% and 100%.
            for (var groupIndex = 0; groupIndex < totalGroups; groupIndex += groupsPerUiBatch)
            {
                // Cancellation only stops adding rows here. The throw after the loop makes the
                // load end as a cancellation instead of reporting a summary.
                if (cancellationToken.IsCancellationRequested) break;

                var batchGroupEnd = Math.Min(groupIndex + groupsPerUiBatch, totalGroups) - 1;
                var batchRowEnd = groupBoundaries[batchGroupEnd];

                while (loadedRows < batchRowEnd)
                {
                    loadedResults.Add(rows[loadedRows]);
                    loadedRows++;
                }

                var loadedGroups = batchGroupEnd + 1;
                var percent = (int)(loadedGroups * 100.0 / totalGroups);

                progress.Report($"Loading results... {percent}% ({loadedGroups:N0} of {totalGroups:N0} group(s))");
                // Lets the UI render the rows added so far before the next batch starts.
                await YieldToDispatcherAsync();
            }
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(BuildSummary());
        }

        private string BuildSummary()
        {
            // Counts every file except one per group as a duplicate. Groups of 3 and 2 give 5
            // files and 3 duplicates.
            var total = DuplicateGroups.Sum(group => group.Count());
            var remainingDuplicates = total - DuplicateGroups.Count;
            return DuplicateGroups.Count > 0
                ? $"{remainingDuplicates:N0} duplicate(s) among {total:N0} total file(s) in {DuplicateGroups.Count:N0} group(s)."
                : "No duplicate files remaining.";
        }

        /// <summary>
        /// Looks the column up by name through reflection. Groups are ordered by their smallest
        /// value when ascending and by their largest when descending, and files are sorted within
        /// each group, so groups stay together. A null direction or an unknown property returns the
        /// stored group order.
        /// </summary>
        public ObservableCollection<FileItem> GetSortedResults(string propertyName, ListSortDirection? direction)
        {
            var sortedResults = new ObservableCollection<FileItem>();
            var property = typeof(FileItem).GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);

            IEnumerable<IGrouping<string, FileItem>> orderedGroups = DuplicateGroups;
            if (direction != null && property != null)
            {
                orderedGroups = direction == ListSortDirection.Ascending
                    ? DuplicateGroups.OrderBy(g => g.Min(f => property.GetValue(f)))
                    : DuplicateGroups.OrderByDescending(g => g.Max(f => property.GetValue(f)));
            }

            foreach (var group in orderedGroups)
            {
                IEnumerable<FileItem> ordered = group;
                if (direction != null && property != null)
                {
                    ordered = direction == ListSortDirection.Ascending
                        ? group.OrderBy(f => property.GetValue(f))
                        : group.OrderByDescending(f => property.GetValue(f));
                }

                foreach (var file in ordered)
                {
                    sortedResults.Add(file);
                }
            }

            return sortedResults;
        }

        public async Task DeleteSelectedFilesAsync(IList<FileItem> selectedFiles)
        {
            // An empty selection returns before the confirmation prompt appears.
            if (selectedFiles.Count == 0) return;
            if (!ConfirmDelete("file(s)")) return;

            // Passes a copy of the selection, so the deletion works through a fixed list while
            // rows are removed from `Results`.
            var (failures, succeeded) = await DeleteItemsAsync(
                selectedFiles.ToList(),
                item => item.FullPath,
                item => FileOperationService.DeleteToRecycleBin(item.FullPath),
                item => Results.Remove(item),
                (processed, total) => $"Deleting file(s)... {processed:N0} of {total:N0}");

            // Regrouping has to happen before the summary, so the counts reflect the files that
            // were actually deleted.
            RebuildDuplicateGroups();

            var summary = BuildSummary();
            StatusText  = failures.Count > 0
                ? $"Deleted {succeeded:N0} file(s), {failures.Count:N0} failed. {summary}"
                : summary;

            if (failures.Count > 0)
            {
                DialogService.ShowInfo(DeleteFailureMessage.Build(failures, "file(s)"), WindowTitle, 1, 1.5);
            }
        }

        private void RebuildDuplicateGroups()
        {
            // Groups the remaining rows by `CheckSum`. Rows without a checksum and groups left
            // with a single file are dropped.
            DuplicateGroups = Results
                .Where(file => !string.IsNullOrEmpty(file.CheckSum))
                .GroupBy(file => file.CheckSum)
                .Where(group => group.Count() > 1)
                .ToList();

            var remainingChecksums = new HashSet<string>(DuplicateGroups.SelectMany(group => group).Select(file => file.CheckSum));
            // Removes rows whose checksum is in no remaining group. If one copy of a pair was
            // deleted, the other copy leaves the list too. `ToList` is needed because `Results` is
            // modified while the loop runs.
            foreach (var prunedFile in Results.Where(file => !remainingChecksums.Contains(file.CheckSum)).ToList())
            {
                Results.Remove(prunedFile);
            }
        }

        /// <summary>
        /// Picks the duplicates located in the given folder, compared without regard to case. If
        /// every file of a group is in that folder, the first one is left out so one copy survives.
        /// A group of three all in the folder yields two files.
        /// </summary>
        public List<FileItem> GetFilesWithFolderPath(string folderPath)
        {
            var filesWithFolderPath = new List<FileItem>();
            foreach (var group in DuplicateGroups)
            {
                var groupList = group.ToList();
                var filesInFolder = groupList.Where(item => item.DirectoryPath.Equals(folderPath, StringComparison.OrdinalIgnoreCase)).ToList();
                filesWithFolderPath.AddRange(filesInFolder);
                if (groupList.Count == filesInFolder.Count && filesInFolder.Count > 0)
                    filesWithFolderPath.Remove(filesInFolder[0]);
            }
            return filesWithFolderPath;
        }

        public List<FileItem> GetFilesWithDrivePath(string drivePath)
        {
            var filesWithDrivePath = new List<FileItem>();
            foreach (var group in DuplicateGroups)
            {
                var groupList = group.ToList();
                // Compares each file's path root, for example "C:\", with `drivePath`. A null root
                // counts as no match.
                var filesInDrive = groupList.Where(item => Path.GetPathRoot(item.DirectoryPath)?.Equals(drivePath, StringComparison.OrdinalIgnoreCase) ?? false).ToList();
                filesWithDrivePath.AddRange(filesInDrive);
                if (groupList.Count == filesInDrive.Count && filesInDrive.Count > 0) filesWithDrivePath.Remove(filesInDrive[0]);
            }
            return filesWithDrivePath;
        }

        public List<FileItem> GetAllDuplicateFiles()
        {
            var allDuplicateFiles = new List<FileItem>();
            foreach (var group in DuplicateGroups)
            {
                var groupList = group.ToList();
                allDuplicateFiles.AddRange(groupList);
                // Keeps the first file of each group and returns the rest.
                if (groupList.Count > 0) allDuplicateFiles.Remove(groupList[0]);
            }
            return allDuplicateFiles;
        }

        [RelayCommand]
        private async Task SearchAgainAsync()
        {
            // Asks for confirmation before searching again with the same settings snapshot.
            if (DialogService.Confirm("Are you sure you want to perform the operation again?", WindowTitle, "Perform", "Don't Perform")) await RunSearchAsync();
        }

        [RelayCommand]
        private void CopyFullDetails(IList? items)
        {
            // Passes the groups along with the rows, so the details can be laid out per duplicate
            // group.
            var result = DuplicateClipboardFormatter.FormatDetails(RowsIn(items), DuplicateGroups);
            CopyToClipboard(result);
        }
    }
}
