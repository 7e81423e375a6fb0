namespace Briremex.Api.Features;

/// <summary>
/// The current stock-closing state: the lock watermark, the next closing date
/// a closing must be for, and the closing history.
/// </summary>
public record StockClosingStatusDto(
    DateOnly? LockedThrough,
    DateOnly NextDate,
    List<StockClosingDto> Closings);

/// <summary>One closing listed with the state it recorded.</summary>
public record StockClosingDto(
    Guid Id,
    DateOnly ClosedThrough,
    DateTime CreatedAt,
    DateTime? CancelledAt,
    string? Note,
    int MovementCount,
    decimal ReceiptsValue,
    decimal IssuesValue,
    decimal StockValue,
    decimal LedgerValue);
