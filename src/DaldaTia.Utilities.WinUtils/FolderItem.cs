/*
 * Node of a lazily loaded folder tree with a selection rule. A node with no parent starts
 * selected. Selecting any node clears the selection on all of its ancestors and on all loaded
 * descendants, so no selected folder lies inside another selected folder. The constructor adds a
 * null placeholder child when the directory has subdirectories, and `LoadSubFolders` later appends
 * the real children. Directory access errors are swallowed, leaving the node with fewer children
 * or none.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DaldaTia.Infrastructure.Extensions;

namespace DaldaTia.Utilities.WinUtils;

public class FolderItem : INotifyPropertyChanged
{
    #region UI events
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
    
    #region Properties
    public ObservableCollection<FolderItem> SubFolders { get; set; }
    public FolderItem? Parent { get; set; }
    public bool IsRootNode { get; set; }
    public bool IsDriveNode { get; set; }
    /// <summary>
    /// Can only be set from inside this assembly.
    /// </summary>
    public DriveType DriveType { get; internal set; }
    public string FullPath { get; set; }
    public string DisplayName { get; set; }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        // Raises `PropertyChanged` on every assignment, even when the value is unchanged, then
        // applies the ancestor and descendant rule.
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));

            HandleFolderCheckedUnchecked();
        }
    }
    #endregion

    #region HandleCheckedUnchecked
    private void HandleFolderCheckedUnchecked()
    {
        // Only setting `true` cascades. The cascade sets `false` on other nodes, which returns
        // right here, so it never recurses back upward.
        if (IsSelected)
        {
            // Selected Parent FolderItem needs to be deselected because it is no longer needed
            FolderItem? parentFolderItem = Parent;
            // Walks every ancestor up to the root. For example, selecting C:\A\B clears the
            // selection on A and on C:\.
            while (parentFolderItem != null)
            {
                parentFolderItem.IsSelected = false;
                parentFolderItem = parentFolderItem.Parent;
            }

            // Unselect all subfolders
            UnselectAllSubFolder();
        }
    }

    private void UnselectAllSubFolder()
    {
        if (SubFolders == null) return;

        foreach (FolderItem folderItem in SubFolders)
        {
            // Skips the null placeholder entries added by the constructor.
            if (folderItem != null)
            {
                folderItem.IsSelected = false;
                folderItem.UnselectAllSubFolder();
            }
        }
    }
    #endregion
    
    #region ctor / public methods
    public FolderItem(string fullPath, string displayName, FolderItem? parent = null)
    {
        FullPath = fullPath;
        DisplayName = displayName;
        Parent = parent;
        SubFolders = new ObservableCollection<FolderItem>();

        // Root folder is always selected
        if (Parent == null)
        {
            // At this point `SubFolders` is still empty and there is no parent, so the cascade in
            // the setter has nothing to clear.
            IsSelected = true;
        }
        
        // Only add dummy child if directory has subdirectories
        try
        {
            if (Directory.Exists(fullPath))
            {
                if (Directory.EnumerateDirectories(fullPath).Any())
                {
                    // The null entry acts only as a marker that children exist. Any code that
                    // walks `SubFolders` must allow for null items.
                    SubFolders.Add(null!);
                }
            }
        }
        catch
        {
            // Skip if can't access
        }
    }

    /// <summary>
    /// Appends to whatever `SubFolders` already holds without clearing it. Each new child probes
    /// its own subdirectories in its constructor, giving one level of lookahead.
    /// </summary>
    public void LoadSubFolders()
    {
        try
        {
            if (Directory.Exists(FullPath))
            {
                // Sorted by full path string using the default string comparer.
                var subDirs = Directory
                    .GetDirectories(FullPath)
                    .OrderBy(dir => dir);

                foreach (var subDir in subDirs)
                {
                    try
                    {
                        var subDirInfo = new DirectoryInfo(subDir);
                        
                        // Skip special folders (Application Data, Temporary Internet Files, Hidden folders) and symbolic links
                        if (subDirInfo.IsSpecialFolder() || subDirInfo.IsSymbolicLink()) continue;
                        
                        // Children are created with this node as `Parent`, so they are not
                        // auto-selected by the constructor.
                        SubFolders.Add(new FolderItem(subDirInfo.FullName, subDirInfo.Name, this));
                    }
                    catch
                    {
                        // Skip directories we can't access
                    }
                }
            }
        }
        catch
        {
            // Ignore exceptions for directories we can't access
        }
    }
    #endregion
}
