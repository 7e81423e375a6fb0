/*
 * A payment order drawn on one bank account, with its numbered lines, issue and due dates, status
 * and optional export time.
 */
namespace Briremex.Api.Domain;

public class PaymentOrder : CompanyEntity
{
    public Guid BankAccountId { get; set; }
    /// <summary>
    /// CreatedAt is set to the current UTC time whenever the object is constructed.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public DateOnly DueDate { get; set; }
    public DateTime? ExportedAt { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public PaymentOrderStatus Status { get; set; }
    public List<PaymentOrderLine> Lines { get; set; } = new();
}
