// Test-only stand-in for the one member of WPF's Dispatcher (WindowsBase, which Linux has not) that
// the linked view models call. Task.Yield posts the rest of the caller to the current
// synchronization context, as the dispatcher does in the program.
using System.Runtime.CompilerServices;

namespace System.Windows.Threading;

public enum DispatcherPriority
{
    Background
}

public static class Dispatcher
{
    public static YieldAwaitable Yield(DispatcherPriority priority) => Task.Yield();
}
