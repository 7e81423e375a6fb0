using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Záznam účtovného denníka.
/// </summary>
public record JournalEntryDto(
    Guid Id,
    int Number,                  // číslo záznamu
    DateOnly Date,
    string Description,
    Guid? DocumentId,            // odkaz na doklad
    string? DocumentNumber,      // číslo dokladu (textové)
    int FiscalYear,
    bool IsLocked,
    List<JournalLineDto> Lines,
    decimal TotalDebit,
    decimal TotalCredit,
    Guid? PartnerId = null,      // FK na Partner
    string? PartnerName = null,  // denormalizované
    string? VariableSymbol = null,
    string? SpecificSymbol = null,
    string Currency = "EUR",
    decimal ExchangeRate = 1.0m,
    string? RecordedBy = null,   // spracoval
    string? PostedBy = null,     // zaúčtoval
    string? ApprovedBy = null,  // autorizoval
    JournalPeriod Period = default,
    bool ExcludeFromSaldo = false,
    string? Origin = null,
    int? VatClosingNo = null,
    string? VatPeriod = null,
    string? CreatedBy = null,
    Guid? CancelledByEntryId = null,
    string? CancelReason = null,
    DateTime? CorrectedAt = null,
    string? CorrectedBy = null,
    string? CorrectionReason = null);
