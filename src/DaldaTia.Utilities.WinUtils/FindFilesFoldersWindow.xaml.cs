/*
 * Code-behind for a window that lists file and folder search results in a flat, ungrouped data
 * grid. The constructor creates the view model, sets the window title and the name column's header
 * from it, and binds it as `DataContext`. Loading runs the search, and closing is forwarded to the
 * view model. Deletion, Ctrl+A and batched selection follow the same flow as the duplicate-files
 * window. Column sorting is handed to the `ApplyTriStateSort` grid helper.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Infrastructure.WPF.Services;
using DaldaTia.Utilities.WinUtils.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Concurrent;
using System.Linq;

namespace DaldaTia.Utilities.WinUtils;

[SupportedOSPlatform("windows")]
public partial class FindFilesFoldersWindow : DaldaTiaBaseWindow
{
    private FindFilesFoldersViewModel ViewModel { get; }
    
    public FindFilesFoldersWindow(string parentTitle, ConcurrentDictionary<string, string> searchFolders,
        IDaldaTiaClipboardService clipboardService, IDaldaTiaFileOperationService fileOperationService)
    {
        InitializeComponent();
        
        ViewModel = new FindFilesFoldersViewModel(parentTitle, searchFolders, new DaldaTiaDialogService(this), clipboardService, fileOperationService);
        
        Title = ViewModel.WindowTitle;
        // The header text is read once here, so a later change to `NameColumnHeader` is not
        // reflected in the column.
        ColumnName.Header = ViewModel.NameColumnHeader;
        
        DataContext = ViewModel;
    }
    
    private async void DaldaTiaBaseWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Starts the search as soon as the window is loaded. This is async void, so the handler
        // itself is not awaited by WPF.
        await ViewModel.RunSearchAsync();
    }
    
    private void DaldaTiaBaseWindow_Closing(object? sender, CancelEventArgs? e)
    {
        ViewModel.OnClosing();
    }

    private void DataGridResults_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // We only allow open file location if only one item is selected
        ViewModel.CanOpenLocation = DataGridResults.SelectedItems.Count == 1;
    }
    
    private async void MenuItemDeleteSelectedFiles_Click(object sender, RoutedEventArgs e)
    {
        // While a deletion is running, the menu command does nothing. The selected rows are copied
        // into a list before awaiting the delete.
        if (ViewModel.IsDeleting) return;
        
        var itemsToDelete = new List<FileItem>();
        itemsToDelete.AddRange(DataGridResults.SelectedItems.Cast<FileItem>());
        await ViewModel.DeleteSelectedFilesAsync(itemsToDelete);
    }

    private async void DataGridResults_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Select all items on Ctrl+A
        if (e is { Key: Key.A, KeyboardDevice: { Modifiers: ModifierKeys.Control } })
        {
            if (DataGridResults.Items.Count > 0)
            {
                e.Handled = true;
                // Selects every row of a snapshot of `Results`, not only the rows currently
                // visible in the grid.
                var allItems = ViewModel.Results.ToList();
                await SelectItemsInBatchesAsync(allItems);
            }
        }
        // Delete files on Delete key
        else if (e.Key == Key.Delete && DataGridResults.SelectedItems.Count > 0)
        {
            e.Handled = true;
            // Pressing Delete during a running deletion is consumed but starts nothing new.
            if (ViewModel.IsDeleting) return;
            
            var itemsToDelete = new List<FileItem>();
            itemsToDelete.AddRange(DataGridResults.SelectedItems.Cast<FileItem>());
            await ViewModel.DeleteSelectedFilesAsync(itemsToDelete);
        }
    }
    
    private async Task SelectItemsInBatchesAsync(IList<FileItem> items)
    {
        // The `finally` block below always ends the selection and restores the previous status
        // text, even when the batch run is cancelled or throws.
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
    
    private void DataGridResults_Sorting(object sender, DataGridSortingEventArgs e)
    {
        // Suppresses the DataGrid's built-in sort before the helper applies its own sort to the
        // grid.
        e.Handled = true;
        DataGridResults.ApplyTriStateSort(e);
    }
}
