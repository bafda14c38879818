/*
 * Code-behind for a window that shows duplicate-file search results in a data grid grouped by
 * checksum. The constructor builds the view model and subscribes to its property changes, so each
 * time `Results` is replaced, a fresh grouped view is put on the grid. On load, an empty grouped
 * view is installed first and then the search runs. Sorting, Ctrl+A, Delete and the context-menu
 * commands all go through the view model. Every bulk selection runs through
 * `SelectItemsInBatchesAsync`, which calls `BeginSelection` and `EndSelection` around the work and
 * restores the previous status text.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Infrastructure.WPF.Services;
using DaldaTia.Utilities.WinUtils.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DaldaTia.Utilities.WinUtils;

[SupportedOSPlatform("windows")]
public partial class FindDuplicateFilesWindow : DaldaTiaBaseWindow
{
    /// <summary>
    /// Set once in the constructor and shared by every handler below; it is also the grid's
    /// `DataContext`.
    /// </summary>
    private FindDuplicateFilesViewModel ViewModel { get; }
    
    public FindDuplicateFilesWindow(string parentTitle, ConcurrentDictionary<string, string> searchFolders,
        IDaldaTiaClipboardService clipboardService, IDaldaTiaFileOperationService fileOperationService)
    {
        InitializeComponent();

        // The dialog service receives this window instance, and the search folders are passed
        // through unchanged.
        ViewModel = new FindDuplicateFilesViewModel(parentTitle, searchFolders, new DaldaTiaDialogService(this), clipboardService, fileOperationService);
    
        Title = ViewModel.WindowTitle;
        DataContext = ViewModel;

        // The subscription is needed because `Results` is replaced as a whole, as the sort handler
        // does, rather than edited in place. Without it, the grid would keep showing the old
        // collection's view.
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FindDuplicateFilesViewModel.Results))
        {
            // Rebuilds the grid's `ItemsSource` with checksum grouping for the collection that now
            // backs `Results`.
            SetupGroupedView(ViewModel.Results);
        }
    }
    
    private async void DaldaTiaBaseWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Runs before the search starts, so the grid already has a grouped, empty view while
        // results are pending.
        InitializeEmptyGroupedGrid();
        await ViewModel.RunSearchAsync();
    }

    private void DaldaTiaBaseWindow_Closing(object? sender, CancelEventArgs? e)
    {
        ViewModel.OnClosing();
    }
    
    private void SetupGroupedView(ObservableCollection<FileItem> collection)
    {
        // `GetDefaultView` returns the view WPF keeps for this collection. Adding a `CheckSum`
        // group description places all files with equal checksums under one group header, which
        // the header-click handler relies on.
        ICollectionView view = CollectionViewSource.GetDefaultView(collection);
        view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(FileItem.CheckSum)));
        DataGridResults.ItemsSource = view;
    }
    
    /// <summary>
    /// Shows one placeholder item with an empty checksum, forces a layout pass while it is present,
    /// then clears the collection. This leaves the grid bound to an empty view that still carries
    /// the `CheckSum` grouping.
    /// </summary>
    private void InitializeEmptyGroupedGrid()
    {
        // Create empty collection with proper categorization
        var emptyCollection = new ObservableCollection<FileItem>
        {
            new FileItem { CheckSum = string.Empty }
        };
        
        var view = CollectionViewSource.GetDefaultView(emptyCollection);
        view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(FileItem.CheckSum)));
        DataGridResults.ItemsSource = view;
        
        DataGridResults.UpdateLayout();
        emptyCollection.Clear();
    }

    private void DataGridResults_Sorting(object sender, DataGridSortingEventArgs e)
    {
        // Marking the event handled stops the DataGrid's own sort. Order comes only from the new
        // `Results` collection the view model returns.
        e.Handled = true;
        
        // Don't allow sorting if there are no results
        if (ViewModel.DuplicateGroups.Count == 0)
            return;
        
        // Get the column being sorted
        DataGridColumn column = e.Column;
        string sortMemberPath = column.SortMemberPath;

        if (string.IsNullOrEmpty(sortMemberPath))
            return;
            
        // When this is null, no column gets a sort direction below, so no sort arrow is shown
        // after this click.
        ListSortDirection? newSortDirection = column.SortDirection.NextSortDirection();

        // Clears every column's direction first, so at most the clicked column shows an arrow
        // afterwards.
        DataGridResults.ClearColumnSortDirections();
        
        // Assigning a new collection here is what triggers the regrouping in
        // `ViewModel_PropertyChanged` when the view model reports the change.
        ViewModel.Results = ViewModel.GetSortedResults(sortMemberPath, newSortDirection);
        
        if (newSortDirection != null)
        {
            e.Column.SortDirection = newSortDirection;
        }
    }
    
    /// <summary>
    /// The click source is walked upward but stops at a `DataGridRow`, so a click inside a row
    /// never reaches the enclosing `GroupItem`.
    /// </summary>
    private void DataGridResults_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Check if the click originated from a group header
        // Walks up from the click target but stops at a row, so clicks on data rows keep normal
        // selection and only header clicks select a group.
        GroupItem? groupContainer = FindAncestorStoppingAt<GroupItem, DataGridRow>(e.OriginalSource);
        
        // In a grouped view, a `GroupItem`'s `DataContext` is the `CollectionViewGroup`, whose
        // `Items` are the `FileItem` rows sharing one checksum.
        if (groupContainer?.DataContext is CollectionViewGroup groupItem)
        {
            // Get all items in this group
            DataGridResults.SelectedItems.Clear();
            
            foreach (object item in groupItem.Items)
            {
                DataGridResults.SelectedItems.Add(item);
            }
            
            // Prevent default behavior so our selection persists
            e.Handled = true;
        }
    }

    /// <summary>
    /// Widths are split between the two columns using 0.30 and 0.70 of the new grid width as
    /// minimum shares.
    /// </summary>
    private void DataGridResults_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Current minimums
        var minimums = new (int Index, double Min)[]
        {
            (0, 0.30),  // CheckSum column gets 30%
            (1, 0.70)   // File column gets 70%
        };
        
        DataGridResults.DistributeRemainingWidth(e.NewSize.Width, 2, minimums);
        
        // Recreate empty grid with grouping when no items
        if (DataGridResults.Items.Count == 0)
        {
            // When a resize happens while the grid is empty, the grouped empty view is installed
            // again.
            InitializeEmptyGroupedGrid();
        }
    }

    /// <summary>
    /// This is an async void event handler, so an exception thrown after an await is not returned
    /// to any caller.
    /// </summary>
    private async void DataGridResults_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Select all items on Ctrl+A
        if (e is { Key: Key.A, KeyboardDevice: { Modifiers: ModifierKeys.Control } })
        {
            if (DataGridResults.Items.Count > 0)
            {
                e.Handled = true;
                // `ToList` takes a snapshot of `Results`, so the batched selection works on a
                // fixed list even if `Results` is replaced while it runs.
                var allItems = ViewModel.Results.ToList();
                await SelectItemsInBatchesAsync(allItems);
            }
        }
        // Delete files on Delete key
        else if (e.Key == Key.Delete && DataGridResults.SelectedItems.Count > 0)
        {
            e.Handled = true;
            // While a deletion is in progress, further Delete presses are swallowed without
            // starting another.
            if (ViewModel.IsDeleting) return;
            
            var itemsToDelete = new List<FileItem>();
            // Selected rows are copied into a new list before the await, so the delete works on
            // the selection as it was at the key press.
            itemsToDelete.AddRange(DataGridResults.SelectedItems.Cast<FileItem>());
            await ViewModel.DeleteSelectedFilesAsync(itemsToDelete);
        }
    }

    private void DataGridResults_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // We only allow open file location if only one item is selected
        ViewModel.CanOpenLocation = DataGridResults.SelectedItems.Count == 1;
    }
    
    /// <summary>
    /// Uses the same `IsDeleting` guard and snapshot-copy steps as the Delete key path.
    /// </summary>
    private async void MenuItemDeleteSelectedFiles_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.IsDeleting) return;
        
        var itemsToDelete = new List<FileItem>();
        itemsToDelete.AddRange(DataGridResults.SelectedItems.Cast<FileItem>());
        await ViewModel.DeleteSelectedFilesAsync(itemsToDelete);
    }

    private async void MenuItemSelectAllDuplicateFiles_Click(object sender, RoutedEventArgs e)
    {
        await SelectItemsInBatchesAsync(ViewModel.GetAllDuplicateFiles());
    }

    private async void MenuItemSelectFilesWithFolderPath_Click(object sender, RoutedEventArgs e)
    {
        // `SelectedItem` is the first selected row, and its folder becomes the filter. Nothing
        // happens when no `FileItem` is selected.
        if (DataGridResults.SelectedItem is not FileItem selected) return;
        var filtered = ViewModel.GetFilesWithFolderPath(selected.DirectoryPath);
        await SelectItemsInBatchesAsync(filtered);
    }

    private async void MenuItemSelectFilesWithDrivePath_Click(object sender, RoutedEventArgs e)
    {
        if (DataGridResults.SelectedItem is not FileItem selected) return;
        // For example, "C:\Data\Photos" gives "C:\". A path with no root gives an empty or null
        // result, and the method then returns without selecting anything.
        string? driveRoot = Path.GetPathRoot(selected.DirectoryPath);
        if (string.IsNullOrEmpty(driveRoot)) return;
        var filtered = ViewModel.GetFilesWithDrivePath(driveRoot);
        await SelectItemsInBatchesAsync(filtered);
    }

    /// <summary>
    /// The token from `BeginSelection` is passed to the grid helper. Progress updates
    /// `SelectionProgress`, and the count callback writes status text such as "Selecting... 1,500
    /// of 3,000". The `finally` block calls `EndSelection` and restores the saved status, whether
    /// the run completes, is cancelled or throws.
    /// </summary>
    private async Task SelectItemsInBatchesAsync(IList<FileItem> items)
    {
        var cts = ViewModel.BeginSelection();
        var savedStatus = ViewModel.StatusText;
        try
        {
            await DataGridResults.SelectItemsInBatchesAsync(
                items, cts.Token,
                progress => ViewModel.SelectionProgress = progress,
                (selected, total) => ViewModel.StatusText = $"Selecting... {selected:N0} of {total:N0}");
        }
        finally
        {
            ViewModel.EndSelection();
            ViewModel.StatusText = savedStatus;
        }
    }
}
