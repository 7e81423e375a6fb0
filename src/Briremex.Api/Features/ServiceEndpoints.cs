/*
 * Maps create, read, update and delete endpoints under /services for service items, using the EF
 * Core context. Create and update both call ValidateAsync first, then check for a duplicate code,
 * then call Apply to copy the normalized input onto the entity before saving. Codes are stored
 * trimmed and upper-cased, and each duplicate check normalizes the incoming code the same way.
 * Validation errors, missing records and duplicate codes are thrown as ApiException values rather
 * than returned as results.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class ServiceEndpoints
{
    public static void MapServices(this RouteGroupBuilder g)
    {
        var grp = g.MapGroup("/services");

        grp.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var search = (req.Query["search"].FirstOrDefault() ?? "").Trim();
            var inactive = req.Query["inactive"].FirstOrDefault();
            // Only the exact strings "true" or "1" include inactive items; any other value, or a
            // missing one, lists active items only.
            bool includeInactive = inactive == "true" || inactive == "1";
            var q = db.ServiceItems.AsQueryable();
            if (!includeInactive) q = q.Where(x => x.IsActive);
            if (search.Length > 0)
            {
                var up = search.ToUpperInvariant();
                // Both sides are upper-cased so the match ignores case; for example, search "ab"
                // matches code "XAB1".
                q = q.Where(x => x.Code.ToUpper().Contains(up) || x.Name.ToUpper().Contains(up));
            }
            // Ordering by code before Take makes the 200-row cap return the first 200 codes rather
            // than an arbitrary set.
            var list = await q.OrderBy(x => x.Code).Take(200).ToListAsync();
            return Results.Ok(list);
        });

        grp.MapPost("", async (ServiceItemInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Validation must run first because it rejects a null or blank Code, and the Trim
            // calls below rely on Code being present.
            await ValidateAsync(input, db);
            if (await db.ServiceItems.AnyAsync(x => x.Code == input.Code.Trim().ToUpperInvariant()))
                throw ApiException.Conflict($"Služba {input.Code.Trim().ToUpperInvariant()} už existuje.");
            var x = new ServiceItem { CompanyId = companyId };
            Apply(x, input);
            db.ServiceItems.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/services/{x.Id}", x);
        });

        grp.MapPut("/{id:guid}", async (Guid id, ServiceItemInput input, AppDbContext db) =>
        {
            await ValidateAsync(input, db);
            var x = await db.ServiceItems.FindAsync(id) ?? throw ApiException.NotFound("Služba");
            // Excluding the item's own id lets an update keep its current code without triggering
            // a conflict.
            if (await db.ServiceItems.AnyAsync(o => o.Code == input.Code.Trim().ToUpperInvariant() && o.Id != id))
                throw ApiException.Conflict("Kód služby už existuje.");
            Apply(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        grp.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.ServiceItems.FindAsync(id) ?? throw ApiException.NotFound("Služba");
            db.ServiceItems.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    private static async Task ValidateAsync(ServiceItemInput i, AppDbContext db)
    {
        // Errors are collected per field, so a single response reports every problem, keyed by
        // camel-case field names.
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Code)) errors["code"] = ["Kód služby je povinný."];
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov služby je povinný."];
        if (i.UnitPrice < 0) errors["unitPrice"] = ["Cena nesmie byť záporná."];
        if (!await db.VatRates.AnyAsync(v => v.Code == i.VatRateCode))
            errors["vatRateCode"] = ["Neznáma sadzba DPH '" + i.VatRateCode + "'."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    private static void Apply(ServiceItem x, ServiceItemInput i)
    {
        x.Code = i.Code.Trim().ToUpperInvariant();
        x.Name = i.Name.Trim();
        // An empty or blank unit falls back to "hod".
        x.Unit = string.IsNullOrWhiteSpace(i.Unit) ? "hod" : i.Unit.Trim();
        x.UnitPrice = Money.R2(i.UnitPrice);
        x.VatRateCode = i.VatRateCode.Trim();
        x.RevenueAccount = N(i.RevenueAccount);
        x.ExpenseAccount = N(i.ExpenseAccount);
        x.Note = N(i.Note);
        x.IsActive = i.IsActive;

        // Turns blank optional text into null and trims everything else, so "  " becomes null and
        // " 611 " becomes "611".
        static string? N(string? v) => string.IsNullOrWhiteSpace(v) ? null : v.Trim();
    }
}
