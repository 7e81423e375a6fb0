/*
 * Immutable records carry request data for goods lists built from delivery notes: creating one for
 * a partner, adding notes, and invoicing; all but PartnerId are optional and default to null or
 * false.
 */
namespace Briremex.Api.Features;

public record GoodsListFromDeliveryNotesInput(
    Guid PartnerId,
    DateOnly? From = null,
    DateOnly? To = null,
    List<Guid>? DeliveryNoteIds = null,
    DateOnly? Date = null,
    string? Transport = null,
    string? Note = null
);

/// <summary>
/// Repeats the creation input's note-selection fields, without partner, date, transport or note.
/// </summary>
public record GoodsListAddDeliveryNotesInput(
    DateOnly? From = null,
    DateOnly? To = null,
    List<Guid>? DeliveryNoteIds = null
);

public record GoodsListInvoiceInput(
    DateOnly? IssueDate = null,
    DateOnly? DueDate = null,
    bool Issue = false
);
