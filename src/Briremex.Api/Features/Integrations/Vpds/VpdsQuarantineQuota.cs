using System.Collections.Concurrent;

namespace Briremex.Api.Features.Integrations.Vpds;

/// <summary>
/// Denný limit nepodpísaných tiel (karanténa) na jednu adresu klienta – obrana proti zaplneniu karantény.
/// Počíta sa v pamäti procesu po dňoch UTC.
/// </summary>
public sealed class VpdsQuarantineQuota
{
    /// <summary>
    /// Each address keeps only its current day and count. A new day replaces the entry instead of
    /// adding to it.
    /// </summary>
    private readonly ConcurrentDictionary<string, (DateOnly Day, int Count)> _taken = new();

    /// <summary>Započíta jedno telo z adresy; false, keď adresa dnes limit vyčerpala.</summary>
    public bool TryTake(string address, DateTime now, int perDay)
    {
        var day = DateOnly.FromDateTime(now);
        // A limit of zero or less rejects every body.
        if (perDay <= 0) return false;
        while (true)
        {
            if (!_taken.TryGetValue(address, out var current))
            {
                // Stale days are pruned only when a new address is added, so the map stays bounded
                // by one day's addresses.
                if (_taken.TryAdd(address, (day, 1))) { Prune(day); return true; }
                // Another thread added this address first; retry against its entry.
                continue;
            }
            // A new day restarts the count at 1.
            var next = current.Day == day ? (day, current.Count + 1) : (day, 1);
            if (next.Item2 > perDay) return false;
            // Compare-and-swap: if the entry changed concurrently, loop and recompute.
            if (_taken.TryUpdate(address, next, current)) return true;
        }
    }

    private void Prune(DateOnly today)
    {
        foreach (var (key, value) in _taken)
            if (value.Day != today) _taken.TryRemove(new KeyValuePair<string, (DateOnly, int)>(key, value));
    }
}
