/*
 * Exposes four GET endpoints under /reports/financial-statements that return a company's financial
 * statements as JSON, an account-to-row mapping, a PDF or an XML file. Every endpoint resolves the
 * company, fiscal year and statement set through ArgsAsync before calling
 * FinancialStatementsBuilder. ForFilingAsync builds the same statements for a filing, taking the
 * set and year from plain strings instead of the query. ParseYear is the shared year check, and
 * its failures surface as bad requests with InvalidYearCode.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Účtovná závierka ako samostatný dokument. Roky u závierky sú účtovné
/// roky firmy – nie kalendárne. Bez zadaného roku sa použije aktuálny účtovný rok.
/// </summary>
public static class FinancialStatementsEndpoints
{
    /// <summary>Chybný/mimo-rozsahu rok – očakávaná chyba používateľa.</summary>
    public const string InvalidYearCode = "invalid_year";

    public static void MapFinancialStatements(this RouteGroupBuilder g)
    {
        var grp = g.MapGroup("/reports/financial-statements");

        grp.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (company, year, set) = await ArgsAsync(req, db, cc);
            // A missing rounding value falls back to RoundingCents, so whole units apply only on a
            // case-insensitive match with RoundingWhole. For example, "WHOLE" gives true, while an
            // unrecognised value such as "x" gives false (cents).
            var whole = (req.Query["rounding"].FirstOrDefault() ?? FinancialStatementsBuilder.RoundingCents)
                .Equals(FinancialStatementsBuilder.RoundingWhole, StringComparison.OrdinalIgnoreCase);
            return Results.Ok(await FinancialStatementsBuilder.BuildAsync(db, company, year, set, whole));
        }).WithName("get_financial_statements").WithSummary("Účtovná závierka – súvaha a VZaS v štruktúre Úč POD / Úč MÚJ");

        grp.MapGet("/mapping", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (company, year, set) = await ArgsAsync(req, db, cc);
            return Results.Ok(await FinancialStatementsBuilder.MappingAsync(db, company, year, set));
        }).WithName("get_financial_statements_mapping").WithSummary("Priradenie účtov k riadkom závierky");

        grp.MapGet("/pdf", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (company, year, set) = await ArgsAsync(req, db, cc);
            // The PDF always uses whole rounding (true), and any rounding query value is ignored.
            var fs = await FinancialStatementsBuilder.BuildAsync(db, company, year, set, true);
            // The renderer receives the server's current local date, so the output can differ
            // depending on the day it is requested.
            var pdf = FinancialStatementsPdf.Render(fs, DateOnly.FromDateTime(DateTime.Today));
            // The PDF file name reuses the same base name as the XML export, with ".pdf" appended.
            return Results.File(pdf, "application/pdf", FinancialStatementsXml.FileName(fs) + ".pdf");
        }).WithName("get_financial_statements_pdf").WithSummary("Účtovná závierka – PDF vo vzore tlačiva");

        grp.MapGet("/xml", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var (company, year, set) = await ArgsAsync(req, db, cc);
            // Validated returns both the XML text and its file name. The statements are always
            // built with whole rounding.
            var (xml, name) = FinancialStatementsXml.Validated(
                await FinancialStatementsBuilder.BuildAsync(db, company, year, set, true), DateOnly.FromDateTime(DateTime.Today));
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", name);
        }).WithName("get_financial_statements_xml").WithSummary("Účtovná závierka – XML pre eDane (UZPODv14 / UZMUJv14)");
    }

    private static async Task<(Domain.Company c, int year, StatementSet set)> ArgsAsync(
        HttpRequest req, AppDbContext db, ICompanyContext cc)
    {
        // The company check runs before any query parameter is read, so a company failure is
        // reported ahead of a bad year.
        var company = await FinancialStatementsBuilder.RequireDoubleEntryAsync(db, cc.RequireCompany());
        var raw = req.Query["year"].FirstOrDefault();
        // A missing or whitespace-only year selects the fiscal year that contains today's date,
        // not the calendar year. Any other value goes through ParseYear and can throw.
        var year = string.IsNullOrWhiteSpace(raw)
            ? (await FiscalYears.RangeForDateAsync(db, company.Id, DateOnly.FromDateTime(DateTime.Today))).Year
            : ParseYear(raw);
        // The company is passed along with the raw value, so the chosen set can depend on the
        // company.
        var set = FinancialStatementsBuilder.ParseSet(req.Query["set"].FirstOrDefault(), company);
        return (company, year, set);
    }

    /// <summary>
    /// Závierka pre zoznam podaní v danej firme a účtovnom roku; typ určuje
    /// súbor výkazov, id je účtovný rok.
    /// </summary>
    public static async Task<FinancialStatements> ForFilingAsync(
        AppDbContext db, ICompanyContext cc, string typ, string id)
    {
        var company = await FinancialStatementsBuilder.RequireDoubleEntryAsync(db, cc.RequireCompany());
        var year = ParseYear(id);
        // Only a case-insensitive match with UzMuj selects MUJ. Every other type string falls back
        // to POD.
        StatementSet set = typ.Equals(Filing.XsdCatalog.UzMuj, StringComparison.OrdinalIgnoreCase)
            ? StatementSet.MUJ : StatementSet.POD;
        return await FinancialStatementsBuilder.BuildAsync(db, company, year, set, true);
    }

    /// <summary>
    /// Účtovný rok závierky – povinný, celé číslo v rozsahu 1993..2100;
    /// inak očakávaná chyba používateľa.
    /// </summary>
    public static int ParseYear(string raw)
    {
        // Null is treated as empty and fails parsing. Surrounding whitespace is trimmed, so " 2026
        // " yields 2026.
        if (!int.TryParse((raw ?? "").Trim(), out var year))
            throw ApiException.BadRequest(
                $"Rok „{raw}“ nie je celé číslo – zadajte účtovný rok, napr. 2026.", InvalidYearCode);
        // Both bounds are inclusive: 1993 and 2100 pass, while 1992 and 2101 are rejected.
        if (year is < 1993 or > 2100)
            throw ApiException.BadRequest($"Rok {year} je mimo rozsahu 1993 – 2100.", InvalidYearCode);
        return year;
    }
}
