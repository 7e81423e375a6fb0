/*
 * Classifies VAT sum-type codes on received documents as self-assessment bases and pairs each base
 * with a liability tax code and a deduction tax code of the same rate. Of picks each item's
 * effective code, keeps only self-assessed ones and groups items by code. It then turns each group
 * into an Entry with EUR amounts and the credit-note sign. Other helpers work out the acquisition
 * tax date and sort customs codes into goods kept in separate records. NormalizeCustomsCodes
 * strips customs codes on incoming item DTOs down to digits, gathering every item's error before
 * throwing a single validation exception.
 */
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Vat;

using Doc = Domain.Document;

/// <summary>
/// Samozdanenie DPH pre prijatý doklad: k základu samozdanenia sa dopĺňa
/// riadok daňovej povinnosti aj riadok odpočtu.
/// </summary>
public static class SelfAssessment
{
    /// <summary>Druh tovaru s osobitnou evidenciou.</summary>
    public enum LimitedGoods
    {
        /// <summary>Mobilné telefóny (písm. h).</summary>
        MobilePhones,
        /// <summary>Integrované obvody (písm. i).</summary>
        IntegratedCircuits
    }

    /// <summary>Hranica pre mobilné telefóny a integrované obvody v EUR.</summary>
    public const decimal LimitedGoodsThreshold = 5000m;

    private static bool IsSelfAssessedRegime(SumTypeRegime r) => VatSumTypes.IsSelfAssessedRegime(r);

    /// <summary>Je kód základom samozdanenia (riadok so základom dane v priznaní)?</summary>
    public static bool IsSelfAssessed(SumType? t) =>
        t is { Role: SumTypeRole.Base, InDp: true } && IsSelfAssessedRegime(t.Regime);

    /// <summary>
    /// When Find yields null, the property pattern in the nullable overload fails and the result is
    /// false.
    /// </summary>
    public static bool IsSelfAssessed(string code) => IsSelfAssessed(SumTypeCatalog.Find(code));

    public static bool IsDeductionTwin(SumType? t) => t is not null && VatSumTypes.IsDeductionHalf(t);

    public static bool IsSelfAssessmentTaxCode(SumType? t) =>
        t is { Role: SumTypeRole.Tax } && IsSelfAssessedRegime(t.Regime);

    public static SumType? LiabilityBaseOf(SumType twin) => VatSumTypes.OutputTwinOf(twin);

    /// <summary>Účinný kód položky prijatého dokladu, ak je základom samozdanenia, inak null.</summary>
    public static SumType? EffectiveOf(Doc d, DocumentItem i, StockItem? stock, VatStatus status) =>
        VatSumTypes.EffectiveOf(d, i, stock, status) is { } t && IsSelfAssessed(t) ? t : null;

    /// <summary>
    /// Rows of the return that mark a deduction code; TaxCodes uses them to tell the deduction code
    /// from the liability code when both share the same rate and regime.
    /// </summary>
    private static bool IsDeductionRow(string row) =>
        row is "18" or "18a" or "19" or "28" or "29";

    public static (SumType output, SumType deduction) TaxCodes(SumType baseType)
    {
        // Guards the catalog searches below, so an output or tax code passed by mistake fails here
        // with a clear message.
        if (!IsSelfAssessed(baseType))
            throw new ArgumentException($"Kód {baseType.Code} nie je základ samozdanenia.", nameof(baseType));

        static bool IsSelfAssessmentTax(SumType baseType, SumType x, SumTypeRegime regime) =>
            x.Role == SumTypeRole.Tax &&
            x.RatePercent == baseType.RatePercent &&
            x.Regime == regime;

        // For the triangular second-customer regime, the deduction is looked up under the plain
        // self-assessment regime, while the liability code keeps the base's own regime; every
        // other regime uses its own regime for both codes.
        var deductionRegime = baseType.Regime == SumTypeRegime.TriangularSecondCustomer
            ? SumTypeRegime.SelfAssessment
            : baseType.Regime;

        // First throws if no matching code exists, so every self-assessed regime and rate in the
        // catalog needs both a tax code mapped to a deduction row and one with none of those rows.
        var deduction = SumTypeCatalog.All.First(x =>
            IsSelfAssessmentTax(baseType, x, deductionRegime) && x.DpRows.Any(IsDeductionRow));
        return (
            SumTypeCatalog.All.First(x =>
                IsSelfAssessmentTax(baseType, x, baseType.Regime) &&
                !x.DpRows.Any(IsDeductionRow)),
            deduction);
    }

    /// <summary>
    /// Money.R2 is applied to each item's tax before summing, not to the total, and the rate is a
    /// percentage (20 means 20 %).
    /// </summary>
    public static decimal TaxOf(IEnumerable<DocumentItem> items, decimal ratePercent) =>
        items.Sum(i => Money.R2(i.Net * ratePercent / 100m));

    /// <summary>
    /// The result holds one Entry per effective base code, in the order its first item appears on
    /// the document.
    /// </summary>
    public static List<Entry> Of(Doc d, IReadOnlyDictionary<Guid, StockItem> stock, VatStatus status)
    {
        // Opravný doklad má opačné znamienko.
        var sign = VatSumTypes.IsCreditNote(d.Type) ? -1m : 1m;

        var result = new List<Entry>();
        // Items whose effective code is not a self-assessment base drop out here; a stock item is
        // passed only when StockItemId is set and found in the dictionary, otherwise null.
        foreach (var g in d.Items
            .Select(i => (i, t: EffectiveOf(d, i, i.StockItemId is { } id && stock.TryGetValue(id, out var s) ? s : null, status)))
            .Where(x => x.t is not null)
            .GroupBy(x => x.t!.Code, x => x.i))
        {
            var type = SumTypeCatalog.Find(g.Key);
            var rate = type.RatePercent ?? 0m;
            // A missing or zero rate yields no tax, so such groups produce no entry and never
            // reach TaxCodes.
            if (rate <= 0) continue;

            var (outCode, dedCode) = TaxCodes(type);
            // The tax is computed in the document currency from the items and only then converted.
            // The sign is applied after Money.R2, so a credit note gives exact negatives of the
            // same rounded amounts.
            var baseEur = Money.R2(Money.ToEur(g.Sum(i => i.Net), d.Currency, d.ExchangeRate)) * sign;
            var taxEur = Money.R2(Money.ToEur(TaxOf(g, rate), d.Currency, d.ExchangeRate)) * sign;
            result.Add(new Entry(type, outCode, dedCode, rate, baseEur, taxEur));
        }
        return result;
    }

    /// <summary>
    /// Amounts are already in EUR and carry the document's sign; Output and Deduction come from
    /// TaxCodes for Base.
    /// </summary>
    public sealed record Entry(SumType Base, SumType Output, SumType Deduction, decimal RatePercent, decimal BaseEur, decimal TaxEur)
    {
        public bool IsCorrection => Base.IsCorrection;
    }

    /// <summary>
    /// Drops trailing zeros with an invariant decimal point, so 20m gives "20 %" and 10.50m gives
    /// "10.5 %".
    /// </summary>
    public static string Pct(decimal rate) => rate.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " %";

    /// <summary>Právny dôvod samozdanenia.</summary>
    public static string RegimeLabel(SumType t) => t.Regime switch
    {
        SumTypeRegime.TriangularSecondCustomer => "trojstranný obchod – druhý odberateľ (§ 45)",
        SumTypeRegime.SelfAssessmentCorrection => "oprava samozdanenia (§ 53)",
        SumTypeRegime.Acquisition => "nadobudnutie tovaru z EÚ (§ 11)",
        _ => "samozdanenie (§ 69 ods. 2, 3 a 12)",
    };

    /// <summary>Daňová povinnosť pri nadobudnutí vzniká 15. dňom mesiaca nasledujúceho
    /// po mesiaci nadobudnutia, alebo dňom vyhotovenia faktúry, ak je skorší.</summary>
    public static DateOnly AcquisitionTaxDate(DateOnly acquired, DateOnly? invoiceDate)
    {
        // Goes to the first of the acquisition month, moves one month ahead and adds 14 days,
        // which gives the 15th of the next month; AddMonths carries December over into January of
        // the next year.
        var basis = new DateOnly(acquired.Year, acquired.Month, 1).AddMonths(1).AddDays(14);
        // Only an invoice date strictly before that 15th replaces it.
        return invoiceDate is { } d && d < basis ? d : basis;
    }

    /// <summary>Druh tovaru s osobitnou evidenciou podľa kódu colného sadzobníka,
    /// alebo null, ak tovar medzi tieto druhy nepatrí.</summary>
    public static LimitedGoods? LimitedGoodsOf(string? customsCode)
    {
        if (string.IsNullOrWhiteSpace(customsCode)) return null;
        // Separators are dropped before matching, so "8517 12 00" becomes "85171200".
        var digits = new string(customsCode.Where(char.IsDigit).ToArray());
        // 4-miestny kód je celá položka; dlhší kód sa porovnáva podľa začiatku.
        if (digits.Length == 4)
        {
            if (digits == "8517") return LimitedGoods.MobilePhones;
            if (digits == "8542") return LimitedGoods.IntegratedCircuits;
            return null;
        }
        // Longer codes match only these subheading prefixes, so "85179000" and "85171" give null,
        // while the bare heading "8517" counts as mobile phones.
        if (digits.StartsWith("851712", StringComparison.Ordinal) ||
            digits.StartsWith("851713", StringComparison.Ordinal) ||
            digits.StartsWith("851714", StringComparison.Ordinal)) return LimitedGoods.MobilePhones;
        if (digits.StartsWith("85423", StringComparison.Ordinal)) return LimitedGoods.IntegratedCircuits;
        return null;
    }

    /// <summary>Názov druhu tovaru pre správy.</summary>
    public static string LimitedGoodsName(LimitedGoods kind) => kind switch
    {
        LimitedGoods.MobilePhones => "mobilných telefónov (písm. h))",
        _ => "integrovaných obvodov (písm. i))",
    };

    /// <summary>Kód tuzemského prenosu daňovej povinnosti na príjemcu.</summary>
    public static bool IsDomesticReverseChargeCode(string? code)
    {
        var t = SumTypeCatalog.Find(code);
        // ReverseChargeA2 qualifies by regime alone; otherwise the code must be a non-correction
        // self-assessment base in the plain SelfAssessment regime.
        return t is not null && (t.Regime == SumTypeRegime.ReverseChargeA2 ||
            IsSelfAssessed(t) && t.Regime == SumTypeRegime.SelfAssessment && !t.IsCorrection);
    }

    /// <summary>Číslice kódu colného sadzobníka bez oddeľovačov, ak ich je 4 až 10, inak null.</summary>
    public static string? CustomsCodeDigits(string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        var digits = new string(code.Where(char.IsDigit).ToArray());
        var n = digits.Length;
        // For example "85" gives null, "8517 12 00" gives "85171200", and anything past 10 digits
        // gives null.
        return n is >= 4 and <= 10 ? digits : null;
    }

    /// <summary>Overí kódy colného sadzobníka všetkých položiek a vráti ich číslice.</summary>
    public static Dictionary<Documents.DocumentItemDto, string?> NormalizeCustomsCodes(IReadOnlyList<Documents.DocumentItemDto> items)
    {
        var errors = new Dictionary<string, string[]>();
        // Reference equality keeps two DTOs with equal values as separate keys, so callers must
        // look up with the same instances they passed in.
        var digitsByItem = new Dictionary<Documents.DocumentItemDto, string?>(ReferenceEqualityComparer.Instance);
        for (var index = 0; index < items.Count; index++)
        {
            string? digits = null;
            // A blank code is not an error and maps to null.
            if (!string.IsNullOrWhiteSpace(items[index].CustomsCode))
            {
                digits = CustomsCodeDigits(items[index].CustomsCode);
                // The key carries the item index so the message can be placed on that item's
                // field.
                if (digits is null)
                    errors[$"items[{index}].customsCode"] = new[] { "Kód colného sadzobníka zadajte ako 4 až 10 číslic (kapitola a položka kombinovanej nomenklatúry, napr. 1001 alebo 8517 12 00; medzery a oddeľovače sa vypustia)." };
            }
            digitsByItem[items[index]] = digits;
        }
        // The check runs only after every item is seen, so one response lists all invalid codes.
        if (errors.Count > 0)
            throw ApiException.Validation(errors);
        return digitsByItem;
    }

    /// <summary>
    /// Blank or unmatched codes give null.
    /// </summary>
    public static string? GoodsKindCode(string? customsCode) => LimitedGoodsOf(customsCode) switch
    {
        LimitedGoods.MobilePhones => "MT",
        LimitedGoods.IntegratedCircuits => "IO",
        _ => null,
    };
}
