using System.Globalization;
using System.Collections.Generic;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features;

public sealed class TravelRateTable
{
    // Active periods, ordered by ValidFrom.
    public IReadOnlyList<TravelRatePeriod> Periods { get; }

    public TravelRateTable(IEnumerable<TravelRatePeriod> periods)
    {
        // Sorted so that For can take the last match; the list is materialized once here.
        Periods = periods.OrderBy(p => p.ValidFrom).ToList();
        // Throwing on empty lets For always fall back to Periods[0].
        if (Periods.Count == 0)
        {
            throw new InvalidOperationException("Sadzby cestovných náhrad: číselník nemá žiadne obdobie.");
        }
    }

    // Pure lookup: the latest period whose ValidFrom <= date; falls back to the earliest period
    // for dates before it.
    public TravelRatePeriod For(DateOnly date) =>
        Periods.LastOrDefault(p => p.ValidFrom <= date) ?? Periods[0];
}

// Compatibility facade over the built-in default plus DB-backed period selection.
public static class TravelRates
{
    // Date the figures were verified.
    public static readonly DateOnly VerifiedOn = new(2026, 7, 26);

    // Start of the December-2026 period.
    public static readonly DateOnly December2026 = new(2026, 12, 1);

    // Migration id under which the December-2026 period is seeded.
    public const string December2026Migration = "TravelRatePeriods2026Dec";

    // Note appended to the Source of periods whose firm-kept amounts exceed the table's figures.
    public const string KeptHigherNote = " – ponechané vyššie sumy firmy z predchádzajúceho obdobia";

    /// <summary>
    /// Entries must stay in ValidFrom order, because Configure edits the last one. Motorcycle rates
    /// are 30 % of the car rate: 0.2106 × 0.3 = 0.06318 per km.
    /// </summary>
    public static List<TravelRatePeriod> Periods { get; } =
    [
        new TravelRatePeriod
        {
            ValidFrom = new DateOnly(2026, 1, 1),
            MealAllowance5To12 = 5.90m,
            MealAllowance12To18 = 7.90m,
            MealAllowanceOver18 = 11.60m,
            VehicleRatePerKmCar = 0.2106m,
            VehicleRatePerKmMotorcycle = 0.2106m * 0.3m,
            Source = Verified("MPSVR normatívy, z.z. č. 580/2025 — sadzby platné od 1.1.2026"),
        },
        new TravelRatePeriod
        {
            ValidFrom = December2026,
            MealAllowance5To12 = 6.20m,
            MealAllowance12To18 = 7.90m,
            MealAllowanceOver18 = 11.60m,
            VehicleRatePerKmCar = 0.3058m,
            VehicleRatePerKmMotorcycle = 0.3058m * 0.3m,
            Source = Verified("MPSVR normatívy, z.z. č. 580/2025 — sadzby platné od 1.12.2026 (zostali vyššie sumy)"),
        },
    ];

    // Figures of earlier table versions; company rows still matching one are rewritten by
    // UpgradeCompanyTablesAsync.
    public static IReadOnlyList<TravelRatePeriod> Superseded { get; } =
    [

    ];

    private static string Verified(string source, DateOnly? on = null)
    {
        var d = on ?? VerifiedOn;
        // Appends the check date as day. month. year without leading zeros.
        return $"{source} (overené {d.Day}. {d.Month}. {d.Year})";
    }

    private static TravelRatePeriod Period(DateOnly from, decimal meal5To12, decimal meal12To18,
        decimal mealOver18, decimal car, decimal motorcycle, string source) =>
        new()
        {
            ValidFrom = from,
            MealAllowance5To12 = meal5To12,
            MealAllowance12To18 = meal12To18,
            MealAllowanceOver18 = mealOver18,
            VehicleRatePerKmCar = car,
            VehicleRatePerKmMotorcycle = motorcycle,
            Source = source,
        };

    // The built-in table of default periods.
    public static TravelRateTable Default => new(Periods);

    // Resolves the period in effect on a date from the built-in default.
    public static TravelRatePeriod For(DateOnly date) => Default.For(date);

    // Default in effect today.
    public static TravelRatePeriod Current => For(DateOnly.FromDateTime(DateTime.Today));

    // Query-time lookup: one query, no seeding, no writes. Falls back to the built-in default
    // when no rows exist.
    public static async Task<TravelRateTable> LoadAsync(AppDbContext db)
    {
        var rows = await db.TravelRatePeriods.OrderBy(x => x.ValidFrom).ToListAsync();
        // An empty result falls back to the built-in table, so callers always get at least one
        // period.
        return rows.Count == 0 ? Default : new TravelRateTable(rows);
    }

    // Mutation paths only: seed this company's schedule if it has no rows yet, and return its rows.
    public static async Task<List<TravelRatePeriod>> EnsureSeededAsync(AppDbContext db, Guid companyId)
    {
        var rows = await db.TravelRatePeriods.OrderBy(x => x.ValidFrom).ToListAsync();
        if (rows.Count > 0)
        {
            return rows;
        }
        // The rows are copies, not the shared Periods objects, so later Configure calls do not
        // alter stored rows.
        rows = Periods.Select(p => Copy(p, companyId)).ToList();
        db.TravelRatePeriods.AddRange(rows);
        await db.SaveChangesAsync();
        return rows;
    }

    // Pushes this table's periods into every company's history: adds each missing period and
    // rewrites a row that still matches a superseded version of the same period. Idempotent.
    public static async Task<int> UpgradeCompanyTablesAsync(AppDbContext db)
    {
        // IgnoreQueryFilters reaches every company's rows, not only the current one.
        var existing = await db.TravelRatePeriods.IgnoreQueryFilters().ToListAsync();
        var changed = 0;
        foreach (var companyRows in existing.GroupBy(r => r.CompanyId))
        {
            foreach (var p in Periods)
            {
                var row = companyRows.FirstOrDefault(r => r.ValidFrom == p.ValidFrom);
                if (row is null)
                {
                    db.TravelRatePeriods.Add(Copy(p, companyRows.Key));
                    changed++;
                }
                else if (!SameAs(row, p) && Superseded.Any(s => SameAs(row, s)))
                {
                    Assign(row, p);
                    changed++;
                }
            }
        }
        // Saves only when something changed. A second run finds every period present and returns
        // 0.
        if (changed > 0)
        {
            await db.SaveChangesAsync();
        }
        return changed;
    }

    // Adds to every company's history each table period with ValidFrom >= `from` that it lacks;
    // a new period keeps the higher of its own and the preceding row's figures. Idempotent.
    public static async Task<int> AddNewPeriodsAsync(AppDbContext db, DateOnly from)
    {
        var existing = await db.TravelRatePeriods.IgnoreQueryFilters().ToListAsync();
        var added = 0;
        // Only companies that already have rows appear here. A company with none gets nothing and
        // is seeded in full by EnsureSeededAsync.
        foreach (var companyRows in existing.GroupBy(r => r.CompanyId))
        {
            var rows = companyRows.ToList();
            foreach (var p in Periods.Where(p => p.ValidFrom >= from).ToList())
            {
                if (rows.Any(r => r.ValidFrom == p.ValidFrom))
                {
                    continue;
                }
                var newRow = Copy(p, companyRows.Key);
                // The predecessor is this company's latest row before the date, which may hold
                // figures the company changed.
                var prev = rows.Where(r => r.ValidFrom < p.ValidFrom).MaxBy(r => r.ValidFrom);
                if (prev is not null)
                {
                    newRow.MealAllowance5To12 = Math.Max(p.MealAllowance5To12, prev.MealAllowance5To12);
                    newRow.MealAllowance12To18 = Math.Max(p.MealAllowance12To18, prev.MealAllowance12To18);
                    newRow.MealAllowanceOver18 = Math.Max(p.MealAllowanceOver18, prev.MealAllowanceOver18);
                    newRow.VehicleRatePerKmCar = Math.Max(p.VehicleRatePerKmCar, prev.VehicleRatePerKmCar);
                    newRow.VehicleRatePerKmMotorcycle = Math.Max(p.VehicleRatePerKmMotorcycle, prev.VehicleRatePerKmMotorcycle);
                    // Source was copied from the table, so SameAs fails only when a figure was
                    // raised, and only then is the note appended. For example, a table value of
                    // 6.20 after a company row of 6.50 keeps 6.50 and gets the note.
                    if (!SameAs(newRow, p))
                    {
                        newRow.Source = p.Source + KeptHigherNote;
                    }
                }
                db.TravelRatePeriods.Add(newRow);
                // Added to the working list so a later period in the same run takes this new row
                // as its predecessor.
                rows.Add(newRow);
                added++;
            }
        }
        if (added > 0)
        {
            await db.SaveChangesAsync();
        }
        return added;
    }

    // Field-wise equality of ValidFrom, Source and all figures.
    public static bool SameAs(TravelRatePeriod a, TravelRatePeriod b) =>
        a.ValidFrom == b.ValidFrom
        && a.MealAllowance5To12 == b.MealAllowance5To12
        && a.MealAllowance12To18 == b.MealAllowance12To18
        && a.MealAllowanceOver18 == b.MealAllowanceOver18
        && a.VehicleRatePerKmCar == b.VehicleRatePerKmCar
        && a.VehicleRatePerKmMotorcycle == b.VehicleRatePerKmMotorcycle
        && a.Source == b.Source;

    // A table period as a company row: identical figures and Source, stamped with the company.
    public static TravelRatePeriod Copy(TravelRatePeriod p, Guid companyId)
    {
        var row = new TravelRatePeriod
        {
            CompanyId = companyId,
            ValidFrom = p.ValidFrom,
        };
        // Assign covers the figures and Source; ValidFrom and CompanyId are set above.
        Assign(row, p);
        return row;
    }

    // Overwrite a company row's figures and Source from a table period; ValidFrom is left as is.
    private static void Assign(TravelRatePeriod row, TravelRatePeriod p)
    {
        row.MealAllowance5To12 = p.MealAllowance5To12;
        row.MealAllowance12To18 = p.MealAllowance12To18;
        row.MealAllowanceOver18 = p.MealAllowanceOver18;
        row.VehicleRatePerKmCar = p.VehicleRatePerKmCar;
        row.VehicleRatePerKmMotorcycle = p.VehicleRatePerKmMotorcycle;
        row.Source = p.Source;
    }

    // Compatibility accessors for callers that still read the current default period.
    public static decimal MealAllowance5To12 => Current.MealAllowance5To12;
    /// <summary>
    /// Each access resolves today's period anew, so the value changes once a new ValidFrom is
    /// reached.
    /// </summary>
    public static decimal MealAllowance12To18 => Current.MealAllowance12To18;
    public static decimal MealAllowanceOver18 => Current.MealAllowanceOver18;

    // Breakfast/lunch/dinner reduction percentages, set through Configure().
    public static decimal BreakfastReductionPct { get; set; }
    public static decimal LunchReductionPct { get; set; }
    public static decimal DinnerReductionPct { get; set; }

    public static decimal VehicleRatePerKmCar => Current.VehicleRatePerKmCar;
    public static decimal VehicleRatePerKmMotorcycle => Current.VehicleRatePerKmMotorcycle;

    /// <summary>
    /// These settings, like the reduction percentages, stay 0 until Configure sets them. They apply
    /// to every period alike.
    /// </summary>
    public static decimal MinHoursForMealAllowance { get; set; }

    // Overrides the latest default period and the remaining settings from configuration keys.
    public static void Configure(Microsoft.Extensions.Configuration.IConfiguration section)
    {
        // A missing or unparseable key yields null, which keeps the present value. Numbers use the
        // invariant culture's dot.
        decimal? Get(string key) => decimal.TryParse(section[key], NumberStyles.Any, CultureInfo.InvariantCulture, out var v)
        ? v
        : null;
        // Last() is the latest period only because Periods is listed in ValidFrom order. This
        // mutates the shared object, so every Default table built afterwards sees the change. Rows
        // already copied into the database keep their figures.
        var current = Periods.Last();
        current.MealAllowance5To12 = Get("MealAllowance5To12") ?? current.MealAllowance5To12;
        current.MealAllowance12To18 = Get("MealAllowance12To18") ?? current.MealAllowance12To18;
        current.MealAllowanceOver18 = Get("MealAllowanceOver18") ?? current.MealAllowanceOver18;
        current.VehicleRatePerKmCar = Get("VehicleRatePerKmCar") ?? current.VehicleRatePerKmCar;
        // Each key is independent: setting the car rate does not recompute the motorcycle rate.
        current.VehicleRatePerKmMotorcycle = Get("VehicleRatePerKmMotorcycle") ?? current.VehicleRatePerKmMotorcycle;
        BreakfastReductionPct = Get("BreakfastReductionPct") ?? BreakfastReductionPct;
        LunchReductionPct = Get("LunchReductionPct") ?? LunchReductionPct;
        DinnerReductionPct = Get("DinnerReductionPct") ?? DinnerReductionPct;
        MinHoursForMealAllowance = Get("MinHoursForMealAllowance") ?? MinHoursForMealAllowance;
    }

    // Wire output of the period in effect on a date (today by default).
    public static TravelRatesDto Snapshot(DateOnly? date = null, TravelRateTable? rates = null)
    {
        // The reduction percentages and minimum hours come from the global settings, not from the
        // chosen period.
        var p = (rates ?? Default).For(date ?? DateOnly.FromDateTime(DateTime.Today));
        return new TravelRatesDto(
            p.MealAllowance5To12,
            p.MealAllowance12To18,
            p.MealAllowanceOver18,
            BreakfastReductionPct,
            LunchReductionPct,
            DinnerReductionPct,
            p.VehicleRatePerKmCar,
            p.VehicleRatePerKmMotorcycle,
            MinHoursForMealAllowance,
            p.ValidFrom,
            p.Source);
    }
}

public record TravelRatesDto(
    decimal MealAllowance5To12,
    decimal MealAllowance12To18,
    decimal MealAllowanceOver18,
    decimal BreakfastReductionPct,
    decimal LunchReductionPct,
    decimal DinnerReductionPct,
    decimal VehicleRatePerKmCar,
    decimal VehicleRatePerKmMotorcycle,
    decimal MinHoursForMealAllowance,
    DateOnly ValidFrom,
    string Source);
