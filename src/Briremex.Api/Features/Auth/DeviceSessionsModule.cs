/*
 * Maps the device-session endpoints under /auth/devices for listing sessions, revoking one and
 * revoking all; none of them opt out of the secured group's authorization.
 */
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Auth;

public sealed class DeviceSessionsModule : IEndpointModule
{
    public string Prefix => "/auth/devices";
    public string PermissionModule => "";

    public void Map(RouteGroupBuilder secured)
    {
        var group = secured.MapGroup(Prefix);
        group.MapGet("", DeviceSessionEndpoints.ListAsync)
            .Produces<List<DeviceSessionDto>>();
        // The :guid constraint stops ids that are not GUIDs from matching, so such requests never
        // reach RevokeAsync.
        group.MapDelete("/{id:guid}", DeviceSessionEndpoints.RevokeAsync)
            .Produces(StatusCodes.Status204NoContent);
        group.MapPost("/revoke-all", DeviceSessionEndpoints.RevokeAllAsync)
            .Produces<RevokeAllResponse>();
    }
}
