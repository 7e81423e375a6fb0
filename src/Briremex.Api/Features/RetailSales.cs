/*
 * Declares an immutable positional record that bundles one retail sale's header fields, linked
 * record ids, payment amounts, totals, receipt data and its line and VAT summary lists into a
 * single value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Sentry;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features;

/// <summary>
/// Construction and deconstruction follow parameter order, so reordering parameters silently
/// changes positional callers. PostingWarning is the only parameter with a default, null, so it can
/// be omitted and must stay last.
/// </summary>
public record RetailSaleDto(
    Guid Id,
    string Number,
    DateOnly Date,
    DateTime SoldAt,
    Guid CashRegisterId,
    string CashRegisterCode,
    string CashRegisterName,
    Guid? WarehouseId,
    string? WarehouseCode,
    Guid? PartnerId,
    string? PartnerName,
    Guid? DocumentId,
    DocumentStatus? DocumentStatus,
    bool IsCancelled,
    Guid? JournalEntryId,
    Guid? StockMovementId,
    string? StockMovementNumber,
    Guid? PriceLevelId,
    RetailPaymentKind PaymentKind,
    decimal Received,
    decimal Change,
    decimal DiscountPercent,
    decimal TotalNet,
    decimal TotalVat,
    decimal Rounding,
    decimal TotalGross,
    int LineCount,
    Guid? EkasaRegisterId,
    string? EkasaReceiptId,
    string? Note,
    string? SoldBy,
    string? PdfUrl,
    List<RetailSaleLineDto> Lines,
    List<VatLineDto> VatSummary,
    string? PostingWarning = null);
