/*
 * One revision of an employee contract: ContractKey groups revisions and Version numbers them,
 * each with start and effective dates, optional fixed and end dates, position, gross pay, weekly
 * hours, reason and recorder.
 */
namespace Briremex.Api.Domain;

public class PayrollContractRevision : CompanyEntity
{
    public Guid ContractKey { get; set; }
    public int Version { get; set; }
    public Guid EmployeeId { get; set; }
    public DateOnly StartsOn { get; set; }
    public DateOnly EffectiveFrom { get; set; }
    public DateOnly? FixedUntil { get; set; }
    public DateOnly? EndedOn { get; set; }
    public string Position { get; set; } = "";
    public decimal MonthlyGross { get; set; }
    public decimal WeeklyHours { get; set; }
    public string Reason { get; set; } = "";
    public DateTime RecordedAtUtc { get; set; }
    public string RecordedBy { get; set; } = "";
}
