using System.Globalization;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Bank;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class ExchangeRateEndpoints
{
    /// <summary>Denný kurzový lístok ECB – oficiálny XML, žiadny API kľúč.</summary>
    public const string EcbUrl = "https://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";

    /// <summary>Plný historický lístok ECB (od roku 1999), jeden XML súbor.</summary>
    public const string EcbHistoryUrl = "https://www.ecb.europa.eu/stats/eurofxref/eurofxref-hist.xml";

    /// <summary>Adresa denného lístka: nastavenie ExchangeRates:EcbUrl, inak <see cref="EcbUrl"/>.</summary>
    public static string DailyUrl(IConfiguration cfg) => cfg["ExchangeRates:EcbUrl"] is { Length: > 0 } u ? u : EcbUrl;

    /// <summary>Adresa historického lístka: nastavenie ExchangeRates:EcbHistoryUrl, inak <see cref="EcbHistoryUrl"/>.</summary>
    public static string HistoryUrl(IConfiguration cfg) =>
        cfg["ExchangeRates:EcbHistoryUrl"] is { Length: > 0 } u ? u : EcbHistoryUrl;

    /// <summary>Meny, ktorých kurzy sa preberajú z lístka ECB (EUR je základ – netreba sťahovať).</summary>
    public static readonly string[] EcbCurrencies =
        ["CZK", "USD", "GBP", "PLN", "HUF", "CHF", "DKK", "SEK", "NOK", "RON"];

    public static void MapExchangeRates(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/exchange-rates");

        // Zoznam kurzov; filter dátumu / meny.
        group.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            IQueryable<ExchangeRate> q = db.ExchangeRates;
            // Unparseable from/to values are ignored rather than rejected. Parsing follows the
            // server's current culture.
            if (DateOnly.TryParse(req.Query["from"], out var from)) q = q.Where(x => x.Date >= from);
            if (DateOnly.TryParse(req.Query["to"], out var to)) q = q.Where(x => x.Date <= to);
            // An invalid currency code drops the currency filter instead of failing the request.
            var currency = Cur(req.Query["currency"]);
            if (currency != null) q = q.Where(x => x.Currency == currency);
            return Results.Ok(await q.OrderByDescending(x => x.Date).ThenBy(x => x.Currency).ToListAsync());
        });

        // Kurz meny vrátane víkendov a sviatkov: chýbajúci dátum → najbližší nižší.
        // Bez dátumu sa použije dnešný deň.
        group.MapGet("/latest", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var currency = Cur(req.Query["currency"]) ??
                throw ApiException.BadRequest("Chýba kód meny (currency).");
            // Without a date, the server's local date is used.
            var date = DateOnly.TryParse(req.Query["date"], out var d) ? d : DateOnly.FromDateTime(DateTime.Today);
            // A date with no rate on or before it gives 404, because there is no earlier rate to
            // fall back to.
            return Results.Ok(await LatestAsync(db, currency, date)
                ?? throw ApiException.NotFound($"Kurz meny {currency} k {date:dd.MM.yyyy}"));
        });

        // Ručné pridanie / aktualizácia kurzu – kurz meny k zadanému dňu.
        group.MapPost("", async (ExchangeRateInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var currency = Cur(input.Currency);
            var errors = new Dictionary<string, string[]>();
            if (currency == null) errors["currency"] = ["Kód meny musí mať 3 písmená (napr. CZK)."];
            else if (currency == "EUR") errors["currency"] = ["Kurz EUR je vždy 1 – nezadáva sa."];
            if (input.Rate <= 0) errors["rate"] = ["Kurz musí byť väčší ako 0."];
            if (errors.Count > 0) throw ApiException.Validation(errors);

            // currency is non-null here because a null value already produced a validation error.
            // A manual rate overwrites an ECB rate for the same day and becomes source "manual"
            // until the next ECB import overwrites it.
            var (row, created) = await UpsertAsync(db, companyId, input.Date, currency!, decimal.Round(input.Rate, 4), "manual");
            await db.SaveChangesAsync();
            return created ? Results.Created($"/api/exchange-rates/{row.Id}", row) : Results.Ok(row);
        });

        group.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var r = await db.ExchangeRates.FindAsync(id) ?? throw ApiException.NotFound("Kurz");
            db.ExchangeRates.Remove(r);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Stiahne aktuálny kurzový lístok z ECB a uloží jednotlivé kurzy (source=ECB).
        group.MapPost("/ecb", async (AppDbContext db, ICompanyContext cc, IHttpClientFactory http,
            IConfiguration cfg, CancellationToken ct) =>
        {
            var companyId = cc.RequireCompany();
            // The stored date is the sheet's own date, not today's.
            var (date, rates) = ParseEcb(await DownloadEcbAsync(http, ct, DailyUrl(cfg)));

            // UpsertAsync looks up saved rows only, not pending additions. Duplicates are avoided
            // here only because each currency appears once as a dictionary key.
            foreach (var (currency, rate) in rates)
                await UpsertAsync(db, companyId, date, currency, rate, "ECB");
            await db.SaveChangesAsync();
            return Results.Ok(new { date, count = rates.Count, currencies = rates.Keys.OrderBy(k => k).ToArray() });
        });

        // Jednorazový backfill / doplnenie histórie: stiahne plný historický lístok ECB
        // a uloží kurzy od daného dátumu (default 1.1. aktuálneho roka). Idempotentné.
        group.MapPost("/ecb/history", async (DateOnly? from, AppDbContext db, ICompanyContext cc,
            IHttpClientFactory http, IConfiguration cfg, CancellationToken ct) =>
        {
            var companyId = cc.RequireCompany();
            // By default the import starts on 1 January of the server's current local year.
            var start = from ?? new DateOnly(DateTime.Today.Year, 1, 1);
            var history = await DownloadEcbHistoryAsync(http, ct, HistoryUrl(cfg));
            var (days, imported) = await ImportEcbHistoryAsync(db, companyId, start, history);
            // One SaveChanges covers the whole import, so a failure saves no rows at all.
            await db.SaveChangesAsync(ct);
            return Results.Ok(new { from = start, days, imported });
        })
        .WithSummary("Doplní kurzy ECB za uplynulé dni od zadaného dátumu (história eurofxref-hist.xml)");

        // Stav periodického sťahovania kurzov.
        group.MapGet("/ecb/status", (ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(EcbRateJob.Status);
        });
    }

    /// <summary>Stiahne plný historický kurzový lístok ECB (eurofxref-hist.xml).</summary>
    public static async Task<string> DownloadEcbHistoryAsync(IHttpClientFactory http, CancellationToken ct,
        string url = EcbHistoryUrl)
    {
        try
        {
            var client = http.CreateClient();
            // The history file is much larger than the daily sheet, hence 60 s here against 15 s
            // for the daily download.
            client.Timeout = TimeSpan.FromSeconds(60);
            using var resp = await client.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode)
                throw new ApiException(StatusCodes.Status502BadGateway, "História kurzov ECB nedostupná",
                    $"Server ECB odpovedal {(int)resp.StatusCode}.");
            return await resp.Content.ReadAsStringAsync(ct);
        }
        catch (ApiException) { throw; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or OperationCanceledException)
        {
            throw new ApiException(StatusCodes.Status502BadGateway, "História kurzov ECB nedostupná",
                "Nepodarilo sa stiahnuť históriu kurzov ECB. Skontrolujte pripojenie na internet a skúste znova.");
        }
    }

    /// <summary>Parsuje plný historický lístok ECB (eurofxref-hist.xml): všetky pracovné
    /// dni (od roku 1999), každý s kurzami mien. Meny mimo zoznamu a nekladné kurzy sa preskakujú.</summary>
    public static List<(DateOnly Date, Dictionary<string, decimal> Rates)> ParseEcbHistory(string xml)
    {
        var doc = XDocument.Parse(xml);
        var result = new List<(DateOnly, Dictionary<string, decimal>)>();
        // Matching on LocalName ignores the XML namespaces.
        foreach (var day in doc.Descendants().Where(e => e.Name.LocalName == "Cube" && e.Attribute("time") != null))
        {
            if (!DateOnly.TryParseExact(day.Attribute("time")!.Value, "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                continue;
            var rates = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in day.Elements().Where(e => e.Name.LocalName == "Cube"))
            {
                var cur = r.Attribute("currency")?.Value?.ToUpperInvariant();
                if (cur is null || Array.IndexOf(EcbCurrencies, cur) < 0) continue;
                if (decimal.TryParse(r.Attribute("rate")?.Value, NumberStyles.Number,
                        CultureInfo.InvariantCulture, out var rate) && rate > 0)
                    rates[cur] = decimal.Round(rate, 4);
            }
            // Days with no usable rate are dropped. They are not counted in Days on import.
            if (rates.Count > 0) result.Add((date, rates));
        }
        return result;
    }

    /// <summary>Uloží kurzy z histórie od <paramref name="from"/>. Existujúce záznamy
    /// pre deň a menu sa prepíšu (idempotentné, source=ECB).
    /// Volajúci je zodpovedný za SaveChanges.</summary>
    public static async Task<(int Days, int Imported)> ImportEcbHistoryAsync(
        AppDbContext db, Guid companyId, DateOnly from, string historyXml)
    {
        var days = 0;
        var imported = 0;
        // Days counts imported days. Imported counts only new rows, not overwritten ones. For
        // example, 3 days of 10 currencies with 5 rows already present give days 3 and imported
        // 25.
        foreach (var (date, rates) in ParseEcbHistory(historyXml).Where(d => d.Date >= from).OrderBy(d => d.Date))
        {
            days++;
            foreach (var (currency, rate) in rates)
            {
                var (_, created) = await UpsertAsync(db, companyId, date, currency, rate, "ECB");
                if (created) imported++;
            }
        }
        return (days, imported);
    }

    /// <summary>Kurz meny k dňu – ak pre zadaný deň kurz neexistuje (víkend, sviatok),
    /// použije sa najbližší nižší.</summary>
    public static Task<ExchangeRate?> LatestAsync(AppDbContext db, string currency, DateOnly date) =>
        db.ExchangeRates
            .Where(x => x.Currency == currency && x.Date <= date)
            .OrderByDescending(x => x.Date)
            .FirstOrDefaultAsync();

    /// <summary>Uloží kurz. Ak pre deň+menu záznam existuje, aktualizuje ho (prepíše).</summary>
    public static async Task<(ExchangeRate Row, bool Created)> UpsertAsync(
        AppDbContext db, Guid companyId, DateOnly date, string currency, decimal rate, string source)
    {
        // The match uses only date and currency; neither company nor source is part of it.
        var row = await db.ExchangeRates.FirstOrDefaultAsync(x => x.Date == date && x.Currency == currency);
        if (row is null)
        {
            row = new ExchangeRate { CompanyId = companyId, Date = date, Currency = currency, Rate = rate, Source = source };
            db.ExchangeRates.Add(row);
            return (row, true);
        }
        // Rate and source are overwritten, while CompanyId keeps the value from when the row was
        // created.
        row.Rate = rate;
        row.Source = source;
        return (row, false);
    }

    /// <summary>Parsuje XML ECB: bez ohľadu na namespace nájde Cube s atribútom time
    /// (dátum), vnútri Cube so currency+rate. Berú sa len meny z EcbCurrencies.</summary>
    public static (DateOnly Date, Dictionary<string, decimal> Rates) ParseEcb(string xml)
    {
        var doc = XDocument.Parse(xml);
        // Dátum je atribút element Cube (time); kurzy sú vnorené Cube elementy (currency+rate).
        var dayCube = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "Cube" && e.Attribute("time") != null)
            ?? throw new ApiException(StatusCodes.Status502BadGateway, "Kurzový lístok ECB nedostupný",
                "Odpoveď ECB neobsahuje dátum kurzového lístka.");
        // Unlike the history parser, a malformed date here throws FormatException rather than an
        // ApiException.
        var date = DateOnly.ParseExact(dayCube.Attribute("time")!.Value, "yyyy-MM-dd",
            CultureInfo.InvariantCulture);
        var rates = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        foreach (var r in dayCube.Elements().Where(e => e.Name.LocalName == "Cube"))
        {
            var cur = r.Attribute("currency")?.Value?.ToUpperInvariant();
            // ECB uvádza aj iné meny – berú sa len podporované.
            if (cur is null || Array.IndexOf(EcbCurrencies, cur) < 0) continue;
            if (decimal.TryParse(r.Attribute("rate")?.Value, NumberStyles.Number,
                    CultureInfo.InvariantCulture, out var rate) && rate > 0)
                rates[cur] = decimal.Round(rate, 4);
        }
        // The dictionary can be empty. The endpoint then saves nothing and reports count 0.
        return (date, rates);
    }

    /// <summary>Stiahne denný kurzový lístok ECB. Pri zlyhaní vráti zrozumiteľnú chybu.</summary>
    public static async Task<string> DownloadEcbAsync(IHttpClientFactory http, CancellationToken ct,
        string url = EcbUrl)
    {
        try
        {
            var client = http.CreateClient();
            client.Timeout = TimeSpan.FromSeconds(15);
            using var resp = await client.GetAsync(url, ct);
            if (!resp.IsSuccessStatusCode)
                throw new ApiException(StatusCodes.Status502BadGateway, "Kurzový lístok ECB nedostupný",
                    $"Server ECB odpovedal {(int)resp.StatusCode}.");
            return await resp.Content.ReadAsStringAsync(ct);
        }
        catch (ApiException) { throw; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or OperationCanceledException)
        {
            throw new ApiException(StatusCodes.Status502BadGateway, "Kurzový lístok ECB nedostupný",
                "Nepodarilo sa stiahnuť denný kurzový lístok ECB. Skontrolujte pripojenie na internet a skúste znova.");
        }
    }

    private static string? Cur(string? v)
    {
        // The value is trimmed and uppercased, and exactly three ASCII letters are required. "
        // czk" gives "CZK", while "EU", "C1K" and null give null.
        var c = (v ?? "").Trim().ToUpperInvariant();
        return c.Length == 3 && c.All(char.IsAsciiLetterUpper) ? c : null;
    }
}
