/*
 * Immutable records for one VAT summary closing and for a status that pairs the next period range
 * with the list of closings.
 */
namespace Briremex.Api.Features;

public record VatSummaryClosingDto(
    Guid Id,
    int SequenceNo,
    DateOnly ClosedAt,
    DateOnly PeriodFrom,
    DateOnly PeriodTo,
    string Kind,
    int DocumentCount,
    int RowCount,
    decimal Total,
    string ClosedBy,
    bool IsCancelled,
    DateTime? CancelledAt,
    string? Note);

/// <summary>
/// LastPeriodTo can be null, while NextFrom and NextTo must always hold a date.
/// </summary>
public record VatSummaryClosingStatusDto(
    DateOnly? LastPeriodTo,
    DateOnly NextFrom,
    DateOnly NextTo,
    List<VatSummaryClosingDto> Closings);
