/*
 * Holds one planned payment of an imported document; Reason defaults to null when omitted.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Import;

public record TextImportPaymentPlan(
    DateOnly? Date,
    decimal Amount,
    PaymentMethod Method,
    string? MoneyAccount,
    string? Number,
    string Source,
    string? Reason = null);
