/*
 * Produces a draft tax return XML for a Slovak sole trader who keeps single-entry books, based on
 * the cash journal for calendar 2025. The GET endpoint returns the yearly basis: income and
 * expense totals, blocking issues, warnings and a SHA-256 snapshot of the journal. The POST
 * endpoint rebuilds that basis and passes it to Render with the user's input. Render emits XML
 * only when there are no issues, the snapshot the caller echoes still matches and the amounts are
 * confirmed. It fills a blank template and validates it against the schema.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.SingleEntry;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

public static class FilingPersonalIncomeTax
{
    /// <summary>
    /// The company's fiscal year must start and end on exactly these dates, or BasisAsync rejects
    /// the request.
    /// </summary>
    private static readonly DateOnly From = new(2025, 1, 1), To = new(2025, 12, 31);
    /// <summary>
    /// Yearly income and expenses are sums of these journal allocation columns; a missing column
    /// counts as zero.
    /// </summary>
    private static readonly string[] IncomeCategories = ["GoodsSales", "ProductsServices", "OtherIncome"];
    private static readonly string[] ExpenseCategories =
    [
        "Inventory", "Services", "Wages", "Insurance", "SocialFund", "OtherExpense"
    ];

    public static void Map(RouteGroupBuilder group)
    {
        // Issues are returned as data here rather than thrown, so the user can see what to fix
        // before submitting.
        group.MapGet("/dpfo-b/{year:int}/podklady", async (int year, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await BasisAsync(db, cc, year)))
            .Produces<TradeTaxBasis>().WithSummary("Podklady živnostníka z peňažného denníka pre DPFO typu B")
            .WithName("get_trade_tax_basis");
        group.MapPost("/dpfo-b/{year:int}/predvyplnit", async (int year, TradeTaxInput input, AppDbContext db,
                ICompanyContext cc) =>
        {
            // The basis is recomputed instead of trusting the client, so Render compares the
            // echoed snapshot against the current data.
            var basis = await BasisAsync(db, cc, year);
            var xml = Render(basis, input);
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml",
                "DPFOBv25-zivnost-predvyplnene-2025.xml");
        }).Produces(200, contentType: "application/xml").WithSummary("Stiahne rozpracované DPFOBv25 zo skontrolovaných podkladov živnostníka")
        .WithName("post_trade_tax_form");
    }

    public static async Task<TradeTaxBasis> BasisAsync(AppDbContext db, ICompanyContext cc, int year)
    {
        if (year != 2025) throw ApiException.BadRequest("Podklady DPFO typu B sú overené za kalendárny rok 2025.", "dpfo_year");
        var companyId = cc.RequireCompany();
        if (companyId == Guid.Empty || companyId != db.CurrentCompanyId) throw ApiException.Forbidden("Vyberte firmu.");
        // The company, fiscal year and journal reads share one consistent view. A transaction is
        // opened only when none is active, and it is committed only when this method owns it.
        var level = db.Database.IsNpgsql() ? System.Data.IsolationLevel.RepeatableRead : System.Data.IsolationLevel.Serializable;
        await using var tx = db.Database.CurrentTransaction is null
            ? await db.Database.BeginTransactionAsync(level)
            : null;

        var company = await db.Companies.AsNoTracking().SingleOrDefaultAsync(c => c.Id == companyId)
            ?? throw ApiException.NotFound("Firma");
        var scopeOk = company.AccountingSystem == AccountingSystem.SingleEntry && company.LegalForm == LegalForms.Person && company.Country == "SK";
        if (!scopeOk || !await db.FiscalYears.AnyAsync(f => f.CompanyId == companyId && f.Year == year && f.From == From && f.To == To))
            throw ApiException.Conflict("Vyberte slovenskú fyzickú osobu – podnikateľa s jednoduchým účtovníctvom a účtovným obdobím od 1. 1. do 31. 12. 2025.", "dpfo_scope");

        var journal = await SingleEntryJournal.ReadAsync(db, companyId, From, To);
        var issues = new List<string>();
        // Opening rows are exempt; every other row must be classified before the form can be
        // rendered.
        if (journal.Rows.Any(r => !SingleEntryJournal.IsOpening(r.Source) && !r.Classified))
            issues.Add("Dokončite členenie, prepočet na eurá a kontrolu zdrojov všetkých pohybov za rok 2025.");
        if (!journal.Rows.Any(r => !SingleEntryJournal.IsOpening(r.Source)))
            issues.Add("V tomto roku nie sú zaúčtované pohyby peňažného denníka.");
        var dic = company.Dic.Trim();
        // A DIČ that is not exactly ten ASCII digits after trimming becomes an issue, not an
        // exception, so the GET endpoint still answers.
        if (dic.Length != 10 || !dic.All(char.IsAsciiDigit)) issues.Add("V nastaveniach firmy doplňte desaťmiestne DIČ živnostníka.");
        Dictionary<string, decimal> columns = journal.Totals.Allocations;
        decimal Sum(string[] categories) => categories.Sum(c => columns.GetValueOrDefault(c));
        decimal income = Sum(IncomeCategories), expenses = Sum(ExpenseCategories);
        if (income < 0 || expenses < 0) issues.Add("Záporné ročné príjmy alebo výdavky treba najprv posúdiť a opraviť v podkladoch.");
        var nace = company.SkNace?.Replace(".", "").Replace(" ", "");
        // Rows are sorted by source with an ordinal comparison and then by id, so the hash does
        // not depend on query order.
        var rows = journal.Rows.OrderBy(r => r.Source, StringComparer.Ordinal).ThenBy(r => r.Id)
            .Select(r => new { r.Id, r.Source, r.Date, r.Revision, r.AmountEur, r.Classified, r.Allocations });
        // Any change to the company, DIČ, NACE, a row's revision, amount or allocations, or the
        // warnings changes this hash. An earlier confirmation then fails as stale in Render.
        var hash = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(
            new { companyId, year, dic, nace, rows, warnings = journal.Warnings.Order(StringComparer.Ordinal) })));
        if (tx is not null) await tx.CommitAsync();
        return new TradeTaxBasis(company.Name, dic, nace, income, expenses,
            columns.GetValueOrDefault("Insurance"), hash, issues, journal.Warnings);
    }

    public static string Render(TradeTaxBasis basis, TradeTaxInput input)
    {
        // The checks run in order: open issues, a stale snapshot, then a missing confirmation. A
        // stale client is told to refresh before being asked to confirm.
        if (basis.Issues.Count > 0) throw ApiException.Conflict(string.Join(" ", basis.Issues), "dpfo_incomplete");
        if (input.Snapshot != basis.Snapshot) throw ApiException.Conflict("Peňažný denník alebo údaje živnostníka sa zmenili. Obnovte podklady a potvrďte sumy znova.", "dpfo_stale");
        if (!input.Confirmed) throw ApiException.BadRequest("Potvrďte rozsah živnosti, použitie skutočných výdavkov a kontrolu súm.", "dpfo_confirm");
        var (first, last) = (input.FirstName?.Trim(), input.LastName?.Trim());
        if (string.IsNullOrWhiteSpace(first) || first.Length > 20 || first.Any(char.IsControl)
            || string.IsNullOrWhiteSpace(last) || last.Length > 30 || last.Any(char.IsControl))
            throw ApiException.BadRequest("Uveďte skutočné meno (najviac 20 znakov) a priezvisko (najviac 30).", "dpfo_name");
        var nace = input.Nace?.Trim().Replace(".", "").Replace(" ", "");
        if (!string.IsNullOrEmpty(nace) && !CorporateTaxNace.Codes.Contains(nace))
            throw ApiException.BadRequest("Kód činnosti nie je v číselníku SK NACE používanom tlačivom.", "dpfo_nace");
        var income = Checked(input.Income, 99_999_999_999.99m);
        // Expenses may be left out only when the trade is not the sole activity. With OnlyTrade
        // set, a null value reaches Checked and is rejected.
        decimal? expenses = input.Expenses is null && !input.OnlyTrade ? null : Checked(input.Expenses, 99_999_999_999.99m);
        // For example, with a basis income of 1000, an input of 800 passes when OnlyTrade is false
        // but fails when it is true. Comparisons against null expenses evaluate to false and do
        // not trip the check.
        if (income > basis.Income || expenses > basis.Expenses || (input.OnlyTrade && (income != basis.Income || expenses != basis.Expenses)))
            throw ApiException.BadRequest("Sumy živnosti musia zodpovedať zvolenému rozsahu z overených súm denníka.", "dpfo_allocation");
        var info = XsdCatalog.Resolve("dpfo-b", "dpfo_b2025");
        var doc = FilingBlankForm.Create(info);
        var header = doc.Element("hlavicka")!;
        header.Element("dic")!.Value = basis.Dic;
        header.Element("priezvisko")!.Value = last;
        header.Element("meno")!.Value = first;
        header.Element("typDP")!.Element("rdp")!.Value = "1";
        header.Element("zdanovacieObdobie")!.Element("rok")!.Value = "2025";
        // The code is split into the form's three parts; for example "62010" gives k1 "62", k2
        // "01" and k3 "0".
        if (!string.IsNullOrEmpty(nace)) { var k = header.Element("skNace")!; k.Element("k1")!.Value = nace[..2]; k.Element("k2")!.Value = nace.Substring(2, 2); k.Element("k3")!.Value = nace[4..]; }
        var body = doc.Element("telo")!;
        var t1 = body.Element("tabulka1")!;
        var active = t1.Element("t1r2")!;
        Put(active, "s1", income);
        if (expenses is decimal x) Put(active, "s2", x);
        // When the trade is the only activity, the same amounts are also copied into the t1r10 row
        // and the r39 and r40 fields.
        if (input.OnlyTrade) { Put(t1.Element("t1r10")!, "s1", income); Put(t1.Element("t1r10")!, "s2", expenses!.Value); Put(body, "r39", income); Put(body, "r40", expenses!.Value); }
        if (input.DomesticPremiums is { } p)
        {
            // Premiums are accepted only for a single activity, because they are checked against
            // that activity's expenses.
            if (!input.OnlyTrade || expenses is null) throw ApiException.BadRequest("Pri viacerých činnostiach doplňte vlastné poistné v oficiálnom tlačive.", "dpfo_insurance");
            Insurance(body, p, expenses.Value);
        }
        var xml = doc.ToString(SaveOptions.DisableFormatting);
        // The schema check is the last step, so a rejected form leaves nothing behind.
        if (!XsdValidator.Validate(info, xml).Valid) throw ApiException.Conflict("Údaje nezodpovedajú schéme DPFOBv25.", "dpfo_form");
        return xml;
    }

    private static void Insurance(XElement body, TradePremiums p, decimal expenses)
    {
        var s = Checked(p.Social, 99_999_999.99m); var h = Checked(p.Health, 99_999_999.99m);
        // For example, with social 3000, health 1500 and expenses 4000, the sum of 4500 exceeds
        // the expenses and is rejected. Voluntary social premiums may not exceed social premiums,
        // and health advances may not exceed health premiums.
        if (s + h > expenses || s + h > 99_999_999.99m ||
            (p.VoluntarySocial is { } v && Checked(v, 99_999_999.99m) > s) ||
            (p.HealthAdvances is { } a && Checked(a, 99_999_999.99m) > h))
            throw ApiException.BadRequest("Skontrolujte vlastné tuzemské poistné zahrnuté vo výdavkoch a jeho členenie v prílohe 4.", "dpfo_insurance");
        var ins = body.Element("socZdravPoistenie")!;
        Put(body, "vydavkyPoistPar6ods11_ods1a2", s + h); Put(ins, "pr11", s); Put(ins, "pr13", h);
        if (p.VoluntarySocial is { } vs) Put(ins, "pr12", vs);
        if (p.HealthAdvances is { } ha) Put(ins, "pr14", ha);
    }

    private static decimal Checked(decimal? value, decimal max)
    {
        // Rejects null, negative values, values above max and more than two decimals: 10.005
        // fails, while 10.50 passes.
        if (value is not { } x || x < 0 || x > max || decimal.Round(x, 2) != x)
            throw ApiException.BadRequest("Potvrďte nezáporné sumy v eurách na najviac dve desatinné miesta v rozsahu tlačiva.", "dpfo_amount");
        return x;
    }
    /// <summary>
    /// The value is written with the invariant culture and two decimals, so 1234.5 becomes
    /// "1234.50" whatever the server locale.
    /// </summary>
    private static void Put(XElement element, string field, decimal value) => element.Element(field)!.Value = value.ToString("0.00", CultureInfo.InvariantCulture);
}
