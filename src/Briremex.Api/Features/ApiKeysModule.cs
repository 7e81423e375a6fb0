using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Pohľad na API kľúč pre UI – nikdy nevracia hash ani celé tajomstvo.</summary>
/// <param name="Id">Id kľúča.</param>
/// <param name="Name">Názov.</param>
/// <param name="Prefix">Zobrazovaný prefix (ostatné znaky sú skryté).</param>
/// <param name="Scope">Rozsah pôvodného kľúča.</param>
/// <param name="CreatedAt">Vytvorené.</param>
/// <param name="ExpiresAt">Expirácia.</param>
/// <param name="LastUsedAt">Posledné použitie.</param>
/// <param name="RevokedAt">Zneplatnené.</param>
/// <param name="CreatedByUserEmail">E-mail používateľa, ktorý kľúč vytvoril.</param>
public sealed record ApiKeyDto(Guid Id, string Name, string Prefix, ApiKeyScope Scope, DateTime CreatedAt,
    DateTime? ExpiresAt, DateTime? LastUsedAt, DateTime? RevokedAt, string? CreatedByUserEmail);

/// <summary>Vstup pre vytvorenie API kľúča.</summary>
/// <param name="Name">Názov kľúča – napr. názov e-shopu alebo účtovného systému.</param>
/// <param name="Scope">Rozsah: <c>Read</c>, <c>Bookkeeper</c> alebo <c>Full</c>.</param>
/// <param name="ExpiresAt">Voliteľná expirácia (UTC).</param>
public sealed record ApiKeyInput(string Name, ApiKeyScope Scope, DateTime? ExpiresAt);

/// <summary>Vrátené len raz pri vytvorení – obsahuje jednorazové tajomstvo kľúča.</summary>
/// <param name="Id">Id kľúča.</param>
/// <param name="Name">Názov.</param>
/// <param name="Prefix">Prefix (na identifikáciu kľúča v zozname).</param>
/// <param name="Scope">Rozsah.</param>
/// <param name="CreatedAt">Vytvorené.</param>
/// <param name="ExpiresAt">Expirácia.</param>
/// <param name="Key">Celý API kľúč – tu uložte, zobrazí sa len raz.</param>
public sealed record ApiKeyCreated(Guid Id, string Name, string Prefix, ApiKeyScope Scope, DateTime CreatedAt,
    DateTime? ExpiresAt, string Key);

/// <summary>Správa API kľúčov – samostatný feature modul. Kľúče spravuje len Owner/Admin.</summary>
public sealed class ApiKeysModule : IEndpointModule
{
    /// <inheritdoc />
    public string Prefix => "/api-keys";

    /// <summary>Modul oprávnení, pod ktorý API kľúče patria („Nastavenia“).</summary>
    public string PermissionModule => "nastavenia";

    /// <summary>Maximum aktívnych (nezneplatnených a neexpirovaných) API kľúčov v rámci jednej firmy.</summary>
    public const int MaxActiveKeys = 50;

    /// <summary>Maximálna dĺžka názvu kľúča (znaky) — krátky popisok, ukladá sa do DB a zobrazuje v UI.</summary>
    public const int MaxNameLength = 80;

    /// <inheritdoc />
    public void Map(RouteGroupBuilder secured)
    {
        // Every route in this group requires the Admin or Owner role on top of the secured group's
        // rules.
        var group = secured.MapGroup(Prefix).RequireAuthorization(p => p.RequireRole("Admin", "Owner"));

        group.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return await db.Set<ApiKey>()
                .OrderByDescending(k => k.CreatedAt)
                .Select(k => new ApiKeyDto(k.Id, k.Name, k.Prefix, k.Scope, k.CreatedAt, k.ExpiresAt, k.LastUsedAt,
                    k.RevokedAt,
                    db.Users.Where(u => u.Id == k.CreatedByUserId).Select(u => u.Email).FirstOrDefault()))
                .ToListAsync();
        }).Produces<List<ApiKeyDto>>();

        group.MapPost("", async (ApiKeyInput input, AppDbContext db, ICompanyContext cc, ClaimsPrincipal me,
            TimeProvider clock) =>
        {
            var companyId = cc.RequireCompany();
            var now = clock.GetUtcNow().UtcDateTime;
            // A null name is treated as empty and fails the length check.
            var name = (input.Name ?? "").Trim();

            var errors = new Dictionary<string, string[]>();
            if (name.Length == 0)
                errors["name"] = new[] { "Zadajte názov kľúča (napr. názov e-shopu alebo systému)." };
            else if (name.Length > MaxNameLength)
                errors["name"] = new[] { $"Názov má najviac {MaxNameLength} znakov." };
            if (!Enum.IsDefined(input.Scope))
                errors["scope"] = new[] { "Rozsah musí byť Read, Bookkeeper alebo Full." };
            // The expiry must be strictly later than now, so an expiry equal to the current
            // instant is rejected. The comparison ignores DateTimeKind.
            if (input.ExpiresAt is { } requestedExpiry && requestedExpiry <= now)
                errors["expiresAt"] = new[] { "Expirácia musí byť v budúcnosti." };
            // All field errors are collected first, so the client gets every problem in one
            // response.
            if (errors.Count > 0)
                throw ApiException.Validation(errors);

            // The user id comes from the NameIdentifier claim, falling back to "sub". A missing or
            // non-Guid value yields 403 rather than a key with no creator.
            if (!Guid.TryParse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub"), out var userId))
                throw ApiException.Forbidden("API kľúč môže vytvoriť len prihlásený používateľ.", null);

            // Only keys that are not revoked and have no expiry, or an expiry after now, count
            // toward the limit. With 50 such keys the next create is rejected with a conflict.
            var activeCount = await db.Set<ApiKey>()
                .CountAsync(k => k.RevokedAt == null && (k.ExpiresAt == null || k.ExpiresAt > now));
            if (activeCount >= MaxActiveKeys)
                throw ApiException.Conflict($"Firma má už {MaxActiveKeys} aktívnych API kľúčov – zneplatnite nepoužívané.",
                    "api_key_limit");

            // Only the hash and display prefix are persisted. The full secret leaves the server
            // once, in the 201 body.
            var secret = ApiKeySecrets.Generate();
            var key = new ApiKey
            {
                CompanyId = companyId,
                Name = name,
                Prefix = ApiKeySecrets.DisplayPrefix(secret),
                KeyHash = ApiKeySecrets.Hash(secret),
                Scope = input.Scope,
                CreatedByUserId = userId,
                CreatedAt = now,
                ExpiresAt = input.ExpiresAt is { } expiry ? DateTime.SpecifyKind(expiry, DateTimeKind.Utc) : null
            };
            db.Add(key);
            await db.SaveChangesAsync();

            // The Location path is a fixed string and does not follow Prefix.
            return Results.Created($"/api/api-keys/{key.Id}",
                new ApiKeyCreated(key.Id, key.Name, key.Prefix, key.Scope, key.CreatedAt, key.ExpiresAt, secret));
        }).Produces<ApiKeyCreated>(StatusCodes.Status201Created);

        group.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc, TimeProvider clock) =>
        {
            cc.RequireCompany();
            var key = await db.Set<ApiKey>().FirstOrDefaultAsync(k => k.Id == id)
                      ?? throw ApiException.NotFound("API kľúč", null);
            // Revoking is idempotent. A repeated DELETE keeps the first RevokedAt and still
            // returns 204.
            if (key.RevokedAt is null)
            {
                key.RevokedAt = clock.GetUtcNow().UtcDateTime;
                await db.SaveChangesAsync();
            }
            return Results.NoContent();
        }).Produces(StatusCodes.Status204NoContent);
    }
}
