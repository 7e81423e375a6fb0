/*
 * Registers the year-end HTTP endpoints under /year-end on the given route group: year status,
 * pre-close checks, accounting closings (list, create, cancel), closing a year and cancelling that
 * close, and carry-over. Each handler hands the work to YearEnd or Closings, passing the database
 * context and either the company context or the company id it requires. The year comes from the
 * optional "year" query parameter.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Pomôcka ku koncu roka: stav účtov a uzatvorenie roka.</summary>
public static class YearEndEndpoints
{
    public static void MapYearEnd(this RouteGroupBuilder g)
    {
        var b = g.MapGroup("/year-end");

        b.MapGet("/status", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await YearEnd.StatusAsync(db, cc, YearParam(req))));

        // Kontroly pred uzatvorením (rok je nepovinný).
        b.MapGet("/checks", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await Closings.YearEndChecks.RunAsync(db, cc.RequireCompany(), YearParam(req))));

        // Účtovné uzávierky: prehľad, vytvorenie a storno.
        b.MapGet("/closings",
            async (AppDbContext db, ICompanyContext cc) =>
        {
            // The returned id goes unused because StatusAsync takes only the database context.
            cc.RequireCompany();
            return Results.Ok(await Closings.AccountingClosings.StatusAsync(db));
        });
        b.MapPost("/closings",
            async (Closings.AccountingClosingInput input, System.Security.Claims.ClaimsPrincipal me, AppDbContext db, ICompanyContext cc) =>
        {
            var cid = cc.RequireCompany();
            var closing = await Closings.AccountingClosings.CreateAsync(
                db, cid, input, await VatClosingEndpoints.UserNameAsync(me, db));
            // The Location header points at the new closing; Dto gets true here but false after a
            // cancel.
            return Results.Created($"/api/year-end/closings/{closing.Id}", Closings.AccountingClosings.Dto(closing, true));
        });
        b.MapPost("/closings/{id:guid}/cancel",
            async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var c = await Closings.AccountingClosings.CancelAsync(db, cc.RequireCompany(), id);
            return Results.Ok(Closings.AccountingClosings.Dto(c, false));
        });

        b.MapPost("/close", async (YearEndCloseInput input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await YearEnd.CloseAsync(db, cc, input)));

        b.MapDelete("/close", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // Cancelling a close needs a year, so a missing or non-numeric query value is rejected
            // before the service is called.
            var year = YearParam(req) ?? throw ApiException.BadRequest("Chýba rok.");
            await YearEnd.CancelCloseAsync(db, cc, year);
            return Results.NoContent();
        });

        b.MapPost("/carry-over", async (CarryOverInput input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await YearEnd.CarryOverAsync(db, cc, input)));
    }

    /// <summary>
    /// A missing or non-integer value, such as "?year=abc", becomes null, which status and checks
    /// accept as no year.
    /// </summary>
    private static int? YearParam(HttpRequest req) =>
        int.TryParse(req.Query["year"], out var y) ? y : null;
}
