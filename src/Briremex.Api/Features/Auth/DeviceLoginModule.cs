/*
 * Maps the device login and token POST endpoints under /auth/device, each open to anonymous
 * callers and throttled by its own rate-limit policy.
 */
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Auth;

public sealed class DeviceLoginModule : IEndpointModule
{
    public const string TokenRateLimitPolicy = "device-token";

    public string Prefix => "/auth/device";
    public string PermissionModule => "";

    public void Map(RouteGroupBuilder secured)
    {
        var group = secured.MapGroup(Prefix);
        // AllowAnonymous exempts this endpoint from the secured group's authorization, so devices
        // without credentials can sign in.
        group.MapPost("/login", DeviceSessionEndpoints.LoginAsync)
            .AllowAnonymous().RequireRateLimiting("login")
            .Produces<DeviceLoginResponse>();
        group.MapPost("/token", DeviceSessionEndpoints.TokenAsync)
            .AllowAnonymous().RequireRateLimiting(TokenRateLimitPolicy)
            .Produces<DeviceTokenResponse>();
    }
}
