/*
 * Describes one stock movement as a flat record with its warehouse, optional partner and document
 * links, lines and value totals.
 */
namespace Briremex.Api.Features;

using Briremex.Api.Data;
using Briremex.Api.Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;

/// <summary>
/// The last six parameters have defaults, so a caller may stop after JournalEntryId. Record
/// equality compares Lines by list reference, so two movements with equal but separate line lists
/// are unequal.
/// </summary>
public record StockMovementDto(
    Guid Id,
    string Number,
    StockMovementType Type,
    Guid WarehouseId,
    string WarehouseName,
    DateOnly Date,
    Guid? PartnerId,
    string? PartnerName,
    Guid? DocumentId,
    string? DocumentNumber,
    string Note,
    StockMovementStatus Status,
    List<StockMovementLineDto> Lines,
    decimal TotalValue,
    Guid? JournalEntryId,
    string? InvoiceNumber = null,
    string? DeliveryNote = null,
    string? IssuedBy = null,
    decimal AncillaryCosts = 0m,
    decimal LinesValue = 0m,
    string? Kind = null);
