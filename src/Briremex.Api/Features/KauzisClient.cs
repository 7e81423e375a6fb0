/*
 * Wraps the Kauzis register API for Slovak companies: keyword search, billing and VAT profile,
 * ongoing debtor insolvency proceedings, and uncached access to change pages. Each cached lookup
 * validates its input and then goes through CachedAsync. CachedAsync serves results from a
 * size-limited memory cache and uses striped locks so that concurrent callers of one key trigger a
 * single load. Every HTTP call goes through FetchAsync, which limits how many requests run at once
 * and how many start per minute, honours server cooldowns, and maps failures to ApiException. JSON
 * is read through tolerant helpers that yield default or null for missing or mistyped fields.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public sealed class KauzisClient : IDisposable
{
    private readonly IHttpClientFactory httpClients;
    /// <summary>
    /// Each entry is stored with Size 1, so the limit of 2048 bounds the number of cached
    /// responses.
    /// </summary>
    private readonly MemoryCache cache;
    /// <summary>
    /// Striped gates: a key hashes to one of 16 semaphores, so equal keys always serialize, and
    /// unrelated keys sometimes share a gate and wait on each other.
    /// </summary>
    private readonly SemaphoreSlim[] lookupLocks;
    /// <summary>
    /// Caps concurrent register calls at six across all callers of this instance.
    /// </summary>
    private readonly SemaphoreSlim requests = new(6);
    /// <summary>
    /// Start times of calls made within the last minute. It is read and written only under
    /// lock(recent), together with retryAfter.
    /// </summary>
    private readonly Queue<DateTimeOffset> recent = new();
    /// <summary>
    /// Earliest time a new call may start after a 429 response. The default value lets calls
    /// through.
    /// </summary>
    private DateTimeOffset retryAfter;
    public const string HttpClientName = "kauzis";
    public const string BaseUrl = "https://www.kauzis.sk/api/v1/firmy/";
    private const string FinanceVerification =
        "https://www.financnasprava.sk/sk/elektronicke-sluzby/verejne-sluzby/zoznamy/" +
        "detail/_3a11bae5-4c60-46fd-b57e-ae0700a98ee7";
    private const string InsolvencyRegister = "https://replik.justice.sk/";

    public KauzisClient(IHttpClientFactory clients)
    {
        httpClients = clients;
        cache = new(new MemoryCacheOptions { SizeLimit = 2048 });
        lookupLocks = Enumerable.Range(0, 16).Select(_ => new SemaphoreSlim(1)).ToArray();
    }

    public async Task<KauzisSuggestion[]> SearchAsync(string query, CancellationToken ct)
    {
        // Input is trimmed before the length check, so " ab " passes as "ab".
        query = query.Trim();
        if (query.Length is < 2 or > 100)
            throw ApiException.BadRequest("Zadajte názov alebo identifikátor dlhý 2 až 100 znakov.");
        // This URL is also the cache key, so results are kept for five minutes per exact escaped
        // query.
        var url = $"hladat?krajina=SK&aktivne=1&limit=10&q={Uri.EscapeDataString(query)}";
        return await CachedAsync(url, TimeSpan.FromMinutes(5), async () =>
            RequiredArray(await FetchAsync(url, ct), "results")
                .EnumerateArray()
                .Where(r => Text(r, "krajina") == "SK" &&
                    ValidIco(Text(r, "ico")) && Text(r, "nazov") is not null)
                .Select(r => new KauzisSuggestion(
                    Text(r, "ico")!, Text(r, "nazov")!, Text(r, "obec")))
                .ToArray(), ct);
    }

    public async Task<KauzisProfile> ProfileAsync(string ico, CancellationToken ct)
    {
        RequireIco(ico);
        var url = $"{ico}?krajina=SK&casti=fakturacia";
        return await CachedAsync(url, TimeSpan.FromMinutes(30), async () =>
        {
            var root = await FetchAsync(url, ct);
            // Both the response root and the billing card must name the requested ICO and SK;
            // otherwise the lookup fails with 502 instead of returning another subject's data.
            RequireSubject(root, ico);
            var billing = Field(root, "fakturacia");
            if (billing.ValueKind is not JsonValueKind.Object ||
                Text(billing, "ico") != ico ||
                Text(billing, "krajina_registra") != "SK")
            {
                throw new ApiException(502,
                    "Register neposkytol overiteľnú fakturačnú kartu.");
            }
            var name = Text(billing, "nazov") ??
                throw new ApiException(404,
                    "Register neposkytuje obchodné meno pre toto IČO.");
            var headquarter = Field(billing, "sidlo");
            // Joins only the parts that are present. If both are missing the result is "", which
            // becomes null in the profile.
            var address = string.Join(" ", new[] {
                    Text(headquarter, "ulica"), Text(headquarter, "cislo")
                }.Where(s => s is not null));
            var vat = Field(billing, "dph");
            var vatDate = Date(vat, "aktualne_k");
            var vatProvision = Text(vat, "paragraf");
            // Spaces are removed before matching, so "§ 7a" also counts. A payer registered under
            // these provisions gets VatPayer null rather than true.
            var section7 = vatProvision?.Replace(" ", "", StringComparison.Ordinal) is
                "§7" or "§7a";
            var vatSource = Text(vat, "zdroj");
            var vatStatus = Text(vat, "stav");
            // The status counts only when it comes from "fs_dphs" with a valid snapshot date.
            // "platitel" gives true, "registrovany" or "vymazany" give false, and anything else
            // gives null.
            bool? vatPayer = vatSource == "fs_dphs" && vatDate is not null
                ? vatStatus switch { "platitel" => section7 ? null : true,
                  "registrovany" or "vymazany" => false,
                  _ => null }
                : null;
            var overview = $"https://www.kauzis.sk/firma/{ico}";
            var vatNumber = Text(billing, "ic_dph");
            // VatProvision falls back to the raw status text. The verification link is set only
            // for a confirmed payer that has a VAT number.
            return new KauzisProfile(ico, name, address is { Length: > 0 } ? address : null,
                Text(headquarter, "obec"), Text(headquarter, "psc"), Text(billing, "dic"),
                vatNumber, vatProvision ?? Text(vat, "stav"), vatPayer, vatDate,
                overview, $"{overview}/uctovne-zavierky",
                vatPayer == true && vatNumber is not null ? FinanceVerification : null,
                Flag(billing, "aktivny"));
        }, ct);
    }

    public async Task<KauzisInsolvency> InsolvencyAsync(string ico, CancellationToken ct)
    {
        RequireIco(ico);
        var url = $"{ico}/detail/konkurzy-a-restrukturalizacie?krajina=SK&limit=100";
        return await CachedAsync(url, TimeSpan.FromMinutes(30), async () =>
        {
            var events = new List<KauzisEvent>();
            string? refreshed = null;
            // Reads at most five pages of 100 entries each.
            for (var page = 1; page <= 5; page++)
            {
                var root = await FetchAsync($"{url}&strana={page}", ct);
                RequireSubject(root, ico);
                var unverified = Text(root, "stav") != "overene";
                // Every page must be marked "overene" and carry a valid snapshot date.
                if (unverified || Date(root, "aktualne_k") is not { } currentDate)
                    throw new ApiException(503,
                        "Údaje insolvenčného registra sa nepodarilo overiť.");
                // All pages must share the first page's snapshot date. If the date changes during
                // paging, the pages could mix two datasets, so the call fails.
                if (refreshed is not null && refreshed != currentDate) throw Unavailable();
                refreshed = currentDate;
                foreach (var entry in RequiredArray(root, "results").EnumerateArray())
                {
                    // Keeps only entries where the company is the debtor, the proceeding is both
                    // ongoing and current, and both type and text are present.
                    if (Text(entry, "rola") != "dlznik" ||
                        Flag(entry, "prebieha") != true ||
                        Flag(entry, "aktualny") != true ||
                        Text(entry, "typ") is not { } type ||
                        Text(entry, "text") is not { } description) continue;
                    // For example, text "Konkurz" with reference "1K/1/2020" becomes "Konkurz
                    // (1K/1/2020)".
                    if (Text(entry, "znacka") is { } reference)
                        description = $"{description} ({reference})";
                    events.Add(new(type, description,
                        Date(entry, "posledna_udalost") ?? Date(entry, "od"),
                        InsolvencyRegister));
                }
                // Only an explicit false ends paging. If the flag is true or missing on every
                // page, all five pages are fetched and the 503 below is thrown.
                if (Flag(root, "has_more") == false)
                    return new KauzisInsolvency(ico, refreshed, events,
                        $"https://www.kauzis.sk/firma/{ico}/konkurzy-a-restrukturalizacie");
            }
            throw new ApiException(503,
                "Prehľad konaní je neúplný. Skúste úradný register.");
        }, ct);
    }

    public Task<JsonElement> FetchChangesPageAsync(string relativePath, CancellationToken ct)
    {
        // For example, "/zmeny?strana=2" is sent as "zmeny?strana=2". Unlike the other lookups,
        // this result is not cached.
        var relative = relativePath.TrimStart('/');
        return relative.StartsWith("zmeny?", StringComparison.Ordinal)
            ? FetchAsync(relative, ct)
            : throw new ArgumentException("Expected a changes query.", nameof(relativePath));
    }

    private async Task<T> CachedAsync<T>(string key, TimeSpan ttl,
        Func<Task<T>> load, CancellationToken ct) where T : class
    {
        // Fast path without locking. The cached check is re-done under the gate below.
        if (cache.TryGetValue(key, out T? cached) && cached is not null)
            return cached;
        // The cast to uint keeps the remainder non-negative when the hash code is negative.
        var gate = lookupLocks[
            (uint)StringComparer.Ordinal.GetHashCode(key) % lookupLocks.Length];
        await gate.WaitAsync(ct);
        try
        {
            // Another caller may have loaded this key while this one waited on the gate.
            if (cache.TryGetValue(key, out cached) && cached is not null)
                return cached;
            // If load throws, nothing is cached and the gate is still released, so the next caller
            // retries. The token only governs the wait; the load uses the token it captured.
            var value = await load();
            // Size must be set because the cache has a SizeLimit; the returned value is the one
            // just stored.
            return cache.Set(key, value, new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = ttl,
                Size = 1
            });
        }
        finally
        {
            gate.Release();
        }
    }

    private async Task<JsonElement> FetchAsync(string relativePath, CancellationToken ct)
    {
        await requests.WaitAsync(ct);
        try
        {
            lock (recent)
            {
                var now = DateTimeOffset.UtcNow;
                // Drops start times that are a minute or more old, leaving a rolling one-minute
                // window.
                while (recent.TryPeek(out var started) && started <= now.AddMinutes(-1))
                    recent.Dequeue();
                // A rejected call is not recorded, so it does not use up the window.
                if (recent.Count >= 60 || retryAfter > now)
                    throw RateLimited();
                recent.Enqueue(now);
            }
            using var client = httpClients.CreateClient(HttpClientName);
            using var response = await client.GetAsync(relativePath, ct);
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw ApiException.NotFound("Záznam v registri Kauzis");
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                var now = DateTimeOffset.UtcNow;
                // A Retry-After date is used as is; otherwise now plus the delta; if the header is
                // missing or has neither value, one minute.
                var cooldown = response.Headers.RetryAfter is { } retry
                    ? retry.Date ?? now + (retry.Delta ?? TimeSpan.FromMinutes(1))
                    : now.AddMinutes(1);
                // The cooldown only ever moves later, so a shorter hint cannot cut short a longer
                // cooldown.
                lock (recent) if (cooldown > retryAfter) retryAfter = cooldown;
                throw RateLimited();
            }
            if (!response.IsSuccessStatusCode) throw Unavailable();
            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            using var document = JsonDocument.Parse(bytes);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                throw Unavailable();
            // Cloned because the document is disposed when this method returns.
            return document.RootElement.Clone();
        }
        catch (HttpRequestException) { throw Unavailable(); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        { throw Unavailable(); }
        catch (JsonException) { throw Unavailable(); }
        finally { requests.Release(); }
    }

    private static ApiException RateLimited() => new(429,
        "Dočasný limit registra Kauzis. Skúste to neskôr.");

    private static ApiException Unavailable() => new(502,
        "Register Kauzis momentálne neposkytol použiteľnú odpoveď.");

    /// <summary>
    /// "12345678" is valid, while "1234567" and "1234 678" are not.
    /// </summary>
    private static bool ValidIco(string? ico) =>
        ico is { Length: 8 } && ico.All(char.IsAsciiDigit);

    private static void RequireIco(string ico)
    {
        if (!ValidIco(ico))
            throw ApiException.BadRequest("Slovenské IČO musí mať 8 číslic.");
    }

    /// <summary>
    /// Guards against a response that describes another company or country, returning 502.
    /// </summary>
    private static void RequireSubject(JsonElement root, string ico)
    {
        if (Text(root, "ico") != ico || Text(root, "krajina") != "SK") throw Unavailable();
    }

    /// <summary>
    /// Returns an Undefined element for a missing key or a non-object node, so chained lookups
    /// through absent parents never throw.
    /// </summary>
    private static JsonElement Field(JsonElement node, string key) =>
        node.ValueKind == JsonValueKind.Object && node.TryGetProperty(key, out var value)
        ? value : default;

    private static JsonElement RequiredArray(JsonElement root, string key)
    {
        var value = Field(root, key);
        return value.ValueKind == JsonValueKind.Array ? value : throw Unavailable();
    }

    /// <summary>
    /// Treats blank or whitespace-only strings the same as missing ones.
    /// </summary>
    private static string? Text(JsonElement node, string key)
    {
        var value = Field(node, key);
        return value.ValueKind == JsonValueKind.String &&
            !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString() : null;
    }

    /// <summary>
    /// Returns the original text only if it is an exact yyyy-MM-dd calendar date; an impossible day
    /// of the month yields null.
    /// </summary>
    private static string? Date(JsonElement node, string key)
    {
        var value = Text(node, key);
        return value is not null && DateOnly.TryParseExact(value, "yyyy-MM-dd",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
            ? value : null;
    }

    /// <summary>
    /// Only JSON booleans count; a string such as "true" yields null.
    /// </summary>
    private static bool? Flag(JsonElement node, string key) =>
        Field(node, key).ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };

    public void Dispose()
    {
        cache.Dispose();
        requests.Dispose();
        foreach (var gate in lookupLocks) gate.Dispose();
    }
}
