using System.Text.Json.Serialization;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// This is a positional record that goes out as the JSON response body, so parameter names are the
/// property names clients see. Renaming one changes the API contract. Every parameter after
/// Payments has a default, so new fields belong at the end with a default; putting one earlier
/// would shift positional call sites. SimplifiedInvoiceAuto defaults to true, and every other flag
/// defaults to false.
/// </summary>
public record DocumentDto(
    Guid Id, DocumentType Type, string Number, DocumentStatus Status,
    Guid? PartnerId, PartnerSnapshotDto Partner,
    DateOnly IssueDate, DateOnly? DueDate, DateOnly TaxDate, DateOnly? DeliveryDate,
    string Currency, decimal ExchangeRate, string? VariableSymbol, string? ConstantSymbol,
    string? SpecificSymbol, string? OrderNumber, string? Note, string? TextAbove, string? TextBelow,
    PaymentMethod PaymentMethod,
    List<DocumentItemDto> Items, List<VatLineDto> VatSummary,
    decimal TotalNet, decimal TotalVat, decimal TotalGross, decimal Rounding, decimal PaidAmount,
    Guid? JournalEntryId, DateTime CreatedAt, DateTime UpdatedAt, List<PaymentDto> Payments,
    Guid? ConvertedToId = null, string? ConvertedToNumber = null,
    string? DeliveryNoteNumber = null,
    string? ContractNumber = null,
    string? Transport = null,
    bool VatOnPayment = false,
    DateOnly? ReceivedDate = null,
    string? ExternalNumber = null,
    string? SupplierIban = null,
    bool VatLocked = false,
    decimal? DeductedAmount = null,
    decimal? RemainingAdvance = null,
    List<AdvanceLinkDto>? DeductedAdvances = null,
    List<AdvanceLinkDto>? DeductedBy = null,
    Guid? PaysDocumentId = null,
    string? PaysDocumentNumber = null,
    bool IsOpeningItem = false,
    DateOnly? VatApplyDate = null,
    bool VatNotApplied = false,
    bool CustomsConfirmed = false,
    decimal? RevaluedRate = null,
    DateOnly? RevaluedAt = null,
    bool IsLocked = false,
    Guid? CreditedDocumentId = null,
    string? CreditedDocumentNumber = null,
    int? VatClosingNo = null,
    int? SvClosingNo = null,
    Guid? CashRegisterId = null,
    DateOnly? AccountingDate = null,
    bool IsEkasaSummary = false,
    bool IsSimplifiedInvoice = false,
    bool SimplifiedInvoiceAuto = true,
    Guid? EkasaRegisterId = null,
    string? EkasaReceiptId = null,
    EkasaPaidBy? EkasaPaidBy = null,
    DateTime? EkasaSentAt = null,
    string? IntrastatTransactionKind = null,
    string? IntrastatDeliveryTerms = null,
    int? IntrastatTransportMode = null,
    bool IntrastatExcluded = false,
    bool ImportedFromFakturuj = false,
    string? ProvisionalRef = null,
    bool PendingIssue = false,
    bool ReadyToIssue = false,
    bool IsProvisional = false);

// DocumentItemDto, VatLineDto, PaymentDto and AdvanceLinkDto below are copies of another version; the ones its
// callers fit are built (DocumentLikeDtos.cs, PaymentDtos.cs). These stay out of the build.
/*
public record DocumentItemDto(
    Guid Id, int SortOrder, string Name, decimal Quantity, string Unit,
    decimal UnitPrice, PriceMode PriceMode, decimal Discount, DiscountMode DiscountMode,
    int VatRate, VatCorrection VatCorrection, LineType LineType,
    decimal TotalNet, decimal TotalVat, decimal TotalGross,
    Guid? InventoryId = null, decimal PurchasePrice = 0m);

public record VatLineDto(int Rate, VatCorrection Correction, decimal Net, decimal Vat, decimal Gross);

public record PaymentDto(Guid Id, DateOnly Date, decimal Amount, PaymentMethod Method, string? Note,
    DateTime CreatedAt);

public record AdvanceLinkDto(Guid DocumentId, string Number, decimal Amount);
*/
