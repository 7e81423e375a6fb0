/*
 * A stock closing through a given date, storing receipts, issues, stock and ledger values and a
 * movement count, with an optional cancellation time.
 */
namespace Briremex.Api.Domain;

public class StockClosing : CompanyEntity
{
    public DateTime? CancelledAt { get; set; }
    public DateOnly ClosedThrough { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public decimal IssuesValue { get; set; }
    public decimal LedgerValue { get; set; }
    public int MovementCount { get; set; }
    public string? Note { get; set; }
    public decimal ReceiptsValue { get; set; }
    public decimal StockValue { get; set; }
}
