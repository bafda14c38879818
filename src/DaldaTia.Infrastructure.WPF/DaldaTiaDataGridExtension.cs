using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DaldaTia.Infrastructure.WPF;

/// <summary>
/// Sorting, sizing and selection helpers for the results grids.
/// </summary>
public static class DaldaTiaDataGridExtension
{
    private const int SELECTION_BATCH_SIZE = 500;

    /// <summary>
    /// The three-state sort cycle: none, ascending, descending, none.
    /// </summary>
    public static ListSortDirection? NextSortDirection(this ListSortDirection? current) => current switch
    {
        null => ListSortDirection.Ascending,
        ListSortDirection.Ascending => ListSortDirection.Descending,
        _ => null
    };

    public static void ClearColumnSortDirections(this DataGrid dataGrid)
    {
        foreach (DataGridColumn column in dataGrid.Columns)
            column.SortDirection = null;
    }

    /// <summary>
    /// Sorts the grid by the clicked column in the next direction of the cycle; the third click
    /// puts the rows back in their loaded order.
    /// </summary>
    public static void ApplyTriStateSort(this DataGrid dataGrid, DataGridSortingEventArgs e)
    {
        ListSortDirection? direction = e.Column.SortDirection.NextSortDirection();

        dataGrid.Items.SortDescriptions.Clear();
        dataGrid.ClearColumnSortDirections();

        if (direction is ListSortDirection sortDirection && !string.IsNullOrEmpty(e.Column.SortMemberPath))
        {
            dataGrid.Items.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, sortDirection));
            e.Column.SortDirection = sortDirection;
        }
    }

    /// <summary>
    /// Shares the width left over by the columns from <paramref name="sharedColumnCount"/> on
    /// among the first columns, each taking its given fraction.
    /// </summary>
    public static void DistributeRemainingWidth(this DataGrid dataGrid, double width, int sharedColumnCount,
        (int Index, double Min)[] minimums)
    {
        // The vertical scroll bar's room is kept free, so the shared columns never need a horizontal one.
        double remaining = Math.Max(0, width - System.Windows.SystemParameters.VerticalScrollBarWidth
            - dataGrid.Columns.Skip(sharedColumnCount).Sum(column => column.ActualWidth));

        foreach ((int index, double fraction) in minimums)
        {
            if (index < dataGrid.Columns.Count)
                dataGrid.Columns[index].Width = new DataGridLength(remaining * fraction);
        }
    }

    /// <summary>
    /// Selects the items a batch at a time, yielding to the dispatcher between batches; a cancel
    /// stops with the items selected so far.
    /// </summary>
    public static async Task SelectItemsInBatchesAsync<T>(this DataGrid dataGrid, IList<T> items,
        CancellationToken cancellationToken, Action<double> progress, Action<int, int> status)
    {
        dataGrid.SelectedItems.Clear();

        for (int index = 0; index < items.Count; index += SELECTION_BATCH_SIZE)
        {
            if (cancellationToken.IsCancellationRequested)
                return;

            foreach (T item in items.Skip(index).Take(SELECTION_BATCH_SIZE))
                dataGrid.SelectedItems.Add(item);

            int selected = Math.Min(index + SELECTION_BATCH_SIZE, items.Count);
            progress(selected * 100.0 / items.Count);
            status(selected, items.Count);
            await Dispatcher.Yield(DispatcherPriority.Background);
        }
    }
}
