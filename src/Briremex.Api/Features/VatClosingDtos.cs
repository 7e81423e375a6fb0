/*
 * Two records describe a VAT period closing: the period and options that start one, and the
 * closing's result with VAT totals, lock, transfer and cancellation details.
 */
namespace Briremex.Api.Features;

public record VatClosingInput(
    DateOnly PeriodFrom,
    DateOnly PeriodTo,
    string? Note = null,
    bool TransferVatBalances = false,
    string? VatSettlementAccount = null);

/// <summary>
/// The trailing transfer and cancellation values have defaults, so a closing with no transfer or
/// cancellation needs only the leading values.
/// </summary>
public record VatClosingDto(
    Guid Id,
    int SequenceNo,
    DateOnly ClosedAt,
    DateOnly PeriodFrom,
    DateOnly PeriodTo,
    int DocumentCount,
    string ClosedBy,
    bool IsLocked,
    decimal OutputVat,
    decimal InputVat,
    decimal Liability,
    string? Note,
    Guid? TransferEntryId = null,
    int? TransferEntryNumber = null,
    string? TransferAccount = null,
    decimal TransferAmount = 0,
    bool IsCancelled = false,
    DateTime? CancelledAt = null);
