/*
 * A billable service with code, name, unit, unit price and VAT rate code; revenue and expense
 * accounts are optional and new items start active.
 */
namespace Briremex.Api.Domain;

public class ServiceItem : CompanyEntity
{
    public string Code { get; set; } = "";
    public string? ExpenseAccount { get; set; }
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public string? RevenueAccount { get; set; }
    public string Unit { get; set; } = "";
    public decimal UnitPrice { get; set; }
    public string VatRateCode { get; set; } = "";
}
