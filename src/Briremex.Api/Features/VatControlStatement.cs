/*
 * Builds a VAT control statement for a date range from the current company's VAT-relevant
 * documents. It sorts each document's positive-rate VAT lines into individual rows or per-rate
 * sums, and adds advance, payment-based and instalment rows. Small received documents are grouped
 * per supplier only when their combined VAT reaches a threshold. The closing helpers normalise VAT
 * numbers and units, classify rates as reduced or standard, and total the per-rate sums.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static partial class VatControlStatement
{
    /// <summary>
    /// Rows that are not listed individually are itemised per supplier only when their summed EUR
    /// VAT, rounded to cents, is at least this amount. Below it, all of them collapse into the
    /// single b3 sum row.
    /// </summary>
    public const decimal B32Threshold = 3000m;

    /// <summary>
    /// The eKasa summary flag counts only on these three types. On any other type, IsEkasaSummary
    /// ignores the flag.
    /// </summary>
    public static bool AllowsEkasaSummary(DocumentType type) =>
        type is DocumentType.Invoice or DocumentType.CreditNote or DocumentType.CashReceipt;

    public static bool IsEkasaSummary(Document d) => d.IsEkasaSummary && AllowsEkasaSummary(d.Type);

    /// <summary>Doklad sa v KV uvádza jednotlivo – nie súhrnný doklad eKasa (ten ide do súhrnných riadkov).</summary>
    private static bool IsListable(Document d) => !IsEkasaSummary(d);

    /// <summary>
    /// Runs one pass over the loaded documents, filling local lists and rate dictionaries. It then
    /// appends advance and instalment rows, applies the supplier threshold, and returns every list
    /// ordered by date and then number. The company policy check runs before any document is
    /// loaded.
    /// </summary>
    public static async Task<ControlStatement> ComputeAsync(
        AppDbContext db, DateOnly from, DateOnly to, string kind = "riadny")
    {
        var status = await VatPolicy.OfAsync(db, db.CurrentCompanyId);
        VatPolicy.RequireControlStatement(status);
        var singleEntry = status.SingleEntry;
        // Documents that pay another document are dropped here. VAT tied to payments comes only
        // from the advance and payment queries further down.
        var docs = await VatClosingEndpoints.VatDocuments(
                db.Documents.Include(d => d.Items).Include(d => d.Partner), from, to, singleEntry)
            .Where(d => d.PaysDocumentId == null)
            .ToListAsync();
        // Stock items are fetched in one query, with query filters ignored, so items referenced by
        // period documents still resolve. An empty id list skips the query.
        var stockIds = docs.SelectMany(d => d.Items)
            .Where(i => i.StockItemId != null).Select(i => i.StockItemId!.Value).Distinct().ToList();
        var stock = stockIds.Count == 0 ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.IgnoreQueryFilters().Where(s => stockIds.Contains(s.Id))
                .ToDictionaryAsync(s => s.Id);
        // Rates are classified as of the period end. Only the reduced-rate test is used here.
        var (_, isReduced) = await RateKindsAsync(db, to);

        // For received credit notes, the credited document's external number is preferred.
        // CreditedDoc falls back to the stored CreditedDocumentNumber when the credited document
        // is not found or its external number is blank.
        var creditedIds = docs.Where(d => d.Type == DocumentType.ReceivedCreditNote && d.CreditedDocumentId != null)
            .Select(d => d.CreditedDocumentId!.Value).Distinct().ToList();
        var creditedExternal = creditedIds.Count == 0 ? new Dictionary<Guid, string>()
            : await db.Documents.Where(x => creditedIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.Id, x => x.ExternalNumber);
        string? CreditedDoc(Document d) => d.CreditedDocumentId is { } cid
            && creditedExternal.TryGetValue(cid, out var ext) && !string.IsNullOrWhiteSpace(ext)
            ? ext : d.CreditedDocumentNumber;
        // Net and VAT are negated before conversion, so a credit line with Net -100 appears with
        // base 100.
        KvCreditRow Credit(Document d, VatLineDto v) => new(
            d.PartnerIcDph, d.PartnerName, DocLabel(d),
            d.Type == DocumentType.ReceivedCreditNote ? CreditedDoc(d) : d.CreditedDocumentNumber,
            d.TaxDate, v.Rate, EUR(d, -v.Net), EUR(d, -v.Vat));
        StockItem? Stock(DocumentItem i) =>
            i.StockItemId is { } id && stock.TryGetValue(id, out var s) ? s : null;
        bool ReverseCharge(Document d, DocumentItem i) => VatSumTypes.EffectiveOf(d, i, Stock(i), status)
            ?.Regime == SumTypeRegime.ReverseChargeA2;
        // The customs code comes from the item, then from the digits of the stock item's code,
        // else an empty string.
        KvA2Row A2(Document d, DocumentItem i) => new(
            d.PartnerIcDph, d.PartnerName, d.Number, d.TaxDate, EUR(d, i.Net),
            i.CustomsCode ?? SelfAssessment.CustomsCodeDigits(Stock(i)?.CustomsCode) ?? "",
            i.Quantity, i.Unit);
        List<SelfAssessment.Entry> SelfAssessed(Document d) => SelfAssessment.Of(d, stock, status);
        // Sums are rounded only after accumulating the already-rounded per-line EUR values. They
        // are ordered from the highest rate down.
        List<KvSumRow> Sums(Dictionary<decimal, (decimal B, decimal T)> m) => m
            .OrderByDescending(k => k.Key)
            .Select(k => new KvSumRow(k.Key, Money.R2(k.Value.B), Money.R2(k.Value.T), isReduced(k.Key)))
            .ToList();

        var issuedA1 = new List<VatReturnEndpoints.KvRow>();
        var a2 = new List<KvA2Row>();
        var b1 = new List<VatReturnEndpoints.KvRow>();
        var b2 = new List<VatReturnEndpoints.KvRow>();
        var supplierRows = new List<(string? ic, string? dic, string name, decimal bEur, decimal vEur)>();
        var creditsIssued = new List<KvCreditRow>();
        var creditsReceived = new List<KvCreditRow>();
        // Both dictionaries map a rate to an accumulated (base, tax) pair. d1 collects eKasa
        // summaries; d2 collects issued documents that are not listed one by one.
        var d1 = new Dictionary<decimal, (decimal, decimal)>();
        var d2 = new Dictionary<decimal, (decimal, decimal)>();

        foreach (var d in docs)
        {
            // eKasa summaries keep every rate, including zero, and flip the sign for credit notes.
            // They never reach the switch below.
            if (IsEkasaSummary(d))
            {
                foreach (var v in DocumentMapping.VatSummary(d))
                    Add(d1, v.Rate, EUR(d, v.Net * IssuedSign(d)), EUR(d, v.Vat * IssuedSign(d)));
                continue;
            }
            // Zero-rate lines are dropped for every section filled by the switch.
            var summary = DocumentMapping.VatSummary(d).Where(v => v.Rate > 0).ToList();
            switch (d.Type)
            {
                case DocumentType.Invoice:
                    // Reverse-charge items go to a2 per item, in addition to the invoice's VAT
                    // lines below.
                    foreach (var i in d.Items.Where(i => ReverseCharge(d, i))) a2.Add(A2(d, i));
                    if (TaxDateBased(d))
                        issuedA1.AddRange(summary.Select(v => Row(d, v)));
                    else foreach (var v in summary) Add(d2, v.Rate, EUR(d, v.Net), EUR(d, v.Vat));
                    break;
                case DocumentType.CreditNote:
                    if (TaxDateBased(d))
                        creditsIssued.AddRange(summary.Select(v => Credit(d, v)));
                    else foreach (var v in summary) Add(d2, v.Rate, EUR(d, -v.Net), EUR(d, -v.Vat));
                    break;
                case DocumentType.ReceivedInvoice:
                case DocumentType.CashExpense:
                    // Self-assessed entries that are not corrections go to b1. The document's own
                    // VAT goes to b2 when listable; otherwise its totals form one supplier row.
                    foreach (var e in SelfAssessed(d).Where(e => !e.IsCorrection))
                        b1.Add(new VatReturnEndpoints.KvRow(d.PartnerIcDph, d.PartnerName, DocLabel(d),
                            d.TaxDate, e.RatePercent, e.BaseEur, e.TaxEur));
                    if (TaxDateBased(d)) b2.AddRange(summary.Select(v => Row(d, v)));
                    else if (summary.Count > 0) supplierRows.Add((d.PartnerIcDph, d.PartnerDic, d.PartnerName,
                        EUR(d, summary.Sum(v => v.Net)), EUR(d, summary.Sum(v => v.Vat))));
                    break;
                case DocumentType.ReceivedCreditNote:
                    // Only correction entries of self-assessment are used here. Supplier rows for
                    // credit notes carry negated totals, so they reduce the threshold sum.
                    foreach (var e in SelfAssessed(d).Where(e => e.IsCorrection))
                        creditsReceived.Add(new KvCreditRow(d.PartnerIcDph, d.PartnerName, DocLabel(d),
                            CreditedDoc(d), d.TaxDate, e.RatePercent, e.BaseEur, e.TaxEur));
                    if (TaxDateBased(d))
                        creditsReceived.AddRange(summary.Select(v => Credit(d, v)));
                    else if (summary.Count > 0)
                        supplierRows.Add((d.PartnerIcDph, d.PartnerDic, d.PartnerName,
                            EUR(d, -summary.Sum(v => v.Net)), EUR(d, -summary.Sum(v => v.Vat))));
                    break;
                case DocumentType.CashReceipt:
                    // Cash receipts are never listed individually; their positive-rate lines
                    // always add to d2.
                    foreach (var v in summary) Add(d2, v.Rate, EUR(d, v.Net), EUR(d, v.Vat));
                    break;
            }
        }

        // Advance VAT and VAT-on-payment rows are merged and zero rates removed. Issued ones go to
        // issuedA1, and received ones are split like documents by the partner's VAT number.
        var advances = (await DocumentService.AdvanceVatAsync(db, from, to))
            .Concat(await DocumentService.VatOnPaymentAsync(db, from, to, status.SingleEntry))
            .Where(a => a.Rate > 0).ToList();
        issuedA1.AddRange(advances.Where(a => a.Issued)
            .Select(a => new VatReturnEndpoints.KvRow(
                a.PartnerIcDph, a.PartnerName, a.DocumentNumber, a.Date, a.Rate, a.Base, a.Vat)));
        foreach (var a in advances.Where(a => !a.Issued))
        {
            if (IsSkVatNumber(a.PartnerIcDph))
                b2.Add(new VatReturnEndpoints.KvRow(
                    a.PartnerIcDph, a.PartnerName, a.DocumentNumber, a.Date, a.Rate, a.Base, a.Vat));
            else
                supplierRows.Add((a.PartnerIcDph, null, a.PartnerName, a.Base, a.Vat));
        }

        // Instalment rows follow the same split: a valid SK VAT number goes to b2, anything else
        // becomes a supplier row.
        foreach (var b in await InstalmentPlanEndpoints.VatRowsAsync(db, from, to))
        {
            if (IsSkVatNumber(b.PartnerIcDph))
                b2.Add(new VatReturnEndpoints.KvRow(
                    b.PartnerIcDph, b.PartnerName, b.DocumentNumber, b.Date, b.Rate, b.Base, b.Vat));
            else
                supplierRows.Add((b.PartnerIcDph, null, b.PartnerName, b.Base, b.Vat));
        }

        // The threshold uses the net sum, credits included. For example, rows with VAT 2,000 and
        // 1,200 give 3,200 and are itemised, but adding a -500 credit gives 2,700, and everything
        // goes to b3.
        var aboveThreshold = Money.R2(supplierRows.Sum(x => x.vEur)) >= B32Threshold;
        // Rows are grouped by the normalised key. Each group takes the first non-blank IC DPH and
        // DIC and the first row's name, and groups are ordered by IC DPH, else DIC.
        var suppliers = !aboveThreshold ? new List<KvSupplierRow>()
            : supplierRows.Where(x => SupplierKey(x.ic, x.dic) != null)
                .GroupBy(x => SupplierKey(x.ic, x.dic))
                .Select(g => new KvSupplierRow(
                    g.Select(x => x.ic).FirstOrDefault(ic => !string.IsNullOrWhiteSpace(ic)),
                    g.First().name,
                    Money.R2(g.Sum(x => x.bEur)),
                    Money.R2(g.Sum(x => x.vEur)),
                    g.Select(x => x.dic).FirstOrDefault(di => !string.IsNullOrWhiteSpace(di))))
                .OrderBy(r => r.PartnerIcDph ?? r.PartnerDic)
                .ToList();
        var rest = !aboveThreshold ? supplierRows
            : supplierRows.Where(x => SupplierKey(x.ic, x.dic) == null);
        // b3 holds every supplier row below the threshold, otherwise only rows without any
        // identifier.
        var b3 = new KvSumRow(0m, Money.R2(rest.Sum(x => x.bEur)), Money.R2(rest.Sum(x => x.vEur)), false);

        // A document is listed individually only if it is not an eKasa summary and not simplified.
        // It must also be issued or carry a valid SK VAT number.
        static bool TaxDateBased(Document d) =>
            IsListable(d) && !SimplifiedInvoices.IsSimplified(d)
            && (DocumentService.IsIssued(d.Type) || IsSkVatNumber(d.PartnerIcDph));

        static decimal IssuedSign(Document d) =>
            d.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote ? -1m : 1m;

        // Each value is converted with the document's own currency and rate, then rounded to
        // cents.
        static decimal EUR(Document d, decimal v) => Money.R2(Money.ToEur(v, d.Currency, d.ExchangeRate));

        // Received documents are labelled with the supplier's number when present.
        static string DocLabel(Document d) =>
            d.Type is DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote or DocumentType.CashExpense
            && !string.IsNullOrWhiteSpace(d.ExternalNumber)
                ? d.ExternalNumber : d.Number;

        static VatReturnEndpoints.KvRow Row(Document d, VatLineDto v) => new(
            d.PartnerIcDph, d.PartnerName, DocLabel(d), d.TaxDate, v.Rate,
            EUR(d, v.Net * IssuedSign(d)), EUR(d, v.Vat * IssuedSign(d)));

        // A missing rate starts from (0, 0).
        static void Add(Dictionary<decimal, (decimal B, decimal T)> dict, decimal rate, decimal b, decimal t)
        {
            var cur = dict.GetValueOrDefault(rate);
            dict[rate] = (cur.B + b, cur.T + t);
        }

        // IC DPH is stripped of spaces and upper-cased; DIC only loses spaces. IC DPH wins when
        // both exist, and null means the row cannot be identified.
        static string? SupplierKey(string? icDph, string? dic)
        {
            var ic = (icDph ?? "").Replace(" ", "").ToUpperInvariant();
            var di = (dic ?? "").Replace(" ", "");
            return ic.Length > 0 ? ic : di.Length > 0 ? di : null;
        }

        static List<T> Chrono<T>(IEnumerable<T> rows, Func<T, DateOnly> date, Func<T, string> number) =>
            rows.OrderBy(date).ThenBy(number).ToList();

        return new ControlStatement(
            from, to, kind,
            Chrono(issuedA1, r => r.Date, r => r.DocumentNumber),
            Chrono(a2, r => r.Date, r => r.DocumentNumber),
            Chrono(b1, r => r.Date, r => r.DocumentNumber),
            Chrono(b2, r => r.Date, r => r.DocumentNumber),
            b3,
            suppliers,
            Chrono(creditsIssued, r => r.Date, r => r.DocumentNumber),
            Chrono(creditsReceived, r => r.Date, r => r.DocumentNumber),
            Sums(d1),
            Sums(d2));
    }

    /// <summary>
    /// Spaces are removed and case ignored, so "sk 1234567890" passes. The result must be SK
    /// followed by exactly ten digits.
    /// </summary>
    public static bool IsSkVatNumber(string? icDph)
    {
        var v = (icDph ?? "").Replace(" ", "").ToUpperInvariant();
        return v.Length == 12 && v.StartsWith("SK", StringComparison.Ordinal) && v.Skip(2).All(char.IsDigit);
    }

    /// <summary>
    /// A recognised goods-kind code suppresses the commodity; otherwise the first four customs
    /// digits are used. Quantity is filled only when the unit maps to a known unit, and all four
    /// fields are null when neither code applies.
    /// </summary>
    public static (string? Commodity, string? Kind, decimal? Quantity, string? Unit) A2Fields(KvA2Row r)
    {
        var kind = SelfAssessment.GoodsKindCode(r.Code);
        var commodity = kind == null && SelfAssessment.CustomsCodeDigits(r.Code) is { } digits
            ? digits.Substring(0, 4) : null;
        if (commodity == null && kind == null) return (null, null, null, null);
        var unit = KvUnit(r.Unit);
        decimal? quantity = unit != null ? Money.R2(r.Quantity) : null;
        return (commodity, kind, quantity, unit);
    }

    /// <summary>
    /// Trims, drops trailing dots and lower-cases, so "Ks." gives "ks" and "KG" gives "kg". Unknown
    /// units give null.
    /// </summary>
    public static string? KvUnit(string? unit) => (unit ?? "").Trim().TrimEnd('.').ToLowerInvariant() switch
    {
        "kg" or "kilogram" or "kilogramy" or "kilogramov" or "kilo" => "kg",
        "tona" or "tony" or "ton" or "tonne" or "t" => "t",
        "bm" or "meter" or "metre" or "metrov" or "m" => "m",
        "ks" or "pc" or "kusy" or "kus" or "pcs" or "pce" or "kusov" => "ks",
        _ => null,
    };

    /// <summary>
    /// Loads all positive rates of the company with filters ignored. The standard rate is the
    /// highest one valid on the given date, or 23 when none is, and the returned test closes over
    /// the loaded list.
    /// </summary>
    public static async Task<(decimal Standard, Func<decimal, bool> IsReduced)> RateKindsAsync(
        AppDbContext db, DateOnly to)
    {
        var rates = await db.VatRates.IgnoreQueryFilters()
            .Where(v => v.CompanyId == db.CurrentCompanyId && v.Rate > 0)
            .ToListAsync();
        var standard = rates
            .Where(v => v.ValidFrom <= to && (v.ValidTo == null || v.ValidTo >= to))
            .Max(v => (decimal?)v.Rate) ?? 23m;
        return (standard, rate => IsReducedRate(rate, rates, standard));
    }

    /// <summary>
    /// A rate missing from the table is reduced if it is below the standard. Otherwise it is
    /// reduced when a higher rate was valid at some time overlapping any of its own validity
    /// periods. A 20 rate that ended before a 23 rate began is not reduced.
    /// </summary>
    public static bool IsReducedRate(decimal rate, IReadOnlyCollection<VatRate> rates, decimal standardRate)
    {
        if (rate <= 0) return false;
        var matches = rates.Where(r => r.Rate == rate).ToList();
        if (matches.Count == 0) return rate < standardRate;
        return matches.Any(m => rates.Any(o => o.Rate > rate
            && o.ValidFrom <= (m.ValidTo ?? DateOnly.MaxValue)
            && (o.ValidTo ?? DateOnly.MaxValue) >= m.ValidFrom));
    }

    /// <summary>
    /// Re-flags existing rows, for example after rates have been reclassified.
    /// </summary>
    public static List<KvSumRow> Classified(IEnumerable<KvSumRow> rows, Func<decimal, bool> isReduced) =>
        rows.Select(r => r with { Reduced = isReduced(r.Rate) }).ToList();

    public static KvDTotals DTotals(IEnumerable<KvSumRow> rows)
    {
        // The input is materialised once, so the five sums do not enumerate a lazy sequence
        // repeatedly.
        var all = rows as IReadOnlyCollection<KvSumRow> ?? rows.ToList();
        var standard = all.Where(r => r.Rate > 0 && !r.Reduced).ToList();
        var reduced = all.Where(r => r.Rate > 0 && r.Reduced).ToList();
        return new KvDTotals(
            Money.R2(all.Sum(r => r.Base + r.Tax)),
            Money.R2(standard.Sum(r => r.Base)),
            Money.R2(standard.Sum(r => r.Tax)),
            Money.R2(reduced.Sum(r => r.Base)),
            Money.R2(reduced.Sum(r => r.Tax)));
    }
}
