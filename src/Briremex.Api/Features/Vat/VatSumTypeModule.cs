using Microsoft.AspNetCore.Routing;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Vat;

/// <summary>
/// Číselník typov súm: väzba kód → riadky výkazu DPH.
/// </summary>
public sealed class VatSumTypeModule : IEndpointModule
{
    public string Prefix => "/vat";
    // Číselník viazaný na modul, do ktorého kóduje: kto nemá prístup k účtovníctvu, nevidí ani číselník.
    public string? PermissionModule => "uctovnictvo";

    public void Map(RouteGroupBuilder secured)
    {
        var g = secured.MapGroup(Prefix);

        g.MapGet("/sum-types", (string? side, ICompanyContext cc) =>
        {
            // Requests without an active company fail here, before the catalog is read.
            cc.RequireCompany();
            return Results.Ok(VatSumTypes.List(side));
        });

        g.MapGet("/sum-types/{code}", (string code, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // An unknown code throws a not-found error rather than returning an empty 200
            // response.
            var t = SumTypeCatalog.Find(code)
                    ?? throw ApiException.NotFound("Typ sumy");
            return Results.Ok(VatSumTypes.ToDto(t));
        });
    }
}
