/*
 * Exposes exchange-difference operations under /fx-differences: a status query, a revaluation post
 * and a cancellation delete, each passing the database and company contexts straight to
 * FxDifferences.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class FxDifferenceEndpoints
{
    public static void MapFxDifferences(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/fx-differences");

        group.MapGet("/status", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // A missing or non-numeric year falls back to the current year instead of failing.
            var year = int.TryParse(req.Query["year"], out var y) ? y : DateTime.Today.Year;
            // A key like rate.eur=25.3 becomes an "EUR" entry of 25.3; values use invariant
            // culture, so a comma decimal is silently skipped.
            var rates = req.Query
                .Where(q => q.Key.StartsWith("rate.") && decimal.TryParse(q.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _))
                .ToDictionary(q => q.Key[5..].ToUpperInvariant(), q => decimal.Parse(q.Value!, System.Globalization.CultureInfo.InvariantCulture));
            // Without usable rate parameters, null is passed instead of an empty dictionary.
            return Results.Ok(await FxDifferences.StatusAsync(db, cc, year, rates.Count > 0 ? rates : null));
        });

        group.MapPost("/revalue", async (FxRevaluationInput input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await FxDifferences.RevalueAsync(db, cc, input)));

        group.MapDelete("/revalue", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // Unlike status, cancelling needs an explicit year and answers bad request without
            // one.
            if (!int.TryParse(req.Query["year"], out var year)) throw ApiException.BadRequest("Chýba rok.");
            await FxDifferences.CancelAsync(db, cc, year);
            return Results.NoContent();
        });
    }
}
