/*
 * Master data for a stock item: codes, names, units, prices and quantities, stock limits,
 * accounts, VAT and customs data, supplier, warranty and flags for batch and serial tracking.
 */
namespace Briremex.Api.Domain;

public class StockItem : CompanyEntity
{
    public decimal AvgPrice { get; set; }
    public string? CnCode { get; set; }
    public string Code { get; set; } = "";
    /// <summary>
    /// CreatedAt here is a nullable DateOnly, unlike the DateTime creation stamps that default to
    /// the current time on other entities.
    /// </summary>
    public DateOnly? CreatedAt { get; set; }
    public string? CustomsCode { get; set; }
    public Guid? DefaultSupplierId { get; set; }
    public string? Ean { get; set; }
    public string? ExpenseAccount { get; set; }
    public string? ForeignName { get; set; }
    public bool IsActive { get; set; } = true;
    public StockItemKind Kind { get; set; }
    /// <summary>
    /// MaxQuantity is nullable while MinQuantity is not, so only the upper limit can be left unset.
    /// </summary>
    public decimal? MaxQuantity { get; set; }
    public decimal MinQuantity { get; set; }
    public string Name { get; set; } = "";
    public decimal? NetWeightKg { get; set; }
    public string? Note { get; set; }
    public string? OriginCountry { get; set; }
    public decimal PurchasePrice { get; set; }
    public decimal Quantity { get; set; }
    public string? RevenueAccount { get; set; }
    public bool ReverseCharge { get; set; }
    /// <summary>
    /// Three sale prices are stored side by side as plain decimals with no link to PriceLevel in
    /// this class.
    /// </summary>
    public decimal SalePrice { get; set; }
    public decimal SalePrice2 { get; set; }
    public decimal SalePrice3 { get; set; }
    public string SearchKey { get; set; } = "";
    public string? SupplementaryUnit { get; set; }
    /// <summary>
    /// SupplementaryUnitFactor is nullable like SupplementaryUnit, so an item may have neither.
    /// </summary>
    public decimal? SupplementaryUnitFactor { get; set; }
    public bool TracksBatches { get; set; }
    public bool TracksSerialNumbers { get; set; }
    public string Unit { get; set; } = "";
    public decimal? UsualQuantity { get; set; }
    public string VatRateCode { get; set; } = "";
    public int? WarrantyMonths { get; set; }
}
