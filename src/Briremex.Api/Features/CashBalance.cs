using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Pozycja salda kasowego.</summary>
public sealed record CashBalanceRow(Guid? Id, string Name, string Code, string Account,
    string Currency, decimal Balance, decimal? ForeignBalance, decimal? Rate, CashValuation? Valuation);
