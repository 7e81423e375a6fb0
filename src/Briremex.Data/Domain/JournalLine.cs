namespace Briremex.Api.Domain;

/// <summary>
/// Row of a journal entry (JournalEntryId), ordered by LineNo, with an account number, separate
/// Debit and Credit decimals, optional text, VAT code and sum type, KvSection, and optional partner
/// and analytic links.
/// </summary>
public class JournalLine
{
    public Guid Id { get; set; }
    public string AccountNumber { get; set; } = "";
    public Guid? ActivityId { get; set; }
    public Guid? CostCenterId { get; set; }
    public decimal Credit { get; set; }
    public decimal Debit { get; set; }
    public Guid? EmployeeId { get; set; }
    public Guid JournalEntryId { get; set; }
    public string? KvSection { get; set; }
    public int LineNo { get; set; }
    public Guid? PartnerId { get; set; }
    public Guid? ProjectId { get; set; }
    public string? Text { get; set; }
    public string? VatRateCode { get; set; }
    public string? VatSumType { get; set; }
}
