// Stands in for the ECB euro reference rates feed (the daily and the history XML that ExchangeRateEndpoints, EcbRateJob
// and the fakturuj.si sync download). It publishes the rates it is given: POST /ecb/rates {date, rates:{CCY:rate}} sets
// one working day's rates; GET /ecb/stats/eurofxref/eurofxref-daily.xml serves the newest day, …-hist.xml every day,
// newest first. The program reaches it through ExchangeRates:EcbUrl and ExchangeRates:EcbHistoryUrl.
using System.Globalization;
using System.Xml.Linq;

namespace StandIn;

public sealed class Ecb : IStandInHost
{
    public sealed record DayRates(DateOnly Date, Dictionary<string, decimal> Rates);

    private readonly SortedDictionary<DateOnly, Dictionary<string, decimal>> days = new();
    private readonly Lock gate = new();

    public void Map(WebApplication app)
    {
        var g = app.MapGroup("/ecb");

        g.MapPost("/rates", (DayRates input) =>
        {
            if (input.Rates is null || input.Rates.Count == 0 || input.Rates.Values.Any(r => r <= 0))
                return Results.BadRequest("rates: at least one currency with a positive rate");
            lock (gate)
                days[input.Date] = input.Rates.ToDictionary(r => r.Key.ToUpperInvariant(), r => r.Value);
            return Results.NoContent();
        });

        g.MapGet("/stats/eurofxref/eurofxref-daily.xml", () =>
        {
            lock (gate)
                return days.Count == 0
                    ? Results.NotFound()
                    : Xml([days.Last()]);
        });

        g.MapGet("/stats/eurofxref/eurofxref-hist.xml", () =>
        {
            lock (gate)
                return days.Count == 0 ? Results.NotFound() : Xml(days.Reverse());
        });
    }

    private static IResult Xml(IEnumerable<KeyValuePair<DateOnly, Dictionary<string, decimal>>> published)
    {
        XNamespace ns = "urn:briremex:standin:eurofxref";
        var doc = new XDocument(new XElement(ns + "Envelope",
            new XElement(ns + "subject", "Reference rates"),
            new XElement(ns + "Cube", published.Select(d =>
                new XElement(ns + "Cube", new XAttribute("time", d.Key.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                    d.Value.OrderBy(r => r.Key, StringComparer.Ordinal).Select(r => new XElement(ns + "Cube",
                        new XAttribute("currency", r.Key),
                        new XAttribute("rate", r.Value.ToString(CultureInfo.InvariantCulture)))))))));
        return Results.Text(doc.ToString(), "text/xml");
    }
}
