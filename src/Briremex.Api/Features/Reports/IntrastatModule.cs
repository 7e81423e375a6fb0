/*
 * Maps Intrastat report routes inside the secured group: the report as JSON, the same report as a
 * CSV download, and the code lists. Both report routes parse the query from the request, then pass
 * it with the database and company context to Intrastat.ReportAsync.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports;

public sealed class IntrastatModule : IEndpointModule
{
    public string Prefix => "/reports/intrastat";

    public string PermissionModule => "prehlady";

    public void Map(RouteGroupBuilder secured)
    {
        var group = secured.MapGroup(Prefix);

        group.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc)
            => Results.Ok(await Intrastat.ReportAsync(db, cc, Intrastat.ParseQuery(req))))
            .Produces<IntrastatReport>();

        // GET /reports/intrastat/export — de Bericht als CSV-Datei.
        group.MapGet("/export", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // Parsed once so the file name below matches the reported period and direction.
            var query = Intrastat.ParseQuery(req);
            var report = await Intrastat.ReportAsync(db, cc, query);
            var bytes = Intrastat.Csv(report);
            // Month is padded to two digits, so 3 becomes 03.
            return Results.File(bytes, "text/csv; charset=utf-8",
                $"intrastat-{query.Direction}-{query.Year}-{query.Month:00}.csv");
        });

        // GET /reports/intrastat/codes — d'Codelëschten.
        group.MapGet("/codes", () => Results.Ok(Intrastat.CodesDto)).Produces<IntrastatCodes>();
    }
}
