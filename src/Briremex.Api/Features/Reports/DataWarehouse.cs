/*
 * Turns query-string parameters into a validated DataWarehouseQuery, then aggregates the loaded
 * document lines into one report row per group. ParseQuery must supply the grouping, because
 * ReportAsync and KeyOf compare it against the exact constant spellings. ReportAsync filters lines
 * by search text, folds each line into the Bucket that KeyOf picks, converts buckets to rows with
 * ToRow and sums those rows into totals. Credit notes with a non-negative total are subtracted, so
 * they lower quantities and amounts instead of raising them.
 */
using System.Globalization;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features.Reports;

// Data warehouse — v info okne hľadá vlastník vzťah na tovar: kto kúpil aký tovar, v akom množstve a za akú čiastku. Nad predajnými dokladmi.
public static partial class DataWarehouse
{
    // Predajné typy dokladov.
    private static readonly DocumentType[] SalesTypes = [DocumentType.IssuedInvoice, DocumentType.IssuedCreditNote, DocumentType.DeliveryNote];

    // Zoskupenie: kto → čo → kedy, plus kombinácia kto × čo.
    public static readonly string[] Groupings = [GroupByPartner, GroupByItem, GroupByMonth, GroupByPartnerItem];
    /// <summary>
    /// These strings are the accepted groupBy values: ParseQuery matches them ignoring case, while
    /// KeyOf and ReportAsync compare them exactly.
    /// </summary>
    public const string GroupByPartner = "partner";
    public const string GroupByItem = "item";
    public const string GroupByMonth = "month";
    public const string GroupByPartnerItem = "partnerItem";

    // Kľúč skupiny, keď doklad nemá partnera.
    public const string NoPartnerKey = "-";
    /// <summary>
    /// Shown as the partner name both when a line has no partner and when its partner name is
    /// blank.
    /// </summary>
    private const string NoPartnerLabel = "(Bez partnera)";

    public static DataWarehouseQuery ParseQuery(HttpRequest req)
    {
        // Both bounds are optional, and the order check runs only when both are present.
        var from = Date((string?)req.Query["from"], "from");
        var to = Date((string?)req.Query["to"], "to");
        if (from != null && to != null && from > to)
            throw ApiException.BadRequest("Dátum Od je po dátume Do.", "invalid_period");

        var groupBy = req.Query["groupBy"].ToString().Trim();
        // A missing or blank groupBy falls back to partner grouping.
        if (groupBy.Length == 0) groupBy = GroupByPartner;
        // Matching ignores case, but the value kept is the entry from Groupings, so "PARTNERITEM"
        // becomes "partnerItem" and the exact comparisons later still match.
        var grouping = Groupings.FirstOrDefault(x => x.Equals(groupBy, StringComparison.OrdinalIgnoreCase))
                       ?? throw ApiException.BadRequest($"Neznáme zoskupenie „{groupBy}“ – povolené sú partner, item, month a partnerItem.", "invalid_group_by");

        // Search text that is empty after trimming becomes null, which ReportAsync treats as no
        // filter.
        var search = req.Query["search"].ToString().Trim();
        return new DataWarehouseQuery(
            from,
            to,
            grouping,
            Id((string?)req.Query["partnerId"], "partnerId"),
            Id((string?)req.Query["stockItemId"], "stockItemId"),
            search.Length == 0 ? null : search);
    }

    private static DateOnly? Date(string? s, string name)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // The format is exact and uses the invariant culture, so a month or day without a leading
        // zero fails with invalid_date instead of being ignored.
        return DateOnly.TryParseExact(s.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d
            : throw ApiException.BadRequest($"Parameter {name} nie je dátum vo formáte RRRR-MM-DD.", "invalid_date");
    }

    private static Guid? Id(string? s, string name)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Anything Guid.TryParse accepts passes; any other text is rejected rather than silently
        // dropping the filter.
        return Guid.TryParse(s.Trim(), out var g) ? g : throw ApiException.BadRequest($"Parameter {name} nie je platný identifikátor.", "invalid_id");
    }

    public static async Task<DataWarehouseReport> ReportAsync(AppDbContext db, ICompanyContext cc, DataWarehouseQuery q)
    {
        // The company check runs before any data is read.
        cc.RequireCompany();

        var lines = await LoadAsync(db, q);
        // The search filter runs in memory on the loaded lines, testing the fields listed in
        // Matches.
        if (q.Search != null) lines = lines.Where(l => Matches(l, q.Search)).ToList();

        // Jedna skupina = jedna riadka reportu. Kľúč, menovka a detail sú v každej zoskupujúcej kombinácii odvodené z dokladu rovnako
        // (KeyOf), preto tu určujú výsledné stĺpce skupiny. EUR sa prepočíta na vlastnom riadku dokladu a až ten sa sčíta.
        var buckets = new Dictionary<string, Bucket>(StringComparer.Ordinal);
        foreach (var l in lines)
        {
            // A credit note whose total is 120 and whose line gross is 120 takes sign -1 and
            // subtracts 120; a credit note already stored with a total of -120 keeps sign 1, and
            // its negative amounts are added as they are.
            var sign = l.Type == DocumentType.IssuedCreditNote && l.DocumentTotal >= 0 ? -1 : 1;
            var (key, label, detail, month, unit) = KeyOf(l, q.GroupBy);
            // Only the first line for a key sets the bucket's label, detail, identifiers and unit;
            // later lines with the same key only add to its sums.
            if (!buckets.TryGetValue(key, out var b))
            {
                // Partner columns are filled only for partner-based groupings and item columns
                // only for item-based ones, so with month grouping both stay null.
                var byPartner = q.GroupBy is GroupByPartner or GroupByPartnerItem;
                var byItem = q.GroupBy is GroupByItem or GroupByPartnerItem;
                buckets[key] = b = new Bucket(key, label, detail,
                    byPartner ? l.PartnerId : null,
                    byPartner ? PartnerCode(l) : null,
                    byPartner ? PartnerName(l) : null,
                    byItem ? l.StockItemId : null,
                    byItem ? l.ItemCode : null,
                    byItem ? (l.ItemName ?? l.Description) : null,
                    month,
                    unit);
            }

            // Quantities are added as they are, whatever their unit, so an item group shows the
            // unit of its first line.
            b.Quantity += sign * l.Quantity;
            b.Net += sign * Money.ToEur(l.Net, l.Currency, l.Rate);
            b.Vat += sign * Money.ToEur(l.Vat, l.Currency, l.Rate);
            b.Gross += sign * Money.ToEur(l.Gross, l.Currency, l.Rate);
            // The set counts a document once per bucket even when it has several lines in that
            // group.
            b.Documents.Add(l.DocumentId);
            if (b.LastSale == null || l.Date > b.LastSale) b.LastSale = l.Date;
        }

        // Month keys are yyyy-MM strings, so ordinal order is chronological; every other grouping
        // lists the highest gross first and breaks ties by label in the current culture.
        var rows = q.GroupBy == GroupByMonth
            ? buckets.Values.OrderBy(b => b.Key, StringComparer.Ordinal).Select(b => b.ToRow()).ToList()
            : buckets.Values.OrderByDescending(b => b.Gross).ThenBy(b => b.Label, StringComparer.CurrentCulture).Select(b => b.ToRow()).ToList();

        // Money totals add up the already-rounded row amounts. The document count comes from the
        // lines, so invoice A with items X and Y yields two item rows of one document each, but a
        // total count of 1.
        var totals = new DataWarehouseTotals(
            rows.Sum(r => r.Quantity),
            Money.R2(rows.Sum(r => r.Net)),
            Money.R2(rows.Sum(r => r.Vat)),
            Money.R2(rows.Sum(r => r.Gross)),
            lines.Select(l => l.DocumentId).Distinct().Count());

        // The year count and the first and last dates come from the filtered lines; with no lines
        // both dates are null and the year count is 0.
        return new DataWarehouseReport(
            q.GroupBy,
            q.From,
            q.To,
            q.PartnerId,
            q.StockItemId,
            q.Search,
            lines.Select(l => l.Date.Year).Distinct().Count(),
            lines.Count == 0 ? null : lines.Min(l => l.Date),
            lines.Count == 0 ? null : lines.Max(l => l.Date),
            rows,
            totals);
    }

    /// <summary>
    /// With no partner the code is dropped, even if the line carries one.
    /// </summary>
    private static string? PartnerCode(Line l) => l.PartnerId == null ? null : l.PartnerCode;
    private static string PartnerName(Line l)
        => l.PartnerId == null ? NoPartnerLabel : string.IsNullOrWhiteSpace(l.PartnerName) ? NoPartnerLabel : l.PartnerName!;

    // Položka bez skladovej karty sa zoskupí podľa popisu.
    private static string ItemKey(Line l) => l.StockItemId == null ? $"d:{l.Description.Trim().ToUpperInvariant()}" : l.StockItemId.Value.ToString();
    /// <summary>
    /// Tries the stock item name first, then the trimmed description, then a fixed placeholder.
    /// </summary>
    private static string ItemLabel(Line l) => !string.IsNullOrWhiteSpace(l.ItemName) ? l.ItemName!
        : !string.IsNullOrWhiteSpace(l.Description) ? l.Description.Trim()
        : "(Bez názvu)";

    /// <summary>
    /// The default arm serves partnerItem, the only other value ParseQuery lets through. Its key
    /// joins the partner and item keys with "|", so a partnerless line with no stock card and
    /// description " bolt" gives "-|d:BOLT". The "d:" prefix keeps description keys apart from Guid
    /// keys.
    /// </summary>
    private static (string Key, string Label, string? Detail, string? Month, string? Unit) KeyOf(Line l, string groupBy)
        => groupBy switch
        {
            GroupByPartner =>
            (
                l.PartnerId?.ToString() ?? NoPartnerKey,
                    PartnerName(l),
                    PartnerCode(l),
                    null,
                    null
            ),
            GroupByItem =>
            (
                    ItemKey(l),
                    ItemLabel(l),
                    l.ItemCode,
                    null,
                    l.ItemUnit ?? l.Unit
            ),
            GroupByMonth => (
                    l.Date.ToString("yyyy-MM", CultureInfo.InvariantCulture),
                    l.Date.ToString("yyyy-MM", CultureInfo.InvariantCulture),
                    null,
                    l.Date.ToString("yyyy-MM", CultureInfo.InvariantCulture),
                    null
            ),
            _ => (
                    $"{l.PartnerId?.ToString() ?? NoPartnerKey}|{ItemKey(l)}",
                    ItemLabel(l),
                    l.ItemCode,
                    null,
                    l.ItemUnit ?? l.Unit
            )
        };

    /// <summary>
    /// This checks the raw partner name, so the placeholder label of partnerless lines never
    /// matches.
    /// </summary>
    private static bool Matches(Line l, string search)
        => Has(l.PartnerName, search) || Has(l.PartnerCode, search) || Has(l.Description, search)
           || Has(l.ItemCode, search) || Has(l.ItemName, search);

    /// <summary>
    /// A case-insensitive substring test in which null fields never match.
    /// </summary>
    private static bool Has(string? s, string search) => s != null && s.Contains(search, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// With 2 decimals the pattern is a fixed "0.00", otherwise up to three optional decimals; the
    /// point then becomes a comma, so 1234.5 gives "1234,50" and Num(1.25, 3) gives "1,25", with no
    /// thousands separator.
    /// </summary>
    private static string Num(decimal v, int decimals = 2)
        => v.ToString(decimals == 2 ? "0.00" : "0.###", CultureInfo.InvariantCulture).Replace('.', ',');

    // Bunka CSV: hodnota začínajúca vzorcovým znakom dostane apostrof, oddeľovač, úvodzovky a zalomenie sa uzavrú do úvodzoviek.
    private static string Cell(string s)
    {
        // "=SUM(A1)" becomes "'=SUM(A1)" and "-5" becomes "'-5".
        if (s.Length > 0 && s[0] is '+' or '-' or '=' or '@') s = "'" + s;
        // Embedded quotes are doubled before wrapping, so a;"b becomes "a;""b".
        return s.IndexOfAny([';', '"', '\n', '\r']) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    // Riadok doklad × tovar.
    private sealed record Line(
        Guid DocumentId,
        DocumentType Type,
        DateOnly Date,
        string Currency,
        decimal Rate,
        decimal DocumentTotal,
        Guid? PartnerId,
        string? PartnerCode,
        string? PartnerName,
        Guid? StockItemId,
        string? ItemCode,
        string? ItemName,
        string? ItemUnit,
        string Description,
        string? Unit,
        decimal Quantity,
        decimal Net,
        decimal Vat,
        decimal Gross);

    // Riadok zoskupenia.
    private sealed class Bucket(string key, string label, string? detail, Guid? partnerId, string? partnerCode, string? partnerName, Guid? stockItemId, string? itemCode, string? itemName, string? month, string? unit)
    {
        /// <summary>
        /// These descriptive values are fixed when the bucket is created from the first line of its
        /// group.
        /// </summary>
        public string Key { get; } = key;
        public string Label { get; } = label;
        public string? Detail { get; } = detail;
        public Guid? PartnerId { get; } = partnerId;
        public string? PartnerCode { get; } = partnerCode;
        public string? PartnerName { get; } = partnerName;
        public Guid? StockItemId { get; } = stockItemId;
        public string? ItemCode { get; } = itemCode;
        public string? ItemName { get; } = itemName;
        public string? Month { get; } = month;
        public string? Unit { get; } = unit;
        public HashSet<Guid> Documents { get; } = [];

        /// <summary>
        /// Running sums, changed in place by ReportAsync; the amounts stay unrounded until ToRow.
        /// </summary>
        public decimal Quantity;
        public decimal Net;
        public decimal Vat;
        public decimal Gross;
        public DateOnly? LastSale;

        /// <summary>
        /// Only the money amounts pass through Money.R2; the quantity is returned as summed.
        /// </summary>
        public DataWarehouseRow ToRow()
            => new(Key, Label, Detail, PartnerId, PartnerCode, PartnerName, StockItemId, ItemCode, ItemName, Month, Unit,
                Quantity, Money.R2(Net), Money.R2(Vat), Money.R2(Gross), Documents.Count, LastSale);
    }
}
