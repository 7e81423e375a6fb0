/*
 * Company-scoped plan with an account, Count, Frequency, Kind, start date, status, an optional
 * partner and VAT code, and totals for principal, interest and VAT. Its rows are in Instalments,
 * each carrying a PlanId. Count and the totals are stored values that the type does not check
 * against Instalments.
 */
namespace Briremex.Api.Domain;

public class InstalmentPlan : CompanyEntity
{
    public string Account { get; set; } = "";
    public string? ContractNumber { get; set; }
    public int Count { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public InstalmentFrequency Frequency { get; set; }
    public decimal InterestTotal { get; set; }
    public InstalmentKind Kind { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid? PartnerId { get; set; }
    public string? PartnerName { get; set; }
    public DateOnly StartDate { get; set; }
    public InstalmentPlanStatus Status { get; set; }
    public decimal TotalPrincipal { get; set; }
    public string? VatRateCode { get; set; }
    public decimal VatTotal { get; set; }
    public List<Instalment> Instalments { get; set; } = new();
}
