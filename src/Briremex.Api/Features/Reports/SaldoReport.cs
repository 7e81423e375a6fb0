/*
 * Holds one payment as a row: amount and its EUR value, method, FX difference, optional statement
 * and journal links.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports;

public sealed record SaldoPaymentRow(Guid Id, DateOnly Date, decimal Amount, decimal AmountEur,
    PaymentMethod Method, string? BankStatementNumber, Guid? JournalEntryId,
    decimal FxDifference);
