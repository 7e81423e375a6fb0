using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features.Import;

/// <summary>Závažnosť nálezu pri čítaní a mapovaní súboru EUD.</summary>
public enum EudIssueSeverity { Info, Warning, Error }

/// <summary>Druh riadku platieb R02: úhrada dokladu alebo odpočet (zápočet) preddavku.</summary>
public enum EudPaymentKind { Payment, Deduction }

/// <summary>Druh plánu dokladu.</summary>
public enum EudPlanKind { Invoice, Advance, PaymentInvoice, Final, CreditNote }

/// <summary>Odkiaľ pochádza úhrada plánu a ako sa importuje.</summary>
public enum EudPaymentSource { Unknown, Bank, Cash, Gateway, OffsetAdvance, OffsetInternal, SkippedDuplicate }

/// <summary>Plán importu jedného dokladu EUD (<see cref="EudDocumentMapper"/>).</summary>
public sealed class EudDocumentPlan
{
    public required EudDocument Source { get; init; }
    public int LineNo => Source.LineNo;
    /// <summary>
    /// Set only after mapping finishes, by KindOf.
    /// </summary>
    public EudPlanKind Kind { get; set; }
    public DocumentType Type { get; init; }
    public required string Number { get; init; }
    public string? ExternalNumber { get; init; }
    /// <summary>IDCislo záznamu (pole 60), kľúč opakovaného importu.</summary>
    public string? ImportKey { get; init; }
    public string? SeriesCode { get; init; }
    public string? PartnerName { get; init; }
    public string? PartnerIco { get; init; }
    public string? PartnerDic { get; init; }
    public string? PartnerIcDph { get; init; }
    public string? PartnerCode { get; init; }
    public string PartnerCountry { get; init; } = "SK";
    public bool PartnerIsNaturalPerson { get; init; }
    public DateOnly? IssueDate { get; init; }
    public DateOnly? DueDate { get; init; }
    public DateOnly? TaxDate { get; init; }
    public DateOnly? AccountingDate { get; init; }
    public DateOnly? DeliveryDate { get; init; }
    public string Currency { get; init; } = "EUR";
    /// <summary>
    /// This is the rate per unit of foreign currency. It is 1 for EUR and also when no positive
    /// rate was found.
    /// </summary>
    public decimal ExchangeRate { get; init; } = 1m;
    public string? ConstantSymbol { get; init; }
    public string? SpecificSymbol { get; init; }
    public string? Note { get; init; }
    public string? HeaderText { get; init; }
    public int? DueDays { get; init; }
    public bool VatOnPayment { get; init; }
    /// <summary>Neúčtovať = počiatočné saldokonto.</summary>
    public bool OpeningItem { get; init; }
    public bool IsOss { get; init; }
    public string? CreditedDocumentNumber { get; init; }
    /// <summary>
    /// Settable because payment mapping fills it when the S lines gave none.
    /// </summary>
    public string? CounterAccount { get; set; }
    /// <summary>
    /// Always non-negative; from the S lines, or header field 20 when there are none.
    /// </summary>
    public decimal TotalGross { get; init; }
    public decimal Rounding { get; init; }

    public List<EudItemPlan> Items { get; } = [];
    /// <summary>Riadky dane: sadzba (null = bez sadzby), účet, suma a kód typu sumy.</summary>
    public List<(decimal? RatePercent, string Account, decimal Amount, string SumTypeCode)> TaxLines { get; } = [];
    public List<EudPaymentPlan> Payments { get; } = [];
    public List<EudIssue> Issues { get; } = [];

    /// <summary>
    /// Both sums include synthetic items added for VAT without a base.
    /// </summary>
    public decimal ItemsNet => Items.Sum(i => i.Net);
    public decimal ItemsVat => Items.Sum(i => i.Vat);
    public bool IsProforma => Type is DocumentType.IssuedProforma or DocumentType.ReceivedProforma;
    public bool IsCreditNote => Type is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote;
}

/// <summary>Položka plánu: jeden účtovný riadok R02 (základ) s DPH rozdelenou z riadkov dane.</summary>
public sealed class EudItemPlan
{
    public int LineNo { get; init; }
    public required string Description { get; init; }
    public required string Account { get; init; }
    public decimal Net { get; init; }
    /// <summary>
    /// Settable because VAT is distributed only after all items exist.
    /// </summary>
    public decimal Vat { get; set; }
    /// <summary>
    /// Null when the sum type has no rate; the distribution groups these under the key -1.
    /// </summary>
    public decimal? RatePercent { get; init; }
    public string SumTypeCode { get; init; } = "";
    public SumType? SumType { get; init; }
    public string? KvSection { get; init; }
    public int? SvCode { get; init; }
    public string? DeductedDocumentNumber { get; init; }
    public string? DeductedDocumentRecordId { get; init; }
    public EudSzcp Szcp { get; init; } = EudSzcp.Empty;
    /// <summary>Položka doplnená importom (DPH bez základu), nie riadok súboru.</summary>
    public bool Synthetic { get; init; }
}

/// <summary>Úhrada alebo zápočet plánu.</summary>
public sealed class EudPaymentPlan
{
    public int LineNo { get; init; }
    public EudPaymentSource Source { get; init; }
    /// <summary>
    /// Null for advance offsets until dates are linked, and still null if the document has no issue
    /// date.
    /// </summary>
    public DateOnly? Date { get; init; }
    /// <summary>
    /// Always non-negative; every source amount passes through Math.Abs.
    /// </summary>
    public decimal Amount { get; init; }
    /// <summary>
    /// Entries that do not import, such as Unknown or SkippedDuplicate, keep this Transfer default.
    /// </summary>
    public PaymentMethod Method { get; init; } = PaymentMethod.Transfer;
    public string? MoneyAccount { get; init; }
    public string? CounterAccount { get; init; }
    public string? Number { get; init; }
    public string? AdvanceRecordId { get; init; }
    /// <summary>Prečo sa úhrada neimportuje.</summary>
    public string? Reason { get; init; }
}
