using System.Reflection;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Discovery + mounting of <see cref="IEndpointModule"/> feature modules.
///
/// Discovery order is by type FullName (ordinal), and each module maps into its own URL
/// prefix, so the mounted route table is independent of build layout.
/// </summary>
public static class EndpointModules
{
    /// <summary>The modules mounted by MapEndpointModules — empty until it has run.</summary>
    public static IReadOnlyList<IEndpointModule> Mapped { get; private set; } = [];

    /// <summary>All concrete, parameterless-constructible modules in the given assemblies
    /// (this assembly when none are given), instantiated and validated. Throws on an invalid
    /// prefix or permission module.</summary>
    public static IReadOnlyList<IEndpointModule> Discover(params Assembly[] assemblies)
    {
        // With no assemblies given, only this one is scanned. A module must be public, concrete
        // and have a parameterless constructor. Types without that constructor are skipped without
        // error. The ordinal FullName sort fixes the mounting order.
        var modules = (assemblies.Length == 0 ? [typeof(EndpointModules).Assembly] : assemblies)
            .SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && t.IsVisible
                        && typeof(IEndpointModule).IsAssignableFrom(t)
                        && t.GetConstructor(Type.EmptyTypes) is not null)
            .OrderBy(t => t.FullName, StringComparer.Ordinal)
            .Select(t => (IEndpointModule)Activator.CreateInstance(t)!)
            .ToList();

        // Every module is validated before any is returned, so one bad module throws and nothing
        // gets mapped.
        foreach (var m in modules) Validate(m);
        return modules;
    }

    /// <summary>Discover and map every module onto the secured group. Records the mounted
    /// set and registers the modules with <see cref="Permissions"/>.</summary>
    public static RouteGroupBuilder MapEndpointModules(
        this RouteGroupBuilder secured, params Assembly[] assemblies)
    {
        var modules = Discover(assemblies);
        // Permissions are registered before any Map call. Mapped is assigned only after every
        // module has mapped, so if a Map throws, Mapped keeps its previous value.
        Permissions.Register(modules);
        foreach (var m in modules) m.Map(secured);
        Mapped = modules;
        return secured;
    }

    /// <summary>Prefix must start with "/", have content and no trailing slash; PermissionModule
    /// must be one of <see cref="Permissions.Modules"/> (or "" for ungoverned routes).</summary>
    private static void Validate(IEndpointModule m)
    {
        var name = m.GetType().FullName;
        // "/" fails the length check, "vat" fails the leading-slash check, "/vat/" fails the
        // trailing-slash check.
        if (string.IsNullOrWhiteSpace(m.Prefix) || m.Prefix[0] != '/'
            || m.Prefix.Length < 2 || m.Prefix.EndsWith('/'))
            throw new InvalidOperationException(
                $"{name}: Prefix must look like \"/vat\" (leading slash, no trailing slash).");
        // Only the exact empty string skips the membership check.
        if (m.PermissionModule != "" && !Permissions.Modules.Contains(m.PermissionModule))
            throw new InvalidOperationException(
                $"{name}: PermissionModule \"{m.PermissionModule}\" is not one of "
                + $"{string.Join(", ", Permissions.Modules)} (or \"\" for ungoverned routes).");
    }
}
