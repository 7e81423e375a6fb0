// Stand-in for the fakturuj.si REST API, as FakturujClient calls it (read only, "Authorization: Bearer <key>"):
// GET v1/companies (the companies of the key, {data:[…], totalPages}) and GET v1/companies/{id}/{list}?page=&limit=
// &updatedSince= (clients, invoices, credit-notes, advance-invoices, expenses, bank-movements: the records of that list,
// those changed since updatedSince, one page of limit, {data, totalPages}). An unknown key answers 401, a company of
// another key 403. Data is added as an account holder would: POST v1/companies (Bearer key) makes a company of the key,
// POST v1/companies/{id}/{list} adds or replaces (by _id) a record, stamped updatedAt now.
// Setting: Fakturuj:BaseUrl = {stand-in}/fakturuj.
using System.Text.Json.Nodes;

namespace StandIn;

public sealed class Fakturuj : IStandInHost
{
    private sealed record Company(string Key, JsonObject Body, Dictionary<string, List<JsonObject>> Lists);

    private readonly Dictionary<string, Company> companies = [];

    private static string? KeyOf(HttpRequest r) =>
        r.Headers.Authorization.ToString() is { } h && h.StartsWith("Bearer ") && h.Length > 7 ? h[7..] : null;

    public void Map(WebApplication app)
    {
        app.MapPost("/fakturuj/v1/companies", (HttpRequest r, JsonObject body) =>
        {
            if (KeyOf(r) is not { } key) return Results.Unauthorized();
            lock (companies)
            {
                var id = body["_id"]?.ToString() ?? Guid.NewGuid().ToString("N")[..24];
                body["_id"] = id;
                companies[id] = new Company(key, body, []);
                return Results.Json(body, statusCode: 201);
            }
        });
        app.MapPost("/fakturuj/v1/companies/{id}/{list}", (HttpRequest r, string id, string list, JsonObject record) =>
        {
            lock (companies)
            {
                if (Find(r, id) is not { } company) return Results.StatusCode(KeyOf(r) is null ? 401 : 403);
                record["_id"] ??= Guid.NewGuid().ToString("N")[..24];
                record["updatedAt"] = DateTime.UtcNow.ToString("O");
                var items = company.Lists.TryGetValue(list, out var l) ? l : company.Lists[list] = [];
                items.RemoveAll(x => x["_id"]!.ToString() == record["_id"]!.ToString());
                items.Add(record);
                return Results.Json(record, statusCode: 201);
            }
        });

        app.MapGet("/fakturuj/v1/companies", (HttpRequest r) =>
        {
            lock (companies)
            {
                var key = KeyOf(r);
                var mine = companies.Values.Where(c => c.Key == key).Select(c => (JsonNode)c.Body.DeepClone()).ToList();
                if (mine.Count == 0) return Results.Unauthorized();
                return Results.Json(new JsonObject { ["data"] = new JsonArray([.. mine]), ["totalPages"] = 1 });
            }
        });
        app.MapGet("/fakturuj/v1/companies/{id}/{list}", (HttpRequest r, string id, string list, int? page, int? limit,
            DateTime? updatedSince) =>
        {
            lock (companies)
            {
                if (Find(r, id) is not { } company) return Results.StatusCode(KeyOf(r) is null || !companies.Values.Any(c => c.Key == KeyOf(r)) ? 401 : 403);
                var size = Math.Clamp(limit ?? 100, 1, 100);
                var all = (company.Lists.GetValueOrDefault(list) ?? [])
                    .Where(x => updatedSince is not { } since || DateTime.Parse(x["updatedAt"]!.ToString()).ToUniversalTime() >= since.ToUniversalTime())
                    .ToList();
                var rows = all.Skip(((page ?? 1) - 1) * size).Take(size).Select(x => (JsonNode)x.DeepClone());
                return Results.Json(new JsonObject
                {
                    ["data"] = new JsonArray([.. rows]), ["totalPages"] = Math.Max(1, (all.Count + size - 1) / size)
                });
            }
        });
    }

    private Company? Find(HttpRequest r, string id) =>
        companies.TryGetValue(id, out var c) && c.Key == KeyOf(r) ? c : null;
}
