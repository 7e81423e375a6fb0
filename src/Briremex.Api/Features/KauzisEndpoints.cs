/*
 * Maps three GET routes under /register/kauzis on the secured group: search, billing profile by
 * ICO, and ongoing insolvency proceedings. Each handler passes its value and the request token
 * straight to KauzisClient.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Briremex.Api.Features;

public static class KauzisEndpoints
{
    public static void MapKauzis(this RouteGroupBuilder secured)
    {
        var group = secured.MapGroup("/register/kauzis");
        group.MapGet("/search", (string q, KauzisClient client, CancellationToken ct) =>
                client.SearchAsync(q, ct))
            .WithSummary("Vyhľadať slovenskú firmu vo verejnom registri Kauzis");
        // The route segment is unconstrained; ProfileAsync rejects anything other than eight ASCII
        // digits.
        group.MapGet("/{ico}", (string ico, KauzisClient client, CancellationToken ct) =>
                client.ProfileAsync(ico, ct))
            .WithSummary("Overiť fakturačné údaje a registráciu DPH slovenského partnera");
        group.MapGet("/{ico}/insolvency", (string ico, KauzisClient client,
                CancellationToken ct) => client.InsolvencyAsync(ico, ct))
            .WithSummary("Overené prebiehajúce konania dlžníka podľa slovenského IČO");
    }
}
