/*
 * A reminder to one partner at a given level, listing its documents with total and interest,
 * optionally linked to a penalty invoice and a sent time.
 */
namespace Briremex.Api.Domain;

public class Reminder : CompanyEntity
{
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public DateOnly? DueDate { get; set; }
    public decimal Interest { get; set; }
    public int Level { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid PartnerId { get; set; }
    public string PartnerName { get; set; } = "";
    public Guid? PenaltyInvoiceId { get; set; }
    public DateTime? SentAt { get; set; }
    public decimal Total { get; set; }
    /// <summary>
    /// Documents starts empty on construction, so it is never null on a new reminder.
    /// </summary>
    public List<ReminderDocument> Documents { get; set; } = new();
}
