using System.Windows.Input;

namespace DaldaTia.Infrastructure.WPF;

/// <summary>
/// Shows the given cursor over the whole application until disposed, then puts the earlier one back.
/// </summary>
public sealed class DaldaTiaCursorManager : IDisposable
{
    private readonly Cursor? _previousCursor;

    public DaldaTiaCursorManager(Cursor cursor)
    {
        _previousCursor = Mouse.OverrideCursor;
        Mouse.OverrideCursor = cursor;
    }

    public void Dispose()
    {
        Mouse.OverrideCursor = _previousCursor;
    }
}
