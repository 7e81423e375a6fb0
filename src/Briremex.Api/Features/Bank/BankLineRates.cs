using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Bank;

/// <summary>
/// Kurz a suma v účtovnej mene (EUR) pre riadky výpisov z účtov v cudzej mene.
/// </summary>
public static class BankLineRates
{
    /// <summary>Oficiálny kurz 1 EUR v cudzej mene – posledný kurz do predchádzajúceho dňa, inak do <paramref name="date"/>. Null = EUR alebo kurz chýba.</summary>
    public static async Task<decimal?> RateForAsync(AppDbContext db, string currency, DateOnly date)
    {
        if (currency == "EUR") return null;
        // The previous day's rate is tried first. The same-day rate is only a fallback when
        // nothing is on record up to the day before.
        var row = await ExchangeRateEndpoints.LatestAsync(db, currency, date.AddDays(-1))
            ?? await ExchangeRateEndpoints.LatestAsync(db, currency, date);
        // A zero or negative rate counts as missing, so callers never divide by zero.
        return row?.Rate is > 0 ? row.Rate : null;
    }

    /// <summary>Účtovný kurz riadku: explicitný → doterajší kurz riadku → z kurzového lístka; z neho suma v EUR.</summary>
    public static async Task ApplyAsync(AppDbContext db, BankAccount acc, BankLine line, decimal? explicitRate = null)
    {
        if (acc.Currency == "EUR") { line.ExchangeRate = null; line.AmountEur = null; return; }
        // An explicit rate wins and is rounded to 4 places. A rate already on the line is kept
        // over the rate table, so recomputing does not overwrite a hand-entered rate.
        line.ExchangeRate = explicitRate is > 0 ? Math.Round(explicitRate.Value, 4)
            : line.ExchangeRate is > 0 ? line.ExchangeRate
            : await RateForAsync(db, acc.Currency, line.Date);
        // The rate is foreign units per 1 EUR, so the amount is divided by it. For example, 1000 /
        // 1.0850 gives about 921.66 EUR.
        line.AmountEur = line.ExchangeRate is > 0 ? Money.R2(line.Amount / line.ExchangeRate.Value) : null;
    }

    /// <summary>Kurz z importovaného riadku: podiel sumy a originálnej sumy v EUR, inak kurz uvedený na riadku. Null, ak účet je v EUR alebo originálna mena nie je EUR.</summary>
    public static decimal? BankRateOf(BankAccount acc, BankEndpoints.ParsedLine l)
    {
        if (acc.Currency == "EUR" || l.OriginalCurrency != "EUR") return null;
        // Abs keeps the rate positive even when the amount and the EUR amount differ in sign. For
        // example, 1085 / 1000 gives 1.0850.
        if (l.OriginalAmount is { } o && o != 0 && l.Amount != 0)
            return Math.Round(Math.Abs(l.Amount / o), 4);
        return l.ExchangeRate is > 0 ? l.ExchangeRate : null;
    }

    /// <summary>Suma v EUR riadku; v cudzej mene zo sumy EUR, inak chyba.</summary>
    public static decimal EurOf(BankAccount acc, BankLine line)
    {
        if (acc.Currency == "EUR") return line.Amount;
        // A foreign-currency line without an EUR amount throws here instead of being booked
        // without one.
        return line.AmountEur ?? throw ApiException.BadRequest(
            $"Riadok {line.LineNo} výpisu: chýba kurz {acc.Currency} k {line.Date:d. M. yyyy} – doplňte kurzový lístok " +
            "(Číselník → Kurzový lístok) alebo zadajte kurz na riadku.");
    }
}
