using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DaldaTia.Infrastructure.Classes;
using DaldaTia.Infrastructure.WPF.Services;

namespace DaldaTia.Infrastructure.WPF;

/// <summary>
/// The base of a results window's view model: runs the operation with progress and cancel, loads
/// and deletes rows in batches that keep the window responsive, and holds the copy, open-location,
/// options and cancel commands.
/// </summary>
public abstract partial class DaldaTiaResultsViewModelBase<T> : ObservableObject
{
    private const int DELETE_BATCH_SIZE = 20;

    private readonly IDaldaTiaClipboardService _clipboardService;
    private CancellationTokenSource? _operationCancellation;
    private CancellationTokenSource? _selectionCancellation;

    #region Constructor(s)

    protected DaldaTiaResultsViewModelBase(string windowTitle, IDaldaTiaDialogService dialogService,
        IDaldaTiaClipboardService clipboardService, IDaldaTiaFileOperationService fileOperationService)
    {
        WindowTitle = windowTitle;
        DialogService = dialogService;
        _clipboardService = clipboardService;
        FileOperationService = fileOperationService;
    }

    #endregion Constructor(s)

    #region Properties

    public string WindowTitle { get; }

    public IDaldaTiaDialogService DialogService { get; }

    public IDaldaTiaFileOperationService FileOperationService { get; }

    [ObservableProperty]
    private ObservableCollection<T> _results = new ObservableCollection<T>();

    [ObservableProperty]
    private string _statusText = string.Empty;

    /// <summary>The share of a batched selection done so far, 0 to 100.</summary>
    [ObservableProperty]
    private double _selectionProgress;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenLocationCommand))]
    private bool _canOpenLocation;

    [ObservableProperty]
    private bool _isDeleting;

    #endregion Properties

    #region Overridables

    protected abstract string OperationCancelledStatus { get; }

    /// <summary>The options the operation ran with, shown by the options command.</summary>
    protected abstract string OperationOptionsText { get; }

    protected abstract string DirectoryPathOf(T item);

    protected abstract string FullPathOf(T item);

    /// <summary>One path per line; a derived class may group them.</summary>
    protected virtual string FormatPathsForClipboard(IEnumerable<T> items, Func<T, string> pathSelector, bool deduplicate)
        => DaldaTiaTextListFormatter.Format(items.Select(pathSelector), deduplicate);

    /// <summary>Called after a cancelled operation, to drop what it left half done.</summary>
    protected virtual void OnOperationCancelled()
    {
    }

    #endregion Overridables

    #region Operation

    /// <summary>
    /// Runs the operation with its progress going to StatusText; a cancel shows
    /// OperationCancelledStatus. A new run cancels one still going.
    /// </summary>
    protected async Task RunOperationAsync(Func<CancellationToken, IProgress<string>, Task> operation)
    {
        _operationCancellation?.Cancel();
        using CancellationTokenSource cancellation = new CancellationTokenSource();
        _operationCancellation = cancellation;
        Progress<string> progress = new Progress<string>(status => StatusText = status);

        try
        {
            await operation(cancellation.Token, progress);
        }
        // A run replaced by a newer one ends quietly, so it cannot clear what the newer run shows.
        catch (OperationCanceledException) when (_operationCancellation == cancellation)
        {
            StatusText = OperationCancelledStatus;
            OnOperationCancelled();
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            if (_operationCancellation == cancellation)
                _operationCancellation = null;
        }
    }

    /// <summary>
    /// Fills a new Results collection a batch at a time, yielding to the dispatcher between batches
    /// so the grid stays responsive.
    /// </summary>
    protected async Task LoadResultsInBatchesAsync(List<T> items, CancellationToken cancellationToken,
        IProgress<string> progress, Func<int, int, string> status, int batchSize = 1000)
    {
        ObservableCollection<T> loadedResults = new ObservableCollection<T>();
        Results = loadedResults;

        for (int index = 0; index < items.Count; index += batchSize)
        {
            cancellationToken.ThrowIfCancellationRequested();

            foreach (T item in items.Skip(index).Take(batchSize))
                loadedResults.Add(item);

            progress.Report(status(loadedResults.Count, items.Count));
            await YieldToDispatcherAsync();
        }
    }

    /// <summary>Lets the dispatcher render and handle input before the next batch.</summary>
    protected static async Task YieldToDispatcherAsync()
    {
        await Dispatcher.Yield(DispatcherPriority.Background);
    }

    public void OnClosing()
    {
        _operationCancellation?.Cancel();
        _selectionCancellation?.Cancel();
    }

    #endregion Operation

    #region Delete

    protected bool ConfirmDelete(string itemLabel)
    {
        return DialogService.Confirm($"Are you sure you want to move the selected {itemLabel} to the Recycle Bin?",
            WindowTitle, "Delete", "Don't Delete");
    }

    /// <summary>
    /// Deletes each item off the dispatcher and removes its row once deleted; an item that fails
    /// keeps its row and its path is returned.
    /// </summary>
    protected async Task<(IList<string> failures, int succeeded)> DeleteItemsAsync(List<T> items, Func<T, string> pathOf,
        Action<T> delete, Action<T> removeRow, Func<int, int, string> status)
    {
        List<string> failures = new List<string>();
        int succeeded = 0;
        IsDeleting = true;

        try
        {
            for (int index = 0; index < items.Count; index++)
            {
                T item = items[index];

                try
                {
                    await Task.Run(() => delete(item));
                    removeRow(item);
                    succeeded++;
                }
                catch (Exception)
                {
                    failures.Add(pathOf(item));
                }

                if ((index + 1) % DELETE_BATCH_SIZE == 0 || index + 1 == items.Count)
                {
                    StatusText = status(index + 1, items.Count);
                    await YieldToDispatcherAsync();
                }
            }
        }
        finally
        {
            IsDeleting = false;
        }

        return (failures, succeeded);
    }

    #endregion Delete

    #region Selection

    /// <summary>
    /// Starts a batched selection; one still running is cancelled first.
    /// </summary>
    public CancellationTokenSource BeginSelection()
    {
        _selectionCancellation?.Cancel();
        _selectionCancellation = new CancellationTokenSource();
        SelectionProgress = 0;
        return _selectionCancellation;
    }

    public void EndSelection()
    {
        SelectionProgress = 0;
    }

    #endregion Selection

    #region Clipboard

    protected static List<T> RowsIn(IList? items) => items?.OfType<T>().ToList() ?? new List<T>();

    protected void CopyToClipboard(string text)
    {
        if (!string.IsNullOrEmpty(text))
            _clipboardService.SetText(text);
    }

    #endregion Clipboard

    #region Commands

    [RelayCommand]
    private void CopyFullPaths(IList? items)
    {
        CopyToClipboard(FormatPathsForClipboard(RowsIn(items), FullPathOf, false));
    }

    [RelayCommand]
    private void CopyFolderPaths(IList? items)
    {
        CopyToClipboard(FormatPathsForClipboard(RowsIn(items), DirectoryPathOf, true));
    }

    [RelayCommand(CanExecute = nameof(CanOpenLocation))]
    private void OpenLocation(IList? items)
    {
        if (RowsIn(items).FirstOrDefault() is T item)
            FileOperationService.OpenLocation(FullPathOf(item));
    }

    [RelayCommand]
    private void ShowOptions()
    {
        DialogService.ShowInfo(OperationOptionsText, WindowTitle, 1.5, 2);
    }

    [RelayCommand]
    private void Cancel()
    {
        _operationCancellation?.Cancel();
    }

    #endregion Commands
}
