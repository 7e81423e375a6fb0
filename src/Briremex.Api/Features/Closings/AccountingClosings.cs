using System.Data;
using System.Globalization;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.SingleEntry;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Closings;

/// <summary>
/// Closing of the accounting (uzávierka účtovníctva): locking entries and
/// recording the closing (the accounting-year close is the separate <c>Year</c>
/// concern). Two aspects of one thing – the lock stops entries/documents from
/// being edited or posted retroactively.
/// </summary>
public static class AccountingClosings
{
    /// <summary>Date through which the accounting is closed (null = not closed).</summary>
    public static async Task<DateOnly?> LockedThroughAsync(AppDbContext db) =>
        await db.AccountingClosings.Where(c => c.CancelledAt == null)
            .MaxAsync(c => (DateOnly?)c.ClosedThrough);

    /// <summary>Throws Conflict if the date falls into the accounting closing period.</summary>
    public static async Task EnsureOpenAsync(AppDbContext db, DateOnly date)
    {
        // The lock date is inclusive: a date equal to it is already closed.
        var locked = await LockedThroughAsync(db);
        if (locked is DateOnly l && date <= l)
            throw ApiException.Conflict(
                $"Účtovníctvo je uzavreté do {l:d. M. yyyy} (uzávierka účtovníctva) – pre opravu najprv zrušte uzávierku účtovníctva.",
                "period_closed");
    }

    public static async Task<AccountingClosingStatusDto> StatusAsync(AppDbContext db)
    {
        // Cancelled closings stay in the list; only active ones set the lock date.
        var all = await db.AccountingClosings.OrderByDescending(c => c.ClosedThrough)
            .ThenByDescending(c => c.CreatedAt).ToListAsync();
        var locked = all.Where(c => c.CancelledAt == null).Select(c => (DateOnly?)c.ClosedThrough).Max();
        // Only this closing gets canCancel. When ClosedThrough ties, the newest CreatedAt wins.
        var lastId = all.Where(c => c.CancelledAt == null)
            .OrderByDescending(c => c.ClosedThrough).ThenByDescending(c => c.CreatedAt)
            .Select(c => (Guid?)c.Id).FirstOrDefault();
        return new AccountingClosingStatusDto(locked, NextDate(locked), all
            .Select(c => Dto(c, c.Id == lastId)).ToList());
    }

    /// <summary>
    /// Closing of the accounting (uzávierka účtovníctva) upon a new date: locks
    /// non-locked entries up to the date, records the closing. Throws Conflict if
    /// it is not after lockedThrough.
    /// </summary>
    public static async Task<AccountingClosing> CreateAsync(AppDbContext db, Guid companyId,
        AccountingClosingInput input, string? closedBy)
    {
        // GuardClosing may return no transaction, so commits further down check for null.
        await using var tx = await db.GuardClosing(companyId);
        var single = await db.Companies.AnyAsync(c => c.Id == companyId && c.AccountingSystem == AccountingSystem.SingleEntry);
        // Single-entry opens its own transaction only if none is running, so the company lease
        // lock is held until commit.
        await using var singleTx = single && db.Database.CurrentTransaction == null
            ? await db.Database.BeginTransactionAsync() : null;
        // The lease lock is taken before lockedThrough is read, so the checks below see a stable
        // state.
        if (single) await OfflineLeases.LockCompany(db, companyId, default);
        var locked = await LockedThroughAsync(db);
        // The new date must be strictly after the current lock; an equal date is rejected.
        if (locked is DateOnly done && input.ClosedThrough <= done)
            throw ApiException.Conflict(
                $"Účtovníctvo je už uzavreté do {done:d. M. yyyy}.");
        // "Today" is the server's local date.
        if (input.ClosedThrough > DateOnly.FromDateTime(DateTime.Today))
            throw ApiException.BadRequest("Dátum uzávierky účtovníctva nemôže byť v budúcnosti.");
        var fy = await FiscalYears.ForDateAsync(db, companyId, input.ClosedThrough)
            ?? throw ApiException.BadRequest($"Dátum {input.ClosedThrough:d. M. yyyy} nepatrí do žiadneho založeného účtovného roka.");
        if (fy.IsClosed)
            throw ApiException.Conflict($"Účtovný rok {FiscalYears.Label(fy)} je uzavretý.");
        // The range starts after the previous closing (or at the very beginning) so
        // that the lock also catches entries outside the accounting period.
        var from = locked is DateOnly prev ? prev.AddDays(1) : DateOnly.MinValue;
        // ExecuteUpdateAsync runs straight in the database and returns affected rows; entries
        // already locked are not counted.
        var count = await db.JournalEntries
            .Where(e => e.Date >= from && e.Date <= input.ClosedThrough && !e.IsLocked)
            .ExecuteUpdateAsync(s => s.SetProperty(e => e.IsLocked, true));
        if (single)
        {
            // Any warning from the cash journal aborts the closing; otherwise its rows add to
            // EntryCount.
            var cash = await SingleEntryJournal.ReadAsync(db, companyId, from, input.ClosedThrough);
            if (cash.Warnings.Count > 0)
                throw ApiException.Conflict(string.Join(" ", cash.Warnings), "cash_journal_incomplete");
            count += cash.Rows.Count;
        }
        var c = new AccountingClosing
        {
            CompanyId = companyId,
            ClosedThrough = input.ClosedThrough,
            EntryCount = count,
            ClosedBy = closedBy,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
        };
        db.AccountingClosings.Add(c);
        db.Audit("Lock", "JournalEntry", c.Id.ToString(),
            $"Uzávierka účtovníctva do {input.ClosedThrough:d. M. yyyy}", LockDetails(from, input.ClosedThrough, count), companyId);
        await db.SaveChangesAsync();
        if (tx is not null) await tx.CommitAsync();
        // The closing guard's transaction commits before the single-entry one.
        if (singleTx is not null) await singleTx.CommitAsync();
        return c;
    }

    /// <summary>
    /// Cancellation of the closing of the accounting (uzávierka účtovníctva): only the
    /// latest active closing can be cancelled; lockedThrough falls back to the previous
    /// closing and the entries in its range are unlocked, except those that lie in a
    /// closed accounting year.
    /// </summary>
    public static async Task<AccountingClosing> CancelAsync(AppDbContext db, Guid companyId, Guid id)
    {
        await using var tx = await db.GuardClosing(companyId);
        var c = await db.AccountingClosings.FirstOrDefaultAsync(x => x.Id == id)
            ?? throw ApiException.NotFound("Uzávierka účtovníctva");
        if (c.CancelledAt is not null) throw ApiException.Conflict("Uzávierka účtovníctva je už zrušená.");
        // Closings can only be cancelled from the end, so the latest active one must go first.
        if (await db.AccountingClosings.AnyAsync(x => x.CancelledAt == null && x.ClosedThrough > c.ClosedThrough))
            throw ApiException.Conflict("Zrušiť možno iba poslednú uzávierku účtovníctva (Zruš od konca).");
        // The closing being cancelled is excluded, so from falls back to the day after the
        // previous lock.
        var prev = await db.AccountingClosings.Where(x => x.CancelledAt == null && x.Id != c.Id)
            .MaxAsync(x => (DateOnly?)x.ClosedThrough);
        var from = prev is DateOnly p ? p.AddDays(1) : DateOnly.MinValue;
        // Same range as in closing; entries that lie in a closed accounting year
        // are not unlocked.
        var closedYears = await db.FiscalYears
            .Where(f => f.CompanyId == companyId && f.IsClosed)
            .Select(f => f.Year).ToListAsync();
        var count = await db.JournalEntries
            .Where(e => e.Date >= from && e.Date <= c.ClosedThrough
                && e.IsLocked && !closedYears.Contains(e.FiscalYear))
            .ExecuteUpdateAsync(s => s.SetProperty(e => e.IsLocked, false));
        // The cancelled closing is kept with CancelledAt set, not deleted, so it still appears in
        // the status list.
        c.CancelledAt = DateTime.UtcNow;
        db.Audit("Unlock", "JournalEntry", c.Id.ToString(),
            $"Zrušenie uzávierky účtovníctva do {c.ClosedThrough:d. M. yyyy}", LockDetails(from, c.ClosedThrough, count), companyId);
        await db.SaveChangesAsync();
        if (tx is not null) await tx.CommitAsync();
        return c;
    }

    /// <summary>
    /// Suggested next date: the end of the month after the lock, capped at today. Locked through
    /// the 31st gives the last day of the next month. With no lock, it is the last day of the
    /// previous month.
    /// </summary>
    private static DateOnly NextDate(DateOnly? locked)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        if (locked is DateOnly l)
        {
            var m = l.AddDays(1);
            var end = new DateOnly(m.Year, m.Month, DateTime.DaysInMonth(m.Year, m.Month));
            return end > today ? today : end;
        }
        return new DateOnly(today.Year, today.Month, 1).AddDays(-1);
    }

    /// <summary>
    /// From is null when the range starts at DateOnly.MinValue.
    /// </summary>
    public static Dictionary<string, string> LockDetails(DateOnly from, DateOnly to, int count) => new()
    {
        ["From"] = from == DateOnly.MinValue ? null : from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        ["To"] = to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        ["Count"] = count.ToString(CultureInfo.InvariantCulture),
    };

    public static AccountingClosingDto Dto(AccountingClosing c, bool canCancel) => new(
        c.Id, c.ClosedThrough, c.CreatedAt, c.CancelledAt, c.EntryCount, c.ClosedBy, c.Note, canCancel);
}
