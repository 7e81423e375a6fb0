/*
 * A rule that tests a bank line Field with an Operator against Value, optionally limited to one
 * bank account, for a Direction. It names the account number, partner and text it carries, with a
 * sequence number and an active flag.
 */
namespace Briremex.Api.Domain;

public class BankRule : CompanyEntity
{
    public string AccountNumber { get; set; } = "";
    public Guid? BankAccountId { get; set; }
    public BankRuleDirection Direction { get; set; }
    public BankRuleField Field { get; set; }
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public BankRuleOperator Operator { get; set; }
    public Guid? PartnerId { get; set; }
    public int SequenceNo { get; set; }
    public string? Text { get; set; }
    public string Value { get; set; } = "";
}
