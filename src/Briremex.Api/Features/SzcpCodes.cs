/*
 * Loads id-to-code maps for cost centers, projects, activities and employees from the database in
 * one call, then answers lookups from memory without further queries.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features;

/// <summary>
/// Mapa id→kod(SZCP) dla typów.
/// Ściągana przez <see cref="LoadAsync"/>.
/// </summary>
public sealed class SzcpCodes
{
    /// <summary>
    /// All four maps are empty here, so every lookup on this instance returns null.
    /// </summary>
    public static readonly SzcpCodes Empty = new();

    public Dictionary<Guid, string> CostCenters { init; get; } = new();
    public Dictionary<Guid, string> Projects { init; get; } = new();
    public Dictionary<Guid, string> Activities { init; get; } = new();
    public Dictionary<Guid, string> Employees { init; get; } = new();

    /// <summary>
    /// The four queries are awaited one after another on the same context, each reading its whole
    /// table into memory.
    /// </summary>
    public static async Task<SzcpCodes> LoadAsync(AppDbContext db)
    {
        return new SzcpCodes
        {
            CostCenters = await db.CostCenters.ToDictionaryAsync(x => x.Id, x => x.Code),
            Projects = await db.Projects.ToDictionaryAsync(x => x.Id, x => x.Code),
            Activities = await db.Activities.ToDictionaryAsync(x => x.Id, x => x.Code),
            Employees = await db.Employees.ToDictionaryAsync(x => x.Id, x => x.Code),
        };
    }

    /// <summary>
    /// Returns null both for a null id and for an id absent from the map, so an unknown Guid yields
    /// null rather than throwing.
    /// </summary>
    public string? CostCenter(Guid? id) => id is { } g && CostCenters.TryGetValue(g, out var v) ? v : null;
    public string? Project(Guid? id) => id is { } g && Projects.TryGetValue(g, out var v) ? v : null;
    public string? Activity(Guid? id) => id is { } g && Activities.TryGetValue(g, out var v) ? v : null;
    public string? Employee(Guid? id) => id is { } g && Employees.TryGetValue(g, out var v) ? v : null;
}
