using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Interest;

/*
  Zákonný úrok z omeškania: základná úroková sadzba Európskej centrálnej banky
  platná v prvý deň omeškania, zvýšená o deväť percentuálnych bodov pre obchodné
  vzťahy a o päť percentuálnych bodov pre občianske záväzky.

  Úrok sa počíta za každý deň omeškania, delí sa 365 a zaokrúhľuje sa až
  výsledná suma na centy.
*/
public static class StatutoryInterest
{
    public const decimal CommercialMargin = 9m;
    public const decimal CivilMargin = 5m;

    private static readonly object Sync = new();

    private static IReadOnlyList<EcbRate> _rates =
    [
        new(new DateOnly(2016, 3, 16), 0.00m),
        new(new DateOnly(2022, 7, 27), 0.50m),
        new(new DateOnly(2022, 9, 14), 1.25m),
        new(new DateOnly(2022, 11, 2), 2.00m),
        new(new DateOnly(2022, 12, 21), 2.50m),
        new(new DateOnly(2023, 2, 8), 3.00m),
        new(new DateOnly(2023, 3, 22), 3.50m),
        new(new DateOnly(2023, 5, 10), 3.75m),
        new(new DateOnly(2023, 6, 21), 4.00m),
        new(new DateOnly(2023, 8, 2), 4.25m),
        new(new DateOnly(2023, 9, 20), 4.50m),
        new(new DateOnly(2024, 6, 12), 4.25m),
        new(new DateOnly(2024, 9, 18), 3.65m),
        new(new DateOnly(2024, 10, 23), 3.40m),
        new(new DateOnly(2024, 12, 18), 3.15m),
        new(new DateOnly(2025, 2, 5), 2.90m),
        new(new DateOnly(2025, 3, 12), 2.65m),
        new(new DateOnly(2025, 4, 23), 2.40m),
        new(new DateOnly(2025, 6, 11), 2.15m),
    ];

    public static IReadOnlyList<EcbRate> Rates => _rates;

    /// <summary>Nahradí tabuľku sadzieb ECB za behu.</summary>
    public static void Configure(IEnumerable<EcbRate> rates)
    {
        var ordered = rates.OrderBy(r => r.ValidFrom).ToList();
        if (ordered.Count == 0)
        {
            throw new ArgumentException("Tabuľka sadzieb ECB je prázdna.", nameof(rates));
        }

        // With duplicate dates, the rate for that day would be ambiguous.
        if (ordered.Select(r => r.ValidFrom).Distinct().Count() != ordered.Count)
        {
            throw new ArgumentException("Tabuľka sadzieb ECB má dva riadky s rovnakým dátumom.", nameof(rates));
        }

        lock (Sync)
        {
            _rates = ordered;
        }
    }

    /// <summary>Sadzba ECB platná v daný deň.</summary>
    public static decimal EcbRateOn(DateOnly date)
    {
        // Read the table once so that the lookup and the error message use the same list even if
        // Configure swaps it.
        var table = _rates;

        // This relies on ascending ValidFrom order. A date before the first row is rejected.
        return table.LastOrDefault(r => r.ValidFrom <= date)?.Rate
            ?? throw ApiException.BadRequest($"Sadzba ECB k {date:d. M. yyyy} nie je známa (tabuľka začína {table[0].ValidFrom:d. M. yyyy}).");
    }

    /// <summary>
    /// The rate is fixed by the first day of delay, so later ECB changes do not alter it.
    /// </summary>
    public static decimal RateFor(DateOnly firstDayOfDelay, bool commercial = true)
        => EcbRateOn(firstDayOfDelay) + (commercial ? CommercialMargin : CivilMargin);

    /// <summary>Dennú sadzbu zaokrúhľujem na 4 desatinné miesta.</summary>
    public static decimal DailyRateFor(DateOnly firstDayOfDelay, bool commercial = true)
        => Math.Round(RateFor(firstDayOfDelay, commercial) / 365m, 4);

    /// <summary>
    ///   Úrok z omeškania k dátumu <c>asOf</c> pre istinu so splatnosťou <c>dueDate</c>.
    ///   <para>
    ///     Prvý deň omeškania je deň NASLEDUJÚCI po splatnosti a počíta sa naň.
    ///   </para>
    /// </summary>
    public static decimal Compute(decimal amount, DateOnly dueDate, DateOnly asOf, bool commercial = true)
    {
        var firstDay = dueDate.AddDays(1);

        // A zero or negative amount, or asOf not after dueDate, yields no interest.
        if (amount <= 0m || asOf < firstDay)
        {
            return 0m;
        }

        // Both ends count. Due on the 10th and asOf on the 11th gives 1 day.
        var days = asOf.DayNumber - firstDay.DayNumber + 1;

        // Multiply before dividing and round only the final sum, so the result keeps full
        // precision. Example: 1000 at 2.15 + 9 = 11.15 % for 30 days gives 1000 × 11.15 / 100 × 30
        // / 365 = 9.1643…, which rounds to 9.16.
        return Money.R2(amount * RateFor(firstDay, commercial) / 100m * days / 365m);
    }
}
