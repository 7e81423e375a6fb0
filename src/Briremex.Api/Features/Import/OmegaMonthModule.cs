/*
 * Exposes one GET endpoint in the secured route group that checks the caller's access, parses the
 * requested month and builds the month result through OmegaMonthReports inside one database
 * transaction, so its reads share a consistent view of the data.
 */
using System.Data;
using System.Security.Claims;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;
namespace Briremex.Api.Features.Import;

public sealed class OmegaMonthModule : IEndpointModule
{
    public string Prefix => "/import/omega-month";
    public string PermissionModule => "prehlady";

    public void Map(RouteGroupBuilder secured)
    {
        secured.MapGet(Prefix, async (
            [FromQuery] string month,
            ClaimsPrincipal me,
            AppDbContext db,
            ICompanyContext cc,
            HttpResponse response,
            CancellationToken ct) =>
        {
            await OmegaMonthReports.RequireAccessAsync(me, db, cc);
            var from = OmegaMonthReports.ParseMonth(month);
            // Tells browsers and proxies not to store the response.
            response.Headers.CacheControl = "no-store";
            // On PostgreSQL, repeatable read already gives a stable snapshot for the transaction;
            // other providers get serializable isolation instead.
            var isolation = db.Database.IsNpgsql()
                ? IsolationLevel.RepeatableRead
                : IsolationLevel.Serializable;
            await using var transaction = await db.Database.BeginTransactionAsync(isolation, ct);
            var result = await OmegaMonthReports.BuildAsync(db, cc, from, ct);
            // If anything throws before this commit, disposing the uncommitted transaction rolls
            // it back.
            await transaction.CommitAsync(ct);
            return result;
        }).WithSummary("Kontrolné zostavy otvorenej firmy za ukončený mesiac")
        .Produces<OmegaMonthSnapshot>();
    }
}
