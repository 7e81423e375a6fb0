/*
 * Holds one document header from an EUD file in two forms: the raw field list as read, and typed
 * properties that each trailing comment ties to a positional field number and source column.
 * Construction must set Raw and InternalNumber; every other field is nullable or a bool defaulting
 * to false, so a field with no value can stay unset. The class performs no parsing itself, and its
 * only logic is two derived properties, FieldCount and PartnerVatIdFull. EudDocument reads it:
 * Kind looks up DocumentTypeCode, Number returns InternalNumber, and TotalFromLines gives a line
 * total meant to be compared with TotalDomestic.
 */
namespace Briremex.Api.Features.Import;

/// <summary>
/// Záhlaví dokladu EUD.
/// </summary>
public sealed class EudHeader
{
    /// <summary>Pole záhlaví tak, jak jsou v souboru.</summary>
    public required IReadOnlyList<string> Raw { get; init; }

    /// <summary>
    /// Counts the entries in Raw as they appeared in the file. It therefore reflects the length of
    /// the source row, not how many typed properties hold values, and the typed values cannot
    /// change it.
    /// </summary>
    public int FieldCount => Raw.Count;

    // 1: SkPrDLDoklady$DS_TYP  (1–3 = vydané, 4–6 = přijaté, 7 a 8 = jiné)
    public int? DocumentTypeCode { get; init; }
    // 2: SkPrDLDoklady$DS_EVIDCIS
    public string? EvidenceCode { get; init; }
    // 3: SkPrDLDoklady$DS_RADA
    public string? SeriesCode { get; init; }
    // 4: SkPrDLDoklady$DS_CIS
    public required string InternalNumber { get; init; }
    // 5: SkPrDLDoklady$DS_EXTCIS
    public string? ExternalNumber { get; init; }
    // 6: SkPrDLDoklady$FS_NAZ
    public string? PartnerName { get; init; }
    // 7: SkPrDLDoklady$FS_ICO
    public string? PartnerIco { get; init; }
    // 8: SkPrDLDoklady$FS_DIC
    public string? PartnerDic { get; init; }
    /// <summary>
    /// Prefers the split VAT identifier from fields 44 and 45: if PartnerVatId is non-null, it
    /// returns the country code joined in front of it, so "SK" and "123456" give "SK123456". In C#,
    /// concatenating a null string adds nothing, so a missing country code returns the bare id. An
    /// empty but non-null PartnerVatId still takes this branch. Otherwise it falls back to
    /// PartnerDic from field 8, but only when that value is longer than two characters and starts
    /// with two letters: "AB123" is returned unchanged, while "12345" or "AB" gives null.
    /// </summary>
    public string? PartnerVatIdFull => PartnerVatId is not null
        ? PartnerVatCountryCode + PartnerVatId
        : PartnerDic is { Length: > 2 } d && char.IsLetter(d[0]) && char.IsLetter(d[1])
            ? d
            : null;
    // 10: SkPrDLDoklady$DS_VYST
    public DateOnly? IssueDate { get; init; }
    // 11: SkPrDLDoklady$DS_OBD
    public DateOnly? ReceiptDate { get; init; }
    // 12: SkPrDLDoklady$DS_SPLAT  (jen k faktuřám; jinde bývá prázdné)
    public DateOnly? DueDate { get; init; }
    // 13: SkPrDLDoklady$DS_DUZPR – datum uskutečnění zdanitelného plnění
    public DateOnly? TaxDate { get; init; }
    // 14: SkPrDLDoklady$DS_DATUCE
    public DateOnly? AccountingDate { get; init; }

    // 15: SkPrDLDoklady$DS_ZKRATMENY
    public string? Currency { get; init; }
    // 16: SkPrDLDoklady$DS_MNOZPREP
    public int? UnitQuantity { get; init; }
    // 17: SkPrDLDoklady$DS_KURZNBCD
    public decimal? RateNbs { get; init; }
    // 18: SkPrDLDoklady$DS_KURZBANKD
    public decimal? RateBank { get; init; }
    // 19: SkPrDLDoklady$DS_CENCELK
    public decimal? TotalForeign { get; init; }
    // 20: SkPrDLDoklady$DS_CENCELD
    public decimal? TotalDomestic { get; init; }
    // 21: SkPrDLDoklady$DS_SAZ1
    public decimal? RateLower { get; init; }
    // 22: SkPrDLDoklady$DS_SAZ2
    public decimal? RateHigher { get; init; }
    // 23: SkPrDLDoklady$DS_UHRN
    public decimal? BaseLower { get; init; }
    // 24: SkPrDLDoklady$DS_UHRN2
    public decimal? BaseHigher { get; init; }
    // 25: SkPrDLDoklady$DS_UHRNBOD
    public decimal? BaseZero { get; init; }
    // 26: SkPrDLDoklady$DS_UHRNNEPODL
    public decimal? BaseNoVat { get; init; }
    // 27: SkPrDLDoklady$DS_DPH
    public decimal? VatLower { get; init; }
    // 28: SkPrDLDoklady$DS_DPH2
    public decimal? VatHigher { get; init; }
    // 29: SkPrDLDoklady$DS_UHRNOSV
    public decimal? RoundingDifference { get; init; }
    // 30: SkPrDLDoklady$PA_REGJMENO
    public string? RegisteredBy { get; init; }
    // 31: SkPrDLDoklady$DS_KONSYM
    public string? ConstantSymbol { get; init; }
    // 32: SkPrDLDoklady$DS_SPECSYM
    public string? SpecificSymbol { get; init; }
    // 33: SkPrDLDoklady$DS_URCPOL – číslo uhrazené faktury
    public string? PaidDocumentInternalNumber { get; init; }
    // 34: SkPrDLDoklady$DS_URCPOLEXT
    public string? PaidDocumentExternalNumber { get; init; }
    // 35: SkPrDLDoklady$DS_ZNAMENKO
    public string? Sign { get; init; }
    // 36: SkPrDLDoklady$DS_BUCET – účet tuzemské banky partnera
    public string? PartnerAccountPdBv { get; init; }
    // 37: SkPrDLDoklady$DS_ORGCIS
    public string? PartnerInternalNumber { get; init; }
    // 38: SkPrDLDoklady$DS_PARKOD
    public string? PartnerCode { get; init; }
    // 39: SkPrDLDoklady$DS_CAS
    public string? IssueTime { get; init; }
    // 40: SkPrDLDoklady$DS_POZN
    public string? Note { get; init; }
    // 41: SkPrDLDoklady$DS_BUZN
    public string? HeaderText { get; init; }
    // 42: SkPrDLDoklady$DS_SPLDNY
    public int? DueDays { get; init; }
    // 43: SkPrDLDoklady$FS_PAROZN
    public string? ReceivedFromPaidTo { get; init; }
    // 44: SkPrDLDoklady$DS_ICODPH
    public string? PartnerVatCountryCode { get; init; }
    // 45: SkPrDLDoklady$DS_DICODPH
    public string? PartnerVatId { get; init; }

    // 46: SkPrDLDoklady$DS_CENCBZAL
    public decimal? AdvanceAmount { get; init; }
    // 47: SkPrDLDoklady$DS_ICPORADI
    public int? PartnerIcoSequence { get; init; }
    // 48: SkPrDLDoklady$DS_SCHVKOD
    public string? ApprovedByCode { get; init; }
    // 49: SkPrDLDoklady$DS_SCHVVYST
    public string? ApprovedBy { get; init; }
    // 50: SkPrDLDoklady$DS_PARKODPA
    public string? RegisteredByCode { get; init; }
    // 51: SkPrDLDoklady$DS_ZAKAZUCT (B/N/1/0/-1)
    public bool DoNotPost { get; init; }
    // 52: SkPrDLDoklady$DS_PARKODPR
    public string? PostedByCode { get; init; }
    // 53: SkPrDLDoklady$DS_ZAUCTOVAL
    public string? PostedBy { get; init; }
    // 54: SkPrDLDoklady$DS_KPEVCIS
    public string? KvDocumentNumber { get; init; }
    // 55: SkPrDLDoklady$DS_PUVDOKLCIS
    public string? OriginalDocumentNumbers { get; init; }
    // 56: SkPrDLDoklady$DS_DATPZ – datum přijetí/pořízení zboží
    public DateOnly? GoodsDeliveryDate { get; init; }
    // 57: SkPrDLDoklady$DS_PARBUCET – plný účet partnera
    public string? PartnerBankAccount { get; init; }
    // 58: SkPrDLDoklady$DS_ANTEDATUM
    public int? Reserved { get; init; }
    // 59: SkPrDLDoklady$DS_VOLTEXT
    public string? ImportText { get; init; }
    // 60: SkPrDLDoklady$DS_RECORDID
    public string? RecordId { get; init; }
    // 61: SkPrDLDoklady$DS_DPHKDU (F/B/1/0)
    public bool VatOnPayment { get; init; }
    // 62: SkPrDLDoklady$FS_IBAN
    public string? PartnerIban { get; init; }
    // 63: SkPrDLDoklady$DS_TOOSS (B/N/1/0/-1)
    public bool IsOss { get; init; }
    // 64: SkPrDLDoklady$FS_ZEMEOSS
    public string? OssCountryCode { get; init; }
    // 65: SkPrDLDoklady$DS_DELIVERYROUTING
    public string? OssRouting { get; init; }
    // 66: SkPrDLDoklady$FS_ZEMEKODUSOSS
    public string? OssEstablishmentCountryCode { get; init; }
    // 67: SkPrDLDoklady$DS_DPH_OSS_QUART
    public int? OssOriginalQuarter { get; init; }
    // 68: SkPrDLDoklady$DS_DPH_OSS_YEAR
    public int? OssOriginalYear { get; init; }
    // 69: SkPrDLDoklady$DS_SAZ3
    public decimal? RateReduced2 { get; init; }
    // 70: SkPrDLDoklady$DS_UHRN3
    public decimal? BaseReduced2 { get; init; }
    // 71: SkPrDLDoklady$DS_DPH3
    public decimal? VatReduced2 { get; init; }
    // 72: SkPrDLDoklady$DS_REVTACCSYNC
    public string? Undocumented72 { get; init; }
}
