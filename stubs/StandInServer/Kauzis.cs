// Stand-in for the Kauzis register API (www.kauzis.sk/api/v1/firmy/), as KauzisClient and KauzisExposureFeed call it:
// hladat?q=&aktivne=&limit= (search by name or IČO), {ico}?casti=fakturacia (billing card), {ico}/detail/
// konkurzy-a-restrukturalizacie?limit=&strana= (proceedings, paged) and zmeny?den= / zmeny?typ=&since_id=&limit= (the
// change feed of proceedings). It answers from the companies and proceedings it holds: POST _data/firma {ico, nazov,
// obec, ulica, cislo, psc, dic, ic_dph, dph:{…}, aktivny} and POST _data/konanie {ico, typ, text, znacka, od, rola,
// prebieha}; each proceeding is also a change of the feed, detected when it was posted.
// Setting: Kauzis:BaseUrl = {stand-in}/kauzis/api/v1/firmy/.
using System.Text.Json.Nodes;

namespace StandIn;

public sealed class Kauzis : IStandInHost
{
    private readonly Dictionary<string, JsonObject> companies = [];
    private readonly List<JsonObject> proceedings = [];
    private const string Root = "/kauzis/api/v1/firmy";

    private static string Today => DateTime.UtcNow.ToString("yyyy-MM-dd");

    public void Map(WebApplication app)
    {
        app.MapPost(Root + "/_data/firma", (JsonObject firm) =>
        {
            lock (this) companies[firm["ico"]!.ToString()] = firm;
            return Results.Created();
        });
        app.MapPost(Root + "/_data/konanie", (JsonObject p) =>
        {
            lock (this)
            {
                p["id"] = proceedings.Count + 1;
                p["zistene"] = DateTime.UtcNow.ToString("O");
                proceedings.Add(p);
            }
            return Results.Created();
        });

        app.MapGet(Root + "/hladat", (string q, int? aktivne, int? limit) =>
        {
            lock (this)
            {
                var hits = companies.Values
                    .Where(c => c["nazov"]!.ToString().Contains(q, StringComparison.OrdinalIgnoreCase) || c["ico"]!.ToString().StartsWith(q))
                    .Where(c => aktivne != 1 || c["aktivny"]?.GetValue<bool>() != false)
                    .Take(limit ?? 10)
                    .Select(c => (JsonNode)new JsonObject
                    {
                        ["ico"] = c["ico"]!.ToString(), ["nazov"] = c["nazov"]!.ToString(),
                        ["obec"] = c["obec"]?.ToString(), ["krajina"] = "SK"
                    });
                return Results.Json(new JsonObject { ["results"] = new JsonArray([.. hits]) });
            }
        });

        app.MapGet(Root + "/{ico}", (string ico, string? casti) =>
        {
            lock (this)
            {
                if (!companies.TryGetValue(ico, out var c)) return Results.NotFound();
                var body = new JsonObject { ["ico"] = ico, ["krajina"] = "SK", ["nazov"] = c["nazov"]!.ToString() };
                if (casti?.Split(',').Contains("fakturacia") == true)
                    body["fakturacia"] = new JsonObject
                    {
                        ["ico"] = ico, ["krajina_registra"] = "SK", ["nazov"] = c["nazov"]!.ToString(),
                        ["sidlo"] = new JsonObject
                        {
                            ["ulica"] = c["ulica"]?.ToString(), ["cislo"] = c["cislo"]?.ToString(),
                            ["obec"] = c["obec"]?.ToString(), ["psc"] = c["psc"]?.ToString()
                        },
                        ["dic"] = c["dic"]?.ToString(), ["ic_dph"] = c["ic_dph"]?.ToString(),
                        ["dph"] = c["dph"]?.DeepClone(), ["aktivny"] = c["aktivny"]?.GetValue<bool>() ?? true
                    };
                return Results.Json(body);
            }
        });

        app.MapGet(Root + "/{ico}/detail/konkurzy-a-restrukturalizacie", (string ico, int? limit, int? strana) =>
        {
            lock (this)
            {
                if (!companies.ContainsKey(ico)) return Results.NotFound();
                var size = limit ?? 100;
                var page = strana ?? 1;
                var all = proceedings.Where(p => p["ico"]?.ToString() == ico).ToList();
                var rows = all.Skip((page - 1) * size).Take(size).Select(p => (JsonNode)new JsonObject
                {
                    ["rola"] = p["rola"]?.ToString() ?? "dlznik", ["prebieha"] = p["prebieha"]?.GetValue<bool>() ?? true,
                    ["aktualny"] = true, ["typ"] = p["typ"]?.ToString(), ["text"] = p["text"]?.ToString(),
                    ["znacka"] = p["znacka"]?.ToString(), ["od"] = p["od"]?.ToString(),
                    ["posledna_udalost"] = p["od"]?.ToString()
                });
                return Results.Json(new JsonObject
                {
                    ["ico"] = ico, ["krajina"] = "SK", ["stav"] = "overene", ["aktualne_k"] = Today,
                    ["results"] = new JsonArray([.. rows]), ["has_more"] = page * size < all.Count
                });
            }
        });

        app.MapGet(Root + "/zmeny", (string? den, string? typ, long? since_id, int? limit) =>
        {
            lock (this)
            {
                var size = limit ?? 100;
                IEnumerable<JsonObject> changes = proceedings;
                if (den is not null)
                    changes = changes.Where(p => string.CompareOrdinal(p["zistene"]!.ToString()[..10], den) >= 0);
                if (typ is not null) changes = changes.Where(p => p["typ"]?.ToString() == typ);
                if (since_id is { } since) changes = changes.Where(p => p["id"]!.GetValue<int>() > since);
                var list = changes.ToList();
                var page = list.Take(size).ToList();
                var rows = page.Select(p => (JsonNode)new JsonObject
                {
                    ["id"] = p["id"]!.GetValue<int>(), ["ico"] = p["ico"]?.ToString(), ["krajina"] = "SK", ["zdroj"] = "replik",
                    ["typ"] = p["typ"]?.ToString(), ["datum"] = p["od"]?.ToString(), ["zistene"] = p["zistene"]!.ToString(),
                    ["nazov"] = companies.GetValueOrDefault(p["ico"]?.ToString() ?? "")?["nazov"]?.ToString(),
                    ["nove"] = p["text"]?.ToString()
                });
                var body = new JsonObject
                {
                    ["results"] = new JsonArray([.. rows]), ["has_more"] = list.Count > page.Count,
                    ["zdroje"] = new JsonArray(new JsonObject { ["kod"] = "replik", ["aktualne_k"] = Today })
                };
                if (list.Count > page.Count) body["next_cursor"] = page[^1]["id"]!.GetValue<int>();
                return Results.Json(body);
            }
        });
    }
}
