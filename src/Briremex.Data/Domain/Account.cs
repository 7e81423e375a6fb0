/*
 * Holds one account of a company's chart of accounts: its number, name and type, the balance
 * sheet, income statement and income-tax rows it maps to, and flags such as analytic, closing,
 * corrective, internal and non-tax. New accounts start active.
 */
namespace Briremex.Api.Domain;

public class Account : CompanyEntity
{
    public string? BalanceSheetRow { get; set; }
    public string? CarryOverAccount { get; set; }
    public string? FinancialAnalysisGroup { get; set; }
    public string? ForeignName { get; set; }
    public string? IncomeStatementRow { get; set; }
    public string? IncomeTaxLine { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsAnalytic { get; set; }
    public bool IsClosingAccount { get; set; }
    public bool IsCorrective { get; set; }
    public bool IsInternal { get; set; }
    public bool IsNonTax { get; set; }
    public bool IsSaldoOther { get; set; }
    public bool IsSaldoPayable { get; set; }
    public bool IsSaldoReceivable { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public AccountType Type { get; set; }
}
