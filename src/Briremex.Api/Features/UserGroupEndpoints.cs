/*
 * Admin-only endpoints under /user-groups that list, create, update and delete user groups and
 * their per-module access levels. Create and update both run Validate, reject a trimmed name
 * another group already has, and pass the permissions through Normalize, which stores JSON holding
 * every module in Permissions.Modules and drops unknown keys. Dto parses that JSON back into
 * integer levels and pairs them with a count of the group's users.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class UserGroupEndpoints
{
    public static void MapUserGroups(this RouteGroupBuilder g)
    {
        var r = g.MapGroup("/user-groups").RequireAuthorization(p => p.RequireRole("Admin"));

        // Zoznam modulov pre UI matice
        r.MapGet("/modules", () => Results.Ok(Permissions.Modules
            .Select(m => new { key = m, label = Permissions.ModuleLabels[m] }).ToList()));

        // Zoznam skupín s počtom užívateľov
        r.MapGet("", async (AppDbContext db) =>
        {
            // Groups users by GroupId in one query, so a group with no users has no entry and
            // GetValueOrDefault gives it 0.
            var counts = await db.Users
                .Where(u => u.GroupId != null)
                .GroupBy(u => u.GroupId!.Value)
                .Select(x => new { x.Key, Count = x.Count() })
                .ToDictionaryAsync(x => x.Key, x => x.Count);
            var list = await db.UserGroups.OrderBy(x => x.Name).ToListAsync();
            return Results.Ok(list.Select(x => Dto(x, counts.GetValueOrDefault(x.Id))).ToList());
        });

        // A module missing from the input is stored at 0, and an out-of-range value such as 9 is
        // clamped to AccessLevel.Full.
        r.MapPost("", async (UserGroupInput input, AppDbContext db) =>
        {
            Validate(input);
            if (await db.UserGroups.AnyAsync(o => o.Name == input.Name.Trim()))
                throw ApiException.Conflict("Skupina s týmto názvom už existuje.");
            var x = new UserGroup
            {
                Name = input.Name.Trim(),
                Description = string.IsNullOrWhiteSpace(input.Description) ? null : input.Description.Trim(),
                PermissionsJson = Normalize(input.Permissions),
            };
            db.UserGroups.Add(x);
            await db.SaveChangesAsync();
            // A newly created group is reported with 0 users, because no user can reference its
            // fresh Id yet.
            return Results.Created($"/api/user-groups/{x.Id}", Dto(x, 0));
        });

        r.MapPut("/{id:guid}", async (Guid id, UserGroupInput input, AppDbContext db) =>
        {
            Validate(input);
            var x = await db.UserGroups.FindAsync(id) ?? throw ApiException.NotFound("Skupina užívateľov");
            // Excludes the edited group itself, so saving a group under its unchanged name does
            // not count as a duplicate.
            if (await db.UserGroups.AnyAsync(o => o.Name == input.Name.Trim() && o.Id != id))
                throw ApiException.Conflict("Skupina s týmto názvom už existuje.");
            x.Name = input.Name.Trim();
            x.Description = string.IsNullOrWhiteSpace(input.Description) ? null : input.Description.Trim();
            x.PermissionsJson = Normalize(input.Permissions);
            await db.SaveChangesAsync();
            // Counts users after saving so the response carries the group's current membership.
            var users = await db.Users.CountAsync(u => u.GroupId == id);
            return Results.Ok(Dto(x, users));
        });

        r.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.UserGroups.FindAsync(id) ?? throw ApiException.NotFound("Skupina užívateľov");
            // Deletion is refused while any user still references the group, and the message
            // reports how many do.
            var users = await db.Users.CountAsync(u => u.GroupId == id);
            if (users > 0) throw ApiException.Conflict(
                $"Skupinu používa {users} užívateľov – najprv im priraďte inú skupinu.");
            db.UserGroups.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Checks only the name. A blank or missing description is stored as null by the callers.
    /// </summary>
    private static void Validate(UserGroupInput i)
    {
        if (string.IsNullOrWhiteSpace(i.Name))
            throw ApiException.Validation(new() { ["name"] = ["Názov skupiny je povinný."] });
    }

    // Udrží len povolené moduly a hodnoty 0..3
    private static string Normalize(Dictionary<string, int> p) => JsonSerializer.Serialize(
        Permissions.Modules.ToDictionary(m => m, m => Math.Clamp(p.GetValueOrDefault(m), (int)AccessLevel.None, (int)AccessLevel.Full)));

    /// <summary>
    /// Shared by the list, create and update endpoints, so every response has the same shape.
    /// </summary>
    public static UserGroupDto Dto(UserGroup x, int users) => new(
        x.Id, x.Name, x.Description,
        Permissions.Parse(x.PermissionsJson).ToDictionary(k => k.Key, k => (int)k.Value),
        users, x.CreatedAt);
}
