using System.Windows;

namespace DaldaTia.Infrastructure.WPF.Services;

/// <summary>
/// Calls WPF's Clipboard, so it must run on an STA thread.
/// </summary>
public sealed class DaldaTiaClipboardService : IDaldaTiaClipboardService
{
    public void SetText(string text)
    {
        Clipboard.SetText(text);
    }
}
