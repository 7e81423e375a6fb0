/*
 * Immutable records that carry device login input and a short device summary with its expiry.
 */
namespace Briremex.Api.Features.Auth;

/// <summary>
/// ConfirmToken defaults to null, so callers may leave it out.
/// </summary>
public record DeviceLoginRequest(string Email, string Password, string DeviceName, string Platform,
    string ShellVersion, string? ConfirmToken = null);

public record DeviceSummary(Guid Id, string Name, string Prefix, DateTime ExpiresAt);
