// Stand-in for Sentry's envelope intake, where the Sentry SDK sends events when Sentry:Dsn names it:
// Sentry:Dsn = http://{any key}@{stand-in host}/sentry/{project id}. The SDK posts each envelope (newline-separated
// JSON: an envelope header, then item headers each followed by their payload; gzip when it compresses) to
// POST sentry/api/{project}/envelope/; a post without the key in X-Sentry-Auth is refused 401. The events it received
// (the payloads of the items of type "event") are listed by GET sentry/api/{project}/events.
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

namespace StandIn;

public sealed class SentryIntake : IStandInHost
{
    private readonly List<(string Project, JsonNode Event)> events = [];

    public void Map(WebApplication app)
    {
        app.MapPost("/sentry/api/{project}/envelope/", async (string project, HttpRequest r) =>
        {
            if (!r.Headers["X-Sentry-Auth"].ToString().Contains("sentry_key=", StringComparison.Ordinal))
                return Results.Unauthorized();
            Stream body = r.Body;
            if (r.Headers.ContentEncoding.ToString().Contains("gzip", StringComparison.OrdinalIgnoreCase))
                body = new GZipStream(body, CompressionMode.Decompress);
            using var buffer = new MemoryStream();
            await body.CopyToAsync(buffer);
            var lines = Encoding.UTF8.GetString(buffer.ToArray()).Split('\n');
            // lines[0] is the envelope header; then item header, payload, item header, payload, …
            for (var i = 1; i + 1 < lines.Length; i += 2)
            {
                if (lines[i].Length == 0) { i--; continue; }
                var header = JsonNode.Parse(lines[i])!;
                var payload = lines[i + 1];
                if (header["length"]?.GetValue<int>() is { } length)
                {
                    // A payload with a length may hold newlines: take that many bytes.
                    var rest = Encoding.UTF8.GetBytes(string.Join('\n', lines[(i + 1)..]));
                    payload = Encoding.UTF8.GetString(rest, 0, Math.Min(length, rest.Length));
                    var taken = payload.Split('\n').Length;
                    i += taken - 1;
                }
                if (header["type"]?.GetValue<string>() == "event")
                    lock (events) events.Add((project, JsonNode.Parse(payload)!));
            }
            return Results.Ok(new JsonObject { ["id"] = Guid.NewGuid().ToString("N") });
        });
        app.MapGet("/sentry/api/{project}/events", (string project) =>
        {
            lock (events)
                return Results.Json(new JsonArray([.. events.Where(e => e.Project == project).Select(e => e.Event.DeepClone())]));
        });
    }
}
