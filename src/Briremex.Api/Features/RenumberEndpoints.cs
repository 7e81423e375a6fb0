/*
 * Maps a POST route on the given group that checks the company context, then returns
 * Renumbering.RenumberAsync's result for the input as 200 OK.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class RenumberEndpoints
{
    public static void MapRenumber(this RouteGroupBuilder g)
    {
        g.MapPost("/documents/renumber", async (RenumberInput input, AppDbContext db, ICompanyContext cc) =>
        {
            // The check runs first, so renumbering is reached only after it returns normally.
            cc.RequireCompany();
            return Results.Ok(await Renumbering.RenumberAsync(db, input));
        });
    }
}
