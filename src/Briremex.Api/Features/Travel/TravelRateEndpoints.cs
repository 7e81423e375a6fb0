/*
 * Serves a company's table of travel-expense rates over HTTP. One route returns the rates in force
 * for an optional date, and three routes read, replace or reset the company's stored rate periods.
 * Reading goes through TravelRates, while replacing and resetting write TravelRatePeriod entities
 * through the same AppDbContext. Each period route passes the id from
 * ICompanyContext.RequireCompany to its helper. It then maps the result through Dto, so every
 * response comes back sorted by ValidFrom, with each row flagged when it matches a built-in
 * period.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briremex.Api.Domain;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features.Travel
{
    /// <summary>
    /// Jedno obdobie platnosti sadzieb od dátumu <see cref="ValidFrom"/>.
    /// Je to payload nahrádzania číselníka, kópia riadku
    /// <see cref="TravelRatePeriodDto"/> bez identifikátora.
    /// </summary>
    public record TravelRatePeriodInput(
        DateOnly ValidFrom,
        decimal MealAllowance5To12,
        decimal MealAllowance12To18,
        decimal MealAllowanceOver18,
        decimal VehicleRatePerKmCar,
        decimal VehicleRatePerKmMotorcycle,
        string Source);
}

namespace Briremex.Api.Features.Travel
{
    /// <summary>
    /// Jedno obdobie číselníka sadzieb <see cref="TravelRates"/>. Ak je
    /// <see cref="IsDefault"/>, riadok sa zhoduje s niektorým vstavaným
    /// obdobím.
    /// </summary>
    public record TravelRatePeriodDto(
        Guid Id,
        DateOnly ValidFrom,
        decimal MealAllowance5To12,
        decimal MealAllowance12To18,
        decimal MealAllowanceOver18,
        decimal VehicleRatePerKmCar,
        decimal VehicleRatePerKmMotorcycle,
        string Source,
        bool IsDefault);
}

namespace Briremex.Api.Features.Travel
{
    /// <summary>
    /// Číselník sadzieb náhrad na služobnú cestu: <c>GET /rates</c>
    /// plus údržba období firmy.
    /// </summary>
    public static class TravelRateEndpoints
    {
        /// <summary>
        /// The routes are relative to the group passed in, so their full paths depend on how the
        /// caller built that group.
        /// </summary>
        public static void MapTravelRates(RouteGroupBuilder rates)
        {
            rates.MapGet(
                "/rates",
                async (
                    DateOnly? date,
                    AppDbContext db,
                    ICompanyContext cc) =>
                {
                    // The returned company id is not used here; the call is made only for its own
                    // effect before the table is loaded.
                    cc.RequireCompany();

                    // The optional date is passed to Snapshot unchanged, including when it is
                    // null.
                    var table = await TravelRates.LoadAsync(db);
                    return Results.Ok(TravelRates.Snapshot(date, table));
                });

            rates.MapGet(
                "/rates/periods",
                async (AppDbContext db, ICompanyContext cc) =>
                {
                    // Reading uses EnsureSeededAsync with the company id rather than a plain
                    // query, the same call that ResetAsync uses to refill the periods.
                    var rows = await TravelRates.EnsureSeededAsync(
                        db, cc.RequireCompany());

                    return Results.Ok(Dto(rows));
                });

            rates.MapPut(
                "/rates/periods",
                async (List<TravelRatePeriodInput> input, AppDbContext db,
                       ICompanyContext cc) =>
                {
                    var rows = await ReplaceAsync(db, cc.RequireCompany(), input);

                    return Results.Ok(Dto(rows));
                });

            rates.MapPost(
                "/rates/periods/reset",
                async (AppDbContext db, ICompanyContext cc) =>
                {
                    var rows = await ResetAsync(db, cc.RequireCompany());

                    return Results.Ok(Dto(rows));
                });
        }

        /// <summary>
        /// Nahradí celú zostavu období firmy. Vstup sa pred uložením overí
        /// (nezáporné sadzby, rastúce stravné, vyplnený a jedinečný dátum).
        /// </summary>
        public static async Task<List<TravelRatePeriod>> ReplaceAsync(
            AppDbContext db, Guid companyId, List<TravelRatePeriodInput> input)
        {
            // Errors are collected for the whole list before anything is thrown, keyed by row
            // index such as "[2].validFrom", so the client sees every bad row at once.
            var errors = new Dictionary<string, string[]>();

            if (input.Count == 0)
            {
                errors["periods"] = ["Číselník musí mať aspoň jedno obdobie."];
            }

            for (var i = 0; i < input.Count; i++)
            {
                var row = input[i];
                var prefix = $"[{i}]";

                // The ascending meal check runs only when no amount is negative, so a row gets at
                // most one of the two amount errors. For example, 10, 8, 12 fails because 10 > 8,
                // while equal values such as 8, 8, 12 pass.
                if (row.MealAllowance5To12 < 0 || row.MealAllowance12To18 < 0
                    || row.MealAllowanceOver18 < 0
                    || row.VehicleRatePerKmCar < 0 || row.VehicleRatePerKmMotorcycle < 0)
                {
                    errors[prefix + ".amounts"] = ["Sadzby nesmú byť záporné."];
                }
                else if (row.MealAllowance5To12 > row.MealAllowance12To18
                         || row.MealAllowance12To18 > row.MealAllowanceOver18)
                {
                    errors[prefix + ".mealAllowance"] =
                        ["Stravné musí s trvaním cesty rásť (5 – 12 h ≤ 12 – 18 h ≤ nad 18 h)."];
                }

                // default(DateOnly) is 1 January of year 1 and is treated as a missing date.
                if (row.ValidFrom == default)
                {
                    errors[prefix + ".validFrom"] = ["Zadajte dátum začiatku platnosti obdobia."];
                }
                else if (input.Take(i).Any(y => y.ValidFrom == row.ValidFrom))
                {
                    // Only earlier rows are compared, so the error falls on the later copies of a
                    // date: with dates A, B, A only "[2].validFrom" is set.
                    errors[prefix + ".validFrom"] =
                        [$"Obdobie od {row.ValidFrom:d. M. yyyy} je v zozname dvakrát."];
                }
            }

            // When validation fails, nothing is read from or written to the database.
            if (errors.Count > 0)
            {
                throw ApiException.Validation(errors);
            }

            // All stored periods are loaded so that those left out of the input can be deleted at
            // the end.
            var existing = await db.TravelRatePeriods.ToListAsync();
            var rows = new List<TravelRatePeriod>();

            foreach (var row in input.OrderBy(x => x.ValidFrom))
            {
                // A stored period with the same date keeps its entity and Id, and only its amounts
                // and Source are overwritten. A date not yet stored gets a new entity carrying the
                // company id.
                var entity = existing.FirstOrDefault(e => e.ValidFrom == row.ValidFrom);

                if (entity is null)
                {
                    entity = new TravelRatePeriod { CompanyId = companyId, ValidFrom = row.ValidFrom };
                    db.TravelRatePeriods.Add(entity);
                }

                entity.MealAllowance5To12 = row.MealAllowance5To12;
                entity.MealAllowance12To18 = row.MealAllowance12To18;
                entity.MealAllowanceOver18 = row.MealAllowanceOver18;
                entity.VehicleRatePerKmCar = row.VehicleRatePerKmCar;
                entity.VehicleRatePerKmMotorcycle = row.VehicleRatePerKmMotorcycle;
                // A null Source is stored as an empty string, and surrounding whitespace is
                // removed.
                entity.Source = (row.Source ?? "").Trim();
                rows.Add(entity);
            }

            // Each loaded period not reused for an input date is deleted. Additions, updates and
            // deletions are then saved together in this one SaveChangesAsync.
            db.TravelRatePeriods.RemoveRange(existing.Where(e => !rows.Contains(e)));
            await db.SaveChangesAsync();

            // The list is in ValidFrom order because the input was sorted before the loop.
            return rows;
        }

        /// <summary>
        /// Zmaže obdobia firmy a znovu ich naplní vstavanými sadzbami.
        /// </summary>
        public static async Task<List<TravelRatePeriod>> ResetAsync(
            AppDbContext db, Guid companyId)
        {
            var existing = await db.TravelRatePeriods.ToListAsync();
            db.TravelRatePeriods.RemoveRange(existing);
            // The deletion is saved on its own before EnsureSeededAsync runs, so the refill starts
            // from an empty set.
            await db.SaveChangesAsync();

            return await TravelRates.EnsureSeededAsync(db, companyId);
        }

        /// <summary>
        /// Prevedie obdobia na dátové objekty zoradené podľa dátumu platnosti.
        /// </summary>
        public static List<TravelRatePeriodDto> Dto(IEnumerable<TravelRatePeriod> rows)
        {
            // IsDefault is true when SameAs matches the row to any built-in period in
            // TravelRates.Periods. Id and all amounts still come from the stored row.
            return rows.OrderBy(x => x.ValidFrom)
                .Select(x => new TravelRatePeriodDto(
                    x.Id,
                    x.ValidFrom,
                    x.MealAllowance5To12,
                    x.MealAllowance12To18,
                    x.MealAllowanceOver18,
                    x.VehicleRatePerKmCar,
                    x.VehicleRatePerKmMotorcycle,
                    x.Source,
                    TravelRates.Periods.Any(p => TravelRates.SameAs(p, x))))
                .ToList();
        }
    }
}
