/*
 * Immutable record shapes for creating a stock inventory, editing its header, entering a counted
 * quantity per line and returning each line with book and counted figures.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Only AsOf is required; the other parameters default to null or false.
/// </summary>
public record StockInventoryCreateInput(DateOnly AsOf, Guid? WarehouseId = null, string? Title = null, bool IncludeZero = false);

public record StockInventoryHeaderInput(string? Title, string? Commission, string? ResponsiblePerson, string? Note);

/// <summary>
/// ActualQuantity is nullable, so a line input may carry no count.
/// </summary>
public record StockInventoryLineInput(decimal? ActualQuantity, string? Note);

public record StockInventoryLineDto(Guid Id, int LineNo, Guid StockItemId, string? Code, string? Name, string? Unit, decimal BookQuantity, decimal AvgPrice, decimal? ActualQuantity, decimal? Difference, decimal? DifferenceValue, string? Note);
