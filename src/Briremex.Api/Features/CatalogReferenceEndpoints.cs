using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Referenčné číselníky pre budúce e-faktúry/DPH:
///   /api/v1/catalogs/countries     — ISO 3166-1 alpha-2/3
///   /api/v1/catalogs/currencies    — ISO 4217
///   /api/v1/catalogs/tax-offices   — Finančná správa SR
/// Statické — bez DB.
/// </summary>
public static class CatalogReferenceEndpoints
{
    public static void MapCatalogs(this RouteGroupBuilder g)
    {
        // Nested under the caller's group, so the full paths depend on the prefix of the group
        // passed in.
        var catalogs = g.MapGroup("/catalogs");

        // These handlers take no input and return the SkCatalogs values without touching a
        // database.
        catalogs.MapGet("/countries", () => Results.Ok(SkCatalogs.Countries));
        catalogs.MapGet("/currencies", () => Results.Ok(SkCatalogs.Currencies));
        catalogs.MapGet("/tax-offices", () => Results.Ok(SkCatalogs.TaxOffices));
    }
}
