/*
 * Loads VAT and summary-statement closings by id and builds the statements used to fill filing
 * XML. For kind "dodatocny" the control statement is recomputed from current records and each
 * section is reduced by the closing's stored snapshot. The summary statement for that kind is
 * simply recomputed. Otherwise the stored JSON snapshot is used, falling back to a fresh
 * computation when none is stored. Callers load a closing first, then pass it with a kind to the
 * statement methods.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

/// <summary>
/// Zdroje pre výplň XML výkazov: uzávierky DPH a súhrnného výkazu spolu s uloženými dátami.
/// Dodatočný výkaz sa prepočíta z aktuálnych záznamov, inak sa použijú uložené dáta uzávierky.
/// </summary>
public static class FilingSources
{
    /// <summary>
    /// Throws a not-found ApiException instead of returning null, so callers always receive a
    /// closing or an error.
    /// </summary>
    public static async Task<VatClosing> VatClosingAsync(AppDbContext db, Guid id)
        => await db.VatClosings.FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Uzávierka DPH");

    public static async Task<VatSummaryClosing> SummaryClosingAsync(AppDbContext db, Guid id)
        => await db.VatSummaryClosings.FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Uzávierka súhrnného výkazu");

    /// <summary>
    /// Kontrolný výkaz DPH. Dodatočný sa prepočíta a všetky oddiely sa
    /// porovnajú s uloženým výkazom uzávierky. Inak sa použije uložený výkaz; ak chýba,
    /// výkaz sa vypočíta.
    /// </summary>
    public static async Task<ControlStatement> ControlStatementAsync(
        AppDbContext db, VatClosing closing, string kind)
    {
        // A null ControlJson leaves stored null, which later selects plain computation.
        var stored = closing.ControlJson is { } s
            ? JsonSerializer.Deserialize<VatReturnEndpoints.StoredControl>(s)
            : null;
        if (kind == "dodatocny")
        {
            var calc = await VatControlStatement.ComputeAsync(db, closing.PeriodFrom, closing.PeriodTo, kind);
            // Without a stored snapshot there is nothing to subtract, so the full computed
            // statement is returned.
            if (stored == null) return calc;
            // Sections missing from the snapshot are diffed against empty values. B31 is a single
            // record, so its Base and Tax are subtracted inline and rounded; for example, a
            // computed base of 100 minus a stored 40 gives 60.
            return calc with
            {
                A1 = VatReturnEndpoints.Diff(calc.A1, stored.A1),
                B2 = VatReturnEndpoints.Diff(calc.B2, stored.B2),
                B1 = VatReturnEndpoints.Diff(calc.B1, stored.B1 ?? new()),
                C1 = VatReturnEndpoints.DiffCredit(calc.C1, stored.C1 ?? new()),
                C2 = VatReturnEndpoints.DiffCredit(calc.C2, stored.C2 ?? new()),
                A2 = VatReturnEndpoints.DiffA2(calc.A2, stored.A2 ?? new()),
                B31 = calc.B31 with { Base = Money.R2(calc.B31.Base - (stored.B31?.Base ?? 0)), Tax = Money.R2(calc.B31.Tax - (stored.B31?.Tax ?? 0)) },
                B32 = VatReturnEndpoints.DiffSuppliers(calc.B32, stored.B32 ?? new()),
                D1 = VatReturnEndpoints.DiffSums(calc.D1, stored.D1 ?? new()),
                D2 = VatReturnEndpoints.DiffSums(calc.D2, stored.D2 ?? new()),
            };
        }
        if (stored == null)
            return await VatControlStatement.ComputeAsync(db, closing.PeriodFrom, closing.PeriodTo, kind);
        // Only the tuple's second item is used, to reclassify the stored D1 and D2 sums.
        var myRates = (await VatControlStatement.RateKindsAsync(db, closing.PeriodTo)).Item2;
        // Null stored sections become empty values, and B31 becomes zeros with false.
        return new ControlStatement(closing.PeriodFrom, closing.PeriodTo, kind,
            stored.A1,
            stored.A2 ?? new(),
            stored.B1 ?? new(),
            stored.B2,
            stored.B31 ?? new(0m, 0m, 0m, false),
            stored.B32 ?? new(),
            stored.C1 ?? new(),
            stored.C2 ?? new(),
            VatControlStatement.Classified(stored.D1 ?? new(), myRates),
            VatControlStatement.Classified(stored.D2 ?? new(), myRates));
    }

    public static async Task<SummaryStatement> SummaryStatementAsync(AppDbContext db, VatSummaryClosing closing, string kind)
    {
        // Unlike the control statement, no difference against stored data is taken here.
        if (kind == "dodatocny")
            return await VatSummaryStatement.ComputeAsync(db, closing.PeriodFrom, closing.PeriodTo, kind);
        var stored = closing.StatementJson is { } s
            ? JsonSerializer.Deserialize<SummaryStatement>(s) : null;
        if (stored is null)
            return await VatSummaryStatement.ComputeAsync(db, closing.PeriodFrom, closing.PeriodTo, kind);
        // The stored snapshot is reused, but Kind is replaced with the requested kind.
        return stored with { Kind = kind };
    }
}
