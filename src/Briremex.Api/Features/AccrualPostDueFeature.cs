using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features;

/// <summary>
/// A missing AsOf binds to null through the default value.
/// </summary>
public record AccrualPostDueInput(System.DateOnly? AsOf = null);

/// <summary>Výsledok hromadného zaúčtovania splatných mesiacov časového rozlíšenia.</summary>
public record AccrualPostDueResult(int Count, List<EntryBrief> Created, List<string> Skipped, decimal Total);
