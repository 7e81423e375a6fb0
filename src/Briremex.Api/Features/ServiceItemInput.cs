using Microsoft.EntityFrameworkCore;
using Briremex.Api;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Input shape of a service catalogue item.</summary>
public record ServiceItemInput(
    string Code, string Name, string Unit, decimal UnitPrice, string VatRateCode,
    string? RevenueAccount = null, string? ExpenseAccount = null, string? Note = null, bool IsActive = true);
