using Microsoft.EntityFrameworkCore;
using Briremex.Api.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Typ cennosti v tele požiadavky.</summary>
public record ValuableTypeInput(string? Code, string? Name, decimal NominalValue, string? Account = null, string? ExpenseAccount = null, bool IsActive = true);
