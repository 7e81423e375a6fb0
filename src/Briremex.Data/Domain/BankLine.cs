/*
 * One line of a bank statement: date, amount with optional AmountEur and ExchangeRate,
 * counterparty name, IBAN and account, payment symbols and message. The Matched fields, RuleId and
 * RuleName, PartnerId and JournalEntryId record what the line was matched to, by which rule and
 * how, alongside its Status.
 */
namespace Briremex.Api.Domain;

public class BankLine
{
    public Guid Id { get; set; }
    public string? AccountNumber { get; set; }
    public decimal Amount { get; set; }
    public decimal? AmountEur { get; set; }
    public Guid BankStatementId { get; set; }
    public string? ConstantSymbol { get; set; }
    public string? CounterpartyIban { get; set; }
    public string? CounterpartyName { get; set; }
    public DateOnly Date { get; set; }
    public decimal? ExchangeRate { get; set; }
    public string? ExternalId { get; set; }
    public Guid? JournalEntryId { get; set; }
    public int LineNo { get; set; }
    public string? MatchedBy { get; set; }
    public Guid? MatchedDocumentId { get; set; }
    public string? MatchedDocumentNumber { get; set; }
    public string? Message { get; set; }
    public Guid? PartnerId { get; set; }
    public Guid? RuleId { get; set; }
    public string? RuleName { get; set; }
    public string? SpecificSymbol { get; set; }
    public BankLineStatus Status { get; set; }
    public string? Text { get; set; }
    public string? VariableSymbol { get; set; }
}
