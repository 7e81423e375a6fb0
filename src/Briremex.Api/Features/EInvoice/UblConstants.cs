/*
 * Maps the application's payment methods, unit texts and VAT regimes to the codes a Peppol BIS
 * Billing 3.0 UBL invoice or credit note uses, and maps some of them back. It also formats
 * amounts, quantities and dates for the XML. All members are static lookups or pure functions, and
 * no mutable state is shared.
 */
using System.Xml.Linq;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features.EInvoice;

/// <summary>
/// Percent is null for category O. Category S carries the positive rate and no exemption data.
/// Zero-rated categories carry 0m together with their exemption reason.
/// </summary>
public sealed record UblVatCategory(string Code, decimal? Percent, string? ExemptionCode, string? ExemptionText);

/// Konštanty a kódy pre e-faktúru UBL (Peppol BIS Billing 3.0).
public static class UblCodes
{
    public const string CustomizationId = "urn:cen.eu:en16931:2017#compliant#urn:fdc:peppol.eu:2017:poacc:billing:3.0";
    public const string ProfileId = "urn:fdc:peppol.eu:2017:poacc:billing:01:1.0";

    public const string InvoiceTypeCode = "380";     // commercial invoice
    public const string CreditNoteTypeCode = "381";   // credit note

    /// <summary>
    /// Any method not listed yields ZZZ. The mapping is not a round trip: PaymentMethodOf reads 30,
    /// ZZZ and every unknown code back as Transfer.
    /// </summary>
    public static string PaymentMeans(PaymentMethod m) => m switch
    {
        PaymentMethod.Transfer => "30",
        PaymentMethod.Cash => "10",
        PaymentMethod.Card => "48",
        PaymentMethod.Offset => "97",
        _ => "ZZZ",
    };

    /// <summary>
    /// The code is trimmed before matching, so " 54 " gives Card. Null, empty or unlisted codes
    /// fall to Transfer.
    /// </summary>
    public static PaymentMethod PaymentMethodOf(string? code) => code?.Trim() switch
    {
        "10" => PaymentMethod.Cash,
        "48" or "54" or "55" => PaymentMethod.Card,
        "97" => PaymentMethod.Offset,
        _ => PaymentMethod.Transfer,
    };

    /// <summary>
    /// These reason texts are attached by VatCategoryOf. ExemptText goes with Exempt,
    /// OutsideScopeText with Free, NonPayerText with a seller that is not a VAT payer, and
    /// ReverseChargeText with the AE regimes.
    /// </summary>
    public const string ExemptText = "Dodanie je oslobodené od dane (§ 28 až § 42 zákona č. 222/2004 Z. z.)";
    public const string OutsideScopeText = "Plnenie mimo predmetu dane (outside the scope of tax)";
    public const string NonPayerText = "Dodávateľ nie je platiteľom DPH – plnenie nepodlieha DPH";
    public const string ReverseChargeText = "Prenesenie daňovej povinnosti";

    /// <summary>
    /// Invoice and CreditNote are the root-document namespaces. Cac and Cbc qualify the aggregate
    /// and basic elements inside either root.
    /// </summary>
    public static readonly XNamespace Invoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    public static readonly XNamespace CreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
    public static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    public static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

    /// <summary>
    /// Keys match case-insensitively, and UnitCode trims the input, so " KS " and "kus" both give
    /// H87.
    /// </summary>
    static readonly Dictionary<string, string> Units = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ks"] = "H87", ["kus"] = "H87", ["kusy"] = "H87", ["pc"] = "H87", ["pcs"] = "H87",
        ["hod"] = "HUR", ["hod."] = "HUR", ["h"] = "HUR", ["hodina"] = "HUR",
        ["min"] = "MIN",
        ["deň"] = "DAY", ["den"] = "DAY", ["dni"] = "DAY", ["d"] = "DAY",
        ["týž"] = "WEE", ["týždeň"] = "WEE",
        ["mes"] = "MON", ["mes."] = "MON", ["mesiac"] = "MON",
        ["rok"] = "ANN",
        ["kg"] = "KGM", ["g"] = "GRM", ["t"] = "TNE",
        ["m"] = "MTR", ["cm"] = "CMT", ["mm"] = "MMT", ["km"] = "KMT",
        ["m2"] = "MTK", ["m²"] = "MTK",
        ["m3"] = "MTQ", ["m³"] = "MTQ",
        ["l"] = "LTR", ["ml"] = "MLT",
        ["kwh"] = "KWH", ["mwh"] = "MWH",
        ["pár"] = "PR", ["par"] = "PR",
        ["sada"] = "SET", ["súprava"] = "SET",
        ["bal"] = "XPK", ["bal."] = "XPK", ["balenie"] = "XPK",
        ["%"] = "P1",
    };

    /// <summary>
    /// Lookup here is case-sensitive after trimming. Several codes fold into one text, so "pcs"
    /// goes to H87 and comes back as "ks".
    /// </summary>
    static readonly Dictionary<string, string> UnitTexts = new(StringComparer.Ordinal)
    {
        ["H87"] = "ks", ["C62"] = "ks", ["EA"] = "ks", ["NAR"] = "ks",
        ["HUR"] = "hod", ["MIN"] = "min", ["DAY"] = "deň", ["WEE"] = "týž", ["MON"] = "mes", ["ANN"] = "rok",
        ["KGM"] = "kg", ["GRM"] = "g", ["TNE"] = "t",
        ["MTR"] = "m", ["CMT"] = "cm", ["MMT"] = "mm", ["KMT"] = "km",
        ["MTK"] = "m2", ["MTQ"] = "m3",
        ["LTR"] = "l", ["MLT"] = "ml",
        ["KWH"] = "kWh", ["MWH"] = "MWh",
        ["PR"] = "pár", ["SET"] = "sada", ["XPK"] = "bal", ["P1"] = "%",
    };

    /// Kód jednotky UN/ECE Rec 20 pre text jednotky; neznáma jednotka je C62.
    public static string UnitCode(string? unit) =>
        unit is not null && Units.TryGetValue(unit.Trim(), out var code) ? code : "C62";

    /// Text jednotky pre kód; neznámy kód sa vráti tak, ako je.
    public static string UnitText(string? code) =>
        string.IsNullOrWhiteSpace(code) ? "ks" : UnitTexts.GetValueOrDefault(code.Trim(), code.Trim());

    /// Všetky kódy jednotiek, ktoré môže export zapísať.
    public static IReadOnlySet<string> EmittedUnitCodes { get; } =
        new HashSet<string>(Units.Values.Append("C62"), StringComparer.Ordinal);

    /// Kategória DPH (BT-151) podľa sadzby a režimu; null, ak sa kategória nedá určiť.
    public static UblVatCategory? VatCategoryOf(decimal ratePercent, SumType? sumType, bool sellerIsVatPayer)
    {
        // A positive rate gives S with that rate, for example 20 gives S 20. Under the OSS regime
        // null is returned instead.
        if (ratePercent > 0)
            return sumType?.Regime == SumTypeRegime.Oss ? null : new UblVatCategory("S", ratePercent, null, null);
        // Reached with a zero or negative rate. A non-payer gets category O whatever the regime
        // is.
        if (!sellerIsVatPayer)
            return new UblVatCategory("O", null, "VATEX-EU-O", NonPayerText);
        // A VAT payer's category follows the regime. A null sum type or an unlisted regime yields
        // null.
        return sumType?.Regime switch
        {
            SumTypeRegime.Exempt => new UblVatCategory("E", 0m, null, ExemptText),
            SumTypeRegime.IntraCommunitySupply => new UblVatCategory("K", 0m, "VATEX-EU-IC", "Dodanie tovaru do iného členského štátu oslobodené od dane (§ 43 zákona č. 222/2004 Z. z.)"),
            SumTypeRegime.Export => new UblVatCategory("G", 0m, "VATEX-EU-G", "Vývoz tovaru oslobodený od dane (§ 47 zákona č. 222/2004 Z. z.)"),
            SumTypeRegime.TaxByRecipient or SumTypeRegime.ReverseChargeA2 or SumTypeRegime.EuService
                => new UblVatCategory("AE", 0m, "VATEX-EU-AE", ReverseChargeText),
            SumTypeRegime.Free => new UblVatCategory("O", null, "VATEX-EU-O", OutsideScopeText),
            _ => null,
        };
    }

    /// <summary>
    /// Invariant culture keeps a dot as the separator, and two decimals are always written, so 1.5
    /// becomes "1.50".
    /// </summary>
    public static string Amount(decimal v) => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Trailing zeros are dropped and at most six decimals are kept, so 2.500 becomes "2.5" and 3
    /// becomes "3".
    /// </summary>
    public static string Number(decimal v) => v.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Writes an ISO calendar date, for example 2024-03-05.
    /// </summary>
    public static string Date(DateOnly d) => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
}
