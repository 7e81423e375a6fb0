/*
 * A company's account of BankAccountType with IBAN, legacy number, bank code, BIC and SWIFT,
 * currency and opening balance. It also holds a statement prefix and sequence number, and
 * IsDefault marks the default one. New accounts start active.
 */
namespace Briremex.Api.Domain;

public class BankAccount : CompanyEntity
{
    public string AccountNumber { get; set; } = "";
    public string? AccountNumberLegacy { get; set; }
    public string? BankCode { get; set; }
    public string? BankName { get; set; }
    public string? Bic { get; set; }
    public string? Branch { get; set; }
    public string? Code { get; set; }
    public string Currency { get; set; } = "";
    public string Iban { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
    public string Name { get; set; } = "";
    public decimal OpeningBalance { get; set; }
    public int SequenceNo { get; set; }
    public string? StatementPrefix { get; set; }
    public string? Swift { get; set; }
    public BankAccountType Type { get; set; }
}
