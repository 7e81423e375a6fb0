/*
 * Builds and edits an asset's yearly depreciation plan, the DepreciationRow list on Asset.Plan.
 * Rebuild regenerates the plan in memory and does not save it. Without an opening year it hands
 * off to AssetEndpoints.RebuildPlan. With one, it writes a posted opening row and schedules the
 * rest of the price in the following years. ApplyManualAsync validates user rows and keeps fixed
 * rows. It replaces the other rows, recomputes residuals in year order and saves through the
 * DbContext.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;
using static Briremex.Api.Infrastructure.Money;

namespace Briremex.Api.Features.Assets;

public sealed record PlanRowInput(int Year, decimal TaxAmount, decimal AccountingAmount);
public sealed record PlanInput(List<PlanRowInput> Rows);

public static class DepreciationPlans
{
    /// <summary>Znovu vytvorí plán odpisov majetku. Pri účinnosti prechodu (Asset.OpeningDepreciationYear) nastaví rok účinnosti s už účtovanými odpismi, z ktorých po ňom pokračuje odpisovanie – odpis v prechodovom roku neprichádza. Bez neho je to klasický odpisový plán.</summary>
    public static void Rebuild(Asset x)
    {
        if (x.OpeningDepreciationYear is not { } open) { AssetEndpoints.RebuildPlan(x); return; }
        x.TaxYears = AssetEndpoints.YearsForGroup(x.Group);
        if (x.AccountingYears <= 0) x.AccountingYears = x.TaxYears;
        x.Plan.Clear();
        var price = x.AcquisitionPrice;
        // Opening amounts are clamped to between 0 and the price. For example, price 1000 with
        // opening 1200 gives 1000, so nothing remains and no later tax rows are produced.
        var taxOpen = Math.Min(Math.Max(0, x.OpeningTaxDepreciation), price);
        var accOpen = Math.Min(Math.Max(0, x.OpeningAccountingDepreciation), price);
        x.Plan.Add(new DepreciationRow
        {
            AssetId = x.Id, Year = open,
            TaxAmount = taxOpen, AccountingAmount = accOpen,
            ResidualAfter = Math.Max(0, price - accOpen),
            Posted = true, PostedAmount = accOpen, TaxApplied = true,
        });

        // The first scheduled year's position counted from the in-service year, at least 1. In
        // service 2020 with opening 2022 gives n = 3.
        var n = Math.Max(1, open - x.InServiceDate.Year + 1);
        var tax = new List<decimal>();
        {
            var remaining = price - taxOpen;
            if (x.TaxYears > 0 && remaining > 0)
            {
                if (x.Method == DepreciationMethod.Straight)
                {
                    // The step comes from the full price, not from the remainder, so the original
                    // yearly rate carries on and the last year takes the leftover. Price 1000 over
                    // 4 years with 300 already open gives 250, 250, 200.
                    var stepY = R2(price / x.TaxYears);
                    // A step that rounds to zero would never reduce remaining, so the whole
                    // remainder is taken in one year instead.
                    if (stepY <= 0) stepY = remaining;
                    while (remaining > 0) { var a = Math.Min(stepY, remaining); tax.Add(a); remaining -= a; }
                }
                else
                {
                    var total = x.TaxYears + 1;
                    // The loop stops on sub-cent leftovers that rounding could otherwise keep
                    // alive.
                    while (remaining > 0.004m)
                    {
                        var remainYrs = total - n;
                        // Accelerated amount is twice the remainder divided by the years left.
                        // With TaxYears 4 and n = 2, three years are left, so 900 gives 600. Then
                        // n = 3 leaves two years and the last 300 is taken in full.
                        var amt = remainYrs <= 1 ? remaining : R2(2 * remaining / remainYrs);
                        if (amt > remaining) amt = remaining;
                        tax.Add(amt); remaining -= amt;
                        n++;
                    }
                }
            }
        }
        var acc = new List<decimal>();
        {
            var remaining = price - accOpen;
            if (x.AccountingYears > 0 && remaining > 0)
            {
                var step = R2(price / x.AccountingYears);
                if (step <= 0) step = remaining;
                while (remaining > 0) { var a = Math.Min(step, remaining); acc.Add(a); remaining -= a; }
            }
        }
        // Rows span the longer of the two schedules, and the shorter one contributes 0 once it
        // runs out.
        var years = Math.Max(tax.Count, acc.Count);
        // Starts from the residual after the opening row, so ResidualAfter continues on from it.
        var run = price - accOpen;
        for (var i = 0; i < years; i++)
        {
            var a = i < acc.Count ? acc[i] : 0;
            run -= a;
            x.Plan.Add(new DepreciationRow
            {
                AssetId = x.Id, Year = open + 1 + i,
                TaxAmount = i < tax.Count ? tax[i] : 0,
                AccountingAmount = a, ResidualAfter = Math.Max(0, run),
            });
        }
    }

    /// <summary>Ručná korekcia odpisového plánu. Roky, ktoré sú už odpísané, zaúčtované alebo uzavreté, sú zafixované – zmeniť možno iba budúce roky. Súčet daňových aj účtovných odpisov nesmie presiahnuť obstarávaciu cenu.</summary>
    public static async Task<Asset> ApplyManualAsync(AppDbContext db, Asset x, PlanInput input)
    {
        var errors = new Dictionary<string, string[]>();
        if (input.Rows == null || input.Rows.Count == 0)
            errors["rows"] = ["Zadajte aspoň jeden riadok plánu."];
        else if (input.Rows.Any(r => r.TaxAmount < 0 || r.AccountingAmount < 0))
            errors["rows"] = ["Odpisy nesmú byť záporné."];
        else if (input.Rows.Select(r => r.Year).Distinct().Count() != input.Rows.Count)
            errors["rows"] = ["Každý rok môže byť v pláne len raz."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        var closed = await AssetClosings.AnyLockedThroughAsync(db);
        // A row is fixed if it is posted, tax-applied, or falls in or before the latest locked
        // closing year.
        var fixedRows = x.Plan.Where(p => p.Posted || p.PostedAmount > 0 || p.TaxApplied || (closed != null && p.Year <= closed.Value.Year)).ToList();
        // Editing starts after both the last fixed year and the closing year. Fixed rows through
        // 2022 with a closing in 2023 give 2024.
        var editableFrom = Math.Max(fixedRows.Count == 0 ? 0 : fixedRows.Max(p => p.Year) + 1, closed == null ? 0 : closed.Value.Year + 1);
        var firstEditable = Math.Max(editableFrom, x.InServiceDate.Year);

        // Because input years below firstEditable are rejected here, new rows can never share a
        // year with a fixed row.
        var touchingFixed = input.Rows.Where(r => r.Year < firstEditable).Select(r => r.Year).OrderBy(v => v).ToList();
        if (touchingFixed.Count > 0)
            throw ApiException.Conflict($"Roky {string.Join(", ", touchingFixed)} sú už odpísané, zaúčtované alebo uzavreté – upraviť možno len roky od {firstEditable}.");

        var taxTotal = fixedRows.Sum(p => p.TaxAmount) + input.Rows.Sum(r => r.TaxAmount);
        var accTotal = fixedRows.Sum(p => p.AccountingAmount) + input.Rows.Sum(r => r.AccountingAmount);
        // Totals include the fixed rows. The 0.005 margin tolerates rounding.
        if (taxTotal > x.AcquisitionPrice + 0.005m) throw ApiException.BadRequest($"Daňové odpisy spolu ({R2(taxTotal):0.00}) presahujú vstupnú cenu {x.AcquisitionPrice:0.00}.");
        if (accTotal > x.AcquisitionPrice + 0.005m) throw ApiException.BadRequest($"Účtovné odpisy spolu ({R2(accTotal):0.00}) presahujú obstarávaciu cenu {x.AcquisitionPrice:0.00}.");

        var remove = x.Plan.Where(p => !fixedRows.Contains(p)).ToList();
        db.DepreciationRows.RemoveRange(remove);
        foreach (var r in remove) x.Plan.Remove(r);
        foreach (var r in input.Rows.OrderBy(r => r.Year))
        {
            var row = new DepreciationRow { AssetId = x.Id, Year = r.Year, TaxAmount = R2(r.TaxAmount), AccountingAmount = R2(r.AccountingAmount) };
            x.Plan.Add(row);
            // Sets the row's entity state explicitly so SaveChangesAsync inserts it.
            db.Entry(row).State = EntityState.Added;
        }
        // Residuals are recomputed across every row, fixed ones included, starting from the
        // acquisition price and never going below zero.
        var residual = x.AcquisitionPrice;
        foreach (var p in x.Plan.OrderBy(p => p.Year))
        {
            residual -= p.AccountingAmount;
            p.ResidualAfter = Math.Max(0, residual);
        }
        await db.SaveChangesAsync();
        return x;
    }
}
