/*
 * A closing of the books through ClosedThrough, with its entry count and author. CancelledAt marks
 * a cancellation.
 */
namespace Briremex.Api.Domain;

public class AccountingClosing : CompanyEntity
{
    public DateOnly ClosedThrough { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? CancelledAt { get; set; }
    public int EntryCount { get; set; }
    public string ClosedBy { get; set; } = "";
    public string? Note { get; set; }
}
