/*
 * One statement of a bank account with its number, date, opening and closing balance, optional
 * source file name and status, and its Lines.
 */
namespace Briremex.Api.Domain;

public class BankStatement : CompanyEntity
{
    public Guid BankAccountId { get; set; }
    public decimal ClosingBalance { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string Number { get; set; } = "";
    public decimal OpeningBalance { get; set; }
    public string? SourceFileName { get; set; }
    public DateOnly StatementDate { get; set; }
    public BankStatementStatus Status { get; set; }
    public List<BankLine> Lines { get; set; } = new();
}
