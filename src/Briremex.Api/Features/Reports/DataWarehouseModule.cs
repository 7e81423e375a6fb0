/*
 * Serves an aggregated report under a secured route group, as JSON from the base route and as a
 * downloadable CSV from /export. Both endpoints parse the request with DataWarehouse.ParseQuery
 * and build the report with DataWarehouse.ReportAsync, so the same query string gives the same
 * data in either form. The records below carry the parsed filters, one report row and the totals.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Features.Auth;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports;

public sealed class DataWarehouseModule : IEndpointModule
{
    public string Prefix => "/reports/data-warehouse";
    public string PermissionModule => "prehlady";

    public void Map(RouteGroupBuilder secured)
    {
        // The nested group keeps the conventions of the secured parent group and adds the prefix
        // to both routes.
        var api = secured.MapGroup(Prefix);
        api.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await DataWarehouse.ReportAsync(db, cc, DataWarehouse.ParseQuery(req))))
            .Produces<DataWarehouseReport>();

        api.MapGet("/export", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var query = DataWarehouse.ParseQuery(req);
            var report = await DataWarehouse.ReportAsync(db, cc, query);
            return Results.File(DataWarehouse.Csv(report), "text/csv; charset=utf-8",
                $"datovy-sklad-{query.GroupBy}-{DateTime.UtcNow:yyyyMMdd-HHmm}.csv");
        });
    }
}

public sealed record DataWarehouseQuery(
    DateOnly? From,
    DateOnly? To,
    string GroupBy,
    Guid? PartnerId,
    Guid? StockItemId,
    string? Search);

public sealed record DataWarehouseRow(
    string Key,
    string Label,
    string Detail,
    Guid? PartnerId,
    string PartnerCode,
    string PartnerName,
    Guid? StockItemId,
    string ItemCode,
    string ItemName,
    string Month,
    string Unit,
    decimal Quantity,
    decimal Net,
    decimal Vat,
    decimal Gross,
    int Documents,
    DateOnly? LastSale);

public sealed record DataWarehouseTotals(
    decimal Quantity,
    decimal Net,
    decimal Vat,
    decimal Gross,
    int Documents);
