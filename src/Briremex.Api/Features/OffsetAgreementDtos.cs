/*
 * Immutable records describing an offset agreement with its partner, status and totals, plus its
 * lines, each tying a document to an offset side with outstanding and offset amounts.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record OffsetLineDto(
    Guid Id, Guid DocumentId, string DocumentNumber, DocumentType DocumentType, OffsetSide Side,
    DateOnly? DueDate, decimal Outstanding, decimal Amount);

/// <summary>
/// JournalEntryId is nullable, so an agreement can be carried without a linked journal entry.
/// </summary>
public record OffsetAgreementDto(
    Guid Id, string Number, DateOnly Date, Guid PartnerId, string PartnerName, string? Note,
    OffsetAgreementStatus Status, decimal Total, decimal ReceivablesTotal, decimal PayablesTotal,
    Guid? JournalEntryId, DateTime CreatedAt, List<OffsetLineDto> Lines);
