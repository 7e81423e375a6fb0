/*
 * Declares one positional record bundling a reminder's partner, level, dates, documents and
 * amounts.
 */
namespace Briremex.Api.Features;

/// <summary>
/// Record equality compares Documents by list reference, not by its contents.
/// </summary>
public record ReminderDto(
    Guid Id,
    string Number,
    Guid PartnerId,
    string PartnerName,
    int Level,
    DateOnly Date,
    DateOnly? DueDate,
    List<ReminderDocDto> Documents,
    decimal Total,
    decimal Interest,
    string? Note,
    DateTime? SentAt,
    Guid? PenaltyInvoiceId);
