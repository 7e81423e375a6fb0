/*
 * Row of a goods list (GoodsListId), ordered by LineNo, with quantity, unit price, Net, Vat and
 * Gross, VAT rate and code, and optional links to a delivery note (id plus number), a service or a
 * stock item; it has no CompanyId.
 */
namespace Briremex.Api.Domain;

public class GoodsListLine
{
    public Guid Id { get; set; }
    public Guid? DeliveryNoteId { get; set; }
    public string? DeliveryNoteNumber { get; set; }
    public string Description { get; set; } = "";
    public Guid GoodsListId { get; set; }
    public decimal Gross { get; set; }
    public int LineNo { get; set; }
    public decimal Net { get; set; }
    public decimal Quantity { get; set; }
    public Guid? ServiceId { get; set; }
    public Guid? StockItemId { get; set; }
    public string Unit { get; set; } = "";
    public decimal UnitPrice { get; set; }
    public decimal Vat { get; set; }
    public decimal VatRate { get; set; }
    public string VatRateCode { get; set; } = "";
}
