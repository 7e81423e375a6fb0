/*
 * Records one retail sale at a cash register: net, VAT and gross totals, rounding, amount received
 * and change, payment kind and discount, plus optional links to a partner, price level, warehouse,
 * stock movement, document and Ekasa receipt and register.
 */
namespace Briremex.Api.Domain;

public class RetailSale : CompanyEntity
{
    public Guid CashRegisterId { get; set; }
    public decimal Change { get; set; }
    public DateOnly Date { get; set; }
    public decimal DiscountPercent { get; set; }
    public Guid? DocumentId { get; set; }
    public string? EkasaReceiptId { get; set; }
    public Guid? EkasaRegisterId { get; set; }
    /// <summary>
    /// LineCount is stored as a plain number; this class keeps no lines of its own.
    /// </summary>
    public int LineCount { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid? PartnerId { get; set; }
    public string? PartnerName { get; set; }
    public RetailPaymentKind PaymentKind { get; set; }
    public Guid? PriceLevelId { get; set; }
    public decimal Received { get; set; }
    public decimal Rounding { get; set; }
    public DateTime SoldAt { get; set; }
    public string? SoldBy { get; set; }
    /// <summary>
    /// StockMovementNumber and PartnerName are text copies stored beside their ids rather than read
    /// from them.
    /// </summary>
    public Guid? StockMovementId { get; set; }
    public string? StockMovementNumber { get; set; }
    public decimal TotalGross { get; set; }
    public decimal TotalNet { get; set; }
    public decimal TotalVat { get; set; }
    public Guid? WarehouseId { get; set; }
}
