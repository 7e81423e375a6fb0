/*
 * Holds one account's input values: number, name, type and the analytic flag must be given, every
 * other flag defaults to false except IsActive, and the optional texts default to null.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// As a record, two inputs with the same values compare equal, and "with" expressions can copy one
/// while changing single fields.
/// </summary>
public record AccountInput(
    string Number,
    string Name,
    AccountType Type,
    bool IsAnalytic,
    bool IsActive = true,
    bool IsSaldoReceivable = false,
    bool IsSaldoPayable = false,
    bool IsSaldoOther = false,
    bool IsNonTax = false,
    bool IsCorrective = false,
    bool IsClosingAccount = false,
    bool IsInternal = false,
    string? CarryOverAccount = null,
    string? Note = null,
    string? ForeignName = null,
    string? BalanceSheetRow = null,
    string? IncomeStatementRow = null,
    string? IncomeTaxLine = null,
    string? FinancialAnalysisGroup = null
);
