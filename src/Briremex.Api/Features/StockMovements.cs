/*
 * Declares the request records for a stock movement and its lines, plus the response record for a
 * single line.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// UnitPrice may be null, and Serials defaults to null when omitted.
/// </summary>
public record StockMovementLineInput(
    Guid StockItemId,
    decimal Quantity,
    decimal? UnitPrice,
    List<StockSerialLineInput>? Serials = null
);

/// <summary>
/// Trailing fields default to null or zero, so callers may omit them.
/// </summary>
public record StockMovementInput(
    StockMovementType Type,
    Guid WarehouseId,
    DateOnly Date,
    Guid? PartnerId,
    string? Note,
    List<StockMovementLineInput> Lines,
    string? InvoiceNumber = null,
    string? DeliveryNote = null,
    string? IssuedBy = null,
    decimal AncillaryCosts = 0m,
    string? Kind = null
);

/// <summary>
/// Id is nullable, and the trailing fields default to zero or null.
/// </summary>
public record StockMovementLineDto(
    Guid? Id,
    int LineNo,
    Guid StockItemId,
    string StockItemCode,
    string StockItemName,
    string Unit,
    decimal Quantity,
    decimal UnitPrice,
    decimal Value,
    decimal AncillaryCost = 0m,
    decimal StockUnitPrice = 0m,
    List<StockSerialRefDto>? Serials = null
);
