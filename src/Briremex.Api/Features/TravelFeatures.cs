/*
 * Computes travel compensation for a trip from its order. Calculate drives the work: MealDays
 * splits the trip into calendar days, each day's hours pick an allowance band through MealBand,
 * and ReductionExact takes off a percentage of the over-18-hour rate for each provided meal. When
 * the transport is the employee's own car, VehicleCompensation adds a distance amount and a fuel
 * amount. Rates come from the given rate table for the relevant date, or from TravelRates.Default
 * and today's date when these are not given. CheckOdometer validates odometer readings separately.
 */
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using static Briremex.Api.Features.TravelRates;
using static Briremex.Api.Infrastructure.Money;

namespace Briremex.Api.Features;

public record TravelMealDay(DateOnly Date, decimal Hours, string Band, decimal BaseAmount,
    bool Breakfast, bool Lunch, bool Dinner, decimal Reduction, decimal Amount);
public record TravelCalculation(List<TravelMealDay> MealDays, decimal MealTotal, decimal VehicleKm,
    decimal VehicleRatePerKm, decimal VehicleKmAmount, decimal FuelLiters, decimal FuelPrice, decimal FuelAmount, decimal VehicleTotal);

public static class TravelCalculator
{
    public static (string Band, decimal Base) MealBand(decimal hours, DateOnly? date = null, TravelRateTable? rates = null)
    {
        var p = (rates ?? TravelRates.Default).For(date ?? DateOnly.FromDateTime(DateTime.Today));
        // Hours below MinHoursForMealAllowance give an empty band and zero. The upper bounds are
        // inclusive, so exactly 12 h falls in the lower band and exactly 18 h in the middle band.
        if (hours < MinHoursForMealAllowance) return ("", 0m);
        if (hours <= 12m) return ("5 – 12 h", p.MealAllowance5To12);
        if (hours <= 18m) return ("12 – 18 h", p.MealAllowance12To18);
        return ("nad 18 h", p.MealAllowanceOver18);
    }

    /// <summary>
    /// Positive amounts are rounded up to the next cent, so 7.351 becomes 7.36. Zero and negative
    /// amounts go through R2 instead.
    /// </summary>
    public static decimal CeilCents(decimal v) => v <= 0 ? R2(v) : Math.Ceiling(v * 100m) / 100m;

    public static decimal Reduction(bool breakfast, bool lunch, bool dinner, DateOnly? date = null, TravelRateTable? rates = null) =>
        R2(ReductionExact(breakfast, lunch, dinner, date, rates));

    /// <summary>Odpočet za poskytnuté jedlá zo sadzby nad 18 h, bez zaokrúhlenia.</summary>
    public static decimal ReductionExact(bool breakfast, bool lunch, bool dinner, DateOnly? date = null, TravelRateTable? rates = null)
    {
        // Percentages for provided meals add up, and they always apply to the over-18-hour rate,
        // whatever band the day itself falls in.
        var pct = (breakfast ? BreakfastReductionPct : 0m) + (lunch ? LunchReductionPct : 0m) + (dinner ? DinnerReductionPct : 0m);
        return (rates ?? TravelRates.Default).For(date ?? DateOnly.FromDateTime(DateTime.Today)).MealAllowanceOver18 * pct / 100m;
    }

    /// <summary>Dni pracovnej cesty s pridelenou sumou. Čas odchodu a príchodu sa zarátava presne na minútu.</summary>
    public static List<TravelMealDay> MealDays(DateTime departure, DateTime arrival,
        int breakfasts = 0, int lunches = 0, int dinners = 0, TravelRateTable? rates = null)
    {
        var days = new List<TravelMealDay>();
        // An empty list is returned when arrival is not after departure.
        if (arrival <= departure) return days;
        var idx = 0;
        for (var day = departure.Date; day <= arrival.Date; day = day.AddDays(1), idx++)
        {
            // Each day is clipped to the trip, so a departure at 14:30 with arrival at 10:00 the
            // next day gives 9.5 h, then 10 h.
            var start = day > departure ? day : departure;
            var end = day.AddDays(1) < arrival ? day.AddDays(1) : arrival;
            var hours = Math.Round((decimal)(end - start).TotalMinutes / 60m, 2);
            var travelDate = DateOnly.FromDateTime(day);
            var (band, allowance) = MealBand(hours, travelDate, rates);
            // Provided meals are assigned to the earliest days. A count of 2 marks days 0 and 1,
            // and counts larger than the number of days have no further effect.
            var bf = idx < breakfasts;
            var lunch = idx < lunches;
            var dinner = idx < dinners;
            // The reduction is capped at the allowance, so the amount is never negative. A day
            // without an allowance gets zero even if meals are marked. The stored Reduction is
            // derived from the rounded amount, so it absorbs the round-up.
            var amount = allowance > 0m ? CeilCents(allowance - Math.Min(allowance, ReductionExact(bf, lunch, dinner, travelDate, rates))) : 0m;
            days.Add(new TravelMealDay(travelDate, hours, band, allowance,
                bf, lunch, dinner, Math.Max(0m, allowance - amount), amount));
        }
        return days;
    }

    /// <summary>Vypočíta náhradu za používanie vlastného auta: km vynásobené sadzbou a spotreba vynásobená cenou PHM.</summary>
    public static (decimal KmAmount, decimal FuelLiters, decimal FuelAmount) VehicleCompensation(
        decimal km, decimal consumptionPer100Km, decimal fuelPrice, bool motorcycle = false, DateOnly? date = null, TravelRateTable? rates = null)
    {
        if (km <= 0) return (0m, 0m, 0m);
        var p = (rates ?? TravelRates.Default).For(date ?? DateOnly.FromDateTime(DateTime.Today));
        var rate = motorcycle ? p.VehicleRatePerKmMotorcycle : p.VehicleRatePerKmCar;
        // Liters are rounded to three decimals before pricing, so 250 km at 6.5 l/100 km gives
        // 16.25 l.
        var liters = Math.Round(km / 100m * consumptionPer100Km, 3);
        return (CeilCents(km * rate), liters, CeilCents(liters * fuelPrice));
    }

    /// <summary>MealTotal je súčtom náhrad za jednotlivé dni.</summary>
    public static TravelCalculation Calculate(TravelOrder o, Vehicle? vehicle, TravelRateTable? rates = null)
    {
        var days = MealDays(o.DepartureAt, o.ArrivalAt, o.BreakfastsProvided, o.LunchesProvided, o.DinnersProvided, rates);
        var mealTotal = R2(days.Sum(d => d.Amount));
        var usesCar = o.Transport == TravelTransport.OwnCar;
        // The order's consumption is used when no vehicle is given.
        var consumption = vehicle?.ConsumptionPer100Km ?? o.ConsumptionPer100Km;
        // Vehicle rates are resolved at the departure date and always use the car rate, never the
        // motorcycle rate.
        var travelDate = DateOnly.FromDateTime(o.DepartureAt);
        var (kmAmount, liters, fuelAmount) = usesCar
            ? VehicleCompensation(o.DistanceKm, consumption, o.FuelPrice, false, travelDate, rates)
            : (0m, 0m, 0m);
        return new TravelCalculation(days, mealTotal, usesCar ? o.DistanceKm : 0m,
            usesCar ? (rates ?? TravelRates.Default).For(travelDate).VehicleRatePerKmCar : 0m,
            kmAmount, liters, o.FuelPrice, fuelAmount, R2(kmAmount + fuelAmount));
    }

    /// <summary>Overí údaje tachometra. Vráti chybu alebo null.</summary>
    public static string? CheckOdometer(decimal? previousEnd, decimal start, decimal end, decimal km)
    {
        if (km <= 0) return "Počet km musí byť kladný.";
        if (start < 0) return "Stav tachometra nemôže byť záporný.";
        if (end < start) return "Konečný stav tachometra nemôže byť nižší ako začiatočný.";
        // The checks run in order and the first failure is returned. A difference of up to 0.5 km
        // between the odometer distance and the stated km is accepted.
        if (Math.Abs(end - start - km) > 0.5m) return $"Rozdiel tachometra ({end - start:0.#} km) nezodpovedá zadaným km ({km:0.#}).";
        if (previousEnd is { } prev && start < prev) return $"Začiatočný stav tachometra ({start:0.#}) je nižší ako koniec predchádzajúcej jazdy ({prev:0.#}).";
        return null;
    }
}
