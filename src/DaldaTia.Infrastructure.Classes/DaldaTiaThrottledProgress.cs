using System;

namespace DaldaTia.Infrastructure.Classes;

/// <summary>
/// Wraps <see cref="IProgress{T}" /> so high-frequency reports do not
/// flood the UI marshaller.
/// </summary>
public sealed class DaldaTiaThrottledProgress : IProgress<string>
{
    public const int DEFAULT_INTERVAL_MILLISECONDS = 100;

    private readonly IProgress<string>? _inner;
    private readonly int _intervalMilliseconds;

    // Initialised so the first report is always forwarded regardless of
    // interval.
    private long _lastReportTicks;

    public DaldaTiaThrottledProgress(IProgress<string>? inner,
        int intervalMilliseconds = DEFAULT_INTERVAL_MILLISECONDS)
    {
        _inner = inner;
        // A negative interval clamps to 0, and 0 forwards every report apart from compare-exchange
        // losers.
        _intervalMilliseconds = Math.Max(0, intervalMilliseconds);
        // Backdating by one interval makes the first now minus last difference at least the
        // interval.
        _lastReportTicks = Environment.TickCount64 - _intervalMilliseconds;
    }

    public void Report(string value)
    {
        if (_inner == null)
            return;

        long now = Environment.TickCount64;
        long last = System.Threading.Interlocked.Read(ref _lastReportTicks);

        // TickCount64 is a monotonic millisecond count, so wall-clock changes do not affect
        // throttling.
        if (now - last < _intervalMilliseconds)
            return;

        // Interlocked compare-exchange so concurrent reports cannot both
        // claim the same interval slot.
        if (System.Threading.Interlocked.CompareExchange(ref _lastReportTicks,
                now, last) != last)
            return;

        _inner.Report(value);
    }

    /// <summary>
    /// Bypasses the throttle for milestone events such as phase transitions,
    /// so a rapid stage change is not discarded mid-interval.
    /// </summary>
    public void ReportImmediate(string value) => _inner?.Report(value);
}
