/*
 * Row of a job order (JobOrderId), ordered by LineNo, with a Kind, quantity, unit price, Net, Vat
 * and Gross, VAT rate and code, and an optional service or stock item link; it has no CompanyId.
 */
namespace Briremex.Api.Domain;

public class JobOrderLine
{
    public Guid Id { get; set; }
    public string Description { get; set; } = "";
    public decimal Gross { get; set; }
    public Guid JobOrderId { get; set; }
    public JobOrderLineKind Kind { get; set; }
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
