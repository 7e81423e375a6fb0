using Microsoft.EntityFrameworkCore;
using Briremex.Api.Infrastructure;
using Briremex.Data;
using Briremex.Data.Entities;

namespace Briremex.Api.Features;

/// <summary>Typ cennosti v tele požiadavky.</summary>
public record ValuableTypeInput(string? Code, string? Name, decimal NominalValue, string? Account = null, string? ExpenseAccount = null, bool IsActive = true);
