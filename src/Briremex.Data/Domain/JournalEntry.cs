/*
 * Company-scoped journal entry head: a Number within a FiscalYear int, Date and Period, currency
 * and rate, a description, and an optional document, partner and symbols. It also has lock and
 * system flags, ExcludeFromSaldo, who created, recorded, posted and approved it, and cancellation
 * and correction stamps. Its lines are in Lines, each carrying a JournalEntryId.
 */
namespace Briremex.Api.Domain;

public class JournalEntry : CompanyEntity
{
    public string? ApprovedBy { get; set; }
    public string? CancelReason { get; set; }
    /// <summary>
    /// CancelledByEntryId stores only a Guid; the type has no navigation object for it.
    /// </summary>
    public Guid? CancelledByEntryId { get; set; }
    public DateTime? CorrectedAt { get; set; }
    public string? CorrectedBy { get; set; }
    public string? CorrectionReason { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? CreatedBy { get; set; }
    public string Currency { get; set; } = "";
    public DateOnly Date { get; set; }
    public string Description { get; set; } = "";
    public Guid? DocumentId { get; set; }
    public string? DocumentNumber { get; set; }
    public decimal ExchangeRate { get; set; }
    public bool ExcludeFromSaldo { get; set; }
    public int FiscalYear { get; set; }
    public bool IsLocked { get; set; }
    public bool IsSystem { get; set; }
    public int Number { get; set; }
    public string? Origin { get; set; }
    public Guid? PartnerId { get; set; }
    public string? PartnerName { get; set; }
    public JournalPeriod Period { get; set; }
    public string? PostedBy { get; set; }
    public string? RecordedBy { get; set; }
    public string SearchKey { get; set; } = "";
    public string? SpecificSymbol { get; set; }
    public string? VariableSymbol { get; set; }
    public List<JournalLine> Lines { get; set; } = new();
}
