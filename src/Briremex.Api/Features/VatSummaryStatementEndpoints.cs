/*
 * Serves a VAT summary statement for a period and submission kind over two GET routes: one returns
 * the computed statement as JSON, and the other returns filing XML as a downloadable file. Both
 * routes parse their query arguments through ArgsAsync, which finds the company's VAT period
 * setting and normalizes the kind.
 */
using Briremex.Api.Data;
using Briremex.Api.Features.Filing;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class VatSummaryStatementEndpoints
{
    public static void MapVatSummaryStatement(this RouteGroupBuilder g)
    {
        g.MapGet("/reports/vat-summary-statement", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var (from, to, kind) = await ArgsAsync(req, db, cc);
            return Results.Ok(await VatSummaryStatement.ComputeAsync(db, from, to, kind));
        });

        g.MapGet("/reports/vat-summary-statement/xml", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (from, to, kind) = await ArgsAsync(req, db, cc);
            var (xml, fileName) = await FilingXmlSummaryStatement.ForPeriodAsync(db, cc, from, to, kind);
            // The XML string is encoded to UTF-8 bytes, and ForPeriodAsync supplies the download
            // file name.
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", fileName);
        });
    }

    // The period (from/to) plus submission kind (riadny / opravny / dodatocny)
    // come from query parameters.
    private static async Task<(DateOnly From, DateOnly To, string Kind)> ArgsAsync(
        HttpRequest req, AppDbContext db, ICompanyContext cc)
    {
        // Today's date goes in with the company's period setting, so the resolved from/to can
        // depend on the current day.
        var (from, to) = VatPeriods.FromRequest(req,
            await VatPeriods.OfCompanyAsync(db, cc.RequireCompany()), DateOnly.FromDateTime(DateTime.Today));
        var kind = (req.Query["kind"].FirstOrDefault() ?? "riadny").ToLowerInvariant();
        // The match is case-insensitive, so "OPRAVNY" becomes "opravny". An unknown value such as
        // "xyz" quietly becomes "riadny" rather than failing the request.
        if (kind != "riadny" && kind != "opravny" && kind != "dodatocny") kind = "riadny";
        return (from, to, kind);
    }
}
