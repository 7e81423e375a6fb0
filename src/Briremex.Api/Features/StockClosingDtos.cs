/*
 * Immutable records carrying a stock-closing request and its preview: overall movement totals,
 * per-warehouse stock value set beside ledger value, and optional negative-quantity rows.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features;

/// <summary>
/// Note may be omitted and then defaults to null.
/// </summary>
public record StockClosingInput(DateOnly ClosedThrough, string? Note = null);

public record StockClosingWarehouseRow(Guid WarehouseId, string Code, string Name, string StockAccount, int MovementCount, decimal StockValue, decimal LedgerValue);

public record StockNegativeRow(string WarehouseCode, string ItemCode, decimal Quantity);

/// <summary>
/// Negative defaults to null when not supplied, so a preview can carry no negative-row list at all.
/// </summary>
public record StockClosingPreviewDto(
    DateOnly ClosedThrough,
    int MovementCount,
    int DraftCount,
    decimal ReceiptsValue,
    decimal IssuesValue,
    decimal AdjustmentsValue,
    decimal StockValue,
    decimal LedgerValue,
    List<StockClosingWarehouseRow> Warehouses,
    List<StockNegativeRow>? Negative = null);
