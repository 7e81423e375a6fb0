/*
 * One month's amount of the schedule named by ScheduleId, with an optional journal entry link.
 */
namespace Briremex.Api.Domain;

public class AccrualScheduleMonth : CompanyEntity
{
    public Guid ScheduleId { get; set; }
    public DateOnly Month { get; set; }
    public decimal Amount { get; set; }
    public Guid? JournalEntryId { get; set; }
}
