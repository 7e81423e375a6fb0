namespace Briremex.Api.Features.Ops;

/// <summary>
/// Decide uses Most for the newest dump, First for the daily window, Second for the monthly pick,
/// Third for the yearly pick and for every pruned dump, and Unexpected for unrecognised names.
/// </summary>
public enum RetentionReason { Most, First, Second, Third, Unexpected }

/// <summary>Rozhodnutie uchovania jednej zálohy.</summary>
/// <param name="Key">Kľúč zálohy v úložisku.</param>
/// <param name="Keep">Či sa záloha uchová.</param>
/// <param name="Reason">Dôvod rozhodnutia.</param>
public sealed record RetentionDecision(string Key, bool Keep, RetentionReason Reason);

/// <summary>Ktoré zálohy ostanú: vždy najnovšia, všetky z posledných <c>DailyDays</c> dní, prvá z každého mesiaca
/// za <c>MonthlyMonths</c> mesiacov a prvá z každého roka za <c>YearlyYears</c> rokov. Objekt s nerozpoznaným
/// názvom sa nikdy nemaže; súbor <c>.sha256</c> zdieľa osud svojho dumpu.</summary>
public static class BackupRetention
{
    public static IReadOnlyList<RetentionDecision> Decide(IEnumerable<string> keys, DateTimeOffset now, BackupOptions.RetentionOptions r)
    {
        var all = keys.ToList();
        // Checksum files are left out here, so they never count as newest or as first of a month
        // or year.
        var dumps = all.Select(BackupObjectName.Parse).Where(o => o is { IsChecksum: false }).Select(o => o!)
            .OrderByDescending(o => o.Timestamp).ToList();
        var newest = dumps.FirstOrDefault()?.Key;
        // Month and year come from the UTC timestamp; MinBy picks the oldest dump in each group.
        var firstOfMonth = dumps.GroupBy(o => (o.Timestamp.Year, o.Timestamp.Month)).Select(g => g.MinBy(o => o.Timestamp)!.Key).ToHashSet();
        var firstOfYear = dumps.GroupBy(o => o.Timestamp.Year).Select(g => g.MinBy(o => o.Timestamp)!.Key).ToHashSet();
        var kept = new Dictionary<string, RetentionDecision>();
        foreach (var o in dumps)
        {
            var age = now - o.Timestamp;
            // Branches are tried in order, so the newest dump is kept even when it is outside
            // every window. Daily age may equal DailyDays; the monthly and yearly cut-offs are
            // exclusive.
            kept[o.Key] = o.Key == newest ? new(o.Key, true, RetentionReason.Most)
                : age <= TimeSpan.FromDays(r.DailyDays) ? new(o.Key, true, RetentionReason.First)
                : firstOfMonth.Contains(o.Key) && o.Timestamp > now.AddMonths(-r.MonthlyMonths) ? new(o.Key, true, RetentionReason.Second)
                : firstOfYear.Contains(o.Key) && o.Timestamp > now.AddYears(-r.YearlyYears) ? new(o.Key, true, RetentionReason.Third)
                : new(o.Key, false, RetentionReason.Third);
        }
        // One decision per input key, in input order. A checksum takes its dump's decision under
        // its own key; a checksum whose dump is absent is pruned.
        return all.Select(k => BackupObjectName.Parse(k) switch
        {
            null => new RetentionDecision(k, true, RetentionReason.Unexpected),
            { IsChecksum: true } c => kept.TryGetValue(c.DumpKey, out var d) ? d with { Key = k } : new RetentionDecision(k, false, RetentionReason.Third),
            var o => kept[o.Key],
        }).ToList();
    }
}
