// Stand-in for the VPDS partner destination (Vertec) that VpdsRelay forwards the selections of the financial
// administration to: POST vpds/selections takes a body with its Content-Type and x-pds-secret header and keeps it;
// a body without x-pds-secret is refused 403. GET vpds/selections lists what it received.
// Setting: Vpds:ForwardUrl = {stand-in}/vpds/selections.
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn;

public sealed class Vpds : IStandInHost
{
    private readonly List<JsonObject> received = [];

    public void Map(WebApplication app)
    {
        app.MapPost("/vpds/selections", async (HttpRequest r) =>
        {
            var secret = r.Headers["x-pds-secret"].ToString();
            if (secret.Length == 0) return Results.StatusCode(403);
            using var body = new MemoryStream();
            await r.Body.CopyToAsync(body);
            lock (received)
                received.Add(new JsonObject
                {
                    ["contentType"] = r.ContentType, ["secret"] = secret, ["body"] = Encoding.UTF8.GetString(body.ToArray())
                });
            return Results.Ok();
        });
        app.MapGet("/vpds/selections", () =>
        {
            lock (received) return Results.Json(new JsonArray([.. received.Select(x => (JsonNode)x.DeepClone())]));
        });
    }
}
