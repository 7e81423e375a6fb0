/*
 * Builds the monthly Intrastat return for the current company from its invoices and credit notes:
 * arrivals come from received documents and dispatches from issued ones. The return can also be
 * written as a semicolon-separated CSV. ParseQuery turns the query string into a year, month and
 * direction. ReportAsync loads document lines from the start of that year, returns the
 * year-to-date goods value beside the company threshold, and groups only the month's lines into
 * rows keyed by CN code, countries, kind, terms, mode and partner VAT ID. Lines that lack data
 * become warnings instead of failing the report, and Csv needs the finished report.
 */
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using StockItem = Briremex.Api.Domain.StockItem;

namespace Briremex.Api.Features.Reports;

/// <summary>Hlásenie Intrastat – súhrn nákupných (prijatie) a predajných (odoslanie) dokladov s partnerom z EÚ
/// podľa kódu KN, krajín, druhu obchodu, dodacích podmienok a druhu dopravy; výstup aj ako CSV.</summary>
public static partial class Intrastat
{
    public const string Arrival = "arrival";  // príjem – nákupný doklad
    public const string Dispatch = "dispatch"; // odoslanie – predajný doklad
    /// <summary>
    /// Used when a document's kind is blank; it names direct purchase or sale in TransactionKinds.
    /// </summary>
    public const string DefaultTransactionKind = "11";

    /// <summary>
    /// Any direction other than Arrival yields the issued types, so pass a value already checked by
    /// ParseQuery.
    /// </summary>
    public static DocumentType[] TypesOf(string direction) =>
        direction == Arrival ? [DocumentType.ReceivedInvoice, DocumentType.ReceivedCreditNote] : [DocumentType.IssuedInvoice, DocumentType.IssuedCreditNote];
    public static bool AppliesTo(DocumentType t) => t is DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote or DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote;

    /// <summary>
    /// A missing year or month defaults to the month before today, so in January it is December of
    /// the previous year. The direction is trimmed and lower-cased, and an empty direction means
    /// arrival. Out-of-range values throw a bad-request ApiException instead of being clamped.
    /// </summary>
    public static IntrastatQuery ParseQuery(HttpRequest req)
    {
        var prev = DateTime.Today.AddMonths(-1);
        var year = Int(req.Query["year"], "year") ?? prev.Year;
        var month = Int(req.Query["month"], "month") ?? prev.Month;
        if (year is < 2000 or > 2100)
            throw ApiException.BadRequest("Rok hlásenia musí byť medzi 2000 a 2100.", "invalid_year");
        if (month is < 1 or > 12)
            throw ApiException.BadRequest("Mesiac hlásenia musí byť 1 až 12.", "invalid_month");
        // An absent query value converts to an empty string, which the next line turns into
        // Arrival.
        var direction = req.Query["direction"].ToString().Trim().ToLowerInvariant();
        if (direction.Length == 0) direction = Arrival;
        if (direction != Arrival && direction != Dispatch)
            throw ApiException.BadRequest($"Neznámy smer „{direction}“ – povolené sú {Arrival} (prijatie) a {Dispatch} (odoslanie).", "invalid_direction");
        return new IntrastatQuery(year, month, direction);
    }

    /// <summary>
    /// Returns null for a blank value so the caller can fall back to a default. Text such as "3.5"
    /// or "abc" throws instead of being ignored, and parsing uses the invariant culture.
    /// </summary>
    static int? Int(string? s, string name)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return n;
        throw ApiException.BadRequest($"Parameter {name} nie je celé číslo.", "invalid_number");
    }

    /// <summary>Kombinovaná nomenklatúra – 8 číslic. Vracia (čistý kód, chyba).</summary>
    public static (string? Code, string? Error) NormalizeCnCode(string? s)
    {
        // Spaces and dots are removed first, so "8471.30 00" becomes "84713000". An empty result
        // means no code was given and carries no error.
        var t = (s ?? "").Replace(" ", "").Replace(".", "").Trim();
        if (t.Length == 0) return (null, null);
        if (t.Length != 8 || !t.All(char.IsAsciiDigit))
            return (null, "Kód KN má presne 8 číslic (kombinovaná nomenklatúra).");
        return (t, null);
    }

    /// <summary>KN kód karty – pole kódu KN, inak číslice čísla colného sadzobníka, ak ich je presne 8.</summary>
    public static string? CnCodeOf(StockItem card)
    {
        // A filled CnCode is returned as stored, without the eight-digit check. Otherwise all
        // non-digits of the customs code are dropped: "8471 30 00" gives "84713000", while a
        // ten-digit tariff number gives null.
        if (!string.IsNullOrWhiteSpace(card.CnCode)) return card.CnCode;
        var digits = new string((card.CustomsCode ?? "").Where(char.IsAsciiDigit).ToArray());
        return digits.Length == 8 ? digits : null;
    }

    public static (string? Code, string? Error) NormalizeCountry(string? s)
    {
        // Upper-casing runs before the check, so "de" is accepted as "DE"; an empty value is not
        // an error.
        var t = (s ?? "").Trim().ToUpperInvariant();
        if (t.Length == 0) return (null, null);
        if (t.Length != 2 || !t.All(char.IsAsciiLetterUpper))
            return (null, "Krajina je dvojpísmenový kód (napr. DE, CN).");
        return (t, null);
    }

    /// <summary>Grécko: kód EL sa v hlásení uvádza ako GR. Iné kódy sa len orežú a prevedú na veľké písmená.</summary>
    public static string ReportCountry(string? country)
    {
        var code = (country ?? "").Trim().ToUpperInvariant();
        return code == "EL" ? "GR" : code;
    }

    /// <summary>Partner do Intrastatu – dvojpísmenový kód krajiny EÚ okrem SK.</summary>
    public static bool IsEuPartner(string? country)
    {
        var code = (country ?? "").Trim().ToUpperInvariant();
        // Membership comes from the EU set of VatSummaryStatement, and SK is excluded explicitly,
        // so the home country is never a partner.
        return code.Length == 2 && code != "SK" && VatSummaryStatement.EuCountries.Contains(code);
    }

    /// <summary>Kontrola bloku Intrastat na doklade – druh obchodu, dodacie podmienky a druh dopravy musia byť z číselníkov.</summary>
    public static Dictionary<string, string[]> ValidateDocument(string? kind, string? terms, int? mode)
    {
        // Keys are the document's field names, so an empty dictionary means the block is valid and
        // blank fields pass. The kind is matched as typed, but terms are upper-cased first, so
        // "dap" is accepted.
        var errors = new Dictionary<string, string[]>();
        var k = (kind ?? "").Trim();
        if (k.Length > 0 && !TransactionKinds.ContainsKey(k))
            errors["intrastatTransactionKind"] = [$"Neznámy druh obchodu „{k}“ – kód podľa číselníka Intrastat (11, 12, 21 …)."];
        var t = (terms ?? "").Trim().ToUpperInvariant();
        if (t.Length > 0 && !DeliveryTerms.ContainsKey(t))
            errors["intrastatDeliveryTerms"] = [$"Neznáme dodacie podmienky „{t}“ – kód Incoterms (EXW, FCA, DAP …)."];
        // Mode 6 has no entry in TransportModes, so it is rejected like 0 or 10.
        if (mode.HasValue && !TransportModes.ContainsKey(mode.Value))
            errors["intrastatTransportMode"] = ["Druh dopravy je kód 1 až 9 (6 sa nepoužíva)."];
        return errors;
    }

    public static async Task<IntrastatReport> ReportAsync(AppDbContext db, ICompanyContext cc, IntrastatQuery q)
    {
        var companyId = cc.RequireCompany();
        // If no company row is found, settings is null: the threshold becomes 0 and the report is
        // marked as not enabled.
        var settings = await db.Companies.AsNoTracking()
            .Where(c => c.Id == companyId)
            .Select(c => new
            {
                c.IntrastatEnabled,
                c.IntrastatArrivalThreshold,
                c.IntrastatDispatchThreshold,
            })
            .FirstOrDefaultAsync();
        var threshold = q.Direction == Arrival
            ? (settings?.IntrastatArrivalThreshold ?? 0m)
            : (settings?.IntrastatDispatchThreshold ?? 0m);

        var monthStart = new DateOnly(q.Year, q.Month, 1);
        // Last day of the month; for February of a leap year this is the 29th.
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);
        // Načítava sa od začiatku roka – súčet za rok sa porovnáva s prahom, do hlásenia ide len daný mesiac.
        var lines = await LoadAsync(db, q.Direction, new DateOnly(q.Year, 1, 1), monthEnd);

        // Counts only lines with a non-service card, signed like the rows. It also includes lines
        // without a CN code and the earlier months, so it can exceed the sum of the rows.
        var ytdTotal = lines.Where(l => l.Card is not null && l.Card.Kind != StockItemKind.Service)
            .Sum(l => Sign(l) * Money.ToEur(l.Net, l.Currency, l.Rate));
        // The load already stops at the month end, so this lower bound alone selects the reported
        // month.
        var monthLines = lines.Where(l => l.TaxDate >= monthStart).ToList();

        var groups = new Dictionary<string, Bucket>(StringComparer.Ordinal);
        var warnings = new Dictionary<string, Warn>(StringComparer.Ordinal);
        // The factory runs only for the first line of a card or document. Later lines add their
        // EUR value and count, so one warning summarises all affected lines.
        Warn Warn(string key, Func<Warn> make, decimal value)
        {
            if (!warnings.TryGetValue(key, out var w)) warnings[key] = w = make();
            w.Value += value;
            w.Lines++;
            return w;
        }

        // Month lines left out of the rows; lines without a CN code are left out too, but their
        // value goes to unknownCnValue.
        var skippedServices = 0; var skippedNoCard = 0; decimal unknownCnValue = 0;
        foreach (var l in monthLines)
        {
            if (l.Card is null) { skippedNoCard++; continue; }       // legacy bez karty – nemá ani kód KN
            var card = l.Card;
            if (card.Kind == StockItemKind.Service) { skippedServices++; continue; } // služby nepatria do hlásenia o tovaroch

            var sign = Sign(l);
            var valueEur = sign * Money.ToEur(l.Net, l.Currency, l.Rate);
            var cn = CnCodeOf(card);
            // A line whose card has no usable CN code cannot be grouped, so it only feeds the
            // warning and the unknown-value total. A non-blank customs code means the code exists
            // but does not have eight digits.
            if (cn is null)
            {
                unknownCnValue += valueEur;
                var invalid = !string.IsNullOrWhiteSpace(card.CustomsCode);
                Warn($"card:{card.Id}", () => new Warn(
                    invalid ? "invalid_cn_code" : "missing_cn_code",
                    invalid
                        ? $"Karta {card.Code} {card.Name}: číslo colného sadzobníka „{card.CustomsCode}“ nemá 8 číslic – doplňte kód KN na karte."
                        : $"Karta {card.Code} {card.Name} nemá kód KN – položky sa nedajú zaradiť do hlásenia.",
                    card.Id, card.Code, card.Name, null, null), valueEur);
                continue;
            }
            // A missing weight, origin, document field or VAT ID only warns; the line still goes
            // into a row with an empty or zero field.
            if (card.NetWeightKg is null or <= 0m)
                Warn($"weight:{card.Id}", () => new Warn("missing_weight",
                    $"Karta {card.Code} {card.Name} nemá čistú hmotnosť na MJ – hmotnosť riadku bude 0 kg.",
                    card.Id, card.Code, card.Name, null, null), valueEur);
            var origin = NormalizeCountry(card.OriginCountry).Code;
            if (origin is null)
                Warn($"origin:{card.Id}", () => new Warn("missing_origin",
                    $"Karta {card.Code} {card.Name} nemá krajinu pôvodu – hlásenie ju vyžaduje pri prijatí aj odoslaní.",
                    card.Id, card.Code, card.Name, null, null), valueEur);
            if (l.Terms is null || l.Mode is null)
                Warn($"doc:{l.DocumentId}", () => new Warn("missing_document_fields",
                    $"Doklad {l.DocumentNumber} nemá dodacie podmienky alebo druh dopravy (blok Intrastat na doklade).",
                    null, null, null, l.DocumentId, l.DocumentNumber), valueEur);
            // The partner VAT ID is used only for dispatches; for arrivals it stays null and
            // neither appears nor splits groups.
            var vat = q.Direction == Dispatch ? Normalize(l.PartnerVatId) : null;
            if (q.Direction == Dispatch && vat is null)
                Warn($"vat:{l.DocumentId}", () => new Warn("missing_partner_vat_id",
                    $"Doklad {l.DocumentNumber}: odberateľ nemá IČ DPH – hlásenie o odoslaní ho od roku 2022 uvádza (bez neho sa uvádza QV999999999999).",
                    null, null, null, l.DocumentId, l.DocumentNumber), valueEur);

            // A filled kind is used without checking it against TransactionKinds.
            var kind = string.IsNullOrWhiteSpace(l.Kind) ? DefaultTransactionKind : l.Kind.Trim();
            var country = ReportCountry(l.PartnerCountry);
            var dmj = Normalize(card.SupplementaryUnit);
            // Every reported field except the supplementary unit forms the key, e.g.
            // "84713000|DE|CN|11|DAP|3|" for an arrival. The group keeps the supplementary unit of
            // its first line's card.
            var key = string.Join('|', [cn, country, origin ?? "", kind, l.Terms ?? "", l.Mode?.ToString(CultureInfo.InvariantCulture) ?? "", vat ?? ""]);
            if (!groups.TryGetValue(key, out var g))
                groups[key] = g = new Bucket(key, cn, country, origin, kind, l.Terms, l.Mode, vat, dmj);
            // Below, the ?? covers the whole product, so a card without weight adds 0 kg; 10
            // pieces at 0.25 kg add 2.5 kg, or −2.5 kg on a credit note.
            g.Value += valueEur;
            // Hmotnosť: množstvo × znamienko × čistá hmotnosť na MJ (bez hmotnosti 0).
            g.Weight += sign * l.Quantity * card.NetWeightKg ?? 0m;
            // Doplnková MJ: množstvo × znamienko × prepočet na DMJ (bez prepočtu 1).
            if (dmj is not null)
            {
                g.HasDmj = true;
                // For example, 10 units at factor 2 add 20 in the supplementary unit.
                g.DmjQty += sign * l.Quantity * (card.SupplementaryUnitFactor ?? 1m);
            }
            g.Lines++;
            g.Documents.Add(l.DocumentId);
            // Names keep their first-seen order without duplicates for Description.
            if (!g.Names.Contains(card.Name)) g.Names.Add(card.Name);
        }

        // Rows are sorted by CN code, partner country, origin and kind. Both value columns carry
        // the same EUR value passed through Money.R2. Weight and supplementary quantity are
        // rounded to three decimals away from zero, and a row without a unit gets a null quantity,
        // not 0.
        var rows = groups.Values
            .OrderBy(b => b.Cn, StringComparer.Ordinal).ThenBy(b => b.Country, StringComparer.Ordinal)
            .ThenBy(b => b.Origin ?? "", StringComparer.Ordinal).ThenBy(b => b.Kind, StringComparer.Ordinal)
            .Select(b => new IntrastatRow(
                b.Key, b.Cn, Description(b.Names),
                b.Country, b.Origin,
                b.Kind, b.Terms, b.Mode,
                b.VatId,
                Money.R2(b.Value), Money.R2(b.Value),
                Math.Round(b.Weight, 3, MidpointRounding.AwayFromZero),
                b.HasDmj ? Math.Round(b.DmjQty, 3, MidpointRounding.AwayFromZero) : null,
                b.Dmj,
                b.Lines, b.Documents.Count))
            .ToList();
        // Totals add the already rounded row figures, so they match the CSV rows. Documents are
        // counted distinct across groups, so an invoice split over two rows counts once, and the
        // unknown-CN value stays outside the other totals.
        var totals = new IntrastatTotals(
            Money.R2(rows.Sum(r => r.InvoicedValue)),
            Money.R2(rows.Sum(r => r.StatisticalValue)),
            Math.Round(rows.Sum(r => r.NetWeightKg), 3, MidpointRounding.AwayFromZero),
            rows.Sum(r => r.Lines),
            groups.Values.SelectMany(b => b.Documents).Distinct().Count(),
            Money.R2(unknownCnValue));
        // Document warnings have no item code and sort by document number instead.
        var warningsOut = warnings.Values
            .OrderBy(w => Rank(w.Kind)).ThenBy(w => w.ItemCode ?? w.DocumentNumber ?? "", StringComparer.CurrentCulture)
            .Select(w => w.ToDto()).ToList();

        return new IntrastatReport(q.Year, q.Month, q.Direction, settings?.IntrastatEnabled ?? false, threshold, Money.R2(ytdTotal),
            skippedNoCard, skippedServices, rows, warningsOut, totals);
    }

    /// <summary>
    /// missing_partner_vat_id and any unlisted kind fall to the last rank.
    /// </summary>
    static int Rank(string kind) => kind switch
    {
        "missing_cn_code" => 0,
        "invalid_cn_code" => 1,
        "missing_weight" => 2,
        "missing_origin" => 3,
        "missing_document_fields" => 4,
        _ => 5,
    };

    /// <summary>Opravné doklady s nezápornou sumou znižujú hlásenú hodnotu aj hmotnosť.</summary>
    static int Sign(Line l) =>
        l.Type is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote && l.DocumentTotal >= 0m ? -1 : 1;

    /// <summary>
    /// Removes spaces and upper-cases, e.g. "de 123 456" gives "DE123456"; a blank value gives
    /// null, so it counts as absent.
    /// </summary>
    static string? Normalize(string? s)
    {
        var t = (s ?? "").Replace(" ", "").Trim().ToUpperInvariant();
        return t.Length == 0 ? null : t;
    }

    /// <summary>
    /// Four or more names show the first three followed by an ellipsis.
    /// </summary>
    static string Description(List<string> names) =>
        names.Count > 3 ? string.Join(", ", names.Take(3)) + " …" : string.Join(", ", names);

    /// <summary>
    /// Starts with a byte order mark, separates cells with semicolons, ends lines with CRLF and
    /// writes numbers with a decimal comma. Text goes through Cell, while numbers and the transport
    /// mode are written directly, so a negative amount keeps its minus sign without an apostrophe.
    /// </summary>
    public static byte[] Csv(IntrastatReport r)
    {
        var arrival = r.Direction == Arrival;
        // The partner-country heading depends on the direction. Data rows and the totals row must
        // keep these fourteen columns in this order.
        string[] header =
        [
            "Kód tovaru (KN)", "Opis tovaru",
            arrival ? "Krajina odoslania" : "Krajina určenia", "Krajina pôvodu",
            "Druh obchodu", "Dodacie podmienky", "Druh dopravy",
            "Čistá hmotnosť (kg)", "Množstvo v DMJ", "DMJ",
            "Fakturovaná suma (EUR)", "Štatistická hodnota (EUR)", "IČ DPH partnera", "Počet položiek",
        ];
        var sb = new StringBuilder();
        sb.Append('\uFEFF').Append(string.Join(';', header.Select(Cell))).Append("\r\n");
        foreach (var row in r.Rows)
        {
            string[] cells =
            [
                Cell(row.CnCode), Cell(row.Description), Cell(row.PartnerCountry), Cell(row.OriginCountry ?? ""),
                Cell(row.TransactionKind), Cell(row.DeliveryTerms ?? ""),
                row.TransportMode?.ToString(CultureInfo.InvariantCulture) ?? "",
                Num(row.NetWeightKg, 3), row.SupplementaryQuantity is { } q ? Num(q, 3) : "", Cell(row.SupplementaryUnit ?? ""),
                Num(row.InvoicedValue), Num(row.StatisticalValue),
                Cell(row.PartnerVatId ?? ""), row.Lines.ToString(CultureInfo.InvariantCulture),
            ];
            sb.Append(string.Join(';', cells)).Append("\r\n");
        }
        // Súčty – samostatný riadok, aby prepočet nemuselo robiť číslo po čísle.
        string[] total =
        [
            "Spolu", "", "", "", "", "", "", Num(r.Totals.NetWeightKg, 3), "", "", Num(r.Totals.InvoicedValue),
            Num(r.Totals.StatisticalValue), "", r.Totals.Lines.ToString(CultureInfo.InvariantCulture),
        ];
        sb.Append(string.Join(';', total)).Append("\r\n");
        // The BOM character becomes its three UTF-8 bytes here, since GetBytes adds no preamble
        // itself.
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// Two decimals always print both places, while any other count prints up to three: 1234.5
    /// gives "1234,50" as money but "1234,5" as weight.
    /// </summary>
    static string Num(decimal v, int decimals = 2) =>
        v.ToString(decimals == 2 ? "0.00" : "0.###", CultureInfo.InvariantCulture).Replace('.', ',');

    /// <summary>Bunka CSV – vzorcom podobný začiatok dostane apostrof, bodkočiarka, úvodzovky a koniec riadka sa uzavrú do úvodzoviek.</summary>
    static string Cell(string s)
    {
        if (s.Length > 0 && s[0] is '+' or '-' or '=' or '@')
            s = "'" + s;
        if (s.IndexOfAny([';', '"', '\n', '\r']) < 0) return s;
        // Inner quotes are doubled, so a "B"; C becomes "a ""B""; C".
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>Číselník druhov obchodu.</summary>
    public static readonly IReadOnlyDictionary<string, string> TransactionKinds = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["11"] = "Priama kúpa / predaj (prevod vlastníctva za finančnú náhradu)",
        ["12"] = "Dodávka na predaj po schválení, na skúšku, komisionálny predaj",
        ["21"] = "Vrátenie tovaru",
        ["22"] = "Výmena vráteného tovaru",
        ["23"] = "Výmena tovaru bez vrátenia (napr. v záruke)",
        ["31"] = "Dodávka do skladu / zo skladu (okrem call-off a konsignačného skladu)",
        ["32"] = "Dodávka na predaj po schválení alebo na skúšku, konsignačný sklad",
        ["33"] = "Finančný lízing",
        ["34"] = "Dodávka bez finančnej náhrady s prevodom vlastníctva",
        ["41"] = "Tovar na spracovanie podľa zmluvy (nevracia sa do krajiny odoslania)",
        ["42"] = "Tovar na spracovanie podľa zmluvy (vracia sa do krajiny odoslania)",
        ["51"] = "Tovar po spracovaní podľa zmluvy (vracia sa do pôvodnej krajiny)",
        ["52"] = "Tovar po spracovaní podľa zmluvy (nevracia sa do pôvodnej krajiny)",
        ["60"] = "Transakcie bez zmeny vlastníctva (nájom, výpožička, operatívny lízing nad 24 mesiacov)",
        ["71"] = "Prepustenie tovaru do voľného obehu v členskom štáte s následným odoslaním",
        ["72"] = "Preprava tovaru medzi členskými štátmi na prepustenie do voľného obehu",
        ["80"] = "Transakcie s dodávkou stavebného materiálu a zariadení v rámci zmluvy o dielo",
        ["91"] = "Iné transakcie – nájom, výpožička, operatívny lízing do 24 mesiacov",
        ["99"] = "Iné transakcie",
    };

    /// <summary>
    /// Keys are upper-case, which is why ValidateDocument upper-cases terms before the lookup.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> DeliveryTerms = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        ["EXW"] = "Zo závodu", ["FCA"] = "Vyplatené dopravcovi", ["FAS"] = "Vyplatené k boku lode", ["FOB"] = "Vyplatené na loď",
        ["CFR"] = "Náklady a prepravné", ["CIF"] = "Náklady, poistenie a prepravné", ["CPT"] = "Preprava platená do", ["CIP"] = "Preprava a poistenie platené do",
        ["DAP"] = "S dodaním na miesto", ["DPU"] = "S dodaním na miesto vykládky", ["DDP"] = "S dodaním clo platené", ["XXX"] = "Iné dodacie podmienky",
    };

    /// <summary>
    /// Code 6 is absent, so ValidateDocument rejects it.
    /// </summary>
    public static readonly IReadOnlyDictionary<int, string> TransportModes = new Dictionary<int, string>
    {
        [1] = "Námorná doprava", [2] = "Železničná doprava", [3] = "Cestná doprava", [4] = "Letecká doprava",
        [5] = "Poštová zásielka", [7] = "Pevné dopravné zariadenia (potrubia, vedenia)", [8] = "Vnútrozemská vodná doprava",
        [9] = "Vlastný pohon",
    };

    /// <summary>
    /// Must stay below the three dictionaries: static fields initialise in textual order, and above
    /// them the dictionaries would still be null.
    /// </summary>
    public static readonly IntrastatCodes CodesDto = new(
        TransactionKinds.Select(x => new IntrastatCode(x.Key, x.Value)).ToList(),
        DeliveryTerms.Select(x => new IntrastatCode(x.Key, x.Value)).ToList(),
        TransportModes.Select(x => new IntrastatCode(x.Key.ToString(CultureInfo.InvariantCulture), x.Value)).ToList());

    /// <summary>
    /// Card may be null, and Net is in the document currency, converted through Currency and Rate
    /// by Money.ToEur.
    /// </summary>
    sealed record Line(Guid DocumentId, string DocumentNumber, DocumentType Type, DateOnly TaxDate, string Currency, decimal Rate, decimal DocumentTotal,
        string? PartnerCountry, string? PartnerVatId, string? Kind, string? Terms, int? Mode, Guid? StockItemId, StockItem? Card, decimal Quantity, decimal Net);

    /// <summary>
    /// Groups month lines that share one key. The grouping fields are fixed at creation, and the
    /// public fields are running totals that ReportAsync adds to.
    /// </summary>
    sealed class Bucket(string key, string cn, string country, string? origin, string kind, string? terms, int? mode, string? vatId, string? dmj)
    {
        public string Key => key;
        public string Cn => cn;
        public string Country => country;
        public string? Origin => origin;
        public string Kind => kind;
        public string? Terms => terms;
        public int? Mode => mode;
        public string? VatId => vatId;
        public string? Dmj => dmj;
        public decimal Value, Weight, DmjQty;
        public bool HasDmj;
        public int Lines;
        public HashSet<Guid> Documents { get; } = [];
        public List<string> Names { get; } = [];
    }

    /// <summary>
    /// Holds one warning per key with the accumulated EUR value and line count, which ToDto passes
    /// to the API type.
    /// </summary>
    sealed class Warn(string kind, string message, Guid? stockItemId, string? itemCode, string? itemName, Guid? documentId, string? documentNumber)
    {
        public string Kind => kind;
        public string Message => message;
        public Guid? StockItemId => stockItemId;
        public string? ItemCode => itemCode;
        public string? ItemName => itemName;
        public Guid? DocumentId => documentId;
        public string? DocumentNumber => documentNumber;
        public decimal Value;
        public int Lines;

        public IntrastatWarning ToDto() => new(Kind, Message,
            StockItemId, ItemCode, ItemName, DocumentId, DocumentNumber, Money.R2(Value), Lines);
    }
}
