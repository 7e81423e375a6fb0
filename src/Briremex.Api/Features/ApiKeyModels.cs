using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Public view of a key (no secret material).</summary>
public record ApiKeyDto(
    Guid Id,
    string Name,
    string Prefix,
    ApiKeyScope Scope,
    DateTime CreatedAt,
    DateTime? ExpiresAt,
    DateTime? LastUsedAt,
    DateTime? RevokedAt,
    string? CreatedBy);

/// <summary>Create-key payload.</summary>
public record ApiKeyInput(string Name, ApiKeyScope Scope, DateTime? ExpiresAt = null);

/// <summary>Returned once at creation — the only time the secret is exposed.</summary>
public record ApiKeyCreated(
    Guid Id,
    string Name,
    string Prefix,
    ApiKeyScope Scope,
    DateTime CreatedAt,
    DateTime? ExpiresAt,
    string Secret);
