/*
 * Manages warehouse stock closings, which are cut-off dates through which stock movements are
 * frozen, and exposes HTTP endpoints to list, preview, create and cancel them. The effective lock
 * is the greatest ClosedThrough among closings with no CancelledAt. EnsureOpenAsync compares a
 * movement date against that lock and throws a conflict. CreateAsync runs PreviewAsync first,
 * refuses when stock is negative or drafts remain in the window, and stores the preview totals on
 * the closing. Cancelling is allowed only for the newest active closing, which moves the lock back
 * to the previous one.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features;

/// <summary>Uzávierky skladu: pre dátumy ≤ dňa uzávierky nie je možné zadávať, meniť ani
/// mazať pohyby. Platí posledná vykonaná (nezrušená) uzávierka; zrušiť možno iba poslednú. Uzávierku možno
/// vykonať iba vtedy, keď je sklad v poriadku: žiadny záporný stav a žiadny nezaúčtovaný pohyb do dňa
/// uzávierky.</summary>
public static class StockClosings
{
    /// <summary>Posledný už vykonaný (nezrušený) deň uzávierky skladu.</summary>
    public static async Task<DateOnly?> LockedThroughAsync(AppDbContext db) =>
        await db.StockClosings.Where(c => c.CancelledAt == null).MaxAsync(c => (DateOnly?)c.ClosedThrough);

    /// <summary>Pohyb/príjemka s dátumom ≤ uzávierka nemožno zadať ani zmeniť.</summary>
    public static async Task EnsureOpenAsync(AppDbContext db, DateOnly date)
    {
        var locked = await LockedThroughAsync(db);
        // The check is inclusive: with a lock of 31. 3., a date of 31. 3. conflicts and 1. 4.
        // passes. With no active closing, locked is null and every date passes.
        if (locked is { } lt && date <= lt)
            throw ApiException.Conflict($"Sklad je uzavretý do {lt:d. M. yyyy} (uzávierka skladu) – pre opravu najprv zrušte uzávierku skladu.");
    }

    public static void MapStockClosings(this RouteGroupBuilder g)
    {
        var c = g.MapGroup("/stock/closings");

        c.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var locked = await LockedThroughAsync(db);
            // The list includes cancelled closings. It is ordered by closing date, newest first,
            // with ties broken by the later CreatedAt, the same order CancelAsync uses to find the
            // last closing.
            var items = await db.StockClosings.OrderByDescending(c => c.ClosedThrough).ThenByDescending(c => c.CreatedAt).ToListAsync();
            return Results.Ok(new StockClosingStatusDto(locked, NextDate(locked), items.Select(Dto).ToList()));
        });

        // Náhľad pred vykonaním: koľko pohybov vstúpi do uzávierky, súčty príjemok, výdajok a presunov,
        // hodnota skladu oproti zostatku skladových účtov a záporné stavy.
        c.MapGet("/preview", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or unparsable through query value gives a 400 before any data is read.
            if (!DateOnly.TryParse(req.Query["through"], out var through))
                throw ApiException.BadRequest("Zadajte dátum uzávierky.");
            return Results.Ok(await PreviewAsync(db, through));
        });

        c.MapPost("", async (StockClosingInput input, AppDbContext db, ICompanyContext cc) =>
        {
            // The company id returned by RequireCompany is stamped onto the new closing.
            var x = await CreateAsync(db, cc.RequireCompany(), input);
            return Results.Created($"/api/stock/closings/{x.Id}", Dto(x));
        });

        c.MapPost("/{id:guid}/cancel", async (Guid id, AppDbContext db) => Results.Ok(Dto(await CancelAsync(db, id))));
    }

    public static async Task<StockClosing> CreateAsync(AppDbContext db, Guid companyId, StockClosingInput input)
    {
        var locked = await LockedThroughAsync(db);
        // The new date must be strictly after the current lock, so re-closing the same day is
        // rejected.
        if (locked is { } lt && input.ClosedThrough <= lt)
            throw ApiException.Conflict($"Sklad je už uzavretý do {lt:d. M. yyyy}.");
        // Future dates are rejected, so the valid range is from the day after the lock through
        // today.
        if (input.ClosedThrough > DateOnly.FromDateTime(DateTime.Today))
            throw ApiException.BadRequest("Dátum uzávierky skladu nemôže byť v budúcnosti.");

        var pv = await PreviewAsync(db, input.ClosedThrough);
        // The message lists at most five negative rows and appends an ellipsis when more exist.
        if (pv.Negative is { Count: > 0 } neg)
            throw ApiException.Conflict($"K {input.ClosedThrough:d. M. yyyy} je v sklade záporný stav: {string.Join(", ", neg.Take(5).Select(n => $"{n.WarehouseCode} {n.ItemCode} {n.Quantity}"))}{(neg.Count > 5 ? " …" : "")} – uzávierku skladu nemožno vykonať (príručka 6-17).");
        // The wording is chosen by count: one form for 1, another for 2 to 4, and a third for 5 or
        // more.
        if (pv.DraftCount > 0)
            throw ApiException.Conflict($"Do {input.ClosedThrough:d. M. yyyy} {(pv.DraftCount == 1 ? "je 1 nezaúčtovaný skladový pohyb" : pv.DraftCount < 5 ? $"sú {pv.DraftCount} nezaúčtované skladové pohyby" : $"je {pv.DraftCount} nezaúčtovaných skladových pohybov")} – zaúčtujte ich alebo zmažte.");

        // Blank notes are stored as null. The counts and values are copied from the preview, so
        // the closing keeps a snapshot taken at creation.
        var closing = new StockClosing
        {
            CompanyId = companyId, ClosedThrough = input.ClosedThrough,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
            MovementCount = pv.MovementCount, ReceiptsValue = pv.ReceiptsValue, IssuesValue = pv.IssuesValue,
            StockValue = pv.StockValue, LedgerValue = pv.LedgerValue
        };
        db.StockClosings.Add(closing);
        await db.SaveChangesAsync();
        return closing;
    }

    public static async Task<StockClosing> CancelAsync(AppDbContext db, Guid id)
    {
        var x = await db.StockClosings.FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Uzávierka skladu");
        if (x.CancelledAt != null) throw ApiException.Conflict("Uzávierka skladu je už zrušená.");
        // This query cannot come up empty, because x itself is active. Only the top closing, by
        // date and then by creation time, may be cancelled.
        var last = await db.StockClosings.Where(x => x.CancelledAt == null).OrderByDescending(x => x.ClosedThrough).ThenByDescending(x => x.CreatedAt).FirstAsync();
        if (last.Id != x.Id) throw ApiException.Conflict("Zrušiť možno iba poslednú uzávierku skladu.");
        // The row is marked rather than deleted, so it stays in history while LockedThroughAsync
        // ignores it.
        x.CancelledAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return x;
    }

    public static async Task<StockClosingPreviewDto> PreviewAsync(AppDbContext db, DateOnly through)
    {
        // For example, a lock of 31. 1. gives a window from 1. 2. through the requested date. With
        // no lock the window starts at DateOnly.MinValue.
        var locked = await LockedThroughAsync(db);
        // Do novej uzávierky vstupujú iba pohyby po poslednej (nezrušenej) uzávierke.
        var from = locked?.AddDays(1) ?? DateOnly.MinValue;

        var movements = await db.StockMovements.Where(m => m.Date <= through && m.Date >= from).ToListAsync();
        // Movements in the window that are not Posted are counted as drafts, and these block
        // CreateAsync.
        var posted = movements.Where(m => m.Status == StockMovementStatus.Posted).ToList();
        var avg = await StockEndpoints.AvgPricesAsOfAsync(db, through);
        var codes = await db.StockItems.ToDictionaryAsync(i => i.Id, i => i.Code);

        var warehouses = await db.Warehouses.OrderBy(w => w.Code).ToListAsync();
        var rows = new List<StockClosingWarehouseRow>();
        var negative = new List<StockNegativeRow>();
        foreach (var w in warehouses)
        {
            var q = await StockEndpoints.QuantitiesAsOfAsync(db, through, w.Id);
            // Item ids missing from the item dictionary are shown with the code "?".
            negative.AddRange(q.Where(kv => kv.Value < 0)
                .Select(kv => new StockNegativeRow(w.Code, codes.GetValueOrDefault(kv.Key, "?"), kv.Value)));
            // Value is quantity times the average price as of through; an item without a price
            // contributes 0. For example, 10 × 2.50 gives 25.00.
            var stockValue = q.Sum(kv => kv.Value * avg.GetValueOrDefault(kv.Key));
            // The ledger balance of the warehouse's stock account is shown beside the computed
            // value so the two can be compared.
            var ledger = await LedgerBalanceAsync(db, w.StockAccount, through);
            rows.Add(new StockClosingWarehouseRow(w.Id, w.Code, w.Name, w.StockAccount,
                posted.Count(m => m.WarehouseId == w.Id), Money.R2(stockValue), ledger));
        }

        // Receipt, issue and adjustment totals use posted movements only. The stock and ledger
        // grand totals are sums of the already rounded warehouse rows.
        return new StockClosingPreviewDto(through,
            posted.Count, movements.Count - posted.Count,
            Money.R2(posted.Where(m => m.Type == StockMovementType.Receipt).Sum(m => m.TotalValue)),
            Money.R2(posted.Where(m => m.Type == StockMovementType.Issue).Sum(m => m.TotalValue)),
            Money.R2(posted.Where(m => m.Type == StockMovementType.Adjustment).Sum(m => m.TotalValue)),
            Money.R2(rows.Sum(r => r.StockValue)), Money.R2(rows.Sum(r => r.LedgerValue)),
            rows, negative);
    }

    /// <summary>Zostatok skladového syntetického účtu v hlavnej knihe k dátumu.</summary>
    private static async Task<decimal> LedgerBalanceAsync(AppDbContext db, string account, DateOnly through)
    {
        // Lines are joined to entries dated on or before through and summed as debit minus credit.
        // The nullable cast makes an account with no lines yield null, which becomes 0.
        decimal? v = await db.JournalLines
            .Join(db.JournalEntries.Where(e => e.Date <= through), l => l.JournalEntryId, e => e.Id, (l, e) => l)
            .Where(l => l.AccountNumber == account)
            .SumAsync(l => (decimal?)(l.Debit - l.Credit));
        return Money.R2(v ?? 0);
    }

    private static DateOnly NextDate(DateOnly? locked)
    {
        // Ďalšia uzávierka: koniec mesiaca nasledujúceho po poslednej uzávierke, najviac dnešok;
        // bez uzávierky koniec minulého mesiaca.
        var today = DateOnly.FromDateTime(DateTime.Today);
        if (locked is { } lt)
        {
            // For example, a lock of 31. 1. 2024 gives n = 1. 2. and a next date of 29. 2. 2024. A
            // lock of 15. 3. gives 31. 3. With no lock and today 10. 5., the result is 30. 4.
            var n = lt.AddDays(1);
            var next = new DateOnly(n.Year, n.Month, DateTime.DaysInMonth(n.Year, n.Month));
            return next > today ? today : next;
        }
        return new DateOnly(today.Year, today.Month, 1).AddDays(-1);
    }

    public static StockClosingDto Dto(StockClosing c) => new(c.Id, c.ClosedThrough, c.CreatedAt, c.CancelledAt,
        c.Note, c.MovementCount, c.ReceiptsValue, c.IssuesValue, c.StockValue, c.LedgerValue);
}
