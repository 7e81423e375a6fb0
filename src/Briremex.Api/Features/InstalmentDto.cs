/*
 * Declares an immutable positional record holding one instalment's due date, amounts, and posting
 * and payment status.
 */
namespace Briremex.Api.Features;

public record InstalmentDto(
    Guid Id,
    int SequenceNo,
    DateOnly DueDate,
    decimal Principal,
    decimal Interest,
    decimal Vat,
    decimal Total,
    bool IsPosted,
    Guid? JournalEntryId,
    bool IsPaid,
    DateOnly? PaidDate,
    Guid? PaymentEntryId);
