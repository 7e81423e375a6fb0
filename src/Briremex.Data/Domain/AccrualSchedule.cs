/*
 * Maps an account to an accrual account with per-month rows in Months. It carries optional
 * partner, cost center, project, activity and employee links and an optional source entry.
 */
namespace Briremex.Api.Domain;

public class AccrualSchedule : CompanyEntity
{
    public string AccountNumber { get; set; } = "";
    public string AccrualAccount { get; set; } = "";
    public string? Text { get; set; }
    public Guid? PartnerId { get; set; }
    public Guid? CostCenterId { get; set; }
    public Guid? ProjectId { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? EmployeeId { get; set; }
    public Guid? SourceEntryId { get; set; }
    public List<AccrualScheduleMonth> Months { get; set; } = new();
}
