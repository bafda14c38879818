using System.Collections.Concurrent;
using DaldaTia.Infrastructure.Extensions;

namespace DaldaTia.Utilities.WinUtils.ApplicationData;

/// <summary>
/// Represents a thread-safe singleton container for global application data used across
/// all instances of pages, dialogs, and the main window.
/// </summary>
internal sealed class AppState
{
    public static AppState Instance => lazy.Value;

    private AppState()
    {
    }

    /// <summary>
    /// Computes the first-level folder scope for a search from the Explorer-style folder tree.
    /// A selected root-level node expands to its first-level children, while other selected
    /// folders are taken directly; unselected nodes are searched recursively for selections.
    /// Only existing directories are kept.
    /// </summary>
    /// <param name="parentFolder">The (virtual) folder tree root node.</param>
    /// <returns>A thread-safe mapping of first-level folder paths.</returns>
    public ConcurrentDictionary<string, string> GetFirstLevelFolderList(FolderItem parentFolder)
    {
        var selectedFolders = new ConcurrentDictionary<string, string>();
        PopulateSelectedFolderList(parentFolder, selectedFolders);
        // Selections that no longer exist on disk are dropped only after the tree walk, so the
        // walk itself never touches the file system.
        return ToFolderDictionary(selectedFolders.Keys.ExistingDirectories());
    }

    /// <summary>
    /// Computes the first-level folder scope for the saved-scope-list path (NormalSearch with
    /// saved folders): the existing directories among the entries are collapsed to their
    /// outermost paths via PathExtension.CollapseToOutermostPaths.
    /// </summary>
    /// <param name="folders">The saved folder paths.</param>
    /// <returns>A thread-safe mapping of first-level folder paths.</returns>
    public ConcurrentDictionary<string, string> GetFirstLevelFolderList(IEnumerable<string> folders)
    {
        // Nested saved entries collapse to the outermost one, so a folder inside another selected
        // folder is not searched twice.
        var result = folders
            .ExistingDirectories()
            .CollapseToOutermostPaths();
        return ToFolderDictionary(result);
    }

    /// <summary>
    /// Wraps first-level folder paths into a mapping (key == value), the shape consumed
    /// downstream by FileSearchEngine.
    /// </summary>
    private static ConcurrentDictionary<string, string> ToFolderDictionary(IEnumerable<string> folders)
    {
        var result = new ConcurrentDictionary<string, string>();
        foreach (string folder in folders)
            result.TryAdd(folder, folder);

        return result;
    }

    private void PopulateSelectedFolderList(FolderItem? parentFolder, ConcurrentDictionary<string, string> selectedFolders)
    {
        // A null node or child is skipped, so a gap in the tree ends that branch without an error.
        if (parentFolder == null)
            return;

        if (parentFolder.IsSelected)
        {
            // A root node stands for a container whose children are the real folders, so its
            // children are added and not its own path.
            if (parentFolder.IsRootNode)
            {
                foreach (var subFolder in parentFolder.SubFolders)
                {
                    if (subFolder != null)
                        selectedFolders.TryAdd(subFolder.FullPath, subFolder.FullPath);
                }
            }
            else
            {
                selectedFolders.TryAdd(parentFolder.FullPath, parentFolder.FullPath);
            }

            // A selected node ends the descent: its own subfolders are covered through it and are
            // not added separately.
            return;
        }

        // Only unselected nodes are searched further, so a selection deeper in the tree is still
        // found.
        foreach (var subFolder in parentFolder.SubFolders)
            PopulateSelectedFolderList(subFolder, selectedFolders);
    }

    // We use Lazy<T> to initialize the state upon its first access.
    // By default, Lazy<T> is thread-safe (LazyThreadSafetyMode.ExecutionAndPublication),
    // which guarantees that only one instance is created even if multiple threads
    // access the Instance property simultaneously.
    private static readonly Lazy<AppState> lazy = new(() => new AppState());
}
