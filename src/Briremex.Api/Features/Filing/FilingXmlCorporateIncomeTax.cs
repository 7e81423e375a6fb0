/*
 * Builds a prefilled Slovak corporate income tax return (DPPO) as XML for one calendar year of the
 * current company. ForIdAsync checks the requested year and return kind, confirms the company
 * context, and opens a transaction if none is active. It then checks that the company and its
 * fiscal year fit the form, loads the income tax report and whether the year had any revenue or
 * expense turnover, and hands both to Render. Render fills a blank form built from that year's
 * XSD, checks every identification and amount on the way, and validates the finished XML against
 * the same XSD. Every failed check raises an ApiException, so no partial file is returned.
 */
using Microsoft.EntityFrameworkCore;
namespace Briremex.Api.Features.Filing;

public static class FilingXmlCorporateIncomeTax
{
    public const string Typ = "dppo";

    public static async Task<(string xml, string fileName)> ForIdAsync(
        Data.AppDbContext db, Infrastructure.ICompanyContext cc, string id, string kind)
    {
        // The id may be "year:2025" or plain "2025"; the prefix match ignores case, so "YEAR:2025"
        // also yields "2025".
        var yearText = id.StartsWith("year:", StringComparison.OrdinalIgnoreCase)
            ? id["year:".Length..] : id;
        // NumberStyles.None rejects signs and whitespace, so together with the length check only
        // four plain digits parse, and only 2024 or 2025 pass.
        if (yearText.Length != 4 || !int.TryParse(yearText, System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var year) || year is not (2024 or 2025))
        {
            throw Infrastructure.ApiException.BadRequest("Predvyplnené tlačivo DPPO je overené pre kalendárne roky 2024 a 2025.", "dppo_form_year");
        }
        // A null or empty kind counts as the regular return; any other kind is rejected.
        if (!string.IsNullOrEmpty(kind) && kind != "riadny")
            throw Infrastructure.ApiException.BadRequest("Podklady sa prenášajú do riadneho daňového priznania.", "dppo_form_kind");

        var companyId = cc.RequireCompany();
        // The context's company must match the one the DbContext is scoped to, and an empty Guid
        // is refused.
        if (db.CurrentCompanyId != companyId || companyId == Guid.Empty)
            throw Infrastructure.ApiException.Forbidden("Vyberte firmu.");
        // All reads share one consistent snapshot: RepeatableRead on PostgreSQL, Serializable
        // elsewhere. When the caller already runs a transaction, tx is null, so this method
        // neither commits nor disposes it.
        var isolation = db.Database.IsNpgsql() ? System.Data.IsolationLevel.RepeatableRead : System.Data.IsolationLevel.Serializable;
        await using var tx = db.Database.CurrentTransaction is null
            ? await db.Database.BeginTransactionAsync(isolation) : null;
        var c = await db.Companies.AsNoTracking().FirstOrDefaultAsync(x => x.Id == companyId)
            ?? throw Infrastructure.ApiException.NotFound("Firma");
        var fiscal = await db.FiscalYears.AsNoTracking().FirstOrDefaultAsync(y => y.CompanyId == companyId && y.Year == year);
        // A missing fiscal year makes fiscal?.From null, which differs from 1 January, so the
        // check throws before fiscal.To is dereferenced.
        if (c.AccountingSystem != Domain.AccountingSystem.DoubleEntry || c.LegalForm != LegalForms.Business || c.Country != "SK" ||
            fiscal?.From != new DateOnly(year, 1, 1) || fiscal.To != new DateOnly(year, 12, 31))
        {
            throw Infrastructure.ApiException.Conflict("Pre tento export musí byť v nastaveniach slovenskej podnikateľskej právnickej osoby vedený celý kalendárny rok v podvojnom účtovníctve.", "dppo_form_scope");
        }
        var report = await IncomeTax.ReportAsync(db, companyId, year);
        // Turnover means any non-closing entry dated in the year on a class 6 account or a class 5
        // account outside 59, so "501" counts but "591" does not.
        var hasTurnover = await db.JournalLines.Join(db.JournalEntries,
            l => l.JournalEntryId, e => e.Id, (l, e) => new { l.AccountNumber, e.Date, e.Period })
            .AnyAsync(x => x.Date >= fiscal.From && x.Date <= fiscal.To && x.Period != Domain.JournalPeriod.Closing &&
                (x.AccountNumber.StartsWith("6") || (x.AccountNumber.StartsWith("5") && !x.AccountNumber.StartsWith("59"))));

        var xml = Render(report, c, hasTurnover);
        if (tx is not null) await tx.CommitAsync();
        // The name uses the two-digit year: 2025 gives "DPPOv25-predvyplnene-2025.xml".
        return (xml, $"DPPOv{year % 100}-predvyplnene-{year}.xml");
    }

    /// <summary>
    /// Report line codes whose amounts are copied into body rows of the same number, for example
    /// "110" into r110.
    /// </summary>
    private static readonly string[] DirectAdjustments = ["110", "140", "180", "290"];

    internal static string Render(IncomeTaxReport report, Domain.Company company, bool hasTurnover)
    {
        var year = report.Year;
        var xsd = XsdCatalog.Resolve(Typ, $"dppo{year}");
        var doc = FilingBlankForm.Create(xsd);
        var h = doc.Element("hlavicka")!;
        var body = doc.Element("telo")!;
        // Dots and spaces are removed, so "12.34.5" becomes "12345" before the lookup in the code
        // list.
        var nace = (company.SkNace ?? "").Replace(".", "").Replace(" ", "");
        if (!Features.Filing.CorporateTaxNace.Codes.Contains(nace))
        {
            throw Infrastructure.ApiException.Conflict(
                "V nastaveniach firmy vyberte päťmiestny kód SK NACE Rev. 2, ktorý používa tlačivo DPPO za vybrané obdobie.",
                "dppo_nace");
        }
        var dic = company.Dic?.Trim() ?? "";
        var ico = company.Ico?.Trim() ?? "";
        // At least one of DIČ or IČO is required; when present, DIČ must be 10 ASCII digits and
        // IČO 8.
        if (dic == "" && ico == "" || dic != "" && (dic.Length != 10 || !dic.All(char.IsAsciiDigit)) ||
            ico != "" && (ico.Length != 8 || !ico.All(char.IsAsciiDigit)))
            throw Infrastructure.ApiException.Conflict("Skontrolujte DIČ a IČO v nastaveniach firmy.", "dppo_identification");
        h.Element("dic")!.Value = dic;
        h.Element("ico")!.Value = ico;
        h.Element("typDP")!.Element("rdp")!.Value = "1";
        var taxPeriod = h.Element("zdanovacieObdobie")!;
        taxPeriod.Element("od")!.Value = report.From.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
        taxPeriod.Element("do")!.Value = report.To.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
        var naceElement = h.Element("skNace")!;
        // The compact code "12345" is split into k1 "12", k2 "34" and k3 "5".
        naceElement.Element("k1")!.Value = nace[..2];
        naceElement.Element("k2")!.Value = nace.Substring(2, 2);
        naceElement.Element("k3")!.Value = nace[4..];
        h.Element("obchodneMeno")!.Element("riadok")!.Value = company.Name;
        var (street, number) = FilingXmlVatReturn.SplitStreet(company.Street);
        var zip = company.Zip.Replace(" ", "");
        // An empty ZIP is accepted; otherwise, after removing spaces, it must be exactly five
        // digits.
        if (street.Length > 30 || number.Length > 11 || zip != "" && (zip.Length != 5 || !zip.All(char.IsAsciiDigit)))
            throw Infrastructure.ApiException.Conflict("Skontrolujte adresu v nastaveniach firmy (ulica do 30 znakov, číslo do 11 a päťmiestne PSČ).", "dppo_address");
        var s = h.Element("sidlo")!;
        s.Element("ulica")!.Value = street; s.Element("cislo")!.Value = number; s.Element("psc")!.Value = zip;
        s.Element("obec")!.Value = company.City; s.Element("stat")!.Value = "Slovenská republika";
        var phone = new string((company.Phone ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray());
        // Whitespace is stripped first, and the 13-character limit applies only to the 2024 form.
        if (year == 2024 && phone.Length > 13)
            throw Infrastructure.ApiException.Conflict("Telefónne číslo v nastaveniach firmy presahuje 13 znakov tlačiva DPPOv24.", "dppo_phone");
        s.Element("tel")!.Value = phone;
        s.Element("emailFax")!.Value = company.Email ?? "";
        // Without turnover, table F and r100 keep the blank form's values.
        if (hasTurnover)
        {
            var tab = body.Element("tabF")!;
            Amount(tab, "r01", report.Revenues);
            Amount(tab, "r02", report.Expenses);
            Amount(tab, "r03", report.Profit);
            Amount(body, "r100", report.Profit);
        }
        // Zero amounts are skipped, and a negative amount stops the export instead of being
        // written.
        foreach (var line in report.Lines.Where(l => DirectAdjustments.Contains(l.Code) && l.Amount != 0))
        {
            if (line.Amount < 0)
                throw Infrastructure.ApiException.Conflict($"Úprava na riadku {line.Code} je záporná. Skontrolujte zaradenie účtov a ručné položky.", "dppo_adjustment");
            Amount(body, "r" + line.Code, line.Amount);
        }
        // Paid advances are written only when they are positive.
        if (report.Input.PaidAdvances > 0) Amount(body, "r1010", report.Input.PaidAdvances);
        if (report.Input.DisabledEmployeesShare) h.Element("polovicnaVyskaDanePar46b3")!.Value = "1";
        if (report.Input.MinimumTaxExemption is not null) h.Element("neplatenieMinDanePar46b7")!.Value = "1";

        var xml = doc.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        // The final XSD check catches values outside the form's ranges, such as an amount too
        // large for its field.
        if (!XsdValidator.Validate(xsd, xml).Valid)
            throw Infrastructure.ApiException.Conflict("Niektorá zo súm alebo identifikačných hodnôt presahuje rozsah vybraného tlačiva DPPO.", "dppo_form_value");
        return xml;
    }

    /// <summary>
    /// Amounts always use two decimals and the invariant culture: 1234.5 becomes "1234.50", and -7
    /// becomes "-7.00".
    /// </summary>
    private static void Amount(System.Xml.Linq.XElement parent, string name, decimal value)
        => parent.Element(name)!.Value = value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
}
