/*
 * Serves HTTP endpoints that list, bulk upsert and delete VAT rate rows, and each endpoint calls
 * RequireCompany before doing any work. An upsert validates every input row and collects field
 * errors keyed by position. It then checks that validity periods sharing a code do not overlap,
 * counting both stored and incoming rows. Next it refuses code or rate changes on rows already in
 * use, and only then applies all rows and saves them once. Delete and changing upserts share
 * EnsureNotUsedAsync, which checks documents dated within a row's validity and, for code changes,
 * stock and service items.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Vat;

public static class VatRateEndpoints
{
    public static void MapVatRates(this RouteGroupBuilder g)
    {
        var r = g.MapGroup("/vat-rates");
        r.MapGet("", async (DateOnly? date, AppDbContext db, ICompanyContext cc) => {
            cc.RequireCompany();
            return Results.Ok(await ListAsync(db, date));
        });
        r.MapPut("", async (List<VatRateInput> input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await UpsertAsync(db, cc.RequireCompany(), input)));
        r.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) => {
            cc.RequireCompany();
            await DeleteAsync(db, id);
            return Results.NoContent();
        });
    }

    public static async Task<List<VatRate>> ListAsync(AppDbContext db, DateOnly? date)
    {
        var all = await VatRates.AllAsync(db);
        // With a date, only the rows that VatRates.At picks for that day are listed; without one,
        // every row is listed.
        IEnumerable<VatRate> rows = date is { } d ? VatRates.At(all, d).Values : all;
        return rows.OrderByDescending(x => x.Rate).ThenBy(x => x.ValidFrom).ToList();
    }

    public static async Task<List<VatRate>> UpsertAsync(AppDbContext db, Guid companyId, List<VatRateInput> input)
    {
        // Every row is loaded so ids can be matched and overlaps checked in memory.
        var existing = await db.VatRates.ToListAsync();
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();

        var errors = new Dictionary<string, string[]>();
        var rows = new List<(VatRateInput In, VatRate? Current)>();
        for (var i = 0; i < input.Count; i++)
        {
            var v = input[i];
            // Error keys such as "[2].rate" tie each message to its input position.
            var p = $"[{i}]";
            var code = (v.Code ?? "").Trim();
            if (code.Length == 0) errors[p + ".code"] = ["Kód sadzby je povinný."];
            if (string.IsNullOrWhiteSpace(v.Name)) errors[p + ".name"] = ["Názov sadzby je povinný."];
            if (v.Rate < 0 || v.Rate > 100) errors[p + ".rate"] = ["Sadzba musí byť 0 až 100 %."];
            if (v.ValidTo is { } to && to < v.ValidFrom)
                errors[p + ".validTo"] = ["Platnosť do nesmie byť pred platnosťou od."];

            // Output and input accounts must exist among active accounts and start with 343; the
            // unclaimed account only has to exist. Blank values are skipped.
            foreach (var (nm, acc, requiresVatAccount) in new[] {
                ("outputAccount", v.OutputAccount, true),
                ("inputAccount", v.InputAccount, true),
                ("unclaimedAccount", v.UnclaimedAccount, false) })
            {
                var clean = N(acc);
                if (clean is null) continue;
                if (!accounts.Contains(clean))
                    errors[p + "." + nm] = [$"Účet {clean} nie je v účtovom rozvrhu."];
                else if (requiresVatAccount && !clean.StartsWith("343"))
                    errors[p + "." + nm] = [$"Účet DPH musí byť analytika účtu 343 (zadané {clean})."];
            }

            VatRate? current = null;
            // An Id that matches no row is an error; no Id means a new row.
            if (v.Id is { } id && (current = existing.FirstOrDefault(e => e.Id == id)) is null)
                errors[p + ".id"] = ["Sadzba DPH neexistuje."];

            // The trimmed code is kept so overlap grouping and later comparisons ignore stray
            // spaces.
            rows.Add((v with { Code = code }, current));
        }
        // All field errors are reported together, before anything is changed.
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // Updated rows drop out with their old periods, so a row never clashes with its own
        // previous dates.
        var updatedIds = rows.Where(r => r.Current is not null).Select(r => r.Current!.Id).ToHashSet();
        var periods = existing.Where(e => !updatedIds.Contains(e.Id)).Select(e => (e.Code, e.ValidFrom, e.ValidTo))
            .Concat(rows.Select(r => (r.In.Code, r.In.ValidFrom, r.In.ValidTo)))
            .ToList();
        foreach (var g in periods.GroupBy(p => p.Code))
        {
            var at = g.OrderBy(p => p.ValidFrom).ToList();
            // End dates are inclusive: 1. 1. 2024 – 31. 12. 2024 followed by 1. 1. 2025 passes,
            // but an earlier ValidTo of 1. 1. 2025 or null counts as overlap.
            for (var i = 1; i < at.Count; i++)
                if (at[i - 1].ValidTo is null || at[i - 1].ValidTo >= at[i].ValidFrom)
                    throw ApiException.BadRequest(
                        $"Sadzba DPH '{g.Key}' má prekrývajúce sa obdobia platnosti ({Period(at[i - 1].ValidFrom, at[i - 1].ValidTo)} a {Period(at[i].ValidFrom, at[i].ValidTo)}).");
        }

        // Editing only the name, dates or accounts skips the usage check.
        foreach (var (v, cur) in rows)
            if (cur is not null && (cur.Code != v.Code || cur.Rate != v.Rate))
                await EnsureNotUsedAsync(db, cur, codeChanges: cur.Code != v.Code);

        foreach (var (v, current) in rows)
        {
            var cur = current;
            if (cur is null)
            {
                cur = new VatRate { CompanyId = companyId };
                db.VatRates.Add(cur);
            }

            cur.Code = v.Code;
            cur.Rate = v.Rate;
            cur.Name = v.Name.Trim();
            cur.ValidFrom = v.ValidFrom;
            cur.ValidTo = v.ValidTo;
            cur.OutputAccount = N(v.OutputAccount);
            cur.InputAccount = N(v.InputAccount);
            cur.UnclaimedAccount = N(v.UnclaimedAccount);
        }
        // One save follows all checks, so a failed check leaves no partial changes.
        await db.SaveChangesAsync();
        return await ListAsync(db, null);
    }

    public static async Task DeleteAsync(AppDbContext db, Guid id)
    {
        var row = await db.VatRates.FirstOrDefaultAsync(v => v.Id == id)
                  ?? throw ApiException.NotFound("Sadzba DPH");
        // A delete counts as a code change, so item references are checked too.
        await EnsureNotUsedAsync(db, row, codeChanges: true);
        db.VatRates.Remove(row);
        await db.SaveChangesAsync();
    }

    private static async Task EnsureNotUsedAsync(AppDbContext db, VatRate row, bool codeChanges)
    {
        var from = row.ValidFrom;
        // An open end is treated as the last possible date.
        var to = row.ValidTo ?? DateOnly.MaxValue;
        var code = row.Code;
        if (await db.Documents.AnyAsync(d => d.TaxDate >= from && d.TaxDate <= to && d.Items.Any(i => i.VatRateCode == code)))
            throw ApiException.Conflict(
                $"Sadzbu DPH '{code}' ({Period(row.ValidFrom, row.ValidTo)}) používajú doklady s Dátumom DPH v jej platnosti – kód a percento už nemožno meniť ani riadok zmazať.");
        // Item references block only when no other row keeps the code; removing one of two periods
        // of "20" passes.
        if (codeChanges && !await db.VatRates.AnyAsync(v => v.Code == code && v.Id != row.Id)
                        && (await db.StockItems.AnyAsync(s => s.VatRateCode == code)
                            || await db.ServiceItems.AnyAsync(s => s.VatRateCode == code)))
            throw ApiException.Conflict(
                $"Sadzbu DPH '{code}' používajú skladové karty alebo služby.");
    }

    private static string Period(DateOnly from, DateOnly? to)
        => to is { } t ? $"{from:d. M. yyyy} – {t:d. M. yyyy}" : $"od {from:d. M. yyyy}";

    /// <summary>
    /// Turns blank input into null and trims the rest.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
