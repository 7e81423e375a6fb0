/*
 * Builds the annual motor vehicle tax return XML for the current company and checks it against the
 * schema. ForIdAsync checks the period id and the advances-paid text, then loads the company, the
 * year's tax report and the company cars. It passes these to Build. Build calls Vehicles, which
 * picks the taxed rows in report order and throws with every data gap it finds, all listed
 * together. Build then writes the header, the totals and one page-3 block for each pair of
 * vehicles, using local formatting helpers. The caller gets the XML text only if the schema
 * accepts it, together with a file name.
 */
using System.Globalization;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

/// <summary>
/// XML dani z motorových vozidiel (dmv) podľa vzoru DMVv25.
/// </summary>
public static class FilingXmlVehicleTax
{
    /// Typ formulára.
    public const string Typ = "dmv";
    /// <summary>
    /// Used together with Typ to look up the XSD that every generated document is checked against.
    /// </summary>
    const string Version = "dmv2025";

    /// Skladá XML za kalendárny rok a overí ho voči XSD.
    public static async Task<(string Xml, string Meno)> ForIdAsync(AppDbContext db, Infrastructure.ICompanyContext cc, string id, string? paid, DateOnly today)
    {
        // The id must parse to a period that starts on January 1 and ends on December 31 of the
        // same year, so a quarter or month id is rejected here.
        if (!FilingPeriods.TryParse(id, out var fromPeriod, out var toPeriod) || fromPeriod != new DateOnly(fromPeriod.Year, 1, 1) || toPeriod != new DateOnly(fromPeriod.Year, 12, 31))
            throw ApiException.BadRequest("Priznanie k dani z motorových vozidiel sa podáva za kalendárny rok – id v tvare year:RRRR.");
        var year = fromPeriod.Year;
        // Years before 2025 are refused because this generator writes only the DMVv25 layout.
        if (year < 2025)
            throw ApiException.BadRequest($"XML podľa vzoru DMVv25 je za zdaňovacie obdobie 2025 a neskôr – za rok {year} podajte priznanie na vzore DMVv20 v eDane.");
        // Stays 0 when paid is blank or whitespace, so a missing input means no advances.
        var advancesPaid = 0m;
        // && binds tighter than ||, so a blank value skips parsing and only the sign test runs.
        // Otherwise the text must parse, after commas become dots and spaces are dropped: "1
        // 175,50" becomes "1175.50". A negative result is rejected either way.
        if (!string.IsNullOrWhiteSpace(paid) && !decimal.TryParse(paid.Replace(',', '.').Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out advancesPaid) || advancesPaid < 0)
            throw ApiException.Validation(new() { ["paid"] = new[] { "Zaplatené preddavky zadajte ako nezáporné číslo (napr. 175,50)." } });
        var companyId = cc.RequireCompany();
        var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
        // The DIČ is required because it is written into the header's dic element.
        if (string.IsNullOrWhiteSpace(company.Dic))
            throw ApiException.BadRequest("Doplňte DIČ firmy v Nastavení firmy – právnická osoba ho uvádza v r. 01 priznania.");
        var report = await VehicleTax.ReportAsync(db, companyId, year);
        // Only company cars are loaded, keyed by Id; Vehicles skips report rows whose vehicle is
        // not in this dictionary.
        var vehicles = await db.Vehicles.Where(v => v.IsCompanyCar).ToDictionaryAsync(v => v.Id);
        var xml = Build(report, company, vehicles, Money.R2(advancesPaid), today);
        // Validation runs on the finished text, so any element-order or format error inside Build
        // surfaces here as a 422 with line:column messages.
        var check = XsdValidator.Validate(XsdCatalog.Resolve(Typ, Version)!, xml);
        if (!check.Valid)
            throw new ApiException(422, "XML nezodpovedá XSD", "Vygenerované priznanie k dani z motorových vozidiel neprešlo schémou Finančnej správy – nahláste to, prosím, s identifikátorom požiadavky.",
                new() { ["xsd"] = check.Errors.Select(e => $"{e.Line}:{e.Column} {e.Message}").ToArray() });
        // File name from IČO and year, e.g. DMV_<IČO>_2025.xml.
        return (xml, $"DMV_{company.Ico}_{year}.xml");
    }

    /// <summary>Zdaňované vozidlá do priznania v poradí riadkov, inak chýbajúce polia.</summary>
    public static List<(VehicleTaxRow Row, Vehicle Vehicle)> Vehicles(VehicleTaxReport r, IReadOnlyDictionary<Guid, Vehicle> vehicles)
    {
        // Problems from all rows are gathered first, so the user gets the full list in one error
        // instead of fixing one vehicle at a time.
        var missing = new List<string>();
        var list = new List<(VehicleTaxRow Row, Vehicle Vehicle)>();
        // Exempt rows never appear in the return, and the list keeps the report's row order, which
        // sets the page and column order.
        foreach (var row in r.Rows.Where(x => !x.Exempt))
        {
            // Vehicles not in the dictionary, and vehicles with no taxed months in the year, are
            // dropped silently and not reported as missing data.
            if (!vehicles.TryGetValue(row.VehicleId, out var v) || VehicleTax.TaxedMonthCount(v, r.Year) == 0) continue;
            // A row warning is reported as the only problem for that vehicle; its other checks are
            // skipped.
            if (row.Warning != null) { missing.Add($"{row.Plate} – {row.Warning}"); continue; }
            if (v.FirstRegistration == null) missing.Add($"{row.Plate} – chýba dátum prvej evidencie (r. 01, úprava sadzby podľa veku).");
            // Zero-rate electric vehicles need a power above 0 kW; a null power also fails,
            // because the lifted comparison is false.
            if (VehicleTax.IsZeroRateElectric(v) && !(v.PowerKw > 0)) missing.Add($"{row.Plate} – chýba výkon motora elektromobilu v kW (r. 08).");
            // The rate is later written rounded to whole euros, so a fractional rate such as
            // 175.50 is stopped here rather than rounded quietly.
            if (row.AnnualRate is { } rate && rate != Math.Round(rate))
                missing.Add($"{row.Plate} – ročná sadzba {rate.ToString("0.00", CultureInfo.InvariantCulture)} € nie je celé euro (prílohy zákona majú celé eurá) – skontrolujte číselník sadzieb.");
            // Rows with problems are still added, but the throw below keeps the list from being
            // returned whenever any problem was found.
            list.Add((row, v));
        }
        if (missing.Count > 0)
            throw ApiException.BadRequest("Doplňte údaje vozidiel pre priznanie: " + string.Join("; ", missing));
        return list;
    }

    /// <summary>XML podľa vzoru DMVv25.</summary>
    public static string Build(VehicleTaxReport r, Company c, IReadOnlyDictionary<Guid, Vehicle> vehicles, decimal advancesPaid, DateOnly today)
    {
        var inv = CultureInfo.InvariantCulture;
        // May throw with the list of missing vehicle data before any XML is built.
        var list = Vehicles(r, vehicles);
        var (street, number) = FilingXmlVatReturn.SplitStreet(c.Street);
        // The sum of the per-row taxes becomes r36 and the base for the balance.
        var total = list.Sum(x => x.Row.Tax);
        // Builds an empty address block; stat is left out when withState is false, because
        // XElement skips null content.
        XElement Address(string name, bool withState) => new(name,
            new XElement("ulica", ""),
            new XElement("cislo", ""),
            new XElement("psc", ""),
            new XElement("obec", ""),
            withState ? new XElement("stat", "") : null,
            new XElement("telefon", ""),
            new XElement("emailFax", ""));
        // Fills one vehicle column. Row and v are both null for an empty second column when the
        // vehicle count is odd, so each field falls back to "" or "0".
        XElement Column(string name, VehicleTaxRow? row, Vehicle? v)
        {
            var parts = row?.Parts ?? [];
            // Only the first two parts are written, into the _1 and _2 subfields; a missing part
            // yields null and empty fields.
            var a = parts.ElementAtOrDefault(0);
            var b = parts.ElementAtOrDefault(1);
            var category = v == null ? "" : Category(v);
            var isN3 = category is "N3";
            // Only M3 and N3 vehicles mark a suspension type, one flag for air and the other for
            // all other systems.
            var suspensionRow = category is "M3" or "N3";
            var body = v == null ? null : VehicleTax.NormalizedBodyCode(v.BodyCode);
            var electric = v != null && VehicleTax.IsZeroRateElectric(v);
            var passenger = v != null && VehicleTax.IsPassenger(v);
            // Weight and axle count are filled only for M2, M3, N1, N2 and N3; other categories
            // leave r09 and r10 empty.
            var weighedByAxles = v != null && (category is "M2" or "M3" or "N1" or "N2" or "N3");
            var alternative = v != null && VehicleTax.AlternativeFuelReductionApplies(v, r.Year);
            // In isN3 && body is "BA" or "BB", the or is a pattern combinator on body, so it reads
            // isN3 && (body is BA or BB). Each v! is guarded by a flag that is false when v is
            // null. r17 and r19 both carry the part's ReducedRate.
            return new XElement(name,
                new XElement("r01", FormatDate(v?.FirstRegistration)),
                new XElement("r02vzniku", FormatDate(row?.LiabilityFrom)),
                new XElement("r02zaniku", FormatDate(row?.LiabilityTo)),
                new XElement("r03Kategoria", category),
                new XElement("r04KodDruhuBA-BB", Flag(isN3 && body is "BA" or "BB")),
                new XElement("r04KodDruhuBC-BD", Flag(isN3 && body is "BC" or "BD")),
                new XElement("r05VzduchovePruzenie", Flag(suspensionRow && v!.AirSuspension)),
                new XElement("r05IneSystemy", Flag(suspensionRow && !v!.AirSuspension)),
                new XElement("r06-EVC", v?.Plate ?? ""),
                new XElement("r07-ObjemValcov", passenger && !electric ? v!.EngineCm3?.ToString(inv) ?? "" : ""),
                new XElement("r08-VykonMotora", electric ? v!.PowerKw?.ToString("0.##", inv) ?? "" : ""),
                new XElement("r09Hmotnost", weighedByAxles ? v!.MaxWeightTons?.ToString("0.##", inv) ?? "" : ""),
                new XElement("r10PocetNaprav", weighedByAxles ? v!.Axles?.ToString(inv) ?? "" : ""),
                new XElement("r11pism", row == null ? "" : "a"),
                new XElement("r12pism", ""),
                new XElement("r12oslobodene", "0"),
                new XElement("r13sadzba", row?.AnnualRate is { } rate ? Math.Round(rate).ToString("0", inv) : ""),
                r14(1, a),
                r14(2, b),
                new XElement("r15rocnaSadzba_1", FormatAmount(a?.AdjustedRate)),
                new XElement("r15rocnaSadzba_2", FormatAmount(b?.AdjustedRate)),
                new XElement("r16hybrid", Flag(alternative && v!.FuelType == FuelType.Hybrid)),
                new XElement("r16plyn", Flag(alternative && v!.FuelType != FuelType.Hybrid)),
                new XElement("r16vodik", "0"),
                new XElement("r17sadzba1", FormatAmount(a?.ReducedRate)),
                new XElement("r17sadzba2", FormatAmount(b?.ReducedRate)),
                new XElement("r18KombiDoprava", "0"),
                new XElement("r19sadzba1", FormatAmount(a?.ReducedRate)),
                new XElement("r19sadzba2", FormatAmount(b?.ReducedRate)),
                new XElement("r20aPocMesS1", a?.Months.ToString(inv) ?? ""),
                new XElement("r20aPocMesS2", b?.Months.ToString(inv) ?? ""),
                new XElement("r20bPocDniS1", ""),
                new XElement("r20bPocDniS2", ""),
                new XElement("r21dan1", FormatAmount(a?.Tax)),
                new XElement("r21dan2", FormatAmount(b?.Tax)),
                new XElement("r22", row == null ? "" : FormatAmount(row.Tax)),
                new XElement("r23", ""),
                new XElement("r24", ""),
                new XElement("r25", ""));
        }

        // Positive means tax still to pay (r38), negative means overpayment (r39, written as a
        // positive amount). For example, tax 350.00 with advances 400.00 gives -50, so r39 is
        // "50.00" and r38 is empty.
        var balance = Money.R2(total - advancesPaid);
        const int perPage = 2;
        // Ceiling division with a minimum of one page: 5 vehicles give (5+1)/2 = 3 pages, and 0
        // vehicles give one page with two empty columns.
        var pages = Math.Max(1, (list.Count + perPage - 1) / perPage);
        // Past the end of the list, ElementAtOrDefault returns a default tuple whose Row and
        // Vehicle are null, which Column renders as an empty column.
        var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
            new XElement("dokument",
                new XElement("hlavicka",
                    new XElement("fo", "0"),
                    new XElement("po", "1"),
                    new XElement("zahranicna", "0"),
                    new XElement("dic", c.Dic ?? ""),
                    new XElement("datumNarodenia", ""),
                    new XElement("typDP",
                        new XElement("rdp", "1"),
                        new XElement("odp", "0"),
                        new XElement("ddp", "0")),
                    new XElement("zdanovacieObdobie",
                        new XElement("od", FormatDate(new DateOnly(r.Year, 1, 1))),
                        new XElement("do", FormatDate(new DateOnly(r.Year, 12, 31))),
                        new XElement("datumDDP", "")),
                    new XElement("ObdobiePar9",
                        new XElement("ods1", "1"),
                        new XElement("ods3", "0"),
                        new XElement("ods4", "0"),
                        new XElement("ods5", "0"),
                        new XElement("ods6", "0"),
                        new XElement("ods7", "0")),
                    new XElement("foPriezvisko", ""),
                    new XElement("foMeno", ""),
                    new XElement("foTitul", ""),
                    new XElement("foTitulZa", ""),
                    new XElement("foObchodneMeno", ""),
                    new XElement("poObchodneMeno", NameLines(c.Name).Select(l => new XElement("riadok", l))),
                    new XElement("sidlo",
                        new XElement("ulica", street),
                        new XElement("cislo", number),
                        new XElement("psc", (c.Zip ?? "").Replace(" ", "")),
                        new XElement("obec", c.City ?? ""),
                        new XElement("stat", ""),
                        new XElement("telefon", c.Phone ?? ""),
                        new XElement("emailFax", c.Email ?? "")),
                    Address("adresaOrganizacnejZlozky", false),
                    new XElement("typZastupcu",
                        new XElement("typZastupca", "0"),
                        new XElement("dedic", "0"),
                        new XElement("spravcaVkonkurznomKonani", "0"),
                        new XElement("likvidator", "0"),
                        new XElement("statutarnyZastupcaPO", "0"),
                        new XElement("pravnyNastupca", "0")),
                    new XElement("zastupca",
                        new XElement("priezvisko", ""),
                        new XElement("meno", ""),
                        new XElement("titul", ""),
                        new XElement("titulZa", ""),
                        new XElement("rc", ""),
                        new XElement("datumNarodenia", ""),
                        new XElement("dic", ""),
                        new XElement("obchodneMeno", ""),
                        Address("adresa", true))),
                new XElement("telo",
                    new XElement("r35", list.Count.ToString(inv)),
                    new XElement("r36", FormatAmount(total)),
                    new XElement("r37", FormatAmount(advancesPaid)),
                    new XElement("r38", balance > 0 ? FormatAmount(balance) : ""),
                    new XElement("r39", balance < 0 ? FormatAmount(-balance) : ""),
                    new XElement("r40", FormatAmount(r.NextExpectedTax)),
                    new XElement("r41", pages.ToString(inv)),
                    new XElement("r42", ""),
                    new XElement("r43", ""),
                    new XElement("r44", ""),
                    new XElement("r45", ""),
                    new XElement("vrateniePreplatku",
                        new XElement("vratit", "0"),
                        new XElement("sposobPlatby",
                            new XElement("poukazka", "0"),
                            new XElement("ucet", "0")),
                        new XElement("IBAN", ""),
                        new XElement("datum", "")),
                    new XElement("poznamky", ""),
                    new XElement("datumVyhlasenia", FormatDate(today)),
                    Enumerable.Range(0, pages).Select(i => new XElement("strana3",
                        new XElement("oznacenie",
                            new XElement("aktualna", (i + 1).ToString(inv)),
                            new XElement("celkovo", pages.ToString(inv))),
                        Column("stlpec1", list.ElementAtOrDefault(perPage * i).Row, list.ElementAtOrDefault(perPage * i).Vehicle),
                        Column("stlpec2", list.ElementAtOrDefault(perPage * i + 1).Row, list.ElementAtOrDefault(perPage * i + 1).Vehicle))))));
        // XDocument.ToString() leaves out the declaration, so it is added in front of the root's
        // text by hand.
        return doc.Declaration + "\n" + doc.Root;

        // Day.month.year with a four-digit year, or "" for null, such as missing registration or
        // liability dates.
        string FormatDate(DateOnly? d) => d?.ToString("dd.MM.yyyy", inv) ?? "";
        // Always two decimals with a dot: 175.5 becomes "175.50"; null becomes "".
        string FormatAmount(decimal? x) => x?.ToString("0.00", inv) ?? "";
        static string Flag(bool b) => b ? "1" : "0";
        // Converts the part's coefficient to a whole percent increase, using decimal.Round's
        // to-even default, and sets the one matching flag. 1.20 gives 20, so _20 is "1". A null
        // part, a coefficient of 1 or less, or 1.15 (15%) sets no flag.
        static IEnumerable<XElement> r14(int col, VehicleTaxPart? p) => new XElement[]
        {
            new($"r14zvysenieSadzby{col}_10", Flag(p is { Coefficient: > 1 } && decimal.Round((p.Coefficient - 1) * 100) == 10)),
            new($"r14zvysenieSadzby{col}_20", Flag(p is { Coefficient: > 1 } && decimal.Round((p.Coefficient - 1) * 100) == 20)),
            new($"r14zvysenieSadzby{col}_30", Flag(p is { Coefficient: > 1 } && decimal.Round((p.Coefficient - 1) * 100) == 30)),
            new($"r14zvysenieSadzby{col}_40", Flag(p is { Coefficient: > 1 } && decimal.Round((p.Coefficient - 1) * 100) == 40)),
            new($"r14zvysenieSadzby{col}_50", Flag(p is { Coefficient: > 1 } && decimal.Round((p.Coefficient - 1) * 100) == 50)),
        };
    }

    /// <summary>Kategória do r. 03: kód veľkými písmenami, L1E–L7E ako L1e–L7e.</summary>
    public static string Category(Vehicle v)
    {
        var code = (v.Category ?? "").Trim().ToUpperInvariant();
        // The list pattern matches exactly three characters L, a digit, E. " l3e " becomes "L3E"
        // and then "L3e", while "L3E5" or "M1" pass through upper-cased; a null category gives "".
        return code is ['L', var d, 'E'] && char.IsDigit(d) ? $"L{d}e" : code;
    }

    /// <summary>Meno firmy rozdelené na riadky do schémy (do 36 znakov a 4 riadkov) po medzerách.</summary>
    static IEnumerable<string> NameLines(string name)
    {
        var lines = new List<string>();
        var current = "";
        // Greedy wrap on spaces. A word is added to the current line if the line would stay within
        // 36 characters, otherwise it starts a new line: two 20-character words give 20+1+20 = 41
        // > 36, so two lines. A single word over 36 characters is kept whole.
        foreach (var word in (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            if (current.Length > 0 && current.Length + 1 + word.Length > 36) { lines.Add(current); current = word; }
            else current = current.Length == 0 ? word : current + " " + word;
        if (current.Length > 0) lines.Add(current);
        // An empty or all-space name still produces one empty riadok element.
        if (lines.Count == 0) lines.Add("");
        // Lines after the fourth are dropped.
        return lines.Take(4);
    }
}
