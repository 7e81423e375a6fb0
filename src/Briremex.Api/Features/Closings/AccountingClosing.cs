/*
 * Records carrying a closing request, one closing's details, and a status holding several
 * closings.
 */
namespace Briremex.Api.Features.Closings;

/// <summary>
/// Note defaults to null, so callers may pass only the closing date.
/// </summary>
public record AccountingClosingInput(DateOnly ClosedThrough, string? Note = null);

public record AccountingClosingDto(
    Guid Id,
    DateOnly ClosedThrough,
    DateTime CreatedAt,
    DateTime? CancelledAt,
    int EntryCount,
    string ClosedBy,
    string? Note,
    bool CanCancel);

public record AccountingClosingStatusDto(
    DateOnly? LockedThrough,
    DateOnly NextDate,
    List<AccountingClosingDto> Closings);
