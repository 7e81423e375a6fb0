/*
 * Carries one numbered goods-list line: item or service links, quantity, price, VAT and totals.
 */
namespace Briremex.Api.Features;

/// <summary>
/// As a positional record, equality compares every field, and the nullable ids may be left unset.
/// </summary>
public record GoodsListLineDto(
    Guid Id, int LineNo, Guid? DeliveryNoteId, string? DeliveryNoteNumber,
    Guid? StockItemId, Guid? ServiceId, string Description, string? Unit,
    decimal Quantity, decimal UnitPrice, string VatRateCode, decimal VatRate,
    decimal Net, decimal Vat, decimal Gross);
