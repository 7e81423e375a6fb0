/*
 * Defines a positional record describing a cash account's book balance and document count on a
 * given date.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// The last four parameters are optional and default to null when a caller omits them.
/// </summary>
public record CashInventoryDto(
    DateOnly AsOf, string CashAccount, Guid? CashRegisterId, string CashRegister, string Currency,
    decimal BookBalance, int Documents, string LastDocumentNumber,
    decimal? ForeignBalance = null, decimal? Rate = null,
    CashValuation? Valuation = null, string? Warning = null);
