using System.Globalization;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Vat;

using Doc = Domain.Document;

/// <summary>Oblasť partnera pre DPH: tuzemsko, iný členský štát EÚ, tretí štát.</summary>
public enum PartnerArea { Domestic, Eu, Third }

/// <summary>Typ sumy DPH pre číselník (<c>GET /vat/sum-types</c>).</summary>
public sealed record SumTypeDto(
    string Code,
    SumTypeSide Side,
    SumTypeRole Role,
    decimal? RatePercent,
    IReadOnlyList<string> DpRows,
    IReadOnlyList<string> KvSections,
    int? SvCode,
    SumTypeRegime Regime,
    bool IsCorrection,
    string? PairCode,
    bool IsSelfAssessed,
    string? Description);

/// <summary>
/// Pravidlá typov súm DPH nad katalógom <see cref="SumTypeCatalog"/>: účinný typ položky dokladu
/// (vlastný kód položky, inak predvolený podľa strany dokladu, partnera a skladovej karty),
/// overenie kódov z dokladov a zápisov v denníku a ich väzba na oddiely kontrolného výkazu.
/// </summary>
public static class VatSumTypes
{
    /// <summary>Sadzba samozdanenia, keď ju neurčí skladová karta (základná sadzba katalógu).</summary>
    private const decimal StandardRate = 23m;

    /// <summary>Strana dokladov, ktorej typy súm sa na doklade používajú; null – doklad bez DPH.</summary>
    public static SumTypeSide? SideOf(DocumentType type) => type switch
    {
        DocumentType.IssuedInvoice or DocumentType.IssuedProforma or DocumentType.IssuedCreditNote
            or DocumentType.CashReceipt or DocumentType.Quote or DocumentType.OrderReceived
            or DocumentType.DeliveryNote => SumTypeSide.Output,
        DocumentType.ReceivedInvoice or DocumentType.ReceivedProforma or DocumentType.ReceivedCreditNote
            or DocumentType.CashExpense or DocumentType.OrderIssued
            or DocumentType.ReceivedDeliveryNote => SumTypeSide.Input,
        _ => null,
    };

    /// <summary>Dobropis (vystavený aj prijatý) – opravný doklad so zápornými sumami.</summary>
    public static bool IsCreditNote(DocumentType type) =>
        type is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote;

    /// <summary>Tovar: skladová karta, ktorá nie je službou. Položka bez karty sa berie ako služba.</summary>
    public static bool IsGoods(StockItem? stock) => stock is not null && stock.Kind != StockItemKind.Service;

    /// <summary>
    /// Oblasť partnera podľa predpony IČ DPH, inak podľa krajiny; bez údajov tuzemsko.
    /// </summary>
    public static PartnerArea AreaOf(string? country, string? icDph)
    {
        // The VAT number prefix wins over the country. Empty or SK is domestic, and any code
        // outside the EU list, including unknown ones, is third country.
        var code = VatSummaryStatement.CountryOf(icDph) ?? (country ?? "").Trim().ToUpperInvariant();
        if (code is "" or "SK") return PartnerArea.Domestic;
        return VatSummaryStatement.EuCountries.Contains(code) ? PartnerArea.Eu : PartnerArea.Third;
    }

    /// <summary>Režimy, pri ktorých daň priznáva príjemca (samozdanenie).</summary>
    public static bool IsSelfAssessedRegime(SumTypeRegime regime) => regime is SumTypeRegime.SelfAssessment
        or SumTypeRegime.SelfAssessmentCorrection or SumTypeRegime.Acquisition or SumTypeRegime.TriangularSecondCustomer;

    /// <summary>
    /// Polovica samozdanenia s odpočtom (napr. B / 18B): základ sa nevykazuje v riadkoch priznania,
    /// daň ide do riadku odpočtu. Druhou polovicou je daňová povinnosť (napr. 09 / 10).
    /// </summary>
    public static bool IsDeductionHalf(SumType t)
    {
        // Only self-assessed regimes can have a deduction half.
        if (!IsSelfAssessedRegime(t.Regime)) return false;
        // A tax type is judged by its paired base. A base that is not in the return (InDp false)
        // marks the deduction half.
        var baseType = t.Role == SumTypeRole.Base ? t : SumTypeCatalog.Find(t.PairCode);
        return baseType is { Role: SumTypeRole.Base, InDp: false };
    }

    /// <summary>K polovici s odpočtom typ daňovej povinnosti toho istého režimu a sadzby; inak null.</summary>
    public static SumType? OutputTwinOf(SumType t) => !IsDeductionHalf(t) ? null
        : SumTypeCatalog.All.FirstOrDefault(x => x.Regime == t.Regime && x.Role == t.Role
            && x.RatePercent == t.RatePercent && x.IsCorrection == t.IsCorrection && !IsDeductionHalf(x));

    /// <summary>Odpočet krátený koeficientom (§ 50) a jeho opravy – súčasť pomerového koeficientu.</summary>
    public static bool IsProportional(SumType? t)
    {
        if (t is null) return false;
        // The coefficient regime always counts. Corrections and bad-debt types count only when the
        // base code ends in "ko".
        if (t.Regime == SumTypeRegime.DeductionCoefficient) return true;
        var baseCode = t.Role == SumTypeRole.Base ? t.Code : t.PairCode;
        return t.Regime is SumTypeRegime.DeductionCorrection or SumTypeRegime.DeductionBadDebt
            && baseCode is not null && baseCode.EndsWith("ko", StringComparison.Ordinal);
    }

    /// <summary>Oprava (dobropis/ťarchopis) k typu sumy: typ toho istého druhu so zápisom opravy; bez neho typ sám.</summary>
    public static SumType CorrectionOf(SumType t)
    {
        // A correction type is returned as is, which keeps repeated calls stable.
        if (t.IsCorrection) return t;
        // A tax type takes the tax pair of its base's correction. If any step fails, the type
        // itself is returned.
        if (t.Role != SumTypeRole.Base)
            return SumTypeCatalog.Find(t.PairCode) is { Role: SumTypeRole.Base } b
                   && CorrectionOf(b) is { IsCorrection: true, PairCode: { } pair }
                   && SumTypeCatalog.Find(pair) is { } tax ? tax : t;
        // Exempt and intra-community supply keep their own regime. Regimes without a correction
        // regime return the type itself.
        SumTypeRegime? regime = t.Regime switch
        {
            SumTypeRegime.Domestic => SumTypeRegime.Correction,
            SumTypeRegime.Exempt or SumTypeRegime.IntraCommunitySupply => t.Regime,
            SumTypeRegime.Deduction or SumTypeRegime.DeductionCoefficient or SumTypeRegime.NoDeduction
                => SumTypeRegime.DeductionCorrection,
            SumTypeRegime.SelfAssessment => SumTypeRegime.SelfAssessmentCorrection,
            _ => null,
        };
        if (regime is null) return t;
        var candidates = SumTypeCatalog.All.Where(x => x.IsCorrection && x.Regime == regime && x.Side == t.Side
            && x.Role == t.Role && x.RatePercent == t.RatePercent && x.InDp == t.InDp).ToList();
        // Prefers the candidate whose code is the original code plus "o", then any candidate, then
        // the type itself.
        return candidates.FirstOrDefault(x => x.Code == t.Code + "o") ?? candidates.FirstOrDefault() ?? t;
    }

    /// <summary>
    /// Predvolený typ sumy položky, ktorá vlastný kód nemá. Určuje sa len tam, kde ho neurčí sadzba:
    /// pri 0 % podľa strany dokladu, oblasti partnera a skladovej karty (tovar / služba,
    /// tuzemský prenos daňovej povinnosti). Oslobodenie, vývoz, prenesenie daňovej povinnosti na výstupe
    /// a tuzemský prenos daňovej povinnosti len u platiteľa (bez <paramref name="status"/> sa firma berie
    /// ako platiteľ); samozdanenie pri zahraničnom dodávateľovi aj u neplatiteľa (§ 69 ods. 2 a 3, § 11).
    /// </summary>
    public static SumType? DefaultFor(Doc d, DocumentItem i, StockItem? stock, VatStatus? status)
    {
        // Only 0 % items get a default. At any other rate, the rate itself decides the return
        // rows.
        if (i.VatRate != 0) return null;
        if (SideOf(d.Type) is not { } side) return null;
        // A null status is treated as a payer.
        var payer = status?.IsVatPayer ?? true;
        var area = AreaOf(d.PartnerCountry, d.PartnerIcDph);
        var goods = IsGoods(stock);
        string? code;
        if (side == SumTypeSide.Output)
        {
            // EU goods for a non-payer get no default, while EU services get "Osv" for a non-payer
            // too.
            code = area switch
            {
                // dodanie tovaru do EÚ (§ 43) / služba, pri ktorej daň platí príjemca (§ 15 ods. 1) – len s IČ DPH odberateľa
                PartnerArea.Eu when string.IsNullOrWhiteSpace(d.PartnerIcDph) => null,
                PartnerArea.Eu => goods ? (payer ? "14" : null) : "Osv",
                // vývoz tovaru (§ 47) / služba s miestom dodania mimo tuzemska
                PartnerArea.Third => payer ? (goods ? "15t" : "O") : null,
                // tuzemský prenos daňovej povinnosti (§ 69 ods. 12) – odberateľ platiteľ
                _ => payer && stock?.ReverseCharge == true && VatControlStatement.IsSkVatNumber(d.PartnerIcDph) ? "OA2" : null,
            };
        }
        else
        {
            // On the input side the rate comes from the stock card, because the item itself is at
            // 0 %.
            var rate = RateOf(stock);
            code = area switch
            {
                // nadobudnutie tovaru z EÚ (§ 11) / služba od zahraničnej osoby (§ 69 ods. 3)
                PartnerArea.Eu => goods ? AcquisitionCode(rate) : SelfAssessmentCode(rate),
                // tovar z tretieho štátu nesie daň colný doklad
                PartnerArea.Third => goods ? null : SelfAssessmentCode(rate),
                // tuzemský prenos daňovej povinnosti na príjemcu platiteľa (§ 69 ods. 12)
                _ => payer && stock?.ReverseCharge == true ? SelfAssessmentCode(rate) : null,
            };
        }
        // A code missing from the catalog gives no type. Credit notes get the correction type.
        if (SumTypeCatalog.Find(code) is not { } t) return null;
        return IsCreditNote(d.Type) ? CorrectionOf(t) : t;
    }

    /// <summary>
    /// The card's rate code is read as a number. Only 5, 19 and 23 are kept: "19" gives 19, while
    /// "20" or a non-numeric code gives 23.
    /// </summary>
    private static decimal RateOf(StockItem? stock) =>
        decimal.TryParse(stock?.VatRateCode, NumberStyles.Number, CultureInfo.InvariantCulture, out var r)
        && r is 5m or 19m or 23m ? r : StandardRate;

    private static string SelfAssessmentCode(decimal rate) => rate switch { 5m => "09a", 19m => "09", _ => "09b" };

    private static string AcquisitionCode(decimal rate) => rate switch { 5m => "05a", 19m => "05", _ => "07" };

    /// <summary>Účinný typ sumy položky: vlastný kód položky, bez neho predvolený (<see cref="DefaultFor"/>).</summary>
    public static SumType? EffectiveOf(Doc d, DocumentItem i, StockItem? stock, VatStatus? status) =>
        string.IsNullOrWhiteSpace(i.VatSumType) ? DefaultFor(d, i, stock, status) : SumTypeCatalog.Find(i.VatSumType);

    /// <summary>Účinný typ sumy položky pri zaúčtovaní; karty z <see cref="StockIdsForDefault"/>.</summary>
    public static SumType? For(DocumentItem i, Doc d, IReadOnlyDictionary<Guid, StockItem> cards) =>
        EffectiveOf(d, i, i.StockItemId is { } id && cards.TryGetValue(id, out var s) ? s : null, null);

    /// <summary>Skladové karty položiek bez vlastného typu sumy – z nich sa určí predvolený typ.</summary>
    public static List<Guid> StockIdsForDefault(IEnumerable<Doc> docs) => docs
        .SelectMany(d => d.Items)
        .Where(i => string.IsNullOrWhiteSpace(i.VatSumType) && i.StockItemId != null)
        .Select(i => i.StockItemId!.Value)
        .Distinct()
        .ToList();

    /// <summary>
    /// Kód typu sumy pre kópiu položky na doklad typu <paramref name="to"/>: len kód druhej strany
    /// nie, kód viazaný na inú sadzbu nie; na dobropis sa prenáša jeho oprava.
    /// </summary>
    public static string? CopyCode(string? code, DocumentType to, decimal rate)
    {
        // A blank or unknown code is not copied.
        if (SumTypeCatalog.Find(code) is not { } t) return null;
        // A target document without a side keeps any code.
        if (SideOf(to) is { } side && !t.AppliesTo(side)) return null;
        // A 0 % target skips the rate check, so rate-bound types survive copying onto it.
        if (rate != 0 && t.RatePercent is { } r && r != rate) return null;
        return (IsCreditNote(to) ? CorrectionOf(t) : t).Code;
    }

    /// <summary>
    /// Overí typy súm položiek dokladu (kód z katalógu, strana dokladu, sadzba položky)
    /// a vráti ich kódy v tvare katalógu; položka bez kódu má null.
    /// </summary>
    public static Dictionary<Documents.DocumentItemDto, string?> NormalizeItems(
        IReadOnlyList<Documents.DocumentItemDto> items, DocumentType type, Func<Documents.DocumentItemDto, decimal> rateOf)
    {
        var errors = new Dictionary<string, string[]>();
        // Reference equality keeps two equal DTO records as separate items.
        var codes = new Dictionary<Documents.DocumentItemDto, string?>(ReferenceEqualityComparer.Instance);
        var side = SideOf(type);
        for (var index = 0; index < items.Count; index++)
        {
            var item = items[index];
            // Every item gets an entry, null unless a valid code is found, so callers can index
            // the result without a missing key.
            codes[item] = null;
            if (string.IsNullOrWhiteSpace(item.VatSumType)) continue;
            var key = $"items[{index}].vatSumType";
            if (SumTypeCatalog.Find(item.VatSumType) is not { } t)
            {
                errors[key] = [$"Typ sumy „{item.VatSumType.Trim()}“ nie je v katalógu typov súm DPH."];
                continue;
            }
            if (side is { } s && !t.AppliesTo(s))
            {
                errors[key] = [$"Typ sumy {t.Code} patrí {(t.Side == SumTypeSide.Output ? "vystaveným" : "prijatým")} dokladom."];
                continue;
            }
            var rate = rateOf(item);
            // Self-assessed types are exempt because the item may be at 0 % while the type carries
            // the rate. A 0 % type needs exactly 0.
            if (t.RatePercent is { } r && !IsSelfAssessedRegime(t.Regime) && (r == 0 ? rate != 0 : rate != r))
            {
                errors[key] = [$"Typ sumy {t.Code} je pre sadzbu {r.ToString("0.##", CultureInfo.InvariantCulture)} %, položka má sadzbu {rate.ToString("0.##", CultureInfo.InvariantCulture)} %."];
                continue;
            }
            codes[item] = t.Code;
        }
        if (errors.Count > 0) throw ApiException.Validation(errors);
        return codes;
    }

    /// <summary>Tuzemský prenos daňovej povinnosti (KV A.2) vyžaduje odberateľa so slovenským IČ DPH.</summary>
    public static void RequireSkCustomerForA2(IReadOnlyList<Documents.DocumentItemDto> items,
        IReadOnlyDictionary<Documents.DocumentItemDto, string?> sumTypes, string? partnerIcDph)
    {
        // A partner with a Slovak VAT number skips the whole check.
        if (VatControlStatement.IsSkVatNumber(partnerIcDph)) return;
        var errors = new Dictionary<string, string[]>();
        for (var index = 0; index < items.Count; index++)
            if (sumTypes.GetValueOrDefault(items[index]) is { } code
                && SumTypeCatalog.Find(code)?.Regime == SumTypeRegime.ReverseChargeA2)
                errors[$"items[{index}].vatSumType"] = [$"Typ sumy {code} (tuzemský prenos daňovej povinnosti, KV A.2) vyžaduje odberateľa so slovenským IČ DPH – doplňte IČ DPH partnera."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Typ sumy riadku zápisu v denníku: základný typ riadku (Z / D / N, <see cref="JournalEnrichment"/>)
    /// alebo kód z katalógu (v jeho tvare); neznámy kód sa zapíše do <paramref name="errors"/>.
    /// </summary>
    public static string? NormalizeJournal(string? code, string key, Dictionary<string, string[]> errors)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        var c = code.Trim();
        // základný typ riadku má prednosť (D = daň, nie kód colného dokladu z katalógu)
        if (JournalEnrichment.VatSumTypes.Contains(c.ToUpperInvariant())) return c.ToUpperInvariant();
        if (SumTypeCatalog.Find(c) is { } t) return t.Code;
        errors[key] = [$"Typ sumy „{c}“ nie je v katalógu typov súm DPH."];
        return null;
    }

    /// <summary>Oddiel kontrolného výkazu (A1 … D2, X – mimo výkazu), aj v tvare „A.1“.</summary>
    public static string? NormalizeKvSection(string? section, string key, Dictionary<string, string[]> errors)
    {
        if (string.IsNullOrWhiteSpace(section)) return null;
        // Dots and spaces are removed, so "a.1" and "A 1" both become "A1".
        var s = section.Replace(".", "").Replace(" ", "").ToUpperInvariant();
        if (JournalEnrichment.KvSections.Contains(s)) return s;
        errors[key] = [$"Neznámy oddiel kontrolného výkazu „{section.Trim()}“ (A1, A2, B1, B2, B3, C1, C2, D1, D2 alebo X)."];
        return null;
    }

    /// <summary>Uložená dvojica typ sumy – oddiel KV riadku zápisu (po overení vstupu).</summary>
    public static (string? VatSumType, string? KvSection) StoredJournalPair(string? code, string? section)
    {
        // Errors are discarded, and unknown values are kept trimmed as entered, so this expects
        // input already validated.
        var ignored = new Dictionary<string, string[]>();
        return (NormalizeJournal(code, "vatSumType", ignored) ?? (string.IsNullOrWhiteSpace(code) ? null : code.Trim()),
            NormalizeKvSection(section, "kvSection", ignored) ?? (string.IsNullOrWhiteSpace(section) ? null : section.Trim()));
    }

    /// <summary>
    /// Prečo typ sumy z katalógu nepatrí do oddielu KV; null, ak patrí (alebo jedno z nich chýba).
    /// Typ oddielu B.2 smie ísť do B.3 (zjednodušená faktúra), typ A.1 / D.2 do D.1 (súhrn eKasa).
    /// </summary>
    public static string? MismatchReason(string? code, string? section)
    {
        // Null values, basic line types and codes unknown to the catalog never mismatch.
        if (code is null || section is null || JournalEnrichment.VatSumTypes.Contains(code)
            || SumTypeCatalog.Find(code) is not { } t) return null;
        // X is rejected only for types that belong in the control statement.
        if (section == "X")
            return t.InKv ? $"Typ sumy {t.Code} patrí do kontrolného výkazu ({string.Join(", ", t.KvSections)}), nie mimo neho (X)." : null;
        // && binds tighter than ||, so each exception applies only to its own section.
        var allowed = t.KvSections.Contains(section)
            || section == "B3" && t.KvSections.Contains("B2")
            || section == "D1" && (t.KvSections.Contains("A1") || t.KvSections.Contains("D2"));
        if (allowed) return null;
        return t.InKv
            ? $"Typ sumy {t.Code} patrí do oddielu KV {string.Join(", ", t.KvSections)}, nie do {section}."
            : $"Typ sumy {t.Code} nepatrí do kontrolného výkazu (oddiel {section}).";
    }

    /// <summary>Overí, že typ sumy a oddiel KV k sebe patria; inak chyba s označením riadku.</summary>
    public static void EnsureCompatible(string? code, string? section, string label)
    {
        if (MismatchReason(code, section) is { } reason)
            throw ApiException.BadRequest($"{label}: {reason}");
    }

    /// <summary>Číselník typov súm; <paramref name="side"/> = output | input (bez neho všetky).</summary>
    public static List<SumTypeDto> List(string? side)
    {
        // The side is trimmed and case-insensitive. Null or blank lists all types, and any other
        // value is a bad request.
        IEnumerable<SumType> types = (side ?? "").Trim().ToLowerInvariant() switch
        {
            "" => SumTypeCatalog.All,
            "output" => SumTypeCatalog.ForSide(SumTypeSide.Output),
            "input" => SumTypeCatalog.ForSide(SumTypeSide.Input),
            _ => throw ApiException.BadRequest($"Neznáma strana „{side}“ – použite output alebo input."),
        };
        return types.Select(ToDto).ToList();
    }

    public static SumTypeDto ToDto(SumType t) => new(
        t.Code, t.Side, t.Role, t.RatePercent, t.DpRows, t.KvSections, t.SvCode, t.Regime, t.IsCorrection,
        t.PairCode, SelfAssessment.IsSelfAssessed(t), t.Description);
}
