/*
 * One document within a reminder, linked by ReminderId, with its due date, days overdue,
 * outstanding amount and interest.
 */
namespace Briremex.Api.Domain;

public class ReminderDocument
{
    public Guid Id { get; set; }
    public int DaysOverdue { get; set; }
    public Guid DocumentId { get; set; }
    public string DocumentNumber { get; set; } = "";
    public DateOnly DueDate { get; set; }
    public decimal Interest { get; set; }
    public decimal Outstanding { get; set; }
    public Guid ReminderId { get; set; }
}
