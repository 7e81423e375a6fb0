using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Data;

public static class JournalNumbers
{
    public const string IndexName = "IX_JournalEntries_CompanyId_FiscalYear_Number";
    public const int Attempts = 10;

    /// <summary>
    /// Counts rows hidden by query filters, and Added vouchers in this context, so two vouchers
    /// added before one save get different numbers. With a stored max of 7 and a pending 8, the
    /// result is 9.
    /// </summary>
    public static async Task<int> NextAsync(AppDbContext db, Guid companyId, int fiscalYear, CancellationToken ct = default)
    {
        // A committed voucher is immutable and its number is never reused, even after deletion.
        var last = await db.JournalEntries.IgnoreQueryFilters()
            .Where(j => j.CompanyId == companyId && j.FiscalYear == fiscalYear)
            .MaxAsync(j => (int?)j.Number, ct) ?? 0;
        var tracked = db.ChangeTracker.Entries<JournalEntry>()
            .Where(e => e.State == EntityState.Added && e.Entity.CompanyId == companyId && e.Entity.FiscalYear == fiscalYear)
            .Select(e => e.Entity.Number).DefaultIfEmpty(0).Max();
        return Math.Max(last, tracked) + 1;
    }

    /// A concurrent writer claimed the number. Only this index is a retryable sequence collision.
    public static bool IsNumberConflict(DbUpdateException ex)
    {
        // Walks the whole inner-exception chain because providers wrap the constraint message.
        for (Exception? e = ex; e is not null; e = e.InnerException)
        {
            var m = e.Message;
            if (m.Contains(IndexName, StringComparison.Ordinal))
                return true;
            // SQLite has no named constraints — it reports the synthesized index by column names.
            if (m.Contains("UNIQUE constraint failed", StringComparison.Ordinal)
                && m.Contains("JournalEntries.Number", StringComparison.Ordinal))
                return true;
        }
        return false;
    }

    /// Renumbers vouchers the session just inserted or moved, inside the caller's transaction.
    /// Numbering is established at the save that creates the row, not when the user happened to
    /// complete the form — otherwise vouchers started in the same order can commit in the reverse
    /// one. Returns false when this session holds no number-sensitive changes.
    public static async Task<bool> RenumberPendingAsync(AppDbContext db, CancellationToken ct = default)
    {
        var entries = db.ChangeTracker.Entries<JournalEntry>()
            .Where(e => e.State == EntityState.Added
                        || e.State == EntityState.Modified
                           && (e.Property(x => x.FiscalYear).IsModified || e.Property(x => x.Number).IsModified))
            .Select(e => e.Entity).ToList();
        if (entries.Count == 0)
            return false;

        // Numbering restarts per company and fiscal year.
        foreach (var group in entries.GroupBy(e => (e.CompanyId, e.FiscalYear)))
        {
            var ids = group.Select(e => e.Id).ToList();
            // Excludes the group's own rows, so their old numbers do not raise the base.
            var next = await db.JournalEntries.IgnoreQueryFilters()
                .Where(j => j.CompanyId == group.Key.CompanyId && j.FiscalYear == group.Key.FiscalYear && !ids.Contains(j.Id))
                .MaxAsync(j => (int?)j.Number, ct) ?? 0;
            next++;
            // Vouchers keep the relative order of the numbers they were first given.
            foreach (var e in group.OrderBy(e => e.Number).ThenBy(e => e.CreatedAt).ThenBy(e => e.Id))
                e.Number = next++;
        }
        return true;
    }
}
