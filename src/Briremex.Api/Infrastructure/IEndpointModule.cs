namespace Briremex.Api.Infrastructure;

/// <summary>A feature module that maps its routes under its own prefix on the secured group
/// (see <see cref="EndpointModules"/>); <see cref="PermissionModule"/> is one of
/// <see cref="Permissions.Modules"/>, or "" for ungoverned routes.</summary>
public interface IEndpointModule
{
    string Prefix { get; }

    string PermissionModule { get; }

    /// <summary>
    /// Receives the shared secured group; the module maps its routes under Prefix.
    /// </summary>
    void Map(RouteGroupBuilder secured);
}
