/*
 * Two immutable records describe a complaint: one holds the fields that can be supplied, and one
 * is a wider shape that adds identifiers, numbering, linked names and overdue details.
 */
namespace Briremex.Api.Features;

using Briremex.Api.Domain;

/// <summary>
/// ReceivedAt, PartnerId, ItemDescription and Reason must always be passed, though the last three
/// may be null; left out, Quantity is 1, Status is Received and the rest are null.
/// </summary>
public record ComplaintInput(
    DateOnly       ReceivedAt,
    Guid?         PartnerId,
    string?       ItemDescription,
    string?       Reason,
    decimal       Quantity         = 1,
    Guid?         SourceDocumentId = null,
    Guid?         StockItemId      = null,
    ComplaintStatus Status         = ComplaintStatus.Received,
    ComplaintResolution? Resolution = null,
    DateOnly?     ResolvedAt       = null,
    DateOnly?     DeadlineAt       = null,
    string?       Note             = null);

/// <summary>
/// Unlike the input, DeadlineAt is never null here, and Year, Sequence, Number, IsOverdue and
/// DaysLeft appear only in this shape.
/// </summary>
public record ComplaintDto(
    Guid               Id,
    int                Year,
    int                Sequence,
    string             Number,
    DateOnly           ReceivedAt,
    DateOnly           DeadlineAt,
    Guid?             PartnerId,
    string?           PartnerName,
    Guid?             SourceDocumentId,
    string?           SourceDocumentNumber,
    string?           ItemDescription,
    Guid?             StockItemId,
    decimal            Quantity,
    string?           Reason,
    ComplaintStatus    Status,
    ComplaintResolution? Resolution,
    DateOnly?          ResolvedAt,
    string?           Note,
    Guid?             CreditNoteId,
    string?           CreditNoteNumber,
    bool               IsOverdue,
    int?               DaysLeft);
