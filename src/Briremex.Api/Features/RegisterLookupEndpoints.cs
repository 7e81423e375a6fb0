/*
 * Maps a GET endpoint that takes an IČO, keeps only its digits and queries the "rpo" HTTP client's
 * search for active subjects with that identifier. An unsuccessful upstream status becomes a 502
 * error, and a missing or empty results array becomes a not-found error. From the first result it
 * takes the latest name and address entries, builds a street line with Nz and returns a
 * RegisterLookupResult with country "SK" and no tax numbers.
 */
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Looks up a company in the Slovak Business Register (RPO) by its IČO, so a form can be prefilled.
/// Served from <c>api.statistics.sk</c>'s public search API; that service takes no authentication,
/// so nothing here needs a secret.
/// </summary>
public static class RegisterLookupEndpoints
{
    public static void MapRegisterLookup(this RouteGroupBuilder g)
    {
        g.MapGet("/register/lookup", async (string ico, IHttpClientFactory http, CancellationToken ct) =>
        {
            // A null query value counts as empty, and any non-digits are dropped, so "123 456 78"
            // becomes "12345678"; only exactly eight digits pass.
            var digits = new string((ico ?? "").Where(char.IsDigit).ToArray());
            if (digits.Length != 8) throw ApiException.BadRequest("IČO musí mať 8 číslic.");

            using var resp = await http.CreateClient("rpo").GetAsync(
                $"search?identifier={digits}&onlyActive=true", ct);
            if (!resp.IsSuccessStatusCode)
                throw new ApiException(StatusCodes.Status502BadGateway, "Register nedostupný",
                    $"RPO odpovedal {(int)resp.StatusCode}.");

            using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
            if (!doc.RootElement.TryGetProperty("results", out var results) || results.GetArrayLength() == 0)
                throw ApiException.NotFound($"Subjekt s IČO {digits}");

            // Only the first result is used, even when several match.
            var first = results[0];

            // RPO keeps a history: fullNames and addresses are lists of values over time, and the
            // last entry of each list is taken as the current one.
            string? LatestValue(string prop, string field)
            {
                if (!first.TryGetProperty(prop, out var list) || list.ValueKind != JsonValueKind.Array ||
                    list.GetArrayLength() == 0) return null;
                var current = list[list.GetArrayLength() - 1];
                return current.TryGetProperty(field, out var v) ? v.ToString() : null;
            }

            var name = LatestValue("fullNames", "value") ?? "";

            string? street = null, city = null, zip = null;
            if (first.TryGetProperty("addresses", out var addrs) && addrs.GetArrayLength() > 0)
            {
                var addr = addrs[addrs.GetArrayLength() - 1];
                var sn = addr.TryGetProperty("street", out var s) ? s.ToString() : null;
                var bn = addr.TryGetProperty("buildingNumber", out var b) ? b.ToString() : null;
                var rn = addr.TryGetProperty("regNumber", out var r) ? r.ToString() : null;
                // The register and building numbers are joined with "/" and then appended to the
                // street name: "Hlavná", "1234" and "5" give "Hlavná 1234/5", and a regNumber of
                // "0" gives "Hlavná 5"; parts that are empty are skipped.
                street = string.Join(" ", new[] { sn, string.Join("/", new[] { Nz(rn), Nz(bn) }.Where(x => x != null)) }
                    .Where(x => !string.IsNullOrWhiteSpace(x)));
                city = addr.TryGetProperty("municipality", out var m) && m.TryGetProperty("value", out var mv)
                    ? mv.ToString() : null;
                // Only the first postal code is taken.
                zip = addr.TryGetProperty("postalCodes", out var z) && z.GetArrayLength() > 0
                    ? z[0].ToString() : null;
            }

            return Results.Ok(new RegisterLookupResult(
                Ico: digits, Name: name, Street: street, City: city, Zip: zip,
                Country: "SK", Dic: null, IcDph: null, Source: "RPO (api.statistics.sk)"));
        });
    }

    /// <summary>
    /// Maps blank values and "0" to null, so an unset number drops out of the street line.
    /// </summary>
    internal static string? Nz(string? v) => string.IsNullOrWhiteSpace(v) || v == "0" ? null : v;
}

public record RegisterLookupResult(
    string Ico, string? Name, string? Street, string? City, string? Zip,
    string? Country, string? Dic, string? IcDph, string? Source);
