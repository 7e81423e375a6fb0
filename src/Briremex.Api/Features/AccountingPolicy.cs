/*
 * Groups one document type with the ledger account strings used for posting it.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// As a record, two instances are equal only when all nine values match.
/// </summary>
public record PostingRuleDto(
    DocumentType DocumentType,
    string ReceivableAccount,
    string PayableAccount,
    string VatOutputAccount,
    string VatInputAccount,
    string DefaultRevenueAccount,
    string DefaultExpenseAccount,
    string CashAccount,
    string BankAccount);
