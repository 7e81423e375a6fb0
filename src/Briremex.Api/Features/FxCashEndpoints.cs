/*
 * Maps an /fx-cash route group whose handlers just parse input and delegate to FxCash: GET status
 * reads a year and optional per-currency rates from the query, POST revalue forwards a body-bound
 * input, and DELETE cancels a year's revaluation.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class FxCashEndpoints
{
    public static void MapFxCash(this RouteGroupBuilder g)
    {
        var grp = g.MapGroup("/fx-cash");

        // status — query 'rate.CCY=kurz'
        grp.MapGet("/status", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // A missing or non-numeric year falls back to the current calendar year.
            var year = int.TryParse((string?)req.Query["year"], out var y) ? y : DateTime.Today.Year;
            var rates = new Dictionary<string, decimal>();
            foreach (var (k, v) in req.Query)
            {
                // For rate.usd=1.08 this stores USD → 1.08. Only the first value is read,
                // invariant culture expects a dot, non-positive or unparsable values are dropped,
                // and keys that uppercase alike overwrite earlier ones.
                if (k.StartsWith("rate.") && decimal.TryParse(v.FirstOrDefault(), System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out var r) && r > 0)
                    rates[k[5..].ToUpperInvariant()] = r;
            }
            // When no rate is valid, null is passed instead of an empty dictionary.
            return Results.Ok(await FxCash.StatusAsync(db, cc, year, rates.Count > 0 ? rates : null));
        });

        // preveď (POST)
        grp.MapPost("/revalue", async (FxCashInput input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await FxCash.RevalueAsync(db, cc, input)));

        // zruš RV za rok (DELETE /revalue?year=)
        grp.MapDelete("/revalue", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // Unlike status, year is mandatory here and has no default.
            if (!int.TryParse((string?)req.Query["year"], out var year))
                throw ApiException.BadRequest("Chýba rok.");
            await FxCash.CancelAsync(db, cc, year);
            return Results.NoContent();
        });
    }
}

public record FxRevaluationInput(
    int Year,
    Dictionary<string, decimal>? Rates = null,
    string? LossAccount = null,
    string? GainAccount = null);

public record FxOpenItem(
    Guid DocumentId,
    string Number,
    Domain.DocumentType Type,
    string PartnerName,
    string Currency,
    decimal Remaining,
    decimal DocumentRate,
    decimal EurAtDocumentRate,
    decimal? YearEndRate,
    decimal? EurAtYearEnd,
    decimal? Difference,
    string Account);
