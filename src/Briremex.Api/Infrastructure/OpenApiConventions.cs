using System.Text.RegularExpressions;

namespace Briremex.Api.Infrastructure;

/// <summary>Composes the OpenAPI operation identifier for a minimal-API route.
///
/// Composed from the method and the route: `MapGet("/customers/{id:guid}")` → `get_customers_id`,
/// `MapPost("/auth/token/{provider}")` → `post_auth_token_provider`.</summary>
public static partial class OpenApiConventions
{
    /// <summary>Builds the identifier from the lower-cased method followed by each route segment; parameters keep
    /// their name and drop their constraints.</summary>
    public static string OperationId(string method, string relativePath)
    {
        // A null path gives an empty route, and the identifier is then just the method.
        var route = (relativePath ?? "").Trim('/');
        // A MapGroup prefix (`/api`) is part of the document path but not of the operation identity.
        if (route.StartsWith("api/", StringComparison.OrdinalIgnoreCase)) route = route[4..];
        else if (route.Equals("api", StringComparison.OrdinalIgnoreCase)) route = "";

        // `{id}`, `{id:guid}`, `{rest?}` and `{*rest}` all reduce to the parameter's name — whatever
        // follows it within the braces is a constraint or a route option, never part of the name.
        route = ParameterPattern().Replace(route, m => m.Groups[1].Value);

        // Lower-case and turn every run of other characters into a single underscore.
        var id = new System.Text.StringBuilder((method ?? "get").ToLowerInvariant());
        // Starting at a boundary puts an underscore between the method and the first segment; a
        // run of separators adds one underscore, and trailing ones add none.
        var atBoundary = true;
        foreach (var c in route)
        {
            if (!char.IsAsciiLetterOrDigit(c)) { atBoundary = true; continue; }
            if (atBoundary) { id.Append('_'); atBoundary = false; }
            id.Append(char.ToLowerInvariant(c));
        }
        return id.ToString();
    }

    /// <summary>
    /// The name stops at the first ':', '?' or '*'. "{*rest}" doesn't match, since the name can't
    /// start with '*', but the loop still turns it into "_rest".
    /// </summary>
    [GeneratedRegex(@"\{([^}:?*]+)[^}]*\}")]
    private static partial Regex ParameterPattern();
}
