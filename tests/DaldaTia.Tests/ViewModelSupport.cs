using System.Collections.Concurrent;
using DaldaTia.Infrastructure.WPF.Services;

namespace DaldaTia.Tests;

/// <summary>
/// Runs view-model code on one thread with a synchronization context of its own, as the dispatcher
/// runs it in the program: progress reports and awaits post back to it, and every post runs before
/// Run returns, so StatusText then holds the last report the window would show.
/// </summary>
public sealed class SingleThreadContext : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _posted = new();

    public override void Post(SendOrPostCallback d, object? state) => _posted.Add((d, state));

    public static void Run(Func<Task> action)
    {
        SynchronizationContext? previous = Current;
        var context = new SingleThreadContext();
        SetSynchronizationContext(context);

        try
        {
            Task task = action();
            // Wakes the loop when the task ends on another thread.
            task.ContinueWith(_ => context.Post(_ => { }, null), TaskScheduler.Default);

            while (!task.IsCompleted)
            {
                var (callback, state) = context._posted.Take();
                callback(state);
            }

            while (context._posted.TryTake(out var posted))
                posted.Callback(posted.State);

            task.GetAwaiter().GetResult();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}

/// <summary>Records the messages shown and answers every Confirm as the test says.</summary>
public sealed class TestDialogService : IDaldaTiaDialogService
{
    public bool ConfirmAnswer { get; set; } = true;

    public List<string> Shown { get; } = new();

    public void ShowInfo(string message, string title, double widthFactor, double heightFactor, string buttonText = "OK") => Shown.Add(message);

    public bool Confirm(string message, string title, string confirmText, string cancelText) => ConfirmAnswer;
}

public sealed class TestClipboardService : IDaldaTiaClipboardService
{
    public string? Text { get; private set; }

    public void SetText(string text) => Text = text;
}

/// <summary>Deletes the file for real, and throws for the path the test names.</summary>
public sealed class TestFileOperationService : IDaldaTiaFileOperationService
{
    public string? FailingPath { get; set; }

    public void DeleteToRecycleBin(string path)
    {
        if (path == FailingPath)
            throw new IOException("The file is in use: " + path);

        File.Delete(path);
    }

    public void OpenLocation(string path) => throw new NotSupportedException();
}
