using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Request body for create / update of a <see cref="StockItem"/>.</summary>
public record StockItemInput(
    string Code,
    string Name,
    string Unit,
    string Ean,
    string VatRateCode,
    decimal SalePrice,
    decimal PurchasePrice,
    decimal MinQuantity,
    string RevenueAccount,
    string ExpenseAccount,
    bool IsActive,
    string Note,
    string? ForeignName = null,
    string? CustomsCode = null,
    int? WarrantyMonths = null,
    decimal? MaxQuantity = null,
    decimal? UsualQuantity = null,
    StockItemKind Kind = StockItemKind.Simple,
    bool ReverseCharge = false,
    decimal SalePrice2 = 0m,
    decimal SalePrice3 = 0m,
    Guid? DefaultSupplierId = null,
    bool TracksSerialNumbers = false,
    bool TracksBatches = false,
    string? CnCode = null,
    string? OriginCountry = null,
    decimal? NetWeightKg = null,
    string? SupplementaryUnit = null,
    decimal? SupplementaryUnitFactor = null);
