using System.ComponentModel.DataAnnotations;

namespace Briremex.Api.Features.Auth;

/// <summary>
/// Issued device-bound credentials. <paramref name="DeviceToken"/> is a device-scoped opaque
/// token the Shell presents on silent reconnects.
/// </summary>
public record DeviceLoginResponse(
    string DeviceToken,
    DeviceSummary Device,
    string AccessToken,
    DateTime AccessTokenExpiresAt,
    UserDto User);

/// <summary>
/// Carries the device token last issued to the Shell. After each renewal the rotated value from
/// DeviceTokenResponse replaces it, so the discarded token should not be resent. ShellVersion may
/// be omitted, in which case it is null.
/// </summary>
public record DeviceTokenRequest(string DeviceToken, string? ShellVersion = null);

/// <summary>Response for a successful silent token renewal.</summary>
/// <param name="AccessToken">New access token.</param>
/// <param name="ExpiresAt">Absolute expiry time for the issued access token.</param>
/// <param name="DeviceToken">
/// Rotated opaque device token. Clients must persist the new value and discard the old token.
/// </param>
/// <param name="User">User context for hydrating the Desktop Shell's auth state.</param>
public record DeviceTokenResponse(
    string AccessToken,
    DateTime ExpiresAt,
    string DeviceToken,
    UserDto User);

/// <summary>Device row as exposed by the manage endpoints (no token, just the prefix).</summary>
public record DeviceSessionDto(
    Guid Id,
    Guid UserId,
    string Name,
    string Platform,
    string? ShellVersion,
    string Prefix,
    DateTime CreatedAt,
    DateTime? LastSeenAt,
    string? LastSeenIp,
    string? LastSeenCountry,
    DateTime ExpiresAt,
    DateTime? RevokedAt,
    string? RevokedBy,
    string? RevokeReason,
    bool WipeRequested,
    bool ReplicaEnabled,
    bool AuditReplication,
    bool Current);

public record RevokeAllResponse(int Revoked, string Token);
