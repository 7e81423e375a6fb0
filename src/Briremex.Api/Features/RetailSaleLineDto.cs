/*
 * Holds one retail sale line's quantity, pricing, VAT and optional stock link as immutable data.
 */
namespace Briremex.Api.Features;

/// <summary>
/// A null StockItemId means the line has no linked stock item.
/// </summary>
public record RetailSaleLineDto(int LineNo, string Description, decimal Quantity, string Unit, decimal UnitPrice, decimal DiscountPercent, string VatRateCode, decimal VatRate, decimal Net, decimal Vat, decimal Gross, Guid? StockItemId);
