using System.Net.Http.Headers;
using System.Text.Json;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>Firma účtu fakturuj.si (kľúč API môže spravovať viac firiem).</summary>
public sealed record FakturujCompany(string Id, string Title, string Ico, string Dic, string IcDph, string VatPayerType);

/// <summary>Chyba volania fakturuj.si; <see cref="Status"/> je HTTP stav odpovede (0 = bez odpovede).</summary>
public sealed class FakturujException(int status, string message, Exception? inner = null) : Exception(message, inner)
{
    public int Status { get; } = status;
}

/// <summary>
/// Klient REST API fakturuj.si (<c>Fakturuj:BaseUrl</c>), len na čítanie: HttpClient <c>fakturuj</c>
/// s <see cref="FakturujReadOnlyHandler"/>. Kľúč firmy (<c>fk_live_…</c>) ide v hlavičke Authorization.
/// Zoznamy sa čítajú po stránkach: <c>GET /v1/companies/{id}/{zoznam}?page=&amp;limit=&amp;updatedSince=</c>,
/// odpoveď <c>{ "data": [...], "totalPages": n }</c>.
/// </summary>
public sealed class FakturujClient(IHttpClientFactory http, FakturujOptions options, ILogger<FakturujClient> log)
{
    public const string HttpClientName = "fakturuj";
    private const int PageSize = 100;
    /// <summary>
    /// Caps a list at 1000 pages of 100 records, so a server that keeps reporting more pages cannot
    /// keep the loop running forever.
    /// </summary>
    private const int MaxPages = 1000;

    /// <summary>Firmy, ku ktorým má kľúč prístup.</summary>
    public async Task<List<FakturujCompany>> CompaniesAsync(string apiKey, CancellationToken ct)
    {
        using var doc = await GetAsync(apiKey, "v1/companies", ct);
        return Items(doc.RootElement).Select(c => new FakturujCompany(
            c.Str("_id") ?? c.Str("id") ?? "",
            c.Str("title") ?? c.Str("companyName") ?? "",
            c.Str("ico") ?? "", c.Str("dic") ?? "", c.Str("icDph") ?? "",
            c.Str("vatPayerType") ?? "")).ToList();
    }

    /// <summary>
    /// Všetky záznamy zoznamu firmy (<c>clients</c>, <c>invoices</c>, <c>credit-notes</c>, <c>advance-invoices</c>,
    /// <c>expenses</c>, <c>bank-movements</c>), voliteľne len zmenené od <paramref name="updatedSince"/>.
    /// </summary>
    public async Task<List<JsonElement>> ListAsync(string apiKey, string companyId, string list,
        DateTime? updatedSince, CancellationToken ct)
    {
        var all = new List<JsonElement>();
        for (var page = 1; page <= MaxPages; page++)
        {
            var path = $"v1/companies/{Uri.EscapeDataString(companyId)}/{list}?page={page}&limit={PageSize}"
                + (updatedSince is { } since
                    ? "&updatedSince=" + Uri.EscapeDataString(since.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    : "");
            using var doc = await GetAsync(apiKey, path, ct);
            // Clone detaches each element from the document disposed at the end of this iteration;
            // the stored elements would be unusable after disposal without it.
            var items = Items(doc.RootElement).Select(e => e.Clone()).ToList();
            all.AddRange(items);
            var totalPages = doc.RootElement.ValueKind == JsonValueKind.Object ? doc.RootElement.Dec("totalPages") : null;
            // Stops on an empty page, at totalPages when the response reports it, otherwise on a
            // short page; e.g. 250 records without totalPages end at page 3, which holds 50.
            if (items.Count == 0 || (totalPages is { } tp ? page >= tp : items.Count < PageSize)) break;
        }
        return all;
    }

    /// <summary>
    /// Accepts a bare JSON array or an object wrapping it in data; anything else yields no items.
    /// </summary>
    private static IEnumerable<JsonElement> Items(JsonElement root) =>
        root.ValueKind == JsonValueKind.Array ? root.EnumerateArray()
        : root.Prop("data") is { ValueKind: JsonValueKind.Array } data ? data.EnumerateArray()
        : [];

    private async Task<JsonDocument> GetAsync(string apiKey, string path, CancellationToken ct)
    {
        var client = http.CreateClient(HttpClientName);
        // The trailing slash keeps a path segment in BaseUrl; without it the relative path would
        // replace that last segment.
        var url = new Uri(new Uri(options.BaseUrl.TrimEnd('/') + "/"), path);
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        HttpResponseMessage response;
        try { response = await client.SendAsync(request, ct); }
        catch (HttpRequestException ex)
        {
            throw new FakturujException(0, "fakturuj.si je nedostupné: " + ex.Message, ex);
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            throw new FakturujException(0, "fakturuj.si neodpovedalo včas.", ex);
        }
        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Only the path is logged, without the query string.
                log.LogWarning("fakturuj.si GET {Path} answered {Status}", path.Split('?')[0], (int)response.StatusCode);
                throw new FakturujException((int)response.StatusCode, (int)response.StatusCode switch
                {
                    401 => "fakturuj.si kľúč odmietlo (401).",
                    403 => "Kľúč fakturuj.si nemá prístup k tejto firme (403).",
                    429 => "fakturuj.si odmietlo príliš veľa požiadaviek (429) – skúste neskôr.",
                    _ => $"fakturuj.si odpovedalo chybou {(int)response.StatusCode}.",
                });
            }
            try
            {
                await using var stream = await response.Content.ReadAsStreamAsync(ct);
                return await JsonDocument.ParseAsync(stream, cancellationToken: ct);
            }
            catch (JsonException ex)
            {
                // Unparseable JSON in a successful response keeps that success status, unlike the
                // 0 used when no response arrived.
                throw new FakturujException((int)response.StatusCode, "fakturuj.si vrátilo neplatnú odpoveď.", ex);
            }
        }
    }
}
