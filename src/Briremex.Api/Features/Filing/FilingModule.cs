/*
 * Registers the filing endpoints under one route group: a listing of the XSD catalog, validation
 * of submitted XML against that catalog, and XML and PDF export that dispatches by filing type to
 * per-form builders. Every export first checks the route type with XsdCatalog, then switches on
 * its lower-cased value to pick a builder, which loads its data through the database context and
 * company context. Known types without a builder get a bad request. FilingPeriods turns period
 * identifiers into inclusive date ranges, and the records carry catalog rows, validation input and
 * tax data.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Briremex.Api.Features.Filing.Pdf;
using Briremex.Api.Infrastructure;
using RF = Briremex.Api.Features.Reports.FinancialStatements;

namespace Briremex.Api.Features.Filing;

/// <summary>Podania FS SR: zoznam XSD schém, validácia XML podania voči XSD a export XML + PDF tlačív.
/// Katalóg XSD: <see cref="XsdCatalog"/>.</summary>
public sealed class FilingModule : IEndpointModule
{
    public string Prefix => "/filing";
    public string PermissionModule => "uctovnictvo";

    public void Map(RouteGroupBuilder secured)
    {
        // Every route below hangs off this nested group, so it sits under the secured builder and
        // the /filing prefix.
        var g = secured.MapGroup(Prefix);
        // Personal income tax routes are registered on the same group before the generic routes
        // below.
        FilingPersonalIncomeTax.Map(g);

        g.MapGet("/xsd", () => Results.Ok(XsdCatalog.All.Select(x => new XsdInfoDto(x.Typ, x.Version, x.Form, x.ValidFrom, x.ValidTo, x.RootElement, x.Namespace)).ToList())).WithName("get_filing_xsd")
            .WithSummary("Zoznam XSD schém FS SR (K9)");

        // Checks run in order: unknown type, then empty XML, then size, so an unknown type is
        // reported even when the XML is also missing.
        g.MapPost("/validate", (FilingValidateInput input) =>
        {
            if (!XsdCatalog.IsKnownType(input.Typ)) throw ApiException.BadRequest($"Neznámy typ podania „{input.Typ}“. Povolené: {string.Join(", ", XsdCatalog.Types)}.");
            if (string.IsNullOrWhiteSpace(input.Xml)) throw ApiException.Validation(new() { ["xml"] = new[] { "XML podania je povinné." } });
            // The limit is 50 × 1024 × 1024 = 52,428,800 and counts UTF-16 characters of the
            // string, not encoded bytes.
            if (input.Xml.Length > 50 * 1024 * 1024) throw ApiException.BadRequest("XML je väčšie než 50 MB.");
            return Results.Ok(XsdValidator.Validate(input.Typ, input.Xml, input.Version, input.Period));
        }).WithName("post_filing_validate").WithSummary("Validácia XML podania voči XSD FS SR (K9)");

        // The id is passed unchanged to each builder, which interprets it. Optional query values
        // kind, found and paid are forwarded only to the builders that take them.
        g.MapGet("/{typ}/{id}.xml", async (string typ, string id, HttpRequest req, Data.AppDbContext db, ICompanyContext cc) =>
        {
            if (!XsdCatalog.IsKnownType(typ)) throw ApiException.BadRequest($"Neznámy typ podania „{typ}“. Povolené: {string.Join(", ", XsdCatalog.Types)}.");
            var kind = req.Query["kind"].FirstOrDefault();
            // Each arm yields the XML text and a download file name. The UZFO arm builds the name
            // from the trimmed id, and the vehicle tax and statement arms take today's date from
            // the local clock.
            var (xml, fileName) = typ.ToLowerInvariant() switch
            {
                FilingXmlVatReturn.Typ => await FilingXmlVatReturn.ForIdAsync(db, cc, id, kind, req.Query["found"].FirstOrDefault()),
                FilingXmlControlStatement.Typ => await FilingXmlControlStatement.ForIdAsync(db, cc, id, kind),
                FilingXmlSummaryStatement.Typ => await FilingXmlSummaryStatement.ForIdAsync(db, cc, id, kind),
                XsdCatalog.UzFo => (Features.SingleEntry.SingleEntryXml.Render(await Features.SingleEntry.SingleEntryStatementsModule.ForExportAsync(db, cc.RequireCompany(), RF.FinancialStatementsEndpoints.ParseYear(id))), $"UZFOv14-{id.Trim()}.xml"),
                XsdCatalog.UzPod or XsdCatalog.UzMuj => RF.FinancialStatementsXml.Validated(await RF.FinancialStatementsEndpoints.ForFilingAsync(db, cc, typ, id), DateOnly.FromDateTime(DateTime.Today)),
                FilingXmlCorporateIncomeTax.Typ => await FilingXmlCorporateIncomeTax.ForIdAsync(db, cc, id, kind),
                FilingXmlVehicleTax.Typ => await FilingXmlVehicleTax.ForIdAsync(db, cc, id, req.Query["paid"].FirstOrDefault(), DateOnly.FromDateTime(DateTime.Today)),
                _ => throw ApiException.BadRequest($"XML podania typu {typ} zatiaľ nie je k dispozícii – pripravuje sa (K9).")
            };
            // Encoding.UTF8.GetBytes writes no byte-order mark, so the file starts directly with
            // the XML text.
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", fileName);
        }).WithName("get_filing_xml").WithSummary("XML podania podľa XSD FS SR (K9)");

        // Mirrors the XML route but has no arms for corporate income tax or vehicle tax. Those
        // types pass the catalog check and then reach the default bad request.
        g.MapGet("/{typ}/{id}.pdf", async (string typ, string id, HttpRequest req, Data.AppDbContext db, ICompanyContext cc) =>
        {
            if (!XsdCatalog.IsKnownType(typ)) throw ApiException.BadRequest($"Neznámy typ podania „{typ}“. Povolené: {string.Join(", ", XsdCatalog.Types)}.");
            var kind = req.Query["kind"].FirstOrDefault();
            switch (typ.ToLowerInvariant())
            {
                case XsdCatalog.UzFo:
                    {
                        var dto = await Features.SingleEntry.SingleEntryStatementsModule.ForExportAsync(db, cc.RequireCompany(), RF.FinancialStatementsEndpoints.ParseYear(id));
                        // The file name uses the year from the loaded data rather than the raw id
                        // text.
                        return Results.File(Features.SingleEntry.SingleEntryStatementsPdf.Render(dto), "application/pdf", $"UZFOv14-{dto.Year}.pdf");
                    }
                case FilingXmlVatReturn.Typ:
                    {
                        var (form, fileName) = await FilingXmlVatReturn.FormForIdAsync(db, cc, id, kind, req.Query["found"].FirstOrDefault());
                        return Results.File(VatReturnFormPdf.Render(form), "application/pdf", $"{fileName}.pdf");
                    }
                case FilingXmlControlStatement.Typ:
                    {
                        var (stmt, company) = await FilingXmlControlStatement.StatementForIdAsync(db, cc, id, kind);
                        return Results.File(ControlStatementPdf.Render(stmt, company), "application/pdf", $"{FilingXmlControlStatement.FileName(stmt)}.pdf");
                    }
                case FilingXmlSummaryStatement.Typ:
                    {
                        var (stmt, company) = await FilingXmlSummaryStatement.StatementForIdAsync(db, cc, id, kind);
                        return Results.File(SummaryStatementPdf.Render(stmt, company), "application/pdf", $"{FilingXmlSummaryStatement.FileName(stmt)}.pdf");
                    }
                case XsdCatalog.UzPod or XsdCatalog.UzMuj:
                    {
                        // The original route value, not its lower-cased form, is passed on as the
                        // type.
                        var fs = await RF.FinancialStatementsEndpoints.ForFilingAsync(db, cc, typ, id);
                        return Results.File(RF.FinancialStatementsPdf.Render(fs, DateOnly.FromDateTime(DateTime.Today)), "application/pdf", $"{RF.FinancialStatementsXml.FileName(fs)}.pdf");
                    }
                default:
                    throw ApiException.BadRequest($"PDF tlačiva typu {typ} zatiaľ nie je k dispozícii – pripravuje sa (K9).");
            }
        }).WithName("get_filing_pdf").WithSummary("PDF tlačiva podania (K9)");
    }
}

/// <summary>Výklad identifikátorov obdobia: <c>period:YYYY-MM</c>, <c>period:YYYY-Qn</c>
/// alebo <c>year:YYYY</c>.</summary>
public static class FilingPeriods
{
    /// <summary>
    /// Tries three patterns in turn on the trimmed id and returns false if none matches, leaving
    /// both dates at default. The range is inclusive. For example, "period:2024-02" gives
    /// 2024-02-01, and one month later minus one day gives 2024-02-29.
    /// </summary>
    public static bool TryParse(string? id, out DateOnly from, out DateOnly to)
    {
        // Both out values must be set before the early false returns.
        from = to = default;
        if (string.IsNullOrWhiteSpace(id)) return false;
        var t = id.Trim();
        var m = System.Text.RegularExpressions.Regex.Match(t, @"^period:(\d{4})-(\d{2})$");
        // Month 00 or 13 matches the pattern but is rejected here. A year of 0000 still reaches
        // the DateOnly constructor, which accepts only years 1 to 9999.
        if (m.Success) { var y = int.Parse(m.Groups[1].Value); var mo = int.Parse(m.Groups[2].Value); if (mo is < 1 or > 12) return false; from = new DateOnly(y, mo, 1); to = from.AddMonths(1).AddDays(-1); return true; }
        m = System.Text.RegularExpressions.Regex.Match(t, @"^period:(\d{4})-[Qq]([1-4])$");
        // Q or q is accepted. For "period:2024-Q3" the start month is (3 − 1) × 3 + 1 = 7, giving
        // 2024-07-01 through 2024-09-30.
        if (m.Success) { var y = int.Parse(m.Groups[1].Value); var q = int.Parse(m.Groups[2].Value); from = new DateOnly(y, (q - 1) * 3 + 1, 1); to = from.AddMonths(3).AddDays(-1); return true; }
        m = System.Text.RegularExpressions.Regex.Match(t, @"^year:(\d{4})$");
        if (m.Success) { var y = int.Parse(m.Groups[1].Value); from = new DateOnly(y, 1, 1); to = new DateOnly(y, 12, 31); return true; }
        return false;
    }
}

public record TradeTaxBasis(string CompanyName, string? Dic, string? Nace, decimal Income, decimal Expenses, decimal InsuranceColumn, string Snapshot, List<string> Issues, List<string> Notices);

/// <summary>
/// Every amount is nullable, so an absent premium stays distinct from zero.
/// </summary>
public record TradePremiums(decimal? Social, decimal? VoluntarySocial, decimal? Health, decimal? HealthAdvances);

/// <summary>Jedna XSD schéma z katalógu (<c>GET /filing/xsd</c>).</summary>
public record XsdInfoDto(string Typ, string Version, string Form, DateOnly ValidFrom, DateOnly? ValidTo, string RootElement, string? Namespace);

/// <summary>Vstup validácie XML podania: typ podania, XML a voliteľne verzia schémy alebo obdobie.</summary>
public record FilingValidateInput(string Typ, string Xml, string? Version = null, DateOnly? Period = null);
