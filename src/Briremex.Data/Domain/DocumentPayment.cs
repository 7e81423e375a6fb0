namespace Briremex.Api.Domain;

/// <summary>
/// Payment against a document (DocumentId): Amount plus an optional AmountEur, date and method, FX
/// difference, VAT amount, and optional links to a bank line, a paying document, and journal and
/// VAT entries.
/// </summary>
public class DocumentPayment
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public decimal? AmountEur { get; set; }
    public Guid? BankLineId { get; set; }
    public string? BankStatementNumber { get; set; }
    public DateOnly Date { get; set; }
    public Guid DocumentId { get; set; }
    public decimal FxDifference { get; set; }
    public Guid? JournalEntryId { get; set; }
    public PaymentMethod Method { get; set; }
    public Guid? PayingDocumentId { get; set; }
    public decimal VatAmount { get; set; }
    public Guid? VatEntryId { get; set; }
}
