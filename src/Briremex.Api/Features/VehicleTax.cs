using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Filing;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// Daň z motorových vozidiel (zákon č. 361/2014 Z. z.). The vehicle is classified into
// its annex category, which fixes the annual rate, and the key of the annex that
// produced the rate is reported with it. Two tariffs apply, switching with the tax year:
//  - before 2025 one table (annex 1) of annual rates by engine capacity (passenger)
//    or by weight and axle count (chassis), maintained in the rate table;
//  - from 2025 annexes 1 – 1e by vehicle class; the age adjustment does not apply
//    to trailers (category O).
// The rate table is kept per company; first access seeds the default values.
public static class VehicleTax
{
    // First tax year under the tariff and age ladder in force from 2025.
    public const int NewAgeLadderFromYear = 2025;
    // Posting accounts; postings are matched by the "dmv:{year}" origin.
    public const string Origin = "dmv:";
    /// <summary>
    /// The entry carries Origin + year, e.g. "dmv:2025". PostedAsync and UnpostAsync find it only
    /// by that key.
    /// </summary>
    public const string ExpenseAccount = "531.000";
    public const string LiabilityAccount = "345.000";

    // The default rate table (annual rates in EUR).
    public static List<VehicleTaxRate> DefaultRates(Guid companyId)
    {
        var list = new List<VehicleTaxRate>();
        // Kind, axles, up to (0 = open end), annual rate EUR.
        const decimal OpenEnd = 0m; // 0 = open end of the band.
        // The counter runs across all kinds, so SortOrder follows the insertion order of the whole
        // table.
        int n = 0;
        void Add(VehicleTaxKind kind, int axles, decimal upTo, decimal rate)
            => list.Add(new VehicleTaxRate { CompanyId = companyId, Kind = kind, Axles = axles, UpTo = upTo, AnnualRate = rate, SortOrder = n++ });
        // 1 – Passenger cars.
        foreach (var (upTo, rate) in new[] { (150m, 50m), (900m, 62m), (1200m, 80m), (1500m, 115m), (2000m, 148m), (3000m, 180m), (OpenEnd, 218m) })
            Add(VehicleTaxKind.Passenger, 0, upTo, rate);
        // 2 – Trucks and road tractors, 2 axles.
        foreach (var (upTo, rate) in new[] { (1m, 74m), (2m, 133m), (4m, 212m), (6m, 312m), (8m, 417m), (10m, 518m), (12m, 620m),
            (14m, 777m), (16m, 932m), (18m, 1089m), (20m, 1252m), (22m, 1452m), (24m, 1660m), (26m, 1862m), (28m, 2075m), (30m, 2269m), (OpenEnd, 2480m) })
            Add(VehicleTaxKind.Commercial, 2, upTo, rate);
        // 3 – Trucks and road tractors, 3 axles.
        foreach (var (upTo, rate) in new[] { (15m, 566m), (17m, 673m), (19m, 828m), (21m, 982m), (23m, 1144m), (25m, 1295m),
            (27m, 1452m), (29m, 1660m), (31m, 1862m), (33m, 2075m), (35m, 2269m), (OpenEnd, 2480m) })
            Add(VehicleTaxKind.Commercial, 3, upTo, rate);
        // 4 – Trucks and road tractors, 4 and more axles.
        foreach (var (upTo, rate) in new[] { (23m, 721m), (25m, 877m), (27m, 1033m), (29m, 1189m), (31m, 1295m), (33m, 1452m), (35m, 1660m), (37m, 1862m), (40m, 2075m), (OpenEnd, 2269m) })
            Add(VehicleTaxKind.Commercial, 4, upTo, rate);
        return list;
    }

    // The company's rate table; first access seeds the default values.
    public static async Task<List<VehicleTaxRate>> RatesAsync(AppDbContext db, Guid companyId)
    {
        var rates = await db.VehicleTaxRates.OrderBy(r => r.SortOrder).ToListAsync();
        // An empty table triggers seeding. The seeded rows are saved and returned as built.
        if (rates.Count > 0) return rates;
        rates = DefaultRates(companyId);
        db.VehicleTaxRates.AddRange(rates);
        await db.SaveChangesAsync();
        return rates;
    }

    // ---- Classification ----------------------------------------------------------

    private static string Cat(Vehicle v) => (v.Category ?? "").Trim().ToUpperInvariant();
    // L (motorcycles) use the same passenger tariff as M1.
    public static bool IsPassenger(Vehicle v) => Cat(v).StartsWith("M1", StringComparison.Ordinal) || Cat(v).StartsWith('L');
    // O1–O4: trailers and semi-trailers.
    public static bool IsTrailer(Vehicle v) => Cat(v).StartsWith('O');

    /// <summary>
    /// This is an ordinal prefix test on the trimmed, upper-cased category, so " m1g" matches "M1".
    /// </summary>
    private static bool Is(Vehicle v, string prefix) => Cat(v).StartsWith(prefix, StringComparison.Ordinal);

    // An N3 with body code BC or BD is a road tractor (annex č. 1d).
    public static bool IsTractor(Vehicle v)
    {
        if (!Is(v, "N3")) return false;
        var code = NormalizedBodyCode(v.BodyCode);
        return code is "BC" or "BD";
    }

    public static string? NormalizedBodyCode(string? code) =>
        string.IsNullOrWhiteSpace(code) ? null : code.Trim().ToUpperInvariant();

    // A purely electric passenger car or light utility vehicle pays no tax.
    public static bool IsZeroRateElectric(Vehicle v) => v.FuelType == FuelType.Electric && (IsPassenger(v) || Is(v, "N1"));

    // ---- The money ---------------------------------------------------------------

    // Pre-2025 rate from the maintained table: passenger by engine capacity, chassis
    // by weight and axle band.
    public static decimal? BaseRate(Vehicle v, IReadOnlyList<VehicleTaxRate> rates)
    {
        // Before 2025 every electric vehicle rates 0, whatever its category. From 2025 RateOf
        // zeroes only passenger and N1.
        if (v.FuelType == FuelType.Electric) return 0m;
        if (IsPassenger(v))
        {
            // "is not > 0" covers null as well as zero or negative. The null rate makes RateOf
            // return a warning.
            if (v.EngineCm3 is not > 0) return null; // missing data – flagged
            return Pick(rates.Where(r => r.Kind == VehicleTaxKind.Passenger), v.EngineCm3.Value);
        }
        if (v.MaxWeightTons is not > 0m) return null;
        // A missing axle count is taken as 2. Values ≤ 2 map to band 2, 3 to band 3, and anything
        // above to band 4.
        var band = (v.Axles ?? 2) <= 2 ? 2 : v.Axles == 3 ? 3 : 4;
        return Pick(rates.Where(r => r.Kind == VehicleTaxKind.Commercial && r.Axles == band), v.MaxWeightTons.Value);
    }

    // The rate for the vehicle, the key of the annex it comes from
    // ("1", "1a", "1b", "1c", "1d" or "1e") and a warning when data is missing.
    // Before 2025 the key is always "1".
    public static (decimal? Rate, string Ref, string? Warning) RateOf(
        Vehicle v, IReadOnlyList<VehicleTaxRate> rates, int year)
    {
        if (year < NewAgeLadderFromYear)
        {
            var rate = BaseRate(v, rates);
            return (rate, "1", rate is not null ? null
                : IsPassenger(v) ? "Chýba objem valcov (cm³) – doplňte v karte vozidla."
                : "Chýba celková hmotnosť (t) alebo počet náprav – doplňte v karte vozidla.");
        }
        // 1 – passenger cars and motorcycles, by engine capacity from the maintained table.
        if (IsPassenger(v))
        {
            if (v.FuelType == FuelType.Electric) return (0m, "1", null);
            if (v.EngineCm3 is not > 0)
                return (null, "1", "Chýba objem valcov (cm³) – doplňte v karte vozidla.");
            return (Pick(rates.Where(r => r.Kind == VehicleTaxKind.Passenger), v.EngineCm3.Value), "1", null);
        }
        // 1a – light utility (N1), by total weight (t).
        if (Is(v, "N1"))
        {
            if (v.FuelType == FuelType.Electric) return (0m, "1a", null);
            if (v.MaxWeightTons is not > 0m)
                return (null, "1a", "Chýba celková hmotnosť (t) – doplňte v karte vozidla.");
            return (Band(Annex1a, v.MaxWeightTons.Value), "1a", null);
        }
        // 1b – M2 and N2, by total weight (t).
        if (Is(v, "M2") || Is(v, "N2"))
        {
            if (v.MaxWeightTons is not > 0m)
                return (null, "1b", "Chýba celková hmotnosť (t) – doplňte v karte vozidla.");
            return (Band(Annex1b, v.MaxWeightTons.Value), "1b", null);
        }
        // 1c – M3 always; N3 only with body code BA or BB. By weight (t) and axle count,
        // with a column for air suspension and one for other suspension.
        if (Is(v, "M3") || (Is(v, "N3") && NormalizedBodyCode(v.BodyCode) is "BA" or "BB"))
        {
            if (v.MaxWeightTons is not > 0m || v.Axles is not > 0)
                return (null, "1c", "Chýba celková hmotnosť (t) alebo počet náprav – doplňte v karte vozidla.");
            // Two or fewer axles use the 2-axle table, three the 3-axle table, and more the 4-axle
            // table.
            var table = v.Axles <= 2 ? Annex1c2 : v.Axles == 3 ? Annex1c3 : Annex1c4;
            return (Band(table, v.MaxWeightTons.Value, v.AirSuspension), "1c", null);
        }
        // 1d – road tractors (N3 with body code BC or BD).
        if (IsTractor(v))
        {
            // A tractor without a weight gets the flat rate with no warning, checked before the
            // axle count.
            if (v.MaxWeightTons is not > 0m)
                return (v.AirSuspension ? Annex1dWithoutWeightAir : Annex1dWithoutWeightOther, "1d", null);
            if (v.Axles is not > 0)
                return (null, "1d", "Chýba počet náprav ťahača – doplňte v karte vozidla.");
            // Three or more axles share the 3-axle table.
            var table = v.Axles <= 2 ? Annex1d2 : Annex1d3;
            return (Band(table, v.MaxWeightTons.Value, v.AirSuspension), "1d", null);
        }
        // Order matters: this catches only N3 not matched by 1c or 1d, meaning a missing or other
        // body code.
        if (Is(v, "N3")) // N3 without a known body code
            return (null, "1c", "Chýba kód druhu karosérie z osvedčenia o evidencii (BA, BB – príloha č. 1c, BC, BD – ťahač, príloha č. 1d) – doplňte v karte vozidla.");
        // 1e – trailers and semi-trailers: flat rate by category.
        if (IsTrailer(v))
        {
            // The first two characters are the key, so "O4X" finds O4. A bare "O" finds nothing
            // and gets the warning.
            if (!Annex1e.TryGetValue(Cat(v)[..Math.Min(2, Cat(v).Length)], out var trailer))
                return (null, "1e", "Uveďte kategóriu prípojného vozidla O1 až O4 – doplňte v karte vozidla.");
            return (trailer, "1e", null);
        }
        // Any category not matched above gets no rate, reported under key "1".
        return (null, "1", $"Kategóriu „{v.Category}“ zákon nepozná – uveďte kategóriu z osvedčenia o evidencii (L, M1 – M3, N1 – N3, O1 – O4).");
    }

    // Annex tables from 2025: upper bound in t (0 = open end), then the rate
    // (or the air-suspension and other-suspension rates).
    private static readonly (decimal Upto, decimal Rate)[] Annex1a =
        { (1m, 74m), (2m, 133m), (0m, 212m) };
    private static readonly (decimal Upto, decimal Rate)[] Annex1b =
        { (4m, 150m), (6m, 200m), (8m, 250m), (10m, 300m), (0m, 350m) };
    private static readonly (decimal Upto, decimal Air, decimal Other)[] Annex1c2 =
        { (13m, 31m, 31m), (14m, 31m, 86m), (15m, 86m, 121m), (18m, 121m, 274m), (21m, 180m, 280m), (0m, 250m, 350m) };
    private static readonly (decimal Upto, decimal Air, decimal Other)[] Annex1c3 =
        { (17m, 31m, 54m), (19m, 54m, 111m), (21m, 111m, 144m), (23m, 144m, 222m), (26m, 222m, 245m), (27m, 300m, 400m), (29m, 400m, 500m), (0m, 500m, 600m) };
    private static readonly (decimal Upto, decimal Air, decimal Other)[] Annex1c4 =
        { (25m, 144m, 146m), (27m, 146m, 228m), (29m, 228m, 362m), (32m, 362m, 537m), (36m, 450m, 550m), (0m, 500m, 600m) };
    private static readonly (decimal Upto, decimal Air, decimal Other)[] Annex1d2 =
        { (29m, 100m, 150m), (31m, 120m, 190m), (33m, 190m, 320m), (38m, 320m, 560m), (40m, 370m, 560m), (0m, 400m, 600m) };
    private static readonly (decimal Upto, decimal Air, decimal Other)[] Annex1d3 =
        { (38m, 190m, 320m), (40m, 320m, 480m), (0m, 480m, 780m) };
    private const decimal Annex1dWithoutWeightAir = 400m;
    private const decimal Annex1dWithoutWeightOther = 600m;
    private static readonly Dictionary<string, decimal> Annex1e = new()
    {
        ["O1"] = 75m,
        ["O2"] = 100m,
        ["O3"] = 125m,
        ["O4"] = 150m,
    };

    // The first row whose upper limit holds the value; otherwise the last (open) row.
    private static decimal Band((decimal Upto, decimal Rate)[] table, decimal value)
    {
        // When nothing matches, FirstOrDefault on a value tuple gives (0, 0). Upto > 0 detects
        // that, and the last row, which must be the open one, applies. Annex1b: 4 t → 150, 7 t →
        // 250, 12 t → 350.
        var hit = table.FirstOrDefault(r => r.Upto != 0 && value <= r.Upto);
        return ((hit.Upto > 0) ? hit : table[^1]).Rate;
    }

    private static decimal Band((decimal Upto, decimal Air, decimal Other)[] table, decimal value, bool air)
    {
        // Same lookup as above, then the suspension column is picked. Annex1c2 at 14.5 t: air 86,
        // other 121.
        var hit = table.FirstOrDefault(r => r.Upto != 0 && value <= r.Upto);
        var row = hit.Upto > 0 ? hit : table[^1];
        return air ? row.Air : row.Other;
    }

    // Bands ordered by upper limit, the open-ended row (UpTo == 0) last; the first band
    // holding the value wins, otherwise the last one.
    private static decimal? Pick(IEnumerable<VehicleTaxRate> rows, decimal value)
    {
        // The open row is sorted last via MaxValue, independent of SortOrder. A passenger car of
        // 1600 cm³ falls into the 2000 band, giving 148. Without an open row, values above every
        // limit take the highest band.
        var band = rows.OrderBy(r => r.UpTo == 0 ? decimal.MaxValue : r.UpTo).ToList();
        if (band.Count == 0) return null; // class missing from the maintained table
        return (band.FirstOrDefault(r => r.UpTo != 0 && value <= r.UpTo) ?? band[^1]).AnnualRate;
    }

    // Age coefficient by month of vehicle life. From 2025: 100% for the first 36 months,
    // then 110 / 120 / 130 / 140 / 150%. Before 2025: 75% up to 36 months, 80% up to 72,
    // 85% up to 108, 100% up to 144, 110% up to 156, 120% after that.
    public static decimal AgeCoefficient(int ageMonth, int year) => year < NewAgeLadderFromYear
        ? ageMonth <= 36 ? 0.75m : ageMonth <= 72 ? 0.80m : ageMonth <= 108 ? 0.85m
        : ageMonth <= 144 ? 1.00m : ageMonth <= 156 ? 1.10m : 1.20m
        : ageMonth <= 36 ? 1.00m : ageMonth <= 72 ? 1.10m : ageMonth <= 108 ? 1.20m
        : ageMonth <= 144 ? 1.30m : ageMonth <= 180 ? 1.40m : 1.50m;

    // From 2025 trailers get no age adjustment, and the 50% alternative-fuel reduction
    // applies only to categories L, M1 and N1.
    public static bool AgeAdjustmentApplies(Vehicle v, int year) => year < NewAgeLadderFromYear || !IsTrailer(v);
    /// <summary>
    /// Before 2025 the halving applies to any category with alternative fuel.
    /// </summary>
    public static bool AlternativeFuelReductionApplies(Vehicle v, int year) =>
        v.AlternativeFuel && (year < NewAgeLadderFromYear || IsPassenger(v) || Is(v, "N1"));

    // Rounds down to euro cents.
    public static decimal Floor2(decimal x) => Math.Floor(x * 100m) / 100m;

    // ---- Taxed months ---------------------------------------------------------------

    // A month counts when the vehicle was in business use at some point in it and,
    // if known, already registered; each month carries its age coefficient.
    public static int TaxedMonthCount(Vehicle v, int year) => TaxedMonths(v, year).Count;

    private static List<(int Month, decimal Multiplier)> TaxedMonths(Vehicle v, int year)
    {
        var list = new List<(int Month, decimal Multiplier)>();
        // Exempt vehicles have no taxed months, so Parts yields nothing.
        if (v.TaxExempt) return list;
        bool aged = AgeAdjustmentApplies(v, year);
        for (int month = 1; month <= 12; month++)
        {
            var first = new DateOnly(year, month, 1);
            var last = first.AddMonths(1).AddDays(-1);
            // A month counts if business use overlaps any day of it, so a partial month counts in
            // full.
            if (v.BusinessFrom is { } f && f > last) continue;
            if (v.BusinessTo is { } to && to < first) continue;
            // Without a first registration date every month keeps coefficient 1.
            decimal multiplier = 1m;
            if (v.FirstRegistration is { } reg)
            {
                // The registration month is month 1 of life. Registered March 2022, tax year 2025,
                // April: 36 + 1 + 1 = 38, giving 1.10.
                int age = (year - reg.Year) * 12 + (month - reg.Month) + 1;
                // Months before first registration are not taxed.
                if (age < 1) continue;
                // Trailers from 2025 keep 1.0 but still skip months before registration.
                if (aged) multiplier = AgeCoefficient(age, year);
            }
            list.Add((month, multiplier));
        }
        return list;
    }

    // One part per age coefficient: the annual rate times the coefficient, halved for
    // alternative fuel, times months / 12, each step rounded down to cents.
    public static List<VehicleTaxPart> Parts(Vehicle v, decimal annualRate, int year)
    {
        bool altFuel = AlternativeFuelReductionApplies(v, year);
        return TaxedMonths(v, year)
            .GroupBy(x => x.Multiplier)
            .Select(g =>
            {
                // Months are merged by coefficient. Rate 148 × 1.10 = 162.80, halved for
                // alternative fuel to 81.40, then 5 months: 81.40 × 5 / 12 = 33.9166…, floored to
                // 33.91.
                decimal full = Floor2(annualRate * g.Key);
                decimal reduced = altFuel ? Floor2(full / 2m) : full;
                return new VehicleTaxPart(g.Key, g.Count(),
                    full, reduced, Floor2(reduced * g.Count() / 12m));
            })
            .ToList();
    }

    // Tax for one vehicle, the number of taxed months and a text describing the method.
    public static (decimal Tax, int Months, string Method) Compute(Vehicle v, decimal annualRate, int year)
    {
        if (v.TaxExempt) return (0m, 0, "oslobodené");

        var parts = Parts(v, annualRate, year);
        bool altFuel = AlternativeFuelReductionApplies(v, year);
        // Each part is shown as a deviation from 100 %: 0.75 → "−25 %", 1.20 → "+20 %". Notes
        // follow for a missing registration date and for alternative fuel.
        string method = parts.Count == 0 ? "–" : string.Join(" / ", parts.Select(p =>
                p.Coefficient == 1m ? "100 %" : p.Coefficient < 1m ? $"−{((1m - p.Coefficient) * 100m):0} %"
                    : $"+{((p.Coefficient - 1m) * 100m):0} %")) +
            (v.FirstRegistration == null ? " (bez dátumu prvej evidencie)" : "") +
            (altFuel ? ", alternatívny pohon −50 %"
                : v.AlternativeFuel ? " (alternatívny pohon: zníženie o 50 % patrí od ZO 2025 len kategóriám L, M1 a N1 – § 7 ods. 2)" : "");
        // The sum of already floored parts, with no further rounding.
        return (parts.Sum(p => p.Tax), parts.Sum(p => p.Months), method);
    }

    // Expected tax for the year: the annual (reduced) rate with January's coefficient
    // for every vehicle in use on 1 January and registered by the end of January.
    public static decimal ExpectedTax(IEnumerable<Vehicle> vehicles, IReadOnlyList<VehicleTaxRate> rates, int year)
    {
        var yearStart = new DateOnly(year, 1, 1);
        decimal sum = 0m;
        foreach (var v in vehicles)
        {
            if (v.TaxExempt) continue;
            // The vehicle must be in use on 1 January itself and registered by 31 January.
            if (v.BusinessFrom is { } f && f > yearStart) continue;
            if (v.BusinessTo is { } to && to < yearStart) continue;
            if (v.FirstRegistration is { } reg && reg > new DateOnly(year, 1, 31)) continue;
            if (RateOf(v, rates, year).Rate is not { } rate) continue;
            // This copy keeps only the fields Parts reads and limits use to January, so Parts
            // yields at most one part.
            var january = new Vehicle
            {
                Category = v.Category, AlternativeFuel = v.AlternativeFuel,
                FirstRegistration = v.FirstRegistration,
                BusinessFrom = yearStart, BusinessTo = new DateOnly(year, 1, 31),
                FuelType = v.FuelType,
            };
            // ReducedRate is the annual amount, not January's twelfth, so the sum is a full-year
            // estimate.
            if (Parts(january, rate, year).FirstOrDefault() is { } part) sum += part.ReducedRate;
        }
        return Money.R2(sum);
    }

    public const decimal QuarterlyThreshold = 700m;
    public const decimal MonthlyThreshold = 8300m;

    // Expected tax ≤ 700 → no advances; ≤ 8300 → 4 quarterly advances due at the end of
    // each quarter; above → 12 monthly advances due at the end of each month.
    public static VehicleTaxAdvances Advances(decimal expectedTax, int year)
    {
        // The thresholds are inclusive: exactly 700 means no advances, and exactly 8300 means
        // quarterly.
        if (expectedTax <= QuarterlyThreshold)
            return new VehicleTaxAdvances("none", 0m, new List<DateOnly>());
        if (expectedTax <= MonthlyThreshold)
            return new VehicleTaxAdvances("quarterly", Floor2(expectedTax / 4m),
                new List<DateOnly> { new(year, 3, 31), new(year, 6, 30), new(year, 9, 30), new(year, 12, 31) });
        return new VehicleTaxAdvances("monthly", Floor2(expectedTax / 12m),
            Enumerable.Range(1, 12).Select(m => new DateOnly(year, m, DateTime.DaysInMonth(year, m))).ToList());
    }

    // ---- Report -------------------------------------------------------------------

    // The year's report over the company cars: one row per vehicle, totals, advances,
    // the filer's identification and the current posting.
    public static async Task<VehicleTaxReport> ReportAsync(AppDbContext db, Guid companyId, int year)
    {
        var rates = await RatesAsync(db, companyId);
        var vehicles = await db.Vehicles.Where(v => v.IsCompanyCar).OrderBy(v => v.Plate).ToListAsync();
        var inv = System.Globalization.CultureInfo.InvariantCulture;

        var rows = new List<VehicleTaxRow>();
        foreach (var v in vehicles)
        {
            var (rate, rateRef, warning) = RateOf(v, rates, year);
            // A null rate without a warning means Pick found no band, because the maintained table
            // lacks that kind or axle band.
            if (rate is null && warning is null) warning = "Číselník sadzieb nemá pásmo pre toto vozidlo – obnovte sadzby v Nastavení.";
            decimal tax = 0m;
            int months = 0;
            string method = "–";
            List<VehicleTaxPart>? parts = null;
            if (rate is { } r)
            {
                (tax, months, method) = Compute(v, r, year);
                // An exempt vehicle gets an empty list. Null means no rate was found.
                parts = v.TaxExempt ? new List<VehicleTaxPart>() : Parts(v, r, year);
            }
            // Start and end of the taxed period when it is shorter than the year.
            var taxed = TaxedMonths(v, year);
            // From is set only when taxing starts after January, and To only when it ends before
            // December. Null means the year's own edge.
            DateOnly? from = taxed.Count > 0 && taxed[0].Month > 1 ? new DateOnly(year, taxed[0].Month, 1) : null;
            DateOnly? to = taxed.Count > 0 && taxed[^1].Month < 12 ? new DateOnly(year, taxed[^1].Month, DateTime.DaysInMonth(year, taxed[^1].Month)) : null;

            // The value the rate was chosen by.
            var weight = v.MaxWeightTons?.ToString("0.##", inv) ?? "?";
            // Before 2025 any electric vehicle is labelled as electric. From 2025 only passenger
            // and N1, so an electric N2 shows its weight.
            string rateBasis = IsZeroRateElectric(v) || (year < NewAgeLadderFromYear && v.FuelType == FuelType.Electric)
                ? "elektromobil" + (v.PowerKw is { } kW ? " " + kW.ToString("0.##", inv) + " kW" : "")
                : IsPassenger(v) ? (v.EngineCm3 is { } cm3 ? cm3.ToString("#,0", inv).Replace(',', ' ') + " cm³" : "?")
                : IsTrailer(v) && year >= NewAgeLadderFromYear ? "prípojné vozidlo " + Cat(v)
                : IsTractor(v) && year >= NewAgeLadderFromYear ? $"jazdná súprava {weight} t, {v.Axles?.ToString() ?? "?"} nápravy ťahača, {(v.AirSuspension ? "vzduchové pruženie" : "iné pruženie")}"
                : (Is(v, "M3") || Is(v, "N3")) && year >= NewAgeLadderFromYear ? $"{weight} t, {v.Axles?.ToString() ?? "?"} nápravy, {(v.AirSuspension ? "vzduchové pruženie" : "iné pruženie")}"
                : $"{weight} t, {v.Axles?.ToString() ?? "?"} nápravy";

            rows.Add(new VehicleTaxRow(v.Id, v.Plate, (v.Brand + " " + v.Model).Trim(), v.Category,
                v.FuelType, rateBasis, rate, v.FirstRegistration, months, method, v.AlternativeFuel, v.TaxExempt, tax, warning, rateRef, parts, from, to));
        }

        decimal total = Money.R2(rows.Sum(r => r.Tax));
        decimal expected = ExpectedTax(vehicles, rates, year);
        var company = await db.Companies.FindAsync(companyId);
        var identification = company == null ? null : new VehicleTaxIdentification(
            company.Dic ?? "", company.IcDph, company.TaxOfficeCode ?? "", company.Name,
            company.Street ?? "", company.Zip ?? "", company.City ?? "", company.Phone, company.Email);
        var posting = await PostedAsync(db, year);
        string basis = year >= NewAgeLadderFromYear
            ? "Sadzby podľa § 6 a príloh zákona č. 361/2014 Z. z. v znení zákona č. 357/2024 Z. z.: osobné vozidlá príloha č. 1 (upraviteľná v Nastavení), N1 príloha č. 1a, M2 a N2 č. 1b, M3 a N3 (BA, BB) č. 1c, ťahač N3 (BC, BD) č. 1d, prípojné vozidlá č. 1e. Úprava podľa veku vozidla podľa § 7 ods. 1 (100 % prvých 36 mesiacov, potom +10 / +20 / +30 / +40 / +50 %; nie pre kategóriu O), sumy zaokrúhlené na eurocenty nadol (§ 12). Preddavky z predpokladanej dane k 1. januáru (§ 10 ods. 2)."
            : "Sadzby podľa prílohy č. 1 zákona č. 361/2014 Z. z. v znení do 31. 12. 2024 (číselník v Nastavení), úprava podľa veku vozidla podľa § 7 v znení do 31. 12. 2024; sumy zaokrúhlené na eurocenty nadol (§ 12).";
        // The return is due 31 January of the next year. The last argument estimates next year
        // with the same vehicles and rates.
        return new VehicleTaxReport(year, rows, total, Advances(expected, year), new DateOnly(year + 1, 1, 31),
            basis, identification, posting, expected, ExpectedTax(vehicles, rates, year + 1));
    }

    private static async Task<VehicleTaxPosting?> PostedAsync(AppDbContext db, int year)
    {
        var entry = await db.JournalEntries.Include(x => x.Lines)
            .FirstOrDefaultAsync(x => x.Origin == Origin + year);
        return entry == null ? null
            : new VehicleTaxPosting(entry.Id, entry.Number, entry.Date,
                Money.R2(entry.Lines.Sum(l => l.Debit)), entry.IsLocked);
    }

    // Posts the year's tax as an expense against the tax liability, one entry per year.
    // Every warning must be resolved first, and a zero tax is not posted.
    public static async Task<VehicleTaxPosting> PostAsync(AppDbContext db, DocumentService docs, Guid companyId, int year)
    {
        // This allows one entry per year: the existing entry must be removed before posting again.
        if (await PostedAsync(db, year) != null)
            throw ApiException.Conflict($"Daň z motorových vozidiel za rok {year} je už zaúčtovaná – najprv zaúčtovanie zrušte.");
        var report = await ReportAsync(db, companyId, year);
        // Any warning blocks posting, including a band missing from the rate table.
        var warnings = report.Rows.Where(r => r.Warning != null).ToList();
        if (warnings.Count > 0)
            throw ApiException.BadRequest("Doplňte údaje vozidiel: " + string.Join("; ", warnings.Select(r => r.Plate + " – " + r.Warning)));
        if (report.Total <= 0m)
            throw ApiException.BadRequest($"Daň z motorových vozidiel za rok {year} je nulová – nie je čo zaúčtovať.");
        var fy = await FiscalYears.ByYearAsync(db, companyId, year);
        // The entry is dated at the fiscal year end when one is defined, otherwise 31 December.
        var date = fy?.To ?? new DateOnly(year, 12, 31);
        await docs.EnsureOpenPeriodAsync(date);
        var text = $"Daň z motorových vozidiel za rok {year}";
        var lines = new List<JournalLine>
        {
            DocumentService.Line(ExpenseAccount, report.Total, 0m, null, text),
            DocumentService.Line(LiabilityAccount, 0m, report.Total, null, text),
        };
        await AssetEndpoints.EnsureAccounts(db, companyId, lines);
        var entry = await docs.CreateEntryAsync(date, text, lines, null, "DMV", isSystem: true);
        // This key is what PostedAsync and UnpostAsync look up. It is saved together with the
        // entry.
        entry.Origin = Origin + year;
        await db.SaveChangesAsync();
        return new VehicleTaxPosting(entry.Id, entry.Number, entry.Date, report.Total, entry.IsLocked);
    }

    public static async Task UnpostAsync(AppDbContext db, int year)
    {
        var entry = await db.JournalEntries.Include(x => x.Lines)
            .FirstOrDefaultAsync(x => x.Origin == Origin + year)
            ?? throw ApiException.NotFound($"Zaúčtovanie dane z motorových vozidiel za rok {year}");
        // An entry in a locked period cannot be removed.
        if (entry.IsLocked) throw ApiException.Conflict("Zápis dane z motorových vozidiel je v uzamknutom období.");
        db.JournalEntries.Remove(entry);
        await db.SaveChangesAsync();
    }

    public static void MapVehicleTax(this Microsoft.AspNetCore.Routing.RouteGroupBuilder g)
    {
        var vt = g.MapGroup("/vehicle-tax");
        vt.MapGet("/rates", async (AppDbContext db, ICompanyContext cc) =>
            Results.Ok((await RatesAsync(db, cc.RequireCompany())).Select(Dto).ToList()));
        // Replace the whole table.
        vt.MapPut("/rates", async (VehicleTaxRatesInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            if (input.Rates.Count == 0)
                throw ApiException.BadRequest("Zadajte aspoň jednu sadzbu.");
            // An UpTo of 0 is allowed; it marks the open band.
            if (input.Rates.Any(x => x.AnnualRate < 0m || x.UpTo < 0m))
                throw ApiException.BadRequest("Sadzby a hranice pásiem nesmú byť záporné.");
            db.VehicleTaxRates.RemoveRange(await db.VehicleTaxRates.ToListAsync());
            int n = 0;
            // SortOrder follows kind, axles and limit, with the open row last. Commercial axles
            // are clamped to 2–4 to match BaseRate's bands, so 5 becomes 4. Passenger axles are
            // always 0.
            foreach (var x in input.Rates.OrderBy(x => x.Kind).ThenBy(x => x.Axles)
                .ThenBy(x => x.UpTo == 0 ? decimal.MaxValue : x.UpTo))
                db.VehicleTaxRates.Add(new VehicleTaxRate
                {
                    CompanyId = companyId,
                    Kind = x.Kind,
                    Axles = x.Kind == VehicleTaxKind.Passenger ? 0 : Math.Clamp(x.Axles, 2, 4),
                    UpTo = x.UpTo,
                    AnnualRate = Money.R2(x.AnnualRate),
                    SortOrder = n++,
                });
            await db.SaveChangesAsync();
            return Results.Ok((await db.VehicleTaxRates.OrderBy(x => x.SortOrder).ToListAsync()).Select(Dto).ToList());
        });
        // Reset to the default table.
        vt.MapPost("/rates/reset", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // All rows are dropped and the defaults added in one save.
            db.VehicleTaxRates.RemoveRange(await db.VehicleTaxRates.ToListAsync());
            db.VehicleTaxRates.AddRange(DefaultRates(companyId));
            await db.SaveChangesAsync();
            return Results.Ok((await db.VehicleTaxRates.OrderBy(x => x.SortOrder).ToListAsync()).Select(Dto).ToList());
        });
        vt.MapPost("/{year:int}/post", async (int year, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
            Results.Ok(await PostAsync(db, docs, cc.RequireCompany(), year)));
        vt.MapDelete("/{year:int}/post", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            await UnpostAsync(db, year);
            return Results.NoContent();
        });
        g.MapGet("/reports/vehicle-tax", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // A missing or non-numeric year falls back to the current year.
            int year = int.TryParse(req.Query["year"], out var y) ? y : DateTime.Today.Year;
            return Results.Ok(await ReportAsync(db, cc.RequireCompany(), year));
        });
        g.MapGet("/reports/vehicle-tax/xml", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            int year = int.TryParse(req.Query["year"], out var y) ? y : DateTime.Today.Year;
            var (xml, filename) = await FilingXmlVehicleTax.ForIdAsync(db, cc, $"year:{year}",
                req.Query["paid"].FirstOrDefault(), DateOnly.FromDateTime(DateTime.Today));
            return Results.File(System.Text.Encoding.UTF8.GetBytes(xml), "application/xml", filename);
        });
    }

    private static VehicleTaxRateDto Dto(VehicleTaxRate x) =>
        new(x.Id, x.Kind, x.Axles, x.UpTo, x.AnnualRate, x.SortOrder);
}
