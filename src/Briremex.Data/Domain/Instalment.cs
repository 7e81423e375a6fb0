/*
 * One instalment of a plan (PlanId), numbered by SequenceNo, with a due date, Principal, Interest,
 * Vat and Total kept as separate stored values, paid and posted flags, and optional journal and
 * payment entry links.
 */
namespace Briremex.Api.Domain;

public class Instalment
{
    public Guid Id { get; set; }
    public DateOnly DueDate { get; set; }
    public decimal Interest { get; set; }
    public bool IsPaid { get; set; }
    public bool IsPosted { get; set; }
    public Guid? JournalEntryId { get; set; }
    public DateOnly? PaidDate { get; set; }
    public Guid? PaymentEntryId { get; set; }
    public Guid PlanId { get; set; }
    public decimal Principal { get; set; }
    public int SequenceNo { get; set; }
    public decimal Total { get; set; }
    public decimal Vat { get; set; }
}
