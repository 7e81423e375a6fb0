/*
 * A closed summary statement of a given kind over a period, with document and row counts, total,
 * statement JSON, sequence number and cancellation state.
 */
namespace Briremex.Api.Domain;

public class VatSummaryClosing : CompanyEntity
{
    /// <summary>
    /// CancelledAt is a DateTime while ClosedAt is a DateOnly, and IsCancelled is kept separately.
    /// </summary>
    public DateTime? CancelledAt { get; set; }
    public DateOnly ClosedAt { get; set; }
    public string ClosedBy { get; set; } = "";
    public int DocumentCount { get; set; }
    public bool IsCancelled { get; set; }
    public string Kind { get; set; } = "";
    public string? Note { get; set; }
    public DateOnly PeriodFrom { get; set; }
    public DateOnly PeriodTo { get; set; }
    public int RowCount { get; set; }
    public int SequenceNo { get; set; }
    public string? StatementJson { get; set; }
    public decimal Total { get; set; }
}
