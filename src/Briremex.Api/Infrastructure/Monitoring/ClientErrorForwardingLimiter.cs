namespace Briremex.Api.Infrastructure.Monitoring;

/// <summary>
/// Caps how many client errors per minute the API forwards to Sentry, using one fixed
/// per-minute counter. 0 disables the cap.
/// </summary>
public sealed class ClientErrorForwardingLimiter
{
    private static readonly TimeSpan Window = TimeSpan.FromMinutes(1);

    private readonly TimeProvider _clock;
    private readonly object _lock = new();
    private DateTimeOffset _windowStart;
    private int _count;
    private bool _saturated;

    public ClientErrorForwardingLimiter(int perMinute, TimeProvider clock)
    {
        _clock = clock;
        _windowStart = _clock.GetUtcNow();
        PerMinute = perMinute;
    }

    public int PerMinute { get; }

    /// <summary>Reserves forwarding capacity. <paramref name="firstRejection"/> is true exactly once per
    /// saturated minute, so the caller can log one "cap reached" line instead of one per dropped event.</summary>
    public bool TryAcquire(out bool firstRejection)
    {
        firstRejection = false;
        // Negative values disable the cap as well, and this path takes no lock.
        if (PerMinute <= 0) return true;

        lock (_lock)
        {
            var now = _clock.GetUtcNow();
            // The window restarts at the first call a full minute after the last restart, not on
            // clock-minute boundaries.
            if (now - _windowStart >= Window)
            {
                _windowStart = now;
                _count = 0;
            }

            if (_count < PerMinute)
            {
                _count++;
                // Any granted slot clears the flag, so the next saturation reports a first
                // rejection again.
                _saturated = false;
                return true;
            }

            firstRejection = !_saturated;
            _saturated = true;
            return false;
        }
    }
}
