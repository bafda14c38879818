/*
 * Code-behind for a window that runs the view model's touch operation as soon as it loads and
 * shows the results in a data grid. The constructor creates `WindowsTouchViewModel` with a dialog
 * service for this window, sets the title and binds the view model as `DataContext`. Closing is
 * forwarded to `OnClosing`. The grid enables open-location only for a single selected row, and its
 * sorting is replaced by the `ApplyTriStateSort` helper.
 */
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Infrastructure.WPF.Services;
using DaldaTia.Utilities.WinUtils.ViewModels;
using System.Collections.Concurrent;

namespace DaldaTia.Utilities.WinUtils;

[SupportedOSPlatform("windows")]
public partial class WindowsTouchWindow : DaldaTiaBaseWindow
{
    private WindowsTouchViewModel ViewModel { get; }

    public WindowsTouchWindow(string parentTitle, ConcurrentDictionary<string, string> searchFolders,
        IDaldaTiaClipboardService clipboardService, IDaldaTiaFileOperationService fileOperationService)
    {
        InitializeComponent();

        ViewModel = new WindowsTouchViewModel(parentTitle, searchFolders, new DaldaTiaDialogService(this), clipboardService, fileOperationService);

        Title = ViewModel.WindowTitle;
        DataContext = ViewModel;
    }

    private async void DaldaTiaBaseWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The operation starts as soon as the window loads, with no separate user step. This is
        // async void, so WPF does not await it.
        await ViewModel.RunTouchAsync();
    }

    private void DaldaTiaBaseWindow_Closing(object? sender, CancelEventArgs? e)
    {
        ViewModel.OnClosing();
    }

    private void DataGridResults_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        // Open-location stays enabled only while exactly one row is selected.
        ViewModel.CanOpenLocation = DataGridResults.SelectedItems.Count == 1;
    }

    private void DataGridResults_Sorting(object sender, DataGridSortingEventArgs e)
    {
        // Marking the event handled stops the built-in DataGrid sort, so the helper alone decides
        // the order.
        e.Handled = true;
        DataGridResults.ApplyTriStateSort(e);
    }
}
