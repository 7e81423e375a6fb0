/*
 * Reopens a closed fiscal year of a company. Inside the closing guard it loads the year and
 * refuses if the year is still open or the next year is already carried over. It then unlocks that
 * year's journal entries dated after the lock date, marks the year open, audits and commits.
 */
using System.Globalization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Closings;

public static class FiscalYearEndpoints
{
    public static async Task<Domain.FiscalYear> ReopenAsync(AppDbContext db, Guid companyId, Guid fyId)
    {
        // The transaction may be null, so the commit below is conditional.
        await using var tx = await db.GuardClosing(companyId);

        var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.Id == fyId && f.CompanyId == companyId)
                 ?? throw ApiException.NotFound("Účtovný rok");
        if (!fy.IsClosed)
            throw ApiException.Conflict($"Účtovný rok {FiscalYears.Label(fy)} nie je uzavretý.");

        var next = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == fy.Year + 1);
        // A missing next year passes; only a carried-over next year blocks.
        if (next?.CarriedOverAt is not null)
            throw ApiException.Conflict($"Nasledujúci rok {FiscalYears.Label(next)} už má prechod do ďalšieho roka – najprv zrušte prechod, potom odomknite rok {FiscalYears.Label(fy)}.");

        // With no lock date, MinValue makes the Date filter match every locked entry of the year.
        var locked = await AccountingClosings.LockedThroughAsync(db) ?? DateOnly.MinValue;

        // Runs as a direct database update; unlocked receives the affected row count.
        var unlocked = await db.JournalEntries
            .Where(e => e.FiscalYear == fy.Year && e.IsLocked && e.Date > locked)
            .ExecuteUpdateAsync(s => s.SetProperty(e => e.IsLocked, false));

        fy.IsClosed = false;

        var details = AccountingClosings.LockDetails(fy.From, fy.To, unlocked);
        details["Year"] = fy.Year.ToString(CultureInfo.InvariantCulture);
        db.Audit("Unlock", "JournalEntry", fy.Id.ToString(),
            $"Znovuotvorenie účtovného roka {FiscalYears.Label(fy)}", details, companyId);

        await db.SaveChangesAsync();
        if (tx is not null)
            await tx.CommitAsync();
        return fy;

    }
}
