/*
 * Searches the Windows file system from a set of starting folders and returns matching files or
 * folders. It also finds duplicate files by checksum and rewrites file and folder timestamps. The
 * constructor turns the settings into folder rules, an optional regex and byte size bounds once.
 * FindFilesAsync then runs two background phases: FlattenFolders walks the folder tree in parallel
 * into a path-keyed dictionary, and ScanFiles lists and filters the files in each collected
 * folder. FindDuplicateFilesAsync and TouchFilesAsync both start from FindFilesAsync's result.
 * Loops stop quietly on cancellation, and each public method then throws after the phase ends, so
 * callers never get partial results.
 */
using DaldaTia.Infrastructure.Classes;
using DaldaTia.Infrastructure.Extensions;
using DaldaTia.Utilities.WinUtils.ApplicationData;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DaldaTia.Utilities.WinUtils
{
    /// <summary>
    /// The registry lookups in GetFileTypeDescription go through Microsoft.Win32, which only works
    /// on Windows; this attribute states that limit to callers and analyzers.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class FileSearchEngine
    {
        private readonly SettingsGlobalSearch _settings;
        private readonly SettingsFileFolderSearch _fileFolderSearchSettings;
        /// <summary>
        /// Only the keys are read, as the root folders of the walk; the values are never used here.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _firstLevelFolders;
        private readonly List<DaldaTiaStringMatchRule> _folderIncludeRules;
        private readonly List<DaldaTiaStringMatchRule> _folderExcludeRules;
        /// <summary>
        /// Maps an extension to its file type description, ignoring case, so ".TXT" and ".txt"
        /// share one registry lookup; it is shared by all parallel scan threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _fileTypeCache = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Lower size bound in bytes; 0 when the minimum-size filter is off.
        /// </summary>
        private readonly long _minFileSize;
        /// <summary>
        /// Upper size bound in bytes; long.MaxValue when the maximum-size filter is off.
        /// </summary>
        private readonly long _maxFileSize;
        /// <summary>
        /// Stays null in normal search mode or when the pattern cannot be built, and
        /// GetMatchingFiles then returns no files.
        /// </summary>
        private readonly Regex _searchRegex;

        public FileSearchEngine(SettingsGlobalSearch settings, ConcurrentDictionary<string, string> firstLevelFolders, SettingsFileFolderSearch fileFolderSearchSettings = null)
        {
            _settings = settings;
            _fileFolderSearchSettings = fileFolderSearchSettings;
            _firstLevelFolders = firstLevelFolders;
            _folderIncludeRules = ParseRules(_settings.IncludeFoldersWithPatterns, _settings.IncludedFolderPatterns);
            _folderExcludeRules = ParseRules(_settings.ExcludeFoldersWithPatterns, _settings.ExcludedFolderPatterns);

            // An invalid regex does not throw here; it leaves _searchRegex null, so the search
            // matches nothing.
            if (!_settings.NormalSearch)
                RegexPattern.TryCreate(_settings.SearchFilter, RegexOptions.Compiled, out _searchRegex);

            // The configured size is widened to long before ToBytes scales it by its unit.
            _minFileSize = _settings.IgnoreFilesSmallerThan
                ? ((long)_settings.IgnoreFilesSmallerThanSize).ToBytes(_settings.IgnoreFilesSmallerThanUnit)
                : 0L;
            _maxFileSize = _settings.IgnoreFilesLargerThan
                ? ((long)_settings.IgnoreFilesLargerThanSize).ToBytes(_settings.IgnoreFilesLargerThanUnit)
                : long.MaxValue;
        }

        /// <summary>
        /// Returns an empty list when the feature is off; patterns that fail to parse, or parse to
        /// null, are dropped without notice, so patterns must be non-null only when enabled.
        /// </summary>
        private static List<DaldaTiaStringMatchRule> ParseRules(bool enabled, List<string> patterns)
        {
            List<DaldaTiaStringMatchRule> rules = new();

            if (!enabled)
                return rules;

            foreach (string pattern in patterns)
                if (DaldaTiaStringMatchRule.TryParse(pattern, out DaldaTiaStringMatchRule rule) && rule != null)
                    rules.Add(rule);

            return rules;
        }

        /// <summary>
        /// Runs the folder walk and then the file scan, each on the thread pool; the order of the
        /// returned list is not fixed because both phases fill concurrent collections in parallel.
        /// </summary>
        public async Task<List<FileItem>> FindFilesAsync(CancellationToken cancellationToken, IProgress<string> progress = null)
        {
            // Keys use the path comparer, so a folder reached from two overlapping roots is stored
            // once.
            ConcurrentDictionary<string, string> folders = new ConcurrentDictionary<string, string>(PathExtension.PathComparer);

            DaldaTiaThrottledProgress throttled = new DaldaTiaThrottledProgress(progress);

            throttled.ReportImmediate("Scanning folders...");

            await Task.Run(() => FlattenFolders(folders, cancellationToken, throttled), cancellationToken);

            // FlattenFolders only returns early on cancellation, so this turns a partly walked
            // tree into an OperationCanceledException.
            cancellationToken.ThrowIfCancellationRequested();

            if (_fileFolderSearchSettings?.OnlyFindFolders ?? false)
            {
                throttled.ReportImmediate($"Found {folders.Count} folder(s).");

                // In folder-only mode the collected folders are the result; Size -1 marks these
                // items as folders with no length.
                return folders.Keys.Select(folder =>
                {
                    DirectoryInfo di = new DirectoryInfo(folder);

                    return new FileItem
                    {
                        FullPath = di.FullName,
                        FileName = di.Name,
                        DirectoryPath = di.Parent?.FullName ?? string.Empty,
                        Size = -1,
                        CreatedDateTime = di.CreationTime,
                        ModifiedDateTime = di.LastWriteTime,
                        AccessedDateTime = di.LastAccessTime
                    };
                }).ToList();
            }

            throttled.ReportImmediate($"Found {folders.Count} folder(s). Scanning files...");

            // A bag because ScanFiles adds from many threads at once.
            ConcurrentBag<FileItem> files = new ConcurrentBag<FileItem>();

            await Task.Run(() => ScanFiles(folders, files, cancellationToken, throttled), cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            throttled.ReportImmediate($"Found {files.Count} file(s).");

            return files.ToList();
        }

        private void FlattenFolders(
            ConcurrentDictionary<string, string> folders,
            CancellationToken cancellationToken,
            DaldaTiaThrottledProgress progress)
        {
            // Each root is handled on its own parallel iteration, and its whole subtree is walked
            // recursively on that thread.
            Parallel.ForEach(_firstLevelFolders.Keys, folder =>
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                // Roots start with ancestorIncluded false, so at least one folder on each path
                // must match the include rules itself.
                FlattenFolder(Canonicalize(folder), folders, ancestorIncluded: false, cancellationToken, progress);
            });
        }

        private static string Canonicalize(string folder)
        {
            // Falls back to the raw string when ToFullPathOrNull gives null; otherwise the
            // trailing separator is trimmed, e.g. "C:\Data\" becomes "C:\Data", so roots key the
            // same either way.
            string full = PathExtension.ToFullPathOrNull(folder);
            return full == null ? folder : Path.TrimEndingDirectorySeparator(full);
        }

        private void FlattenFolder(
            string folder,
            ConcurrentDictionary<string, string> folders,
            bool ancestorIncluded,
            CancellationToken cancellationToken,
            DaldaTiaThrottledProgress progress)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            // An excluded folder is not recursed into, so its whole subtree is pruned.
            if (ShouldExcludeFolder(folder))
                return;

            bool folderMatches = PassesFolderIncludeFilter(folder);

            // In file mode a match carries down to all descendants, e.g. a rule matching "src"
            // also collects "src\lib"; in folder-only mode "lib" is kept only if it matches a rule
            // itself, but it is still walked.
            bool include = (_fileFolderSearchSettings?.OnlyFindFolders ?? false)
                ? folderMatches
                : ancestorIncluded || folderMatches;

            if (include)
            {
                // TryAdd makes a second visit of the same path a no-op.
                folders.TryAdd(folder, folder);
                progress.Report($"Scanning folder: {folder}");
            }

            // With subfolders off, only the roots themselves can be collected.
            if (!_settings.IncludeFoldersSubFolders)
                return;

            try
            {
                // A failure to list this folder lands in the outer catches; a failure on one child
                // lands in the inner catch, so its siblings are still walked.
                foreach (string subFolder in Directory.GetDirectories(folder))
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(subFolder);

                        // Special folders and symbolic links are skipped, so a link's target is
                        // never walked through the link.
                        if (di.IsSpecialFolder() || di.IsSymbolicLink())
                            continue;

                        // This folder's include decision becomes the child's ancestorIncluded.
                        FlattenFolder(subFolder, folders, include, cancellationToken, progress);
                    }
                    catch
                    {
                        // ignore inaccessible subfolder
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // ignore inaccessible folder
            }
            catch (PathTooLongException)
            {
                // ignore, continue with the rest
            }
            catch (IOException)
            {
                // ignore IO error, continue with the rest
            }
        }

        private void ScanFiles(
            ConcurrentDictionary<string, string> folders,
            ConcurrentBag<FileItem> files,
            CancellationToken cancellationToken,
            DaldaTiaThrottledProgress progress)
        {
            int folderCount = 0;
            // Snapshot of the folder count, used only for progress text.
            int totalFolders = folders.Count;

            Parallel.ForEach(folders.Keys, folder =>
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                try
                {
                    // Interlocked because folders run in parallel; the numbers reported may arrive
                    // out of order.
                    int current = Interlocked.Increment(ref folderCount);

                    progress.Report($"Scanning files in folder {current} of {totalFolders}: {folder}");

                    // In normal mode an invalid wildcard pattern throws ArgumentException, caught
                    // below, and only this folder is skipped.
                    foreach (string filePath in GetMatchingFiles(folder))
                    {
                        // Returns from this folder's lambda only; the parallel loop's own
                        // cancellation check stops the rest.
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        try
                        {
                            FileInfo fi = new FileInfo(filePath);

                            // Files rejected by size or extension are skipped before any FileItem
                            // is built.
                            if (!PassesFileFilters(fi))
                                continue;

                            files.Add(new FileItem
                            {
                                FullPath = fi.FullName,
                                FileName = fi.Name,
                                DirectoryPath = fi.DirectoryName ?? string.Empty,
                                Extension = fi.Extension,
                                FileType = GetFileTypeDescription(fi.Extension),
                                Size = fi.Length,
                                CreatedDateTime = fi.CreationTime,
                                ModifiedDateTime = fi.LastWriteTime,
                                AccessedDateTime = fi.LastAccessTime
                            });
                        }
                        catch
                        {
                            // ignore inaccessible file
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // ignore inaccessible folder
                }
                catch (PathTooLongException)
                {
                    // ignore, continue with the rest
                }
                catch (IOException)
                {
                    // ignore IO error, continue with the rest
                }
                catch (ArgumentException)
                {
                    // ignore invalid search pattern
                }
            });
        }

        /// <summary>
        /// Normal mode passes the filter as a wildcard pattern, with blank meaning "*"; regex mode
        /// tests only the file name, not the full path, under a match timeout.
        /// </summary>
        private string[] GetMatchingFiles(string folder)
        {
            if (_settings.NormalSearch)
            {
                string searchPattern = string.IsNullOrWhiteSpace(_settings.SearchFilter) ? "*" : _settings.SearchFilter;

                return Directory.GetFiles(folder, searchPattern);
            }

            // No usable regex means no file can match.
            if (_searchRegex == null)
                return [];

            return Directory.GetFiles(folder)
                .Where(f => RegexPattern.IsMatchWithinTimeout(_searchRegex, Path.GetFileName(f)))
                .ToArray();
        }

        /// <summary>
        /// Every enabled filter must pass; extensions are compared ignoring case against
        /// FileInfo.Extension, which includes the dot, so list entries need the dot too, e.g.
        /// ".txt" matches "a.TXT". An empty include or exclude list does not restrict anything.
        /// </summary>
        private bool PassesFileFilters(FileInfo fi)
        {
            if (_settings.IgnoreEmptyFiles && fi.Length == 0)
                return false;

            // With a 1 KB minimum, _minFileSize is 1024 if ToBytes uses powers of 1024, and a
            // 1000-byte file is rejected.
            if (_settings.IgnoreFilesSmallerThan && fi.Length < _minFileSize)
                return false;

            if (_settings.IgnoreFilesLargerThan && fi.Length > _maxFileSize)
                return false;

            if (_settings.IncludeFilesWithExtensions && _settings.IncludedFileExtensions.Count > 0)
                if (!_settings.IncludedFileExtensions.Any(ext => fi.Extension.Equals(ext, StringComparison.OrdinalIgnoreCase)))
                    return false;

            if (_settings.ExcludeFilesWithExtensions && _settings.ExcludedFileExtensions.Count > 0)
                if (_settings.ExcludedFileExtensions.Any(ext => fi.Extension.Equals(ext, StringComparison.OrdinalIgnoreCase)))
                    return false;

            return true;
        }

        // ========================================
        // Duplicate File Search
        // ========================================

        /// <summary>
        /// Finds duplicate files by checksum. Each group contains two or more files whose
        /// size and checksum are identical, so group membership implies the duplicate status.
        /// </summary>
        public async Task<List<IGrouping<string, FileItem>>> FindDuplicateFilesAsync(
            bool intelligentHashMatching,
            CancellationToken cancellationToken,
            IProgress<string> progress = null)
        {
            // Duplicates are looked for only among the files the normal search settings return.
            List<FileItem> files = await FindFilesAsync(cancellationToken, progress);

            cancellationToken.ThrowIfCancellationRequested();

            DaldaTiaThrottledProgress throttled = new DaldaTiaThrottledProgress(progress);

            throttled.ReportImmediate($"Computing hashes for {files.Count} file(s)...");

            // Writes CheckSum onto the same FileItem objects held in files, which the grouping
            // below reads.
            await Task.Run(() => ComputeHashes(files, intelligentHashMatching, cancellationToken, throttled), cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            throttled.ReportImmediate("Grouping duplicate files...");

            // Files whose hashing failed have no CheckSum and are left out; groups with one member
            // are not duplicates and are dropped.
            List<IGrouping<string, FileItem>> duplicateGroups = await Task.Run(() =>
                files
                    .Where(f => !string.IsNullOrEmpty(f.CheckSum))
                    .GroupBy(f => f.CheckSum)
                    .Where(g => g.Count() > 1)
                    .ToList(), cancellationToken);

            int totalDuplicates = duplicateGroups.Sum(g => g.Count());
            // Counts copies beyond one per group; e.g. groups of 3 and 2 files give 5 total, 2
            // groups and 3 redundant.
            int redundantCount = totalDuplicates - duplicateGroups.Count;

            throttled.ReportImmediate($"{redundantCount:N0} duplicate(s) among {totalDuplicates:N0} total file(s) in {duplicateGroups.Count:N0} group(s).");

            return duplicateGroups;
        }

        private void ComputeHashes(
            List<FileItem> files,
            bool intelligentHashMatching,
            CancellationToken cancellationToken,
            DaldaTiaThrottledProgress progress)
        {
            int fileCount = 0;
            int totalFiles = files.Count;

            // Each parallel iteration writes only its own file's CheckSum, so no locking is
            // needed.
            Parallel.ForEach(files, file =>
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                int current = Interlocked.Increment(ref fileCount);
                progress.Report($"Hashing file {current} of {totalFiles}: {file.FileName}");

                try
                {
                    // The checksum string is built from both the size and the hash.
                    file.CheckSum = CheckSumFormat.Build(
                        file.Size,
                        DaldaTiaFileHasher.ComputeHash(file.FullPath, file.Size, intelligentHashMatching));
                }
                catch
                {
                    // CheckSum stays null; file is excluded from the duplicate groups
                }
            });
        }

        // ========================================
        // Windows Touch
        // ========================================

        /// <summary>
        /// Updates the configured file/folder timestamps (DateCreated, DateModified,
        /// DateAccessed) of each file and its folder to the configured touch date/time.
        /// </summary>
        public async Task<List<TouchResultItem>> TouchFilesAsync(
            SettingsWindowsTouch touchSettings,
            CancellationToken cancellationToken,
            IProgress<string> progress = null)
        {
            List<FileItem> files = await FindFilesAsync(cancellationToken, progress);

            cancellationToken.ThrowIfCancellationRequested();

            ConcurrentBag<TouchResultItem> results = new ConcurrentBag<TouchResultItem>();
            int totalFiles = files.Count;
            DateTime touchDateTime = touchSettings.TouchDateTime;

            // Records each directory once, so a folder holding many matched files is touched only
            // once.
            ConcurrentDictionary<string, string> touchedDirectories = new ConcurrentDictionary<string, string>(PathExtension.PathComparer);

            DaldaTiaThrottledProgress throttled = new DaldaTiaThrottledProgress(progress);

            throttled.ReportImmediate($"Touching {totalFiles} file(s)...");

            await Task.Run(() =>
            {
                int fileCount = 0;

                // Files are touched one at a time on a single background thread.
                foreach (FileItem file in files)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    int current = Interlocked.Increment(ref fileCount);
                    throttled.Report($"Touching file {current} of {totalFiles}: {file.FileName}");

                    try
                    {
                        // TouchFile returns false when no timestamp option is set, and then no
                        // result is recorded.
                        if (TouchFile(file.FullPath, touchSettings, touchDateTime))
                            results.Add(new TouchResultItem
                            {
                                FullPath = file.FullPath,
                                Name = file.FileName,
                                DirectoryPath = file.DirectoryPath,
                                Type = "File",
                                TouchDateTime = touchDateTime
                            });

                        // The directory is marked before it is touched, so if TouchDirectory
                        // throws, later files in that folder do not try it again; if TouchFile
                        // throws first, this line is skipped and a later file can still touch the
                        // folder.
                        if (!touchSettings.OnlyTouchFiles && touchedDirectories.TryAdd(file.DirectoryPath, file.DirectoryPath))
                        {
                            DirectoryInfo di = new DirectoryInfo(file.DirectoryPath);
                            if (TouchDirectory(file.DirectoryPath, touchSettings, touchDateTime))
                                results.Add(new TouchResultItem
                                {
                                    FullPath = file.DirectoryPath,
                                    Name = di.Name,
                                    DirectoryPath = di.Parent?.FullName ?? string.Empty,
                                    Type = "Folder",
                                    TouchDateTime = touchDateTime
                                });
                        }
                    }
                    catch
                    {
                        // ignore inaccessible file/folder
                    }
                }
            }, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            List<TouchResultItem> resultList = results.ToList();
            // Counts rely on the "File" and "Folder" type strings set above.
            int touchedFiles = resultList.Count(r => r.Type == "File");
            int touchedFolders = resultList.Count(r => r.Type == "Folder");

            throttled.ReportImmediate($"Touched {touchedFiles} file(s)" + (touchSettings.OnlyTouchFiles ? "." : $" and {touchedFolders} folder(s)."));

            return resultList;
        }

        /// <summary>
        /// Sets each selected timestamp in turn; true if any was set, and a failing setter throws
        /// to the caller's catch.
        /// </summary>
        private static bool TouchFile(string filePath, SettingsWindowsTouch settings, DateTime touchDateTime)
        {
            bool touched = false;

            if (settings.TouchDateAccessed)
            {
                File.SetLastAccessTime(filePath, touchDateTime);
                touched = true;
            }

            if (settings.TouchDateModified)
            {
                File.SetLastWriteTime(filePath, touchDateTime);
                touched = true;
            }

            if (settings.TouchDateCreated)
            {
                File.SetCreationTime(filePath, touchDateTime);
                touched = true;
            }

            return touched;
        }

        /// <summary>
        /// The folder's write time is controlled by TouchDateLastWritten, a separate setting from
        /// the TouchDateModified used for files.
        /// </summary>
        private static bool TouchDirectory(string directoryPath, SettingsWindowsTouch settings, DateTime touchDateTime)
        {
            bool touched = false;

            if (settings.TouchDateAccessed)
            {
                Directory.SetLastAccessTime(directoryPath, touchDateTime);
                touched = true;
            }

            if (settings.TouchDateCreated)
            {
                Directory.SetCreationTime(directoryPath, touchDateTime);
                touched = true;
            }

            if (settings.TouchDateLastWritten)
            {
                Directory.SetLastWriteTime(directoryPath, touchDateTime);
                touched = true;
            }

            return touched;
        }

        /// <summary>
        /// Matches only the last path segment; when the feature is on but no rule parsed, nothing
        /// passes, so in file mode no folder is ever collected.
        /// </summary>
        private bool PassesFolderIncludeFilter(string folder)
        {
            if (!_settings.IncludeFoldersWithPatterns)
                return true;

            if (_folderIncludeRules.Count == 0)
                return false;

            string folderName = GetFolderName(folder);

            return _folderIncludeRules.Any(rule => rule.IsMatch(folderName));
        }

        /// <summary>
        /// Unlike the include filter, having no valid rules here excludes nothing.
        /// </summary>
        private bool ShouldExcludeFolder(string folder)
        {
            if (!_settings.ExcludeFoldersWithPatterns || _folderExcludeRules.Count == 0)
                return false;

            string folderName = GetFolderName(folder);

            return _folderExcludeRules.Any(rule => rule.IsMatch(folderName));
        }

        /// <summary>
        /// DirectoryInfo gives the last segment; if it cannot be built, the name is taken from the
        /// string by Path.GetFileName.
        /// </summary>
        private static string GetFolderName(string folder)
        {
            try
            {
                return new DirectoryInfo(folder).Name;
            }
            catch
            {
                return Path.GetFileName(folder);
            }
        }

        /// <summary>
        /// Reads the extension key's default value as a ProgID, then that key's default value as
        /// the description; with none found it returns the extension in lowercase without its dot,
        /// e.g. ".PDF" gives "pdf", and no extension gives "File".
        /// </summary>
        private string GetFileTypeDescription(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return "File";

            // The factory may run more than once for the same extension under contention, but only
            // one value is stored; because keys ignore case, the first caller's spelling decides
            // the fallback text.
            return _fileTypeCache.GetOrAdd(extension, static ext =>
            {
                try
                {
                    using Microsoft.Win32.RegistryKey extKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
                    if (extKey?.GetValue(null) is string progId && !string.IsNullOrEmpty(progId))
                    {
                        using Microsoft.Win32.RegistryKey progIdKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(progId);
                        if (progIdKey?.GetValue(null) is string description && !string.IsNullOrEmpty(description))
                            return description;
                    }
                }
                catch
                {
                    // Registry access is best-effort
                }

                return ext.TrimStart('.').ToLowerInvariant();
            });
        }
    }
}
