/*
 * Declares the input record carrying a currency's rate for one date.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public record ExchangeRateInput(DateOnly Date, string Currency, decimal Rate);
