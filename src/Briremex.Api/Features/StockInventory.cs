/*
 * Two positional records carry stock inventory data: a full view with its line list and value
 * totals, and a shorter summary with counts for each inventory.
 */
namespace Briremex.Api.Features;

public record StockInventoryDto(
    Guid Id, DateOnly AsOf, Guid? WarehouseId, string WarehouseName, string Title,
    string Commission, string ResponsiblePerson, string Note,
    bool IsClosed, DateTime CreatedAt, DateTime? ClosedAt,
    Guid? AdjustmentMovementId, string? AdjustmentMovementNumber,
    List<StockInventoryLineDto> Lines, decimal BookValue, decimal DifferenceValue, int CountedCount);

/// <summary>
/// Holds line, counted and difference counts in place of the line list, keeping only the difference
/// value among the totals.
/// </summary>
public record StockInventorySummaryDto(
    Guid Id, DateOnly AsOf, string Title, string WarehouseName,
    bool IsClosed, int LineCount, int CountedCount, int DifferenceCount,
    decimal DifferenceValue, string? AdjustmentMovementNumber, DateTime CreatedAt);
