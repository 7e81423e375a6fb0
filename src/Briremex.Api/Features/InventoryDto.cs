/*
 * Two positional records describe an inventory: a full view with its items and counts, and a
 * lighter summary for listings.
 */
namespace Briremex.Api.Features;

/// <summary>
/// Record equality compares Items by list reference, not by contents.
/// </summary>
public record InventoryDto(
    Guid Id, DateOnly AsOf, string Title,
    DateOnly? StartedAt, DateOnly? FinishedAt,
    string? Commission, string? ResponsiblePerson,
    string? Statement, string? Conclusion, string? OrderText,
    bool SumBySynthetic, bool IsClosed,
    DateTime CreatedAt, List<InventoryItemDto> Items,
    int DoneCount, int ErrorCount, int PendingCount, decimal DifferenceTotal);

/// <summary>
/// Carries ItemCount instead of the item list, and has no PendingCount.
/// </summary>
public record InventorySummaryDto(
    Guid Id, DateOnly AsOf, string Title, bool IsClosed,
    int ItemCount, int DoneCount, int ErrorCount,
    decimal DifferenceTotal, DateTime CreatedAt);
