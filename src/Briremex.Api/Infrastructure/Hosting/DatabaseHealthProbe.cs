using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>
/// Remembers the last database probe briefly, once for all concurrent callers, so a
/// monitoring loop cannot open more connections against the shared tenant database.
/// Concurrent callers queue behind a single probe and share its answer.
/// </summary>
public sealed class DatabaseHealthProbe
{
    /// <summary>Long enough for a burst of probes, short enough that state changes surface fast.</summary>
    public static readonly TimeSpan Ttl = TimeSpan.FromSeconds(5);

    /// <summary>
    /// A single permit, so at most one probe runs at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Volatile, so the unlocked fast path sees a result that another thread has finished writing.
    /// </summary>
    private volatile Result? _last;
    /// <summary>
    /// The clock the last result is stamped against and the TTL is measured with.
    /// </summary>
    private TimeProvider _clock;

    /// <summary><paramref name="clock"/> stamps and ages the last result against; in production, the system clock.</summary>
    public DatabaseHealthProbe(TimeProvider clock) => _clock = clock;

    /// <returns>Whether the database is up. A check that fails says so rather than throwing.</returns>
    /// <param name="probe">This one check, and only it.</param>
    public async Task<bool> IsUpAsync(Func<CancellationToken, Task<bool>> probe,
        CancellationToken ct = default)
    {
        // The fast path takes no lock while a fresh answer exists.
        if (Fresh() is { } ok)
        {
            return ok;
        }
        // A caller cancelled while waiting here gets OperationCanceledException, not false.
        await _gate.WaitAsync(ct);
        try
        {
            // Someone who queued behind the probe gets its answer rather than opening one more.
            if (Fresh() is { } cached)
            {
                return cached;
            }

            bool up;
            try
            {
                // Awaited rather than handed to a thread-pool thread, so a slow probe holds
                // no thread; the caller's token is passed on to it.
                up = await probe(ct);
            }
            catch (Exception)
            {
                // A probe that throws counts as down and is cached for the TTL like any other
                // answer.
                up = false;
            }
            // A caller that gave up records nothing: its probe may have been cut short.
            if (!ct.IsCancellationRequested)
            {
                // Stamped after the probe finishes, so the TTL counts from its completion.
                _last = new Result(up, _clock.GetUtcNow());
            }
            return up;
        }
        finally
        {
            _gate.Release();
        }
    }

    private bool? Fresh()
    {
        if (_last is not { } last)
        {
            return null;
        }
        var age = _clock.GetUtcNow() - last.At;
        // A result stamped at 12:00:00 is served until just before 12:00:05. A negative age, from
        // a clock set back, counts as stale, so it cannot keep an old answer alive.
        return age >= TimeSpan.Zero && age < Ttl ? last.Ok : null;
    }

    private sealed record Result(bool Ok, DateTimeOffset At);
}
