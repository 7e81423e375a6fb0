/*
 * Builds a Slovak VAT return (type dph-dp, schema dph2025) for one month or quarter and turns it
 * into XML that is validated before it is returned. A request enters through ForIdAsync,
 * FormForIdAsync or ForPeriodAsync. BuildAsync loads the company, rejects non-payers, and gets the
 * return breakdown either by recomputing it from the period's data or by reading a stored closing.
 * Build is the pure step: it maps breakdown codes to form rows, prorates tax across rows 18, 18a
 * and 19, caps deductions and fills the header. The caller supplies today's date to Build. Finish
 * renders the XML with ToXml and checks it against the XSD.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Filing.Models;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

/// <summary>
/// Priznanie DPH (dph-dp verzia dph2025) – za mesiac aj za štvrťrok.
/// Vstupom je rozpis riadkov priznania. Z neho sa prepočítajú deliace riadky a vytvorí sa XML,
/// ktoré sa overí voči XSD.
/// </summary>
public static partial class FilingXmlVatReturn
{
    /// <summary>
    /// Typ and SchemaVersion together pick the XSD that Finish validates against.
    /// </summary>
    public const string Typ = "dph-dp";
    public const string SchemaVersion = "dph2025";

    /// <summary>
    /// Recomputes the breakdown from the period's data; `against` is passed to Compute as the
    /// closing to compare with, which FormForIdAsync uses for supplementary returns.
    /// </summary>
    public static async Task<VatReturnForm> BuildAsync(AppDbContext db, ICompanyContext cc, DateOnly from, DateOnly to,
        VatReturnKind kind, DateOnly? ddpFoundOn = null, VatClosing? against = null)
    {
        // The company id comes from the request context; an unknown id gives a 404.
        var company = await db.Companies.FindAsync(cc.RequireCompany())
                      ?? throw ApiException.NotFound("Firma");
        // Runs before any computation, so a company that is not a VAT payer never reaches Compute.
        EnsureFiles(company);
        var r = await VatReturnEndpoints.Compute(from, to, KindCode(kind), db, cc, against);
        return Build(r, company, kind, ddpFoundOn, DateOnly.FromDateTime(DateTime.Today));
    }

    public static async Task<VatReturnForm> BuildAsync(AppDbContext db, ICompanyContext cc, VatClosing closing,
        VatReturnKind kind, DateOnly? ddpFoundOn = null)
    {
        // Same company lookup and payer check as the period overload, but nothing is recomputed
        // here.
        var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
        EnsureFiles(company);
        // A null ReturnJson, or JSON that deserializes to null, becomes an empty list.
        var lines = closing.ReturnJson is null
            ? []
            : System.Text.Json.JsonSerializer.Deserialize<List<VatReturnLine>>(closing.ReturnJson) ?? [];
        // All() on an empty list is true, so a closing with no stored lines counts as having no
        // liability.
        var noLiability = lines.All(l => l.Base.GetValueOrDefault() == 0m && l.Tax.GetValueOrDefault() == 0m);
        // Totals come straight from the closing; a liability of exactly zero gets the
        // own-liability label, and only a negative one counts as an excess deduction.
        var r = new VatReturn(closing.PeriodFrom, closing.PeriodTo, lines,
            closing.OutputVat, closing.InputVat, closing.Liability,
            closing.Liability >= 0 ? "Vlastná daňová povinnosť" : "Nadmerný odpočet", closing.DocumentCount, "riadne", noLiability);
        return Build(r, company, kind, ddpFoundOn, DateOnly.FromDateTime(DateTime.Today));
    }

    /// <summary>Druh priznania ako kód (riadne|opravne|dodatocne).</summary>
    public static string KindCode(VatReturnKind kind) => kind switch
    {
        VatReturnKind.Opravne => "opravne",
        VatReturnKind.Dodatocne => "dodatocne",
        _ => "riadne",
    };

    private static void EnsureFiles(Company c)
    {
        // A company passes if it is a VAT payer or if its registration is §7 or §7a; anything else
        // gets a 409.
        if (!c.IsVatPayer && c.VatRegistration is not ("§7" or "§7a"))
            throw ApiException.Conflict("Firma nie je platiteľom DPH – priznanie DPH sa nepodáva. Nastavenie: Firma → Všeobecné nastavenia → DPH.");
    }

    /// <summary>Priznanie z rozpisu riadkov + hlavička firmy (bez I/O a stavu).</summary>
    public static VatReturnForm Build(VatReturn r, Company c, VatReturnKind kind, DateOnly? ddpFoundOn, DateOnly today)
    {
        // Riadky dph-dp z rozpisu priznania; r-riadky preberajú daň, a ak chýba, tak základ.
        var lines = VatReturnForm.RowCodes.ToDictionary(code => code, _ => 0m);
        // Looks up the first breakdown line with the code and takes its tax or its base, rounded
        // by Money.R2. A missing line or a null value gives 0.
        decimal L(string code, bool tax)
        {
            var l = r.Lines.FirstOrDefault(x => x.Code == code);
            return l == null ? 0m : Money.R2(tax ? l.Tax ?? 0m : l.Base ?? 0m);
        }
        // Breakdown codes do not map one-to-one onto form rows. For example, breakdown 01 (base)
        // fills row 03, and breakdown 03 fills row 01.
        lines["03"] = L("01", false); lines["04"] = L("02", true);
        lines["01"] = L("03", false); lines["02"] = L("04", true);
        lines["01a"] = L("05", false); lines["02a"] = L("06", true);
        lines["13"] = L("15", false); lines["17"] = L("19", true);
        // Lines coded "r" plus a row number write that row directly, using tax if present, else
        // base. Because they run after the mapped rows, they override them. Unknown rows,
        // deduction rows and row 35 are skipped, because those rows are derived below.
        foreach (var l in r.Lines.Where(x => x.Code.Length > 1 && x.Code[0] == 'r'))
        {
            var row = l.Code[1..];
            if (lines.ContainsKey(row) && !VatReturnRows.IsDeductionRow(row) && row != "35")
                lines[row] = Money.R2(l.Tax ?? l.Base ?? 0m);
        }
        // These run after the r-line loop, so breakdown codes 07, 08 and 28 win over any r24, r25
        // or r28.
        lines["24"] = L("07", false); lines["25"] = L("08", true);
        lines["28"] = L("28", true);

        // Pomerné rozdelenie celkovej dane na riadky 18, 18a a 19; bez menovateľa sa nedelí.
        var denom = L("22", true) + L("24", true) + L("26", true);
        // If a code 27 line exists, its tax is the total even when it is zero; otherwise the total
        // is the sum of the three row taxes.
        var totalTax = r.Lines.Any(l => l.Code == "27") ? L("27", true) : denom;
        // A zero or negative denominator gives a split of 1, so the rows keep their own tax.
        // Example: row taxes 22=100, 24=50 and 26=50 give a denominator of 200; a code 27 tax of
        // 180 gives a split of 0.9.
        var split = denom > 0m ? totalTax / denom : 1m;
        // With the example split of 0.9, row 18 = 50 × 0.9 = 45.
        lines["18"] = Money.R2(L("24", true) * split);
        lines["18a"] = Money.R2(L("26", true) * split);
        // Row 19 takes the remainder rather than its own prorated share, so rounding lands here
        // and rows 18, 18a and 19 always add up to totalTax. In the example it is 180 − 45 − 45 =
        // 90.
        lines["19"] = Money.R2(totalTax - lines["18"] - lines["18a"]);

        // Odpočet podľa sadzby, obmedzený daňou riadka – len ak rozpis obsahuje r21.
        var hasDeduction = r.Lines.Any(l => l.Code == "r21");
        // Gives the tax of the difference line with this code, or 0 when there are no differences
        // or no matching line.
        decimal Diff(string code) => r.Differences?.FirstOrDefault(x => x.Code == code)?.Tax ?? 0m;
        // Each tuple holds the tax row, its deduction row, its adjustment row, and the breakdown
        // codes for the deduction and the adjustment.
        foreach (var (line, cap, row, orig, adj) in new[] { ("18", "20", "22", "r20", "r22"), ("18a", "20a", "22a", "r20a", "r22a"),
                                                            ("19", "21", "23", "r21", "r23") })
        {
            // With an r21 line, the deduction is the prorated breakdown tax capped at the row's
            // tax. For example, row 18 = 45 and r20 = 60 give 60 × 0.9 = 54, which is capped to
            // 45. Without r21, the deduction equals the row's whole tax.
            lines[cap] = hasDeduction ? Math.Min(Money.R2(L(orig, true) * split), lines[line]) : lines[line];
            // The adjustment is capped at the tax left after the deduction; without r21 it is 0.
            lines[row] = hasDeduction ? Math.Min(Money.R2(L(adj, true) * split), Money.R2(lines[line] - lines[cap])) : 0m;
        }

        // Rekapitulácia a daňová povinnosť
        lines["32"] = L("31", true);
        lines["33"] = L("32", true);
        // Row 34 is whatever the r-line loop wrote, or 0 by default.
        lines["35"] = Money.R2(lines["32"] - lines["34"]);
        // Only a supplementary return with differences fills rows 36–37; otherwise they keep the 0
        // set when the dictionary was created.
        if (kind == VatReturnKind.Dodatocne && r.Differences != null)
        {
            // Rozdiel daňovej povinnosti z rozdielov riadkov 31 a 32.
            // Bez rozdielov ostávajú riadky 36–37 nulové.
            lines["36"] = Money.R2(Diff("31") - Diff("32"));
            // Row 37 repeats row 36.
            lines["37"] = lines["36"];
        }

        var (month, quarter) = PeriodOf(r.From, r.To);
        var (street, house) = SplitStreet(c.Street);
        var (country, number) = SplitVatNumber(c.IcDph);
        // NoLiability is true if the breakdown says so or if every line is zero. The discovery
        // date is set only for supplementary returns and falls back to today. A company that is
        // not a VAT payer got past EnsureFiles through §7 or §7a, so it is filed as registered.
        return new VatReturnForm(
            new VatReturnFormHeader(country, number, c.Dic ?? "", c.TaxOfficeCode ?? "",
                r.NoLiability || r.Lines.All(l => l.Base.GetValueOrDefault() == 0m && l.Tax.GetValueOrDefault() == 0m), kind, kind == VatReturnKind.Dodatocne ? ddpFoundOn ?? today : null,
                c.IsVatPayer ? VatReturnPerson.Platitel : VatReturnPerson.Registrovana,
                month, quarter, r.From.Year,
                [c.Name], street, house, c.Zip ?? "", c.City ?? "", c.Phone ?? "", c.Email ?? "",
                c.Signature ?? "", "", "", today),
            lines);
    }

    /// <summary>Obdobie priznania = celé kalendárne obdobie (mesiac alebo štvrťrok).</summary>
    public static (int? Month, int? Quarter) PeriodOf(DateOnly from, DateOnly to)
    {
        // A quarter is recognised only when the period starts on 1 January, April, July or October
        // and ends on the last day of the third month. Example: 2025-04-01 to 2025-06-30 gives
        // (4−1)/3+1 = quarter 2.
        if (from.Day == 1 && (from.Month - 1) % 3 == 0
            && to == from.AddMonths(3).AddDays(-1))
            return (null, (from.Month - 1) / 3 + 1);
        // Any other range is reported as the month of `from`, even when it spans several months.
        return (from.Month, null);
    }

    /// <summary>"Hlavná 12/3" → ("Hlavná", "12/3").</summary>
    public static (string Street, string House) SplitStreet(string? s)
    {
        // A null input becomes an empty string, which returns ("", "").
        var t = (s ?? "").Trim();
        var m = StreetPattern().Match(t);
        // The lazy first group takes the street; the house number is the last token that starts
        // with a digit and may contain word characters, "/" and "-". With no match, the whole text
        // is the street and the house number is empty.
        return m.Success ? (m.Groups[1].Value.Trim(), m.Groups[2].Value) : (t, "");
    }

    /// <summary>
    /// "SK2020123456" → ("SK", "2020123456"). Úvodné písmená sú kód štátu, zvyšok je číslo.
    /// Bez úvodných písmen sa použije kód štátu "SK".
    /// </summary>
    public static (string CountryCode, string Number) SplitVatNumber(string? icDph)
    {
        // Spaces are removed and letters upper-cased before splitting.
        var v = (icDph ?? "").Replace(" ", "").ToUpperInvariant();
        var country = new string(v.TakeWhile(char.IsLetter).ToArray());
        // With no leading letters, SK is assumed and the whole string is the number; a null input
        // gives ("SK", "").
        return (country.Length > 0 ? country : "SK", v[country.Length..]);
    }

    /// <summary>Priznanie DPH ako XML dph-dp – poradie prvkov podľa XSD.</summary>
    public static string ToXml(VatReturnForm f)
    {
        string B(bool v) => v ? "1" : "0";
        // Dates are written as day.month.year without zero padding; a null date gives an empty
        // element.
        string D(DateOnly? d) => d is { } v ? $"{v.Day}.{v.Month}.{v.Year}" : "";
        // Amounts always have two decimals and a dot separator, whatever the server culture.
        string N(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture);
        var h = f.Header;
        var telo = new XElement("telo");
        foreach (var code in VatReturnForm.RowCodes)
        {
            // splneniePodmienok must sit directly before r33 in the XSD sequence, so it is
            // inserted inside the loop.
            if (code == "33") telo.Add(new XElement("splneniePodmienok", B(f.ConditionsMet)));
            telo.Add(new XElement("r" + code, N(f.Row(code))));
        }
        // At most four name lines are written; an empty list still produces one empty riadok.
        IEnumerable<XElement> nameLines = (h.NameLines.Count > 0 ? h.NameLines : [""])
            .Take(4).Select(l => new XElement("riadok", l ?? ""));

        var doc = new XDocument(
            new XDeclaration("1.0", "UTF-8", null),
            new XElement("dokument",
                new XElement("hlavicka",
                    new XElement("identifikacneCislo",
                        new XElement("kodStatu", h.CountryCode), new XElement("cislo", h.VatNumber)),
                    new XElement("dic", h.Dic),
                    new XElement("danovyUrad", h.TaxOffice),
                    new XElement("nevzniklaPov", B(h.NoLiability)),
                    new XElement("typDP",
                        new XElement("rdp", B(h.Kind == VatReturnKind.Riadne)),
                        new XElement("odp", B(h.Kind == VatReturnKind.Opravne)),
                        new XElement("ddp", B(h.Kind == VatReturnKind.Dodatocne)),
                        new XElement("datumZisteniaDdp", D(h.DdpFoundOn))),
                    new XElement("osoba",
                        new XElement("platitel", B(h.Person == VatReturnPerson.Platitel)),
                        new XElement("registrovana", B(h.Person == VatReturnPerson.Registrovana)),
                        new XElement("inaPovinna", B(h.Person == VatReturnPerson.InaPovinna)),
                        new XElement("zdanitelna", B(h.Person == VatReturnPerson.Zdanitelna)),
                        new XElement("zastupca", B(h.Person == VatReturnPerson.Zastupca)),
                        new XElement("zastupca69aa", B(h.Person == VatReturnPerson.Zastupca69aa))),
                    new XElement("zdanObd",
                        new XElement("mesiac", h.Month?.ToString(CultureInfo.InvariantCulture) ?? ""),
                        new XElement("stvrtrok", h.Quarter?.ToString(CultureInfo.InvariantCulture) ?? ""),
                        new XElement("rok", h.Year.ToString(CultureInfo.InvariantCulture))),
                    new XElement("meno", nameLines),
                    new XElement("adresa",
                        new XElement("ulica", h.Street),
                        new XElement("cislo", h.HouseNumber),
                        new XElement("psc", h.Zip),
                        new XElement("obec", h.City),
                        new XElement("telefon", h.Phone),
                        new XElement("email", h.Email)),
                    new XElement("opravnenaOsoba",
                        new XElement("menoPriezvisko", h.AuthorizedPerson),
                        new XElement("telefon", h.AuthorizedPhone),
                        new XElement("email", h.AuthorizedEmail)),
                    new XElement("datumVyhlasenia", D(h.DeclaredOn))),
                telo));
        // XDocument.ToString leaves out the declaration, so it is added in front by hand.
        return doc.Declaration?.ToString() + Environment.NewLine + doc.ToString();
    }

    public static async Task<(string Xml, string FileName)> ForIdAsync(
        AppDbContext db, ICompanyContext cc, string id, string? kindArg, string? foundArg)
        => Finish((await FormForIdAsync(db, cc, id, kindArg, foundArg)).Form);

    public static async Task<(VatReturnForm Form, string FileName)> FormForIdAsync(
        AppDbContext db, ICompanyContext cc, string id, string? kindArg, string? foundArg)
    {
        // A missing or unparseable discovery date becomes null, and Build then uses today for
        // supplementary returns.
        var found = DateOnly.TryParse(foundArg, CultureInfo.InvariantCulture, out var f) ? f : (DateOnly?)null;
        VatReturnForm form;
        // A GUID id means a stored closing; any other id is parsed as a period.
        if (Guid.TryParse(id, out var closingId))
        {
            var closing = await db.VatClosings.FirstOrDefaultAsync(x => x.Id == closingId)
                          ?? throw ApiException.NotFound("Uzávierka DPH");
            // An empty kind defaults to riadne; an unknown kind makes ParseKind throw a 400.
            var kindV = ParseKind(kindArg) ?? VatReturnKind.Riadne;
            // Dodatočné: nový prepočet za obdobie uzávierky voči pôvodnej uzávierke.
            // Riadne/opravné sa berie doslovne z ReturnJson.
            form = kindV == VatReturnKind.Dodatocne
                ? await BuildAsync(db, cc, closing.PeriodFrom, closing.PeriodTo, kindV, found, closing)
                : await BuildAsync(db, cc, closing, kindV, found);
        }
        else
        {
            // TryParse supplies the period bounds; if it fails, the request is rejected with a
            // 400.
            if (!FilingPeriods.TryParse(id, out var pfrom, out var pto))
                throw ApiException.BadRequest("Obdobie zadajte ako period:YYYY-MM alebo period:YYYY-Qn, alebo použite id uzávierky DPH.");
            // A calendar quarter is at most 92 days long, so longer ranges are refused.
            if (pto.DayNumber - pfrom.DayNumber > 95)
                throw ApiException.BadRequest("Priznanie DPH sa podáva za mesiac alebo štvrťrok.");
            form = await BuildAsync(db, cc, pfrom, pto, ParseKind(kindArg) ?? VatReturnKind.Riadne, found);
        }
        return (form, FileName(form));
    }

    public static string FileName(VatReturnForm form)
    {
        var h = form.Header;
        // Example: Year 2025 with Quarter 2 gives "2025Q2"; Month 3 gives "202503", ending in a
        // name like "DPH_202503_opravne".
        var per = h.Quarter is { } q ? $"{h.Year}Q{q}" : $"{h.Year}{h.Month:00}";
        return $"DPH_{per}_{h.Kind.ToString().ToLowerInvariant()}";
    }

    public static async Task<(string Xml, string FileName)> ForPeriodAsync(AppDbContext db, ICompanyContext cc,
        DateOnly from, DateOnly to, VatReturnKind kind, DateOnly? found = null)
        => Finish(await BuildAsync(db, cc, from, to, kind, found));

    /// <summary>
    /// dph-dp verzia dph2025 – overenie voči XSD pred vydaním. Pri nezhode sa nevydá nič.
    /// </summary>
    private static (string Xml, string FileName) Finish(VatReturnForm form)
    {
        var xml = ToXml(form);
        // The schema is resolved from Typ and SchemaVersion.
        var result = XsdValidator.Validate(XsdCatalog.Resolve(Typ, SchemaVersion), xml);
        // On failure nothing is returned; the response is a 422 listing each error as "line:column
        // message" under the key xsd.
        if (!result.Valid)
            throw new ApiException(StatusCodes.Status422UnprocessableEntity, "XML nezodpovedá XSD",
                "Vygenerované priznanie DPH neprešlo schémou Finančnej správy – nahláste to, prosím, s identifikátorom požiadavky.",
                new Dictionary<string, string[]> { ["xsd"] = result.Errors.Select(e => $"{e.Line}:{e.Column} {e.Message}").ToArray() });
        return (xml, FileName(form) + ".xml");
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces; null or blank gives null so the caller can
    /// choose a default, and any other value gives a 400.
    /// </summary>
    public static VatReturnKind? ParseKind(string? s) => (s ?? "").Trim().ToLowerInvariant() switch
    {
        "" => null,
        "riadne" => VatReturnKind.Riadne,
        "opravne" => VatReturnKind.Opravne,
        "dodatocne" => VatReturnKind.Dodatocne,
        _ => throw ApiException.BadRequest("Druh priznania je riadne, opravne alebo dodatocne."),
    };

    /// <summary>
    /// Group 1 matches lazily, so the house number group takes the last whitespace-separated token
    /// that starts with a digit.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^(.*?)\s+(\d[\w/\-]*)$")]
    private static partial System.Text.RegularExpressions.Regex StreetPattern();
}
