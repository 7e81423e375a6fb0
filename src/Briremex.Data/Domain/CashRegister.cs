/*
 * Company-scoped register settings: account number, code, currency and name, an active flag that
 * starts true and a default flag that starts false, an optional ClosedThrough date and the last
 * revaluation date and rate.
 */
namespace Briremex.Api.Domain;

public class CashRegister : CompanyEntity
{
    public string AccountNumber { get; set; } = "";
    public string Code { get; set; } = "";
    public DateOnly? ClosedThrough { get; set; }
    public string Currency { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public DateOnly? RevaluedAt { get; set; }
    public decimal? RevaluedRate { get; set; }
    public CashValuation Valuation { get; set; }
}
