/*
 * Maps the asset-closing HTTP endpoints under /assets/closings: a list with summary data, a
 * preview for a chosen date, creation, and cancellation. The handlers hand the real work to
 * AssetClosings and FiscalYears, then wrap the results in 200, 201 or 204 responses.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class AssetClosingEndpoints
{
    public static void MapAssetClosings(this RouteGroupBuilder g)
    {
        var assets = g.MapGroup("/assets/closings");

        assets.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Casting to int? makes a missing company row give null rather than 0, so the period
            // falls back to 12.
            var period = await db.Companies
                .Where(c => c.Id == companyId)
                .Select(c => (int?)c.AssetDepreciationMonths)
                .FirstOrDefaultAsync() ?? 12;
            var closings = await db.AssetClosings
                .OrderByDescending(c => c.ClosedThrough)
                .ThenByDescending(c => c.CreatedAt)
                .ToListAsync();
            // Finds the highest ClosedThrough per Kind among closings that are not cancelled. Two
            // uncancelled closings of the same kind and date are both flagged latest.
            var latest = closings.Where(c => c.CancelledAt is null)
                .GroupBy(c => c.Kind)
                .ToDictionary(g => g.Key, g => g.Max(c => c.ClosedThrough));
            var locked = await AssetClosings.LockedThroughAsync(db);
            var today = DateOnly.FromDateTime(DateTime.Today);
            // Uses the fiscal year that contains today, or else the open year that ends last.
            // lastDate is null when neither exists.
            var fy = await FiscalYears.ForDateAsync(db, companyId, today)
                ?? await db.FiscalYears
                    .Where(f => f.CompanyId == companyId && !f.IsClosed)
                    .OrderByDescending(f => f.To)
                    .FirstOrDefaultAsync();
            return Results.Ok(new
            {
                items = closings.Select(c => AssetClosings.ToDto(
                    c, c.CancelledAt is null && latest.TryGetValue(c.Kind, out var d) && d == c.ClosedThrough)).ToList(),
                lockedThrough = locked,
                period,
                nextDate = await AssetClosings.NextAccountingDateAsync(db, companyId, period),
                lastDate = fy?.To,
            });
        });

        assets.MapGet("/preview", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // A missing or unparsable "through" query value gives a 400 error before any database
            // work.
            if (!DateOnly.TryParse(req.Query["through"], out var through))
                throw ApiException.BadRequest("Chýba dátum uzávierky.");
            return Results.Ok(await AssetClosings.PreviewAsync(db, companyId, through));
        });

        assets.MapPost("", async (AssetClosingInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var row = await AssetClosings.CreateAsync(db, cc, docs, input);
            // A newly created closing is reported as the latest without recomputing the flag.
            return Results.Created($"/api/assets/closings/{row.Id}", AssetClosings.ToDto(row, true));
        });

        assets.MapPost("/{id:guid}/cancel", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            await AssetClosings.CancelAsync(db, cc, id);
            return Results.NoContent();
        });
    }
}
