/*
 * Line of a document, tied to it by DocumentId and ordered by LineNo, with no CompanyId of its
 * own. It holds quantity, unit, unit price, discount, and Net, Vat and Gross amounts, the VAT rate
 * and code, an optional account, and optional analytic and stock links.
 */
namespace Briremex.Api.Domain;

public class DocumentItem
{
    public Guid Id { get; set; }
    public string? AccountNumber { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? AdvanceDocumentId { get; set; }
    public Guid? CostCenterId { get; set; }
    public string? CustomsCode { get; set; }
    public string Description { get; set; } = "";
    public decimal DiscountPercent { get; set; }
    public Guid DocumentId { get; set; }
    public Guid? EmployeeId { get; set; }
    public decimal Gross { get; set; }
    public int LineNo { get; set; }
    public decimal Net { get; set; }
    public Guid? ProjectId { get; set; }
    public decimal Quantity { get; set; }
    public Guid? StockItemId { get; set; }
    public string Unit { get; set; } = "";
    public decimal UnitPrice { get; set; }
    public decimal Vat { get; set; }
    public decimal VatRate { get; set; }
    public string VatRateCode { get; set; } = "";
    public string? VatSumType { get; set; }
}
