// Stand-in for the Slovak business register's search API (RPO, api.statistics.sk/rpo/v1), as RegisterLookupEndpoints
// calls it: GET search?identifier=&onlyActive= answers {results:[entity…]} with the entities it holds whose identifiers
// hold the IČO. Entities are added by POST entities (the register's own shape: identifiers, fullNames, addresses, and
// terminationDate for a closed one). Setting: Rpo:BaseUrl = {stand-in}/rpo/v1/.
using System.Text.Json.Nodes;

namespace StandIn;

public sealed class Rpo : IStandInHost
{
    private readonly List<JsonObject> entities = [];

    public void Map(WebApplication app)
    {
        app.MapPost("/rpo/v1/entities", (JsonObject entity) =>
        {
            lock (entities) entities.Add(entity);
            return Results.Created();
        });
        app.MapGet("/rpo/v1/search", (string identifier, bool? onlyActive) =>
        {
            lock (entities)
            {
                var found = entities
                    .Where(e => e["identifiers"] is JsonArray ids && ids.Any(i => i?["value"]?.ToString() == identifier))
                    .Where(e => onlyActive != true || e["terminationDate"] is null)
                    .Select(e => e.DeepClone())
                    .ToList();
                return Results.Json(new JsonObject { ["results"] = new JsonArray([.. found]) });
            }
        });
    }
}
