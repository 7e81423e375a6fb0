using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

/// <summary>
/// XML súhrnného výkazu DPH podľa schémy Finančnej správy.
///
/// <para>Koreň je <c>dokument</c>, obdobie je v <c>obdobie/{mesiac|stvrtrok|rok}</c>,
/// riadky sú v <c>telo/strana/zaznam</c> s kódom plnení v <c>kod</c>. Každá strana má dve grupy – v prvej
/// sú riadky výkazu, druhá sú „údaje pre Finančnú správu" a exporter ju nevypĺňa.</para>
/// </summary>
public static class FilingXmlSummaryStatement
{
    /// <summary>
    /// Together with SchemaVersion, this selects the XSD that Finish validates against.
    /// </summary>
    public const string Typ = "dph-sv";
    /// <summary>Verzia schémy, podľa ktorej sa výkaz validuje.</summary>
    public const string SchemaVersion = "svdph20";

    /// <summary>Záznamov na jednu stranu tela.</summary>
    public const int RowsPerPage = 12;

    /// <summary>Nájde zdroj podľa ID (uzávierka alebo <c>period:…</c>) a vygeneruje XML pre aktuálnu firmu.</summary>
    public static async Task<(string Xml, string FileName)> ForIdAsync(AppDbContext db, ICompanyContext cc, string id, string? kindArg)
    {
        var (s, c) = await StatementForIdAsync(db, cc, id, kindArg);
        return Finish(s, c);
    }

    /// <summary>Uzávierka (UUID) alebo priebežný výkaz (<c>period:2026-03</c> / <c>period:2026-Q1</c> – platiteľ alebo § 7/§ 7a).</summary>
    public static async Task<(SummaryStatement Statement, Company Company)> StatementForIdAsync(
        AppDbContext db, ICompanyContext cc, string id, string? kindArg)
    {
        var company = await RequireFilerAsync(db, cc);
        // A null result means no kind was given; the closing's kind or "riadny" is used instead.
        var kind = FilingXmlControlStatement.ParseKind(kindArg);
        if (Guid.TryParse(id, out var closingId))
        {
            var c = await FilingSources.SummaryClosingAsync(db, closingId);
            // An explicit kind argument wins over the kind stored on the closing.
            return (await FilingSources.SummaryStatementAsync(db, c, kind ?? c.Kind), company);
        }
        if (!FilingPeriods.TryParse(id, out var from, out var to))
            throw ApiException.BadRequest("Obdobie zadajte ako period:YYYY-MM alebo period:YYYY-Qn, alebo použite id uzávierky súhrnného výkazu.");
        // A quarter spans at most 91 days from its first to its last day (1 Jul to 30 Sep), so 95
        // lets every quarter through and rejects half-years and years.
        if (to.DayNumber - from.DayNumber > 95) throw ApiException.BadRequest("Súhrnný výkaz sa podáva za mesiac alebo štvrťrok.");
        return (await VatSummaryStatement.ComputeAsync(db, from, to, kind ?? "riadny"), company);
    }

    public static string FileName(SummaryStatement s)
    {
        var (month, quarter) = FilingXmlVatReturn.PeriodOf(s.From, s.To);
        // March 2026 gives "202603" and Q1 2026 gives "2026Q1", so the file is named, for example,
        // "SVDPH_2026Q1_riadny".
        var period = quarter is { } q ? $"{s.From.Year}Q{q}" : $"{s.From.Year}{month:00}";
        return $"SVDPH_{period}_{s.Kind}";
    }

    public static async Task<(string Xml, string FileName)> ForPeriodAsync(
        AppDbContext db, ICompanyContext cc, DateOnly from, DateOnly to, string? kind)
    {
        var s = await VatSummaryStatement.ComputeAsync(db, from, to, kind ?? "riadny");
        return Finish(s, await RequireFilerAsync(db, cc));
    }

    /// <summary>Súhrnný výkaz podáva platiteľ DPH alebo osoba registrovaná podľa § 7 / § 7a.</summary>
    private static async Task<Company> RequireFilerAsync(AppDbContext db, ICompanyContext cc)
    {
        var c = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
        // A company that is not a VAT payer passes only if its registration is exactly "§7" or
        // "§7a".
        if (!c.IsVatPayer && c.VatRegistration is not ("§7" or "§7a"))
            throw ApiException.Conflict("Firma nie je platiteľom DPH ani osobou registrovanou podľa § 7 / § 7a – súhrnný výkaz sa nepodáva.");
        return c;
    }

    private static (string Xml, string FileName) Finish(SummaryStatement s, Company company)
    {
        // The declaration date is the server's local date at generation time.
        var xml = ToXml(s, company, DateOnly.FromDateTime(DateTime.Today));
        var typ = XsdCatalog.Resolve(Typ, SchemaVersion);
        var xsd = XsdValidator.Validate(typ, xml);
        // Schema errors are returned with status 422, each formatted as "line:column message".
        if (!xsd.Valid)
            throw new ApiException(422, "XML nezodpovedá XSD", "Vygenerovaný súhrnný výkaz neprešiel schémou Finančnej správy – nahláste to, prosím, s identifikátorom požiadavky.", new() { ["xsd"] = xsd.Errors.Select(e => $"{e.Line}:{e.Column} {e.Message}").ToArray() });
        return (xml, FileName(s) + ".xml");
    }

    public static string ToXml(SummaryStatement s, Company c, DateOnly today)
    {
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        string N(decimal x) => x.ToString("0.00", inv);
        static string B(bool b) => b ? "1" : ""; // checkbox: „1" = zaškrtnuté
        var (month, quarter) = FilingXmlVatReturn.PeriodOf(s.From, s.To);
        var (street, num) = FilingXmlVatReturn.SplitStreet(c.Street);
        var (country, vatNo) = FilingXmlVatReturn.SplitVatNumber(c.IcDph); // idCislo má v schéme oddelené kodStatu
        var nameLines = new[] { c.Name ?? "", "", "", "" };

        // hlavička podľa svdph20: konatel je jeden uzol, poznámka neexistuje.
        var hlavicka = new XElement("hlavicka",
            new XElement("identifikacneCislo", new XElement("kodStatu", country), new XElement("dic", vatNo)),
            new XElement("danovyUrad", c.TaxOfficeCode ?? ""),
            new XElement("druhSV",
                new XElement("riadny", B(s.Kind is not ("opravny" or "dodatocny"))),
                new XElement("opravny", B(s.Kind == "opravny")),
                new XElement("dodatocny", B(s.Kind == "dodatocny"))),
            // SV za mesiac → <mesiac>; za štvrťrok → <stvrtrok>; druhý element ostane prázdny
            new XElement("obdobie",
                new XElement("mesiac", month?.ToString(inv) ?? ""),
                new XElement("stvrtrok", quarter?.ToString(inv) ?? ""),
                new XElement("rok", s.From.Year.ToString(inv))),
            // obchodné meno na 4 riadkoch – prvý je názov firmy, ostatné prázdne
            new XElement("obchodneMeno", nameLines.Select(l => new XElement("riadok", l))),
            new XElement("adresa",
                new XElement("ulica", street), new XElement("cislo", num),
                new XElement("psc", c.Zip ?? ""), new XElement("obec", c.City ?? ""),
                new XElement("tel", c.Phone ?? ""), new XElement("email", c.Email ?? "")),
            new XElement("celkovaHodnota", N(s.Total)),
            new XElement("konatel", c.Signature ?? ""),
            new XElement("datumVyhlasenia", new XElement("den", today.Day), new XElement("mesiac", today.Month), new XElement("rok", today.Year)));

        // telo – strany po 12 záznamoch, posledná strana doplnená prázdnymi záznamami;
        // radenie podľa krajiny → IČ DPH → kódu plnenia
        var riadky = s.Rows
            .OrderBy(r => r.Country)
            .ThenBy(r => r.IcDph)
            .ThenBy(r => r.Code)
            .ToList();
        var telo = new XElement("telo");
        // With no rows the loop never runs, so telo stays empty. Pages are 12 records each: 13
        // rows give two pages, the second holding one record and 11 blank ones.
        for (var page = 0; page < riadky.Count; page += RowsPerPage)
        {
            var strana = new XElement("strana");
            for (var i = 0; i < RowsPerPage; i++)
            {
                // A null row pads the last page; every field of its record is written as an empty
                // element.
                var r = page + i < riadky.Count ? riadky[page + i] : null;
                strana.Add(new XElement("zaznam",
                    new XElement("kodStatu", r?.Country ?? ""),
                    new XElement("idCislo", r == null ? "" : VatNumberWithoutCountry(r.IcDph, r.Country)),
                    new XElement("hodnota", r == null ? "" : N(r.Amount)),
                    new XElement("kod", r == null || r.Code == 0 ? "" : r.Code.ToString(inv))));
            }
            // druhá grupa tela (údaje pre FS) je pre elektronické podanie prázdna – 12 záznamov na stranu
            for (var i = 0; i < RowsPerPage; i++)
                strana.Add(new XElement("zaznamCast2",
                    new XElement("kodStatu", ""), new XElement("idCislo", ""), new XElement("idCislo2", ""),
                    new XElement("vratenieTovaru", ""), new XElement("oprava", "")));
            telo.Add(strana);
        }

        var doc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
            new XElement("dokument", hlavicka, telo));
        // XDocument.ToString() leaves out the declaration, so it is added by hand in front of the
        // serialized document.
        return doc.Declaration + Environment.NewLine + doc.ToString();
    }

    /// <summary>IČ DPH bez predpony krajiny – SV vyžaduje oddelené kodStatu a idCislo.</summary>
    public static string VatNumberWithoutCountry(string? icDph, string country)
    {
        var t = (icDph ?? "").Replace(" ", "").ToUpperInvariant();
        // "sk 12 34" with country "SK" becomes "1234". A prefix for a different country is kept,
        // so the value is returned uppercased with spaces removed.
        return t.StartsWith(country, StringComparison.OrdinalIgnoreCase) ? t[country.Length..] : t;
    }
}
