/*
 * Declares immutable record shapes for serial, batch, expiry and quantity data on stock items;
 * they hold no checks, so blank serials and zero or negative quantities pass through unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Quantity defaults to 1 when omitted.
/// </summary>
public record
        StockSerialLineInput(
            string? SerialNumber = null,
            string? BatchCode = null,
            DateOnly? ExpiresAt = null,
            decimal Quantity = 1m);

/// <summary>
/// Unlike the input records, SerialNumber here is non-nullable.
/// </summary>
public record StockSerialRefDto(
    Guid Id,
    string SerialNumber,
    string? BatchCode,
    DateOnly? ExpiresAt,
    decimal Quantity);

public record StockSerialInput(
    Guid StockItemId,
    string? SerialNumber = null,
    string? BatchCode = null,
    DateOnly? ExpiresAt = null,
    decimal Quantity = 1m,
    DateOnly? ReceivedAt = null,
    Guid? ReceivedMovementId = null,
    string? Note = null);

/// <summary>
/// Every member is optional; an omitted Quantity stays null instead of defaulting to 1.
/// </summary>
public record StockSerialIssueInput(
    Guid? MovementId = null,
    Guid? DocumentId = null,
    DateOnly? IssuedAt = null,
    decimal? Quantity = null);
