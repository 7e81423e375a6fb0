/*
 * Builds the Slovak control statement (kontrolný výkaz DPH) XML for a company, either from a
 * stored VAT closing or from a free period, and returns it with a file name. The entry points
 * resolve the statement and the VAT-payer company, and Finish then renders the XML with ToXml and
 * validates it against the schema before returning. ToXml writes an identification block, then the
 * transaction sections in a fixed order. Rows without a usable Slovak supplier identification are
 * moved from B2 and B32 into the B31 total.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

/// <summary>
/// XML kontrolného výkazu DPH (kv_dph) pre <b>portál finančnej správy</b>.
/// </summary>
public static class FilingXmlControlStatement
{
    /// <summary>
    /// Used together with SchemaVersion only to look up the XSD in Finish.
    /// </summary>
    public const string Typ = "dph-kv";
    public const string SchemaVersion = "kv_dph_2025";

    /// <summary>
    /// Every element, including the root, is created in this namespace, so the schema can match the
    /// document.
    /// </summary>
    static readonly XNamespace Ns = "https://ekr.financnasprava.sk/Formulare/XSD/kv_dph_2025.xsd";

    /// <summary>
    /// A blank value yields null, which LINQ to XML skips as content, so the element is left out
    /// rather than written empty. A kept value is trimmed.
    /// </summary>
    internal static XElement? OptionalElement(XName name, string value) =>
        string.IsNullOrWhiteSpace(value) ? null : new XElement(name, value.Trim());

    /// <summary>
    /// Same rule as OptionalElement, but the value is not trimmed.
    /// </summary>
    internal static XAttribute? OptionalAttribute(string name, string value) =>
        string.IsNullOrWhiteSpace(value) ? null : new XAttribute(name, value);

    /// <summary>Kontrolný výkaz pre uloženú uzávierku alebo ľubovoľné obdobie a druh
    /// (riadny | opravny | dodatocny).</summary>
    public static async Task<(string Xml, string FileName)> ForIdAsync(
        AppDbContext db, ICompanyContext cc, string id, string? kindArg)
    {
        // The statement is resolved first and then rendered and validated by Finish.
        var (stmt, company) = await StatementForIdAsync(db, cc, id, kindArg);
        return Finish(stmt, company);
    }

    public static async Task<(ControlStatement Statement, Company Company)> StatementForIdAsync(
        AppDbContext db, ICompanyContext cc, string id, string? kindArg)
    {
        // The payer check runs before the kind or id is parsed, so a non-payer company gets a
        // conflict even for a malformed request.
        var company = await RequirePayerAsync(db, cc);
        // An unknown kind throws here; null means none was given, and each branch below then
        // defaults to "riadny".
        var kind = ParseKind(kindArg);

        // A GUID id is taken as a stored VAT closing, and the statement is built from that row.
        if (Guid.TryParse(id, out var guid))
        {
            var row = await FilingSources.VatClosingAsync(db, guid);
            var statement = await FilingSources.ControlStatementAsync(
                db, row, kind ?? "riadny");
            return (statement, company);
        }

        // Any other id must be a period string, which gives the inclusive from and to dates.
        if (!FilingPeriods.TryParse(id, out var from, out var to))
            throw ApiException.BadRequest(
                "Obdobie zadajte ako period:YYYY-MM alebo period:YYYY-Qn, alebo použite id uzávierky DPH.");

        // Kontrolný výkaz sa podáva za mesiac alebo štvrťrok – dlhší rozsah sa odmieta.
        if ((to.DayNumber - from.DayNumber) > 95)
            throw ApiException.BadRequest(
                "Kontrolný výkaz sa podáva za mesiac alebo štvrťrok.");

        // For example, a July to September quarter gives a difference of 91 days and passes, while
        // a half year would exceed 95 and be rejected above.
        var stmt = await VatControlStatement.ComputeAsync(db, from, to, kind ?? "riadny");
        return (stmt, company);
    }

    /// <summary>
    /// The quarter form wins when PeriodOf returns a quarter. For example, March 2025 riadny gives
    /// "KVDPH_202503_riadny", and Q2 opravny gives "KVDPH_2025Q2_opravny".
    /// </summary>
    public static string FileName(ControlStatement s)
    {
        var (month, quarter) = FilingXmlVatReturn.PeriodOf(s.From, s.To);
        var period = quarter is { } q ? $"{s.From.Year}Q{q}" : $"{s.From.Year}{month:00}";
        return "KVDPH_" + period + "_" + s.Kind;
    }

    public static async Task<(string Xml, string FileName)> ForPeriodAsync(
        AppDbContext db, ICompanyContext cc, DateOnly from, DateOnly to, string? kind)
    {
        // The statement is computed before the payer check here. The kind is passed as given,
        // defaulting to "riadny" only when null, and no span check is made.
        var stmt = await VatControlStatement.ComputeAsync(db, from, to, kind ?? "riadny");
        var company = await RequirePayerAsync(db, cc);
        return Finish(stmt, company);
    }

    static async Task<Company> RequirePayerAsync(AppDbContext db, ICompanyContext cc)
    {
        // The company id comes from the request's company context; a missing row becomes a
        // NotFound error.
        var company = await db.Companies.FindAsync(cc.RequireCompany())
                      ?? throw ApiException.NotFound("Firma");
        if (!company.IsVatPayer)
            throw ApiException.Conflict("Firma nie je platiteľom DPH – kontrolný výkaz podáva len platiteľ. " +
                                        "Nastavenie: Firma → Všeobecné nastavenia → DPH.");
        return company;
    }

    static (string Xml, string FileName) Finish(ControlStatement s, Company company)
    {
        // Validation uses the exact string that will be returned, so what the caller receives has
        // passed the schema.
        var xml = ToXml(s, company);
        var xsd = XsdValidator.Validate(XsdCatalog.Resolve(Typ, SchemaVersion), xml);
        if (!xsd.Valid)
            throw new ApiException(422, "XML nezodpovedá XSD",
                "Vygenerovaný kontrolný výkaz neprešiel schémou Finančnej správy – nahláste to, prosím, s identifikátorom požiadavky.",
                new()
                {
                    ["xsd"] = xsd.Errors.Select(e => $"{e.Line}:{e.Column} {e.Message}").ToArray()
                });
        // Every XSD error is reported as "line:column message" in the 422 payload above.
        return (xml, FileName(s) + ".xml");
    }

    /// <summary>Druh kontrolného výkazu: riadny, opravny alebo dodatocny; prázdny → null.</summary>
    public static string? ParseKind(string? s) =>
        (s ?? "").Trim().ToLowerInvariant() switch
        {
            "" => null,
            "riadny" => "riadny",
            "opravny" => "opravny",
            "dodatocny" => "dodatocny",
            _ => throw ApiException.BadRequest("Druh kontrolného výkazu je riadny, opravny alebo dodatocny.")
        };

    /// <summary>Číslo faktúry bez bielych a riadiacich znakov, najviac 32 znakov.
    /// Prázdne číslo → "-".</summary>
    public static string InvoiceNumber(string? n)
    {
        // Whitespace and control characters are removed anywhere in the number. For example, " FA
        // 2025/ 01\n" becomes "FA2025/01".
        var kept = new string((n ?? "").Where(ch => !char.IsWhiteSpace(ch) && !char.IsControl(ch)).ToArray());
        // The schema attribute needs a value, so an empty number becomes "-".
        if (kept.Length == 0) return "-";
        // Longer numbers keep their first 32 characters.
        return kept.Length <= 32 ? kept : kept[..32];
    }

    /// <summary>
    /// Only plain spaces are removed before upper-casing. For example, "sk 2020 123456" becomes
    /// "SK2020123456".
    /// </summary>
    static string Ic(string? ic) => (ic ?? "").Replace(" ", "").ToUpperInvariant();

    static bool IsSkVatNumber(string ic) => VatControlStatement.IsSkVatNumber(ic);

    /// <summary>
    /// Sections are appended in this order: A1, A2, B1, B2, B31, B32, C1, C2, D1, D2.
    /// </summary>
    public static string ToXml(ControlStatement s, Company c)
    {
        // N gives two decimals with a dot and no grouping, so 1234.5 becomes "1234.50". S rounds a
        // rate to a whole percent and clamps it, so 19.5 becomes 20 and 120 becomes 99.
        string N(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);
        string D(DateOnly x) => x.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // Sadzba je v databáze desatinné číslo (20 % = 20,00); v kontrolnom výkaze je to celé percento 0–99 → bez desatiny.
        int S(decimal rate) => Math.Clamp((int)Math.Round(rate, MidpointRounding.AwayFromZero), 0, 99);

        // A quarterly period writes Stvrtrok and a monthly one writes Mesiac, never both.
        var (month, quarter) = FilingXmlVatReturn.PeriodOf(s.From, s.To);
        // The street line is split so that the name and the house number can go to Ulica and Cislo
        // separately.
        var (street, number) = FilingXmlVatReturn.SplitStreet(c.Street);

        // Druh maps opravny to O and dodatocny to D; any other kind becomes R. Obec is always
        // written, empty when the city is null.
        var identifikacia = new XElement(Ns + "Identifikacia",
            new XElement(Ns + "IcDphPlatitela", Ic(c.IcDph)),
            new XElement(Ns + "Druh", s.Kind is "opravny" ? "O" : s.Kind is "dodatocny" ? "D" : "R"),
            new XElement(Ns + "Obdobie",
                new XElement(Ns + "Rok", s.From.Year),
                quarter is { } q ? new XElement(Ns + "Stvrtrok", q) : new XElement(Ns + "Mesiac", month)),
            new XElement(Ns + "Nazov", c.Name),
            new XElement(Ns + "Stat", "Slovensko"),
            new XElement(Ns + "Obec", c.City ?? ""),
            OptionalElement(Ns + "PSC", c.Zip),
            OptionalElement(Ns + "Ulica", street),
            OptionalElement(Ns + "Cislo", number),
            OptionalElement(Ns + "Tel", c.Phone),
            OptionalElement(Ns + "Email", c.Email));

        var transakcie = new XElement(Ns + "Transakcie");

        // A1 = tuzemské plnenie.
        foreach (var r in s.A1)
            transakcie.Add(new XElement(Ns + "A1",
                OptionalAttribute("Odb", Ic(r.PartnerIcDph)),
                new XAttribute("F", InvoiceNumber(r.DocumentNumber)), new XAttribute("Den", D(r.Date)),
                new XAttribute("Z", N(r.Base)), new XAttribute("D", N(r.Tax)), new XAttribute("S", S(r.Rate))));
        // A2 = dodanie s prenosom daňovej povinnosti.
        foreach (var r in s.A2)
        {
            // Each of these A2 fields is optional; Mn is added only when a quantity exists.
            var (commodity, goodsKind, quantity, unit) = VatControlStatement.A2Fields(r);
            transakcie.Add(new XElement(Ns + "A2",
                new XAttribute("Odb", Ic(r.PartnerIcDph)), new XAttribute("F", InvoiceNumber(r.DocumentNumber)),
                new XAttribute("Den", D(r.Date)), new XAttribute("Z", N(r.Base)),
                OptionalAttribute("TK", commodity), OptionalAttribute("TD", goodsKind), quantity is { } mn ? new XAttribute("Mn", N(mn)) : null,
                OptionalAttribute("MJ", unit)));
        }
        // B1 = prijaté plnenia.
        foreach (var r in s.B1)
            transakcie.Add(new XElement(Ns + "B1",
                OptionalAttribute("Dod", Ic(r.PartnerIcDph)),
                new XAttribute("F", InvoiceNumber(r.DocumentNumber)), new XAttribute("Den", D(r.Date)),
                new XAttribute("Z", N(r.Base)), new XAttribute("D", N(r.Tax)), new XAttribute("S", S(r.Rate)),
                new XAttribute("O", N(r.Tax))));
        // B31 starts from the statement's own aggregate and then absorbs the B2 and B32 rows that
        // cannot be identified.
        var b31Base = s.B31.Base;
        var b31Tax = s.B31.Tax;
        // B2 len so slovenským IČ DPH dodávateľa; ostatné sa pripočítajú do B31.
        foreach (var r in s.B2)
        {
            // For example, a supplier "CZ12345678" is not Slovak, so its base and tax go into B31
            // instead of a B2 row.
            if (!IsSkVatNumber(Ic(r.PartnerIcDph)))
            {
                b31Base += r.Base;
                b31Tax += r.Tax;
            }
            else
                transakcie.Add(new XElement(Ns + "B2",
                    new XAttribute("Dod", Ic(r.PartnerIcDph)),
                    new XAttribute("F", InvoiceNumber(r.DocumentNumber)), new XAttribute("Den", D(r.Date)),
                    new XAttribute("Z", N(r.Base)), new XAttribute("D", N(r.Tax)), new XAttribute("S", S(r.Rate)),
                    new XAttribute("O", N(r.Tax))));
        }
        // B32 vyžaduje identifikáciu dodávateľa (IČ DPH alebo 10-miestne číslo); bez nej ide riadok do B31.
        var skB32 = new List<XElement>();
        // B32 elements are collected first so that B31, which this loop can still increase, is
        // written before them.
        foreach (var r in s.B32)
        {
            var ic = Ic(r.PartnerIcDph);
            var dic = Ic(r.PartnerDic);
            // The identification is tried in this order: a Slovak VAT number, then an IČ DPH field
            // of exactly ten digits, then a DIČ of exactly ten digits. For example, a blank IČ DPH
            // with DIČ "2020123456" gives Dod="2020123456".
            var dod = IsSkVatNumber(ic) ? ic : Regex.IsMatch(ic, @"^\d{10}$") ? ic : Regex.IsMatch(dic, @"^\d{10}$") ? dic : null;
            if (dod is null)
            {
                b31Base += r.Base;
                b31Tax += r.Tax;
            }
            else
                skB32.Add(new XElement(Ns + "B32", new XAttribute("Dod", dod),
                    new XAttribute("Z", N(r.Base)), new XAttribute("D", N(r.Tax)), new XAttribute("O", N(r.Tax))));
        }
        // Rounding is applied to the summed totals, not to each absorbed row.
        if (b31Base != 0 || b31Tax != 0) // prázdny B31 sa nevypisuje
            transakcie.Add(new XElement(Ns + "B31",
                new XAttribute("Z", N(Money.R2(b31Base))),
                new XAttribute("D", N(Money.R2(b31Tax))), new XAttribute("O", N(Money.R2(b31Tax)))));
        // Adding the list appends each B32 element in order, and an empty list adds nothing.
        transakcie.Add(skB32);
        // C1 = opravné doklady vystavené, C2 = opravné doklady prijaté.
        foreach (var r in s.C1)
            transakcie.Add(new XElement(Ns + "C1",
                OptionalAttribute("Odb", Ic(r.PartnerIcDph)),
                new XAttribute("FO", InvoiceNumber(r.DocumentNumber)), new XAttribute("FP", InvoiceNumber(r.OriginalNumber)),
                new XAttribute("ZR", N(r.Base)), new XAttribute("DR", N(r.Tax)), new XAttribute("S", S(r.Rate))));
        // C2 carries OR, the deducted tax on the correction, set equal to the tax difference DR.
        foreach (var r in s.C2)
            transakcie.Add(new XElement(Ns + "C2",
                OptionalAttribute("Dod", Ic(r.PartnerIcDph)),
                new XAttribute("FO", InvoiceNumber(r.DocumentNumber)), new XAttribute("FP", InvoiceNumber(r.OriginalNumber)),
                new XAttribute("ZR", N(r.Base)), new XAttribute("DR", N(r.Tax)), new XAttribute("S", S(r.Rate)),
                new XAttribute("OR", N(r.Tax))));
        // D1 = súhrn vystavených dokladov, D2 = súhrn prijatých.
        if (s.D1.Count > 0)
        {
            // DTotals splits the summary rows into standard and reduced rate totals; D1
            // additionally reports total turnover.
            var t = VatControlStatement.DTotals(s.D1);
            transakcie.Add(new XElement(Ns + "D1",
                new XAttribute("SumaObratov", N(t.Turnover)),
                new XAttribute("Z", N(t.StandardBase)), new XAttribute("D", N(t.StandardTax)),
                new XAttribute("ZZn", N(t.ReducedBase)), new XAttribute("DZn", N(t.ReducedTax))));
        }
        // D2 has no turnover attribute, only the rate totals.
        if (s.D2.Count > 0)
        {
            var t = VatControlStatement.DTotals(s.D2);
            transakcie.Add(new XElement(Ns + "D2",
                new XAttribute("Z", N(t.StandardBase)), new XAttribute("D", N(t.StandardTax)),
                new XAttribute("ZZn", N(t.ReducedBase)), new XAttribute("DZn", N(t.ReducedTax))));
        }

        var doc = new XDocument(
            new XDeclaration("1.0", "UTF-8", null),
            new XElement(Ns + "KVDPH_2025",
                identifikacia, transakcie));

        // XDocument.ToString omits the declaration, so it is written explicitly in front of the
        // document.
        return doc.Declaration + Environment.NewLine + doc;
    }
}
