/*
 * Maps the HTTP endpoints for vehicles, trip logs and travel orders, and holds the travel-order
 * bookkeeping and PDF helpers they share. Vehicle and trip handlers validate input, copy it onto
 * entities through Apply helpers and save through AppDbContext; trip writes derive odometer
 * readings from earlier trips of the same vehicle. Travel orders go from Draft through Approved to
 * Settled, or straight from Draft to Settled. TravelCalculator results are folded into computed
 * expense items, approval can post the advance as a cash expense document, and settlement posts
 * journal lines through DocumentService and freezes the calculation as JSON, which CalcFor then
 * returns for reads and the PDF.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Travel;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Static endpoint and helper class; the public helpers (numbering, calculation, journal lines,
/// PDF) can also be called without going through HTTP.
/// </summary>
public static class TravelEndpoints
{
    /// <summary>
    /// Splits the parent group into three sub-groups, so every route below is relative to
    /// /vehicles, /trips or /travel-orders under the caller's prefix.
    /// </summary>
    public static void MapTravel(this RouteGroupBuilder g)
    {
        MapVehicles(g.MapGroup("/vehicles"));
        MapTrips(g.MapGroup("/trips"));
        MapTravelOrders(g.MapGroup("/travel-orders"));
    }

    // ===== Vozidlá (evidencia áut) =====

    private static void MapVehicles(RouteGroupBuilder v)
    {
        // Lists vehicles ordered by plate; only the exact query value active=true filters to
        // active vehicles, and any other value returns inactive ones too.
        v.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var query = db.Vehicles.AsQueryable();
            if (req.Query["active"] == "true") query = query.Where(x => x.IsActive);
            return Results.Ok(await query.OrderBy(x => x.Plate).ToListAsync());
        });

        // Returns the vehicle by primary key or a not-found error; no company check is made in
        // this handler.
        v.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            await db.Vehicles.FindAsync(id) is { } x ? Results.Ok(x) : throw ApiException.NotFound("Vozidlo"));

        // Creates a vehicle for the current company after validation and a plate uniqueness check;
        // returns 201 with the saved entity, whose Id is set by SaveChangesAsync.
        v.MapPost("", async (VehicleInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            ValidateVehicle(input);
            // Uniqueness is checked on the normalised plate, so "ab 123" and "AB-123" count as the
            // same vehicle.
            var plate = NormalizePlate(input.Plate);
            if (await db.Vehicles.AnyAsync(x => x.Plate == plate))
                throw ApiException.Conflict($"Vozidlo s ŠPZ {plate} už existuje.");

            // CompanyId is set only here at creation; ApplyVehicle never changes it, so updates
            // keep the original company.
            var x = new Vehicle { CompanyId = companyId };
            ApplyVehicle(x, input);
            db.Vehicles.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/vehicles/{x.Id}", x);
        });

        // Updates a vehicle; validation runs before the lookup, so malformed input fails with
        // validation errors even for an unknown id.
        v.MapPut("/{id:guid}", async (Guid id, VehicleInput input, AppDbContext db) =>
        {
            ValidateVehicle(input);
            var x = await db.Vehicles.FindAsync(id) ?? throw ApiException.NotFound("Vozidlo");
            var plate = NormalizePlate(input.Plate);
            // Excludes the vehicle itself so saving it with its own unchanged plate is not a
            // conflict.
            if (await db.Vehicles.AnyAsync(a => a.Plate == plate && a.Id != id))
                throw ApiException.Conflict($"Vozidlo s ŠPZ {plate} už existuje.");
            ApplyVehicle(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        // Deletion is refused while any trip log or travel order references the vehicle, so
        // history keeps its vehicle; the messages point the user to deactivating instead.
        v.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.Vehicles.FindAsync(id) ?? throw ApiException.NotFound("Vozidlo");
            if (await db.TripLogs.AnyAsync(t => t.VehicleId == id))
                throw ApiException.Conflict("Vozidlo má zapísané jazdy – namiesto zmazania ho označte ako neaktívne.");
            if (await db.TravelOrders.AnyAsync(t => t.VehicleId == id))
                throw ApiException.Conflict("Vozidlo je použité v cestovnom príkaze – namiesto zmazania ho označte ako neaktívne.");
            db.Vehicles.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Canonical plate form used both for storage and duplicate checks: trims, uppercases with the
    /// invariant culture, then strips spaces and hyphens, e.g. " ab-123 cd " becomes "AB123CD".
    /// </summary>
    private static string NormalizePlate(string s) => s.Trim().ToUpperInvariant().Replace(" ", "").Replace("-", "");

    /// <summary>
    /// Collects all field errors into one dictionary keyed by camelCase field name and throws once,
    /// so the client gets every problem in a single response rather than the first one.
    /// </summary>
    private static void ValidateVehicle(VehicleInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Plate)) errors["plate"] = ["ŠPZ je povinná."];
        if (string.IsNullOrWhiteSpace(i.Brand)) errors["brand"] = ["Značka je povinná."];
        if (i.ConsumptionPer100Km < 0) errors["consumptionPer100Km"] = ["Spotreba nesmie byť záporná."];
        if (i.OdometerStart < 0) errors["odometerStart"] = ["Stav tachometra nesmie byť záporný."];
        // Body code is optional; when given it is compared trimmed and uppercased, so " ba " is
        // accepted as BA.
        if (!string.IsNullOrWhiteSpace(i.BodyCode))
        {
            var b = i.BodyCode.Trim().ToUpperInvariant();
            if (b is not "BA" and not "BB" and not "BC" and not "BD")
                errors["bodyCode"] = ["Kód druhu karosérie zadajte BA, BB, BC alebo BD (osvedčenie o evidencii)."];
        }
        // The nullable pattern match means a missing value passes; only an actual negative number
        // is rejected.
        if (i.PowerKw is < 0) errors["powerKw"] = ["Výkon motora nesmie byť záporný."];
        if (i.MaxWeightTons is < 0) errors["maxWeightTons"] = ["Hmotnosť nesmie byť záporná."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Copies input onto the entity with normalisation: optional text becomes null when blank via
    /// Trim, required text is trimmed, and plate and codes are uppercased.
    /// </summary>
    private static void ApplyVehicle(Vehicle x, VehicleInput i)
    {
        x.Plate = NormalizePlate(i.Plate);
        x.Brand = i.Brand.Trim();
        x.Model = Trim(i.Model);
        x.FuelType = i.FuelType;
        x.ConsumptionPer100Km = i.ConsumptionPer100Km;
        x.IsCompanyCar = i.IsCompanyCar;
        x.DriverName = Trim(i.DriverName);
        x.OdometerStart = i.OdometerStart;
        x.IsActive = i.IsActive;
        x.Note = Trim(i.Note);
        // A blank category is stored as "M1"; any other value is trimmed and uppercased.
        x.Category = string.IsNullOrWhiteSpace(i.Category) ? "M1" : i.Category.Trim().ToUpperInvariant();
        x.EngineCm3 = i.EngineCm3;
        x.MaxWeightTons = i.MaxWeightTons;
        x.Axles = i.Axles;
        x.FirstRegistration = i.FirstRegistration;
        // LPG and hybrid fuel types are always flagged as alternative fuel, whatever the client
        // sent for AlternativeFuel.
        x.AlternativeFuel = i.AlternativeFuel || i.FuelType is FuelType.Lpg or FuelType.Hybrid;
        x.TaxExempt = i.TaxExempt;
        x.BusinessFrom = i.BusinessFrom;
        x.BusinessTo = i.BusinessTo;
        // Stored as null rather than empty when not given, matching the optional check in
        // ValidateVehicle.
        x.BodyCode = string.IsNullOrWhiteSpace(i.BodyCode) ? null : i.BodyCode.Trim().ToUpperInvariant();
        x.AirSuspension = i.AirSuspension;
        x.PowerKw = i.PowerKw;
    }

    // ===== Knihy jázd =====

    private static void MapTrips(RouteGroupBuilder t)
    {
        // Paged trip list: shared Filter first, then free-text search, then the total is counted
        // before sorting and paging so it reflects all matching rows.
        t.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = Filter(db.TripLogs.AsQueryable(), req);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                query = query.Where(x => x.FromPlace.Contains(s) || x.ToPlace.Contains(s) || x.Purpose.Contains(s)
                                         || (x.DriverName != null && x.DriverName.Contains(s)));
            }
            var total = await query.CountAsync();
            // Any Dir other than "desc" sorts ascending; unknown Sort keys fall to the default
            // order by date and then starting odometer, which keeps same-day trips in driving
            // order.
            var desc = q.Dir == "desc";
            query = q.Sort switch
            {
                "distanceKm" => desc ? query.OrderByDescending(x => x.DistanceKm) : query.OrderBy(x => x.DistanceKm),
                "fromPlace" => desc ? query.OrderByDescending(x => x.FromPlace) : query.OrderBy(x => x.FromPlace),
                "toPlace" => desc ? query.OrderByDescending(x => x.ToPlace) : query.OrderBy(x => x.ToPlace),
                _ => desc
                    ? query.OrderByDescending(x => x.Date).ThenByDescending(x => x.OdometerStart)
                    : query.OrderBy(x => x.Date).ThenBy(x => x.OdometerStart),
            };
            // Skip and Take come from ListQuery and are applied after ordering so paging is
            // stable.
            var items = await query.Skip(q.Skip).Take(q.Take).ToListAsync();
            return Results.Ok(new Paged<TripLog>(items, total, q.Page, q.Take));
        });

        // Prehľad jázd po vozidlách.
        t.MapGet("/summary", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Loads every filtered trip and every vehicle into memory and aggregates there; the
            // same query filters as the list apply, so e.g. month or private=false narrow the
            // summary too.
            var trips = await Filter(db.TripLogs.AsQueryable(), req).ToListAsync();
            var vehicles = await db.Vehicles.ToDictionaryAsync(v => v.Id);
            // Each group is one vehicle. Trips are sorted by date then starting odometer so the
            // first start and last end give the period's odometer span; a vehicle id missing from
            // the dictionary yields an empty plate and name.
            var rows = trips.GroupBy(x => x.VehicleId)
                .Select(g =>
                {
                    vehicles.TryGetValue(g.Key, out var v);
                    var list = g.OrderBy(x => x.Date).ThenBy(x => x.OdometerStart).ToList();
                    return new TripSummaryRow(
                        g.Key,
                        v?.Plate ?? "",
                        v == null ? "" : $"{v.Brand} {v.Model}".Trim(),
                        g.Count(),
                        g.Sum(x => x.DistanceKm),
                        g.Where(x => !x.IsPrivate).Sum(x => x.DistanceKm),
                        g.Where(x => x.IsPrivate).Sum(x => x.DistanceKm),
                        list.First().OdometerStart,
                        list.Last().OdometerEnd);
                })
                .OrderBy(r => r.Plate)
                .ToList();
            return Results.Ok(rows);
        });

        // Stav tachometra na ďalšiu jazdu: posledný koniec, inak stav pri obstaraní.
        t.MapGet("/next-odometer", async (Guid vehicleId, AppDbContext db) =>
        {
            // Returns the odometer a new trip should start from, plus the vehicle's default driver
            // for prefilling the form; vehicleId is bound from the query string.
            var v = await db.Vehicles.FindAsync(vehicleId) ?? throw ApiException.NotFound("Vozidlo");
            return Results.Ok(new { odometer = await LastOdometerAsync(db, v, null), driverName = v.DriverName });
        });

        t.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            await db.TripLogs.FindAsync(id) is { } x ? Results.Ok(x) : throw ApiException.NotFound("Jazda"));

        // Order matters: the closing check runs on the requested vehicle and date before
        // validation, and ApplyTripAsync may still reject odometer values before anything is added
        // to the context.
        t.MapPost("", async (TripLogInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var cid = cc.RequireCompany();
            await TripClosings.EnsureOpenAsync(db, input.VehicleId, input.Date);
            var v = await ValidateTripAsync(db, input);
            var x = new TripLog { CompanyId = cid };
            await ApplyTripAsync(db, x, input, v);
            db.TripLogs.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/trips/{x.Id}", x);
        });

        t.MapPut("/{id:guid}", async (Guid id, TripLogInput input, AppDbContext db) =>
        {
            var x = await db.TripLogs.FindAsync(id) ?? throw ApiException.NotFound("Jazda");
            // The closing check runs for the stored vehicle and date and again for the new ones,
            // so both the period a trip leaves and the period it moves into are covered.
            await TripClosings.EnsureOpenAsync(db, x.VehicleId, x.Date);
            await TripClosings.EnsureOpenAsync(db, input.VehicleId, input.Date);
            var v = await ValidateTripAsync(db, input);
            await ApplyTripAsync(db, x, input, v);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        t.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.TripLogs.FindAsync(id) ?? throw ApiException.NotFound("Jazda");
            // Deleting goes through the same closing check as editing, for the trip's stored
            // vehicle and date.
            await TripClosings.EnsureOpenAsync(db, x.VehicleId, x.Date);
            db.TripLogs.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Shared trip filter. A valid month parameter (yyyy-MM) takes precedence and year, from and to
    /// are then ignored; the private flag applies in both branches.
    /// </summary>
    private static IQueryable<TripLog> Filter(IQueryable<TripLog> query, HttpRequest req)
    {
        if (Guid.TryParse(req.Query["vehicleId"], out var vid)) query = query.Where(x => x.VehicleId == vid);
        var month = req.Query["month"].FirstOrDefault();
        // The month is turned into its first day by appending "-01"; the range is that day
        // inclusive up to the first day of the next month exclusive, so every day of the month is
        // included whatever its length.
        if (!string.IsNullOrWhiteSpace(month) && DateOnly.TryParseExact(month + "-01", "yyyy-MM-dd", out var m))
        {
            var mEnd = m.AddMonths(1);
            query = query.Where(x => x.Date >= m && x.Date < mEnd);
        }
        else
        {
            // Without a month, year, from and to can be combined; both from and to are inclusive
            // because trip dates have no time part.
            if (int.TryParse(req.Query["year"], out var y)) query = query.Where(x => x.Date.Year == y);
            if (DateOnly.TryParse(req.Query["from"], out var from)) query = query.Where(x => x.Date >= from);
            if (DateOnly.TryParse(req.Query["to"], out var to)) query = query.Where(x => x.Date <= to);
        }
        // Only private=false filters, leaving business trips; any other value, including true,
        // returns both kinds.
        if (req.Query["private"] == "false") query = query.Where(x => !x.IsPrivate);
        return query;
    }

    /// <summary>Posledný koniec tachometra vozidla (okrem prípadne upravovanej jazdy).</summary>
    private static async Task<decimal> LastOdometerAsync(AppDbContext db, Vehicle v, Guid? exceptTripId)
        => await db.TripLogs
               .Where(x => x.VehicleId == v.Id && x.Id != exceptTripId)
               .OrderByDescending(x => x.Date).ThenByDescending(x => x.OdometerEnd)
               .Select(x => (decimal?)x.OdometerEnd)
               .FirstOrDefaultAsync()
           ?? v.OdometerStart;

    /// <summary>
    /// Checks required text, positive distance and an existing vehicle, reporting all problems at
    /// once; returns the loaded vehicle so the caller does not query it again.
    /// </summary>
    private static async Task<Vehicle> ValidateTripAsync(AppDbContext db, TripLogInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.FromPlace)) errors["fromPlace"] = ["Miesto odchodu je povinné."];
        if (string.IsNullOrWhiteSpace(i.ToPlace)) errors["toPlace"] = ["Cieľ jazdy je povinný."];
        if (string.IsNullOrWhiteSpace(i.Purpose)) errors["purpose"] = ["Účel jazdy je povinný."];
        if (i.DistanceKm <= 0) errors["distanceKm"] = ["Počet km musí byť kladný."];
        var v = await db.Vehicles.FindAsync(i.VehicleId);
        if (v == null) errors["vehicleId"] = ["Vyberte vozidlo."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
        // The null-forgiving operator is sound because a missing vehicle adds an error and the
        // throw above leaves the method.
        return v!;
    }

    /// <summary>Skopíruje jazdu z UI a prepočíta konce tachometra. Odchádzajúci stav sa berie zo zadaného
    /// alebo z posledného konca knihy jázd.</summary>
    private static async Task ApplyTripAsync(AppDbContext db, TripLog x, TripLogInput i, Vehicle v)
    {
        // Picks the start reading used to find the preceding trip: the client's value, else for an
        // already-saved trip (any nonzero stored odometer) its current start, else null for a new
        // trip with no start given.
        var requestedStart = i.OdometerStart ?? (x.OdometerEnd > 0 || x.OdometerStart > 0 ? x.OdometerStart : (decimal?)null);
        // Candidate predecessors are this vehicle's other trips dated on or before the trip's
        // date; the trip itself is excluded so an edit does not chain onto its own old end.
        var previous = db.TripLogs.Where(t => t.VehicleId == v.Id && t.Id != x.Id && t.Date <= i.Date);
        // With a known start, same-day trips count only if they end at or below it. Example:
        // same-day trips end at 1000 and 1200 and the edited trip starts at 1000, so the
        // predecessor is the one ending at 1000, not 1200.
        if (requestedStart is { } lastStart)
            previous = previous.Where(t => t.Date < i.Date || t.OdometerEnd <= lastStart);
        // Latest predecessor by date and then highest end reading; with no earlier trip the
        // vehicle's odometer at acquisition is used.
        var prevEnd = await previous
            .OrderByDescending(t => t.Date).ThenByDescending(t => t.OdometerEnd)
            .Select(t => (decimal?)t.OdometerEnd)
            .FirstOrDefaultAsync() ?? v.OdometerStart;
        // Missing readings are filled from the chain, e.g. previous end 1200 and 35 km with no
        // readings given give start 1200 and end 1235.
        var start = i.OdometerStart ?? prevEnd;
        var end = i.OdometerEnd ?? start + i.DistanceKm;
        // TravelCalculator returns an error text or null; the error is reported under
        // odometerStart whichever reading is at fault.
        var problem = TravelCalculator.CheckOdometer(prevEnd, start, end, i.DistanceKm);
        if (problem != null)
            throw ApiException.Validation(new Dictionary<string, string[]> { ["odometerStart"] = [problem] });

        x.VehicleId = v.Id;
        x.Date = i.Date;
        x.FromPlace = i.FromPlace.Trim();
        x.ToPlace = i.ToPlace.Trim();
        x.Purpose = i.Purpose.Trim();
        x.DistanceKm = i.DistanceKm;
        x.OdometerStart = start;
        x.OdometerEnd = end;
        // A blank driver name falls back to the vehicle's default driver, which may itself be
        // null.
        x.DriverName = Trim(i.DriverName) ?? v.DriverName;
        x.IsPrivate = i.IsPrivate;
        x.Note = Trim(i.Note);
    }

    // ===== Cestovné príkazy =====

    private static void MapTravelOrders(RouteGroupBuilder o)
    {
        // Rate endpoints are registered on the same /travel-orders group before the order routes.
        TravelRateEndpoints.MapTravelRates(o);

        o.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = db.TravelOrders.AsQueryable();
            // Status is parsed case-insensitively; an unparsable value applies no status filter
            // rather than failing.
            if (Enum.TryParse<TravelOrderStatus>(req.Query["status"], true, out var st)) query = query.Where(x => x.Status == st);
            if (int.TryParse(req.Query["year"], out var y)) query = query.Where(x => x.DepartureAt.Year == y);
            if (DateTime.TryParse(req.Query["from"], out var from)) query = query.Where(x => x.DepartureAt >= from);
            // The to date is made inclusive for the whole day by comparing against midnight of the
            // following day, since DepartureAt carries a time.
            if (DateTime.TryParse(req.Query["to"], out var to)) query = query.Where(x => x.DepartureAt < to.Date.AddDays(1));
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                query = query.Where(x => x.Number.Contains(s) || x.EmployeeName.Contains(s) || x.Purpose.Contains(s) || x.Destination.Contains(s));
            }
            var total = await query.CountAsync();
            var desc = q.Dir == "desc";
            query = q.Sort switch
            {
                "number" => desc ? query.OrderByDescending(x => x.Number) : query.OrderBy(x => x.Number),
                "employeeName" => desc ? query.OrderByDescending(x => x.EmployeeName) : query.OrderBy(x => x.EmployeeName),
                "status" => desc ? query.OrderByDescending(x => x.Status) : query.OrderBy(x => x.Status),
                _ => desc ? query.OrderByDescending(x => x.DepartureAt) : query.OrderBy(x => x.DepartureAt),
            };
            // Expenses are included so the list can show meal, other and total amounts without
            // extra queries; all vehicle plates are loaded once into a dictionary for the plate
            // column.
            var items = await query.Include(x => x.Expenses).Skip(q.Skip).Take(q.Take).ToListAsync();
            var plates = await db.Vehicles.ToDictionaryAsync(v => v.Id, v => v.Plate);
            // Each row's non-meal amount is the total claim minus the meal total, rounded, so the
            // two columns add up to the total shown.
            return Results.Ok(new Paged<TravelOrderListDto>(items.Select(x => new TravelOrderListDto(
                x.Id, x.Number, x.EmployeeName, x.Purpose, x.Destination, x.DepartureAt, x.ArrivalAt, x.Transport,
                x.VehicleId != null && plates.TryGetValue(x.VehicleId.Value, out var p) ? p : null,
                x.DistanceKm, x.AdvanceAmount, MealTotal(x), Money.R2(TotalClaim(x) - MealTotal(x)), TotalClaim(x),
                x.Status, x.SettledOn)).ToList(), total, q.Page, q.Take));
        });

        // Detail view; LoadAsync throws not-found, and ToDtoAsync attaches the current or frozen
        // calculation.
        o.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(await ToDtoAsync(db, await LoadAsync(db, id))));

        // Náhľad prepočtu bez uloženia (aj pre ešte nezaložený príkaz z formulára).
        o.MapPost("/preview", async (TravelOrderInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var x = new TravelOrder();
            // keepExpenses: true stops Apply before the expense list is touched, so the unsaved
            // order has no expense items and only the trip data feeds the calculation; nothing is
            // added to the context or saved.
            Apply(x, input, keepExpenses: true);
            var v = input.VehicleId != null ? await db.Vehicles.FindAsync(input.VehicleId.Value) : null;
            return Results.Ok(TravelCalculator.Calculate(x, v, await TravelRates.LoadAsync(db)));
        });

        o.MapPost("", async (TravelOrderInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var cid = cc.RequireCompany();
            await ValidateOrderAsync(db, input);
            // The number is assigned from the departure year before the order is saved.
            var x = new TravelOrder { CompanyId = cid, Number = await NextNumberAsync(db, input.DepartureAt.Year) };
            Apply(x, input, keepExpenses: false);
            db.TravelOrders.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/travel-orders/{x.Id}", await ToDtoAsync(db, x));
        });

        o.MapPut("/{id:guid}", async (Guid id, TravelOrderInput input, AppDbContext db) =>
        {
            var x = await LoadAsync(db, id);
            // Settled orders are read-only; everything else is still editable.
            if (x.Status == TravelOrderStatus.Settled)
                throw ApiException.Conflict("Vyúčtovaný cestovný príkaz už nemožno meniť.");
            await ValidateOrderAsync(db, input);
            // Once approved, the advance may have been posted, so any change in the rounded amount
            // is refused; other fields can still change.
            if (x.Status == TravelOrderStatus.Approved && Money.R2(input.AdvanceAmount) != Money.R2(x.AdvanceAmount))
                throw ApiException.Conflict("Záloha schváleného príkazu je už zaúčtovaná – zálohu nemožno meniť.");
            // keepExpenses: false syncs the manual expense items; computed items stay until the
            // next calculation.
            Apply(x, input, keepExpenses: false);
            await db.SaveChangesAsync();
            return Results.Ok(await ToDtoAsync(db, x));
        });

        // Recomputes with the current rates and vehicle and writes the results into the computed
        // expense items, which then feed TotalClaim and the settlement lines.
        o.MapPost("/{id:guid}/calculate", async (Guid id, AppDbContext db) =>
        {
            var x = await LoadAsync(db, id);
            if (x.Status == TravelOrderStatus.Settled)
                throw ApiException.Conflict("Vyúčtovaný cestovný príkaz už nemožno prepočítať.");
            var v = x.VehicleId != null ? await db.Vehicles.FindAsync(x.VehicleId.Value) : null;
            ApplyCalculation(x, TravelCalculator.Calculate(x, v, await TravelRates.LoadAsync(db)));
            await db.SaveChangesAsync();
            return Results.Ok(await ToDtoAsync(db, x));
        });

        o.MapPost("/{id:guid}/approve", async (Guid id, TravelApproveInput? input, AppDbContext db, Features.Documents.DocumentService docs) =>
        {
            // The advance document is always in EUR, so the rate is fixed at 1.
            const int exchangeRate = 1;
            var x = await LoadAsync(db, id);
            // Only drafts can be approved; approved and settled orders get the same conflict
            // message.
            if (x.Status != TravelOrderStatus.Draft) throw ApiException.Conflict("Cestovný príkaz je už schválený.");
            // Posting date defaults to the departure date when the request body or its date is
            // missing.
            var date = input?.Date ?? DateOnly.FromDateTime(x.DepartureAt);
            // Without an advance, approval only changes status and date; no document is created.
            if (x.AdvanceAmount > 0)
            {
                // Account records for the advance lines (335.000 and 211.000) are created if
                // missing, before the document is posted against them.
                await docs.EnsureOpenPeriodAsync(date);
                await EnsureAccountsAsync(db, x.CompanyId, AdvanceLines(x));
                // An explicit register id must exist; otherwise the first active EUR register is
                // taken, default registers first and then by code. If none exists, the document is
                // created with no register.
                var register = input?.CashRegisterId is { } rid
                    ? await db.CashRegisters.FindAsync(rid) ?? throw ApiException.NotFound("Pokladnica")
                    : await db.CashRegisters.Where(r => r.IsActive && r.Currency == "EUR")
                        .OrderByDescending(r => r.IsDefault).ThenBy(r => r.Code).FirstOrDefaultAsync();
                // Creates a single-line cash expense document for the rounded advance, charged to
                // account 335.000, then posts it and links its journal entry to the order.
                var vpd = await docs.CreateAsync(new DocumentInput(
                    DocumentType.CashExpense, null, null, date, null, date, date, "EUR", exchangeRate, null, null, null, null,
                    "Záloha \u2013 " + x.EmployeeName + ", " + x.Destination, null, null,
                    PaymentMethod.Cash,
                    [new DocumentItemDto(null, 1, "Záloha na pracovnú cestu " + x.Number + " \u2013 " + x.EmployeeName,
                        1, "ks", Money.R2(x.AdvanceAmount), "0", 0,
                        "335.000", null, null, null, null, null, null, null)],
                    null, null, null, false, null, null, null, null, null, false, false, register?.Id, null,
                    false, null, null, null, null, null, null, null, null, false));
                await docs.PostAsync(vpd, false);
                x.AdvanceJournalEntryId = vpd.JournalEntryId;
            }
            // Status and approval date are saved together with the posted document in the final
            // SaveChangesAsync.
            x.Status = TravelOrderStatus.Approved; x.ApprovedOn = date;
            await db.SaveChangesAsync();
            return Results.Ok(await ToDtoAsync(db, x));
        });

        // Settlement can start from Draft or Approved. It recalculates with current rates, freezes
        // the result as JSON for CalcFor, and posts the journal entries dated from the request or
        // the arrival date.
        o.MapPost("/{id:guid}/settle", async (Guid id, TravelSettleInput? input, AppDbContext db, Features.Documents.DocumentService docs) =>
        {
            var x = await LoadAsync(db, id);
            if (x.Status == TravelOrderStatus.Settled) throw ApiException.Conflict("Cestovný príkaz je už vyúčtovaný.");
            var date = input?.Date ?? DateOnly.FromDateTime(x.ArrivalAt);
            var v = x.VehicleId != null ? await db.Vehicles.FindAsync(x.VehicleId.Value) : null;
            var calc = TravelCalculator.Calculate(x, v, await TravelRates.LoadAsync(db));
            ApplyCalculation(x, calc);
            // The serialised snapshot is what later reads and the PDF show, so a settled order no
            // longer follows rate changes.
            x.SettledCalculationJson = JsonSerializer.Serialize(calc);
            await docs.EnsureOpenPeriodAsync(date);
            // A draft with an advance was never approved, so its advance was never posted; it is
            // posted here as a plain journal entry so the clearing lines below have something to
            // clear.
            if (x.Status == TravelOrderStatus.Draft && x.AdvanceAmount > 0)
            {
                var adv = AdvanceLines(x);
                await EnsureAccountsAsync(db, x.CompanyId, adv);
                var advEntry = await docs.CreateEntryAsync(date, "Záloha na pracovnú cestu " + x.Number, adv, null, x.EmployeeName, true);
                x.AdvanceJournalEntryId = advEntry.Id;
            }
            // No claim and no advance clearing gives no lines, and then no settlement entry is
            // created.
            var lines = SettlementLines(x);
            if (lines.Count > 0)
            {
                await EnsureAccountsAsync(db, x.CompanyId, lines);
                var entry = await docs.CreateEntryAsync(date, "Vyúčtovanie pracovnej cesty " + x.Number, lines, null, x.EmployeeName, true);
                x.SettlementJournalEntryId = entry.Id;
            }
            // A draft settled directly gets the settlement date as its approval date too.
            x.ApprovedOn ??= date;
            x.Status = TravelOrderStatus.Settled;
            x.SettledOn = date;
            await db.SaveChangesAsync();
            return Results.Ok(await ToDtoAsync(db, x));
        });

        // Streams the order as a PDF named after its number; the company comes from the current
        // company context, not from the order.
        o.MapGet("/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await LoadAsync(db, id);
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            var v = x.VehicleId != null ? await db.Vehicles.FindAsync(x.VehicleId.Value) : null;
            var rates = await TravelRates.LoadAsync(db);
            return Results.File(RenderPdf(x, company, v, rates), "application/pdf", x.Number + ".pdf");
        });

        o.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await LoadAsync(db, id);
            // Deletion is refused once anything is posted: settled orders and orders with a posted
            // advance.
            if (x.Status == TravelOrderStatus.Settled || x.AdvanceJournalEntryId != null)
                throw ApiException.Conflict("Zaúčtovaný cestovný príkaz nemožno zmazať.");
            db.TravelOrders.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Numbers are "CP" + year + a counter padded to at least four digits. Suffixes that do not
    /// parse count as 0; e.g. a highest suffix of 7 gives prefix + "0008". The counter is found by
    /// scanning existing numbers, not stored.
    /// </summary>
    public static async Task<string> NextNumberAsync(AppDbContext db, int year)
    {
        var prefix = $"CP{year}";
        var numbers = await db.TravelOrders.Where(x => x.Number.StartsWith(prefix)).Select(x => x.Number).ToListAsync();
        var max = numbers.Select(n => int.TryParse(n[prefix.Length..], out var v) ? v : 0).DefaultIfEmpty(0).Max();
        return prefix + (max + 1).ToString("0000");
    }

    /// <summary>Premietne vypočítané náhrady do položiek príkazu.</summary>
    public static void ApplyCalculation(TravelOrder x, TravelCalculation c)
    {
        // At most one computed meal item exists; its note counts only days with a positive amount.
        UpsertComputed(x, TravelExpenseKind.MealAllowance, c.MealTotal,
            $"{c.MealDays.Count(d => d.Amount > 0)} dní");
        // The vehicle note shows km, rate per km and fuel amount, e.g. "120 km × 0.300 € + PHM
        // 15.00 €", with decimals formatted by the current culture.
        UpsertComputed(x, TravelExpenseKind.VehicleCompensation, c.VehicleTotal,
            $"{c.VehicleKm:0.#} km × {c.VehicleRatePerKm:0.000} € + PHM {c.FuelAmount:0.00} €");
        // CalculatedAt is set in UTC on every call, even when both amounts are zero and the
        // computed items are removed.
        x.CalculatedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Keeps exactly one computed item of the kind when amount is positive, reusing the first and
    /// dropping extras; a zero or negative amount removes them all. Manual items of the same kind
    /// are never touched.
    /// </summary>
    private static void UpsertComputed(TravelOrder x, TravelExpenseKind kind, decimal amount, string note)
    {
        var existing = x.Expenses.Where(e => e.IsComputed && e.Kind == kind).ToList();
        if (amount <= 0)
        {
            foreach (var e in existing) x.Expenses.Remove(e);
            return;
        }
        foreach (var e in existing.Skip(1)) x.Expenses.Remove(e);
        var item = existing.FirstOrDefault();
        if (item == null) x.Expenses.Add(item = new TravelExpense { TravelOrderId = x.Id, Kind = kind, IsComputed = true });
        item.Amount = amount;
        item.Note = note;
    }

    /// <summary>Nárok na náhradu = súčet všetkých položiek príkazu.</summary>
    public static decimal TotalClaim(TravelOrder x) => Money.R2(x.Expenses.Sum(e => e.Amount));

    /// <summary>Suma položiek stravného.</summary>
    public static decimal MealTotal(TravelOrder x) => Money.R2(x.Expenses.Where(e => e.Kind == TravelExpenseKind.MealAllowance).Sum(e => e.Amount));

    /// <summary>Zúčtovanie pracovnej cesty (512 ↔ 333) a vyrovnanie zálohy (333 ↔ 335).</summary>
    public static List<JournalLine> SettlementLines(TravelOrder x)
    {
        // Claim is the rounded sum of all expense items, computed and manual.
        var claim = TotalClaim(x);
        var lines = new List<JournalLine>();
        // Books the full claim as expense 512.000 against the liability to the employee on
        // 333.000.
        if (claim > 0)
        {
            lines.Add(DocumentService.Line("512.000", claim, 0, null, "Cestovné " + x.Number + " " + x.EmployeeName));
            lines.Add(DocumentService.Line("333.000", 0, claim, null, "Cestovné " + x.Number + " " + x.EmployeeName));
        }
        // Only as much of the advance as the claim can absorb is cleared: advance 100 and claim 80
        // give 333/335 lines of 80, leaving 20 on 335.000; advance 50 and claim 80 clear 50 and
        // leave 30 owed on 333.000.
        var clearing = Math.Min(x.AdvanceAmount, claim);
        if (clearing > 0)
        {
            lines.Add(DocumentService.Line("333.000", clearing, 0, null, "Zúčtovanie zálohy " + x.Number));
            lines.Add(DocumentService.Line("335.000", 0, clearing, null, "Zúčtovanie zálohy " + x.Number));
        }
        return lines;
    }

    /// <summary>
    /// Advance entry: debit 335.000 and credit 211.000 for the full advance amount.
    /// </summary>
    public static List<JournalLine> AdvanceLines(TravelOrder x) =>
    [
        DocumentService.Line("335.000", x.AdvanceAmount, 0, null, "Záloha " + x.Number + " " + x.EmployeeName),
        DocumentService.Line("211.000", 0, x.AdvanceAmount, null, "Záloha " + x.Number + " " + x.EmployeeName),
    ];

    /// <summary>
    /// Adds any account numbers from the lines that do not exist yet, without saving; the caller's
    /// SaveChangesAsync persists them together with the entries.
    /// </summary>
    public static async Task EnsureAccountsAsync(AppDbContext db, Guid companyId, List<JournalLine> lines)
    {
        // Also counts accounts added to the context but not yet saved, so calling this twice
        // before saving, as settle does, does not add the same account twice.
        var existing = await db.Accounts.Select(a => a.Number).ToHashSetAsync();
        foreach (var a in db.Accounts.Local) existing.Add(a.Number);
        // Names and types are chosen by prefix: 5xx is Expense, 2xx and 335 are Asset, anything
        // else, e.g. 333, is Liability; unknown numbers get a generic name.
        foreach (var number in lines.Select(l => l.AccountNumber).Distinct().Where(a => !existing.Contains(a)).ToList())
        {
            db.Accounts.Add(Seed.ApplyAccountDefaults(new Account
            {
                CompanyId = companyId, Number = number, Name = number.StartsWith("512") ? "Cestovné" : number.StartsWith("333") ? "Ostatné záväzky voči zamestnancom" : number.StartsWith("335") ? "Pohľadávky voči zamestnancom" : "Doplnený účet",
                Type = number.StartsWith("5") ? AccountType.Expense : number.StartsWith("2") || number.StartsWith("335") ? AccountType.Asset : AccountType.Liability,
            }));
        }
    }

    /// <summary>
    /// Checks the whole input and throws once with all field errors; the vehicle must exist if one
    /// is given.
    /// </summary>
    private static async Task ValidateOrderAsync(AppDbContext db, TravelOrderInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.EmployeeName)) errors["employeeName"] = ["Zamestnanec je povinný."];
        if (string.IsNullOrWhiteSpace(i.Purpose)) errors["purpose"] = ["Účel cesty je povinný."];
        if (string.IsNullOrWhiteSpace(i.Destination)) errors["destination"] = ["Miesto rokovania je povinné."];
        if (i.ArrivalAt <= i.DepartureAt) errors["arrivalAt"] = ["Príchod musí byť po odchode."];
        if (i.DistanceKm < 0) errors["distanceKm"] = ["Počet km nesmie byť záporný."];
        if (i.AdvanceAmount < 0) errors["advanceAmount"] = ["Záloha nesmie byť záporná."];
        if (i.FuelPrice < 0) errors["fuelPrice"] = ["Cena PHM nesmie byť záporná."];
        // All three meal counts report under the single breakfastsProvided key.
        if (i.BreakfastsProvided < 0 || i.LunchesProvided < 0 || i.DinnersProvided < 0) errors["breakfastsProvided"] = ["Počet jedál nesmie byť záporný."];
        if (i.VehicleId is { } vid && !await db.Vehicles.AnyAsync(v => v.Id == vid)) errors["vehicleId"] = ["Vozidlo neexistuje."];
        // Any number of negative items produce one "expenses" error, since each match writes the
        // same key.
        if (i.Expenses != null)
            foreach (var e in i.Expenses.Where(e => e.Amount < 0)) errors["expenses"] = ["Suma položky nesmie byť záporná."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Copies the header fields; the advance is rounded here so later comparisons and postings use
    /// the stored two-decimal value. The expense sync below runs only when keepExpenses is false.
    /// </summary>
    private static void Apply(TravelOrder x, TravelOrderInput i, bool keepExpenses)
    {
        x.EmployeeName = i.EmployeeName.Trim();
        x.Purpose = i.Purpose.Trim();
        x.Destination = i.Destination.Trim();
        x.DepartureAt = i.DepartureAt;
        x.ArrivalAt = i.ArrivalAt;
        x.Transport = i.Transport;
        x.VehicleId = i.VehicleId;
        x.DistanceKm = i.DistanceKm;
        x.ConsumptionPer100Km = i.ConsumptionPer100Km;
        x.FuelPrice = i.FuelPrice;
        x.AdvanceAmount = Money.R2(i.AdvanceAmount);
        x.BreakfastsProvided = i.BreakfastsProvided;
        x.LunchesProvided = i.LunchesProvided;
        x.DinnersProvided = i.DinnersProvided;
        x.Note = Trim(i.Note);
        if (keepExpenses) return;

        // Meal and vehicle items are computed, so client entries of those kinds are ignored here
        // and are managed only by ApplyCalculation.
        var manual = (i.Expenses ?? []).Where(e => e.Kind is not (TravelExpenseKind.MealAllowance or TravelExpenseKind.VehicleCompensation)).ToList();
        var sent = manual.Where(e => e.Id != null).Select(e => e.Id!.Value).ToHashSet();
        // Manual items whose id the client did not send back are deleted; computed items are kept
        // whatever was sent.
        x.Expenses.RemoveAll(o => !o.IsComputed && !sent.Contains(o.Id));
        foreach (var e in manual)
        {
            // An item is updated in place when its id matches an existing manual item; a null or
            // unknown id adds a new item instead.
            var target = e.Id == null ? null : x.Expenses.FirstOrDefault(o => o.Id == e.Id && !o.IsComputed);
            if (target == null) x.Expenses.Add(target = new TravelExpense { TravelOrderId = x.Id });
            target.Kind = e.Kind;
            target.Amount = Money.R2(e.Amount);
            target.Note = Trim(e.Note);
        }
    }

    /// <summary>
    /// Loads the order with its expenses, which TotalClaim, Apply and UpsertComputed rely on; a
    /// missing id becomes not-found.
    /// </summary>
    private static async Task<TravelOrder> LoadAsync(AppDbContext db, Guid id) =>
        await db.TravelOrders.Include(x => x.Expenses).FirstOrDefaultAsync(x => x.Id == id)
        ?? throw ApiException.NotFound("Cestovný príkaz");

    private static async Task<TravelOrderDto> ToDtoAsync(AppDbContext db, TravelOrder x)
    {
        var vehicle = x.VehicleId != null ? await db.Vehicles.FindAsync(x.VehicleId.Value) : null;
        // A settled order with a snapshot returns the frozen calculation; others are recalculated
        // with the current rates.
        var calc = CalcFor(x, vehicle, await TravelRates.LoadAsync(db));
        // Balance is claim minus advance: positive means the employee is owed money, negative
        // means they return part of the advance.
        var total = TotalClaim(x);
        return new TravelOrderDto(
            x.Id, x.Number, x.EmployeeName, x.Purpose, x.Destination, x.DepartureAt, x.ArrivalAt,
            Math.Round((decimal)(x.ArrivalAt - x.DepartureAt).TotalHours, 2),
            x.Transport, x.VehicleId, vehicle?.Plate, x.DistanceKm, x.ConsumptionPer100Km, x.FuelPrice,
            x.AdvanceAmount, x.Status, x.BreakfastsProvided, x.LunchesProvided, x.DinnersProvided, x.Note,
            x.CalculatedAt, x.ApprovedOn, x.SettledOn, x.AdvanceJournalEntryId, x.SettlementJournalEntryId,
            [.. x.Expenses.OrderBy(e => e.Kind).Select(e => new TravelExpenseDto(e.Id, e.Kind, e.Amount, e.Note, e.IsComputed))],
            total, Money.R2(total - x.AdvanceAmount), calc);
    }

    /// <summary>
    /// Blank or whitespace-only strings become null so optional fields are stored consistently.
    /// </summary>
    private static string? Trim(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    public static string TransportName(TravelTransport t) => t switch
    {
        TravelTransport.CompanyCar => "Firemné auto",
        TravelTransport.OwnCar => "Vlastné auto",
        TravelTransport.PublicTransport => "Verejná doprava",
        TravelTransport.Plane => "Lietadlo",
        _ => "Iné",
    };
    /// <summary>
    /// Any kind not listed, including vehicle compensation, falls to the vehicle compensation
    /// label.
    /// </summary>
    public static string ExpenseKindName(TravelExpenseKind k) => k switch
    {
        TravelExpenseKind.MealAllowance => "Stravné",
        TravelExpenseKind.Fare => "Cestovné",
        TravelExpenseKind.Accommodation => "Ubytovanie",
        TravelExpenseKind.Incidental => "Vedľajšie výdavky",
        _ => "Náhrada za použitie vozidla",
    };

    // ===== PDF cestovného príkazu (podklad pre zúčtovanie) =====

    private static readonly System.Globalization.CultureInfo Sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
    /// <summary>
    /// Slovak number formatting with grouping and two decimals, followed by the euro sign.
    /// </summary>
    internal static string FormatMoney(decimal v) => v.ToString("N2", Sk) + " €";
    internal static string FormatDateTime(DateTime d) => d.ToString("d. M. yyyy HH:mm", Sk);

    /// <summary>Výpočet nároku: uložený výpočet vyúčtovaného príkazu alebo prepočet podľa aktuálnych sadzieb.</summary>
    public static TravelCalculation CalcFor(TravelOrder x, Vehicle? vehicle, TravelRateTable? rates) =>
        x.Status == TravelOrderStatus.Settled && !string.IsNullOrEmpty(x.SettledCalculationJson)
        && JsonSerializer.Deserialize<TravelCalculation>(x.SettledCalculationJson) is { } saved
            ? saved
            : TravelCalculator.Calculate(x, vehicle, rates);

    /// <summary>
    /// Builds a one-document A4 PDF: company header, order details, per-day meal table, an own-car
    /// section when relevant, the expense list with totals, and signature lines. Figures come from
    /// CalcFor, so a settled order prints its frozen calculation.
    /// </summary>
    public static byte[] RenderPdf(TravelOrder x, Company company, Vehicle? vehicle, TravelRateTable? rates = null)
    {
        var calc = CalcFor(x, vehicle, rates);
        var total = TotalClaim(x);
        var balance = Money.R2(total - x.AdvanceAmount);

        var doc = QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(40);
            // The Lato font must be available to QuestPDF at render time.
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

            page.Header().Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text(company.Name).Bold();
                    col.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                    col.Item().Text("IČO: " + company.Ico + "  DIČ: " + company.Dic);
                });
                row.ConstantItem(200).AlignRight().Column(col =>
                {
                    col.Item().Text("Cestovný príkaz").Bold().FontSize(15);
                    col.Item().Text("č. " + x.Number).FontSize(11);
                    col.Item().Text(x.Status switch
                    {
                        TravelOrderStatus.Approved => "Schválený",
                        TravelOrderStatus.Settled => "Vyúčtovaný",
                        _ => "Rozpracovaný",
                    }).FontColor(Colors.Grey.Darken1);
                });
            });

            page.Content().PaddingTop(16).Column(col =>
            {
                // Local helper that adds a label cell and a value cell, filling one row of the
                // two-column details table.
                static void Row(TableDescriptor t, string k, string v)
                {
                    t.Cell().PaddingVertical(2).Text(k).FontColor(Colors.Grey.Darken1);
                    t.Cell().PaddingVertical(2).Text(v);
                }

                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(140);
                        cd.RelativeColumn();
                    });
                    Row(t, "Zamestnanec", x.EmployeeName);
                    Row(t, "Účel cesty", x.Purpose);
                    Row(t, "Miesto rokovania", x.Destination);
                    Row(t, "Začiatok cesty", FormatDateTime(x.DepartureAt));
                    Row(t, "Koniec cesty", FormatDateTime(x.ArrivalAt) + $"   (trvanie {(x.ArrivalAt - x.DepartureAt).TotalHours:0.#} h)");
                    Row(t, "Dopravný prostriedok", TransportName(x.Transport) + (vehicle == null ? "" : $" – {vehicle.Plate} {vehicle.Brand} {vehicle.Model}".TrimEnd()));
                    // Optional rows are left out when there is no distance, no advance or no note.
                    if (x.DistanceKm > 0) Row(t, "Vzdialenosť", $"{x.DistanceKm:0.#} km");
                    if (x.AdvanceAmount > 0) Row(t, "Poskytnutá záloha", FormatMoney(x.AdvanceAmount) + (x.ApprovedOn is { } d ? " dňa " + d.ToString("d. M. yyyy", Sk) : ""));
                    if (x.Note != null) Row(t, "Poznámka", x.Note);
                });

                col.Item().PaddingTop(14).Text("Stravné podľa trvania pracovnej cesty v kalendárnom dni").SemiBold();
                col.Item().PaddingTop(4).Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.RelativeColumn(2);
                        cd.RelativeColumn(1.2f);
                        cd.RelativeColumn(1.5f);
                        cd.RelativeColumn(1.5f);
                        cd.RelativeColumn(2.5f);
                        cd.RelativeColumn(1.5f);
                        cd.RelativeColumn(1.5f);
                    });
                    t.Header(h =>
                    {
                        foreach (var name in new[] { "Deň", "Hodín", "Pásmo", "Sadzba", "Poskytnuté jedlá", "Krátenie", "Stravné" })
                            h.Cell().BorderBottom(1).PaddingVertical(3).Text(name).FontSize(8.5f).SemiBold();
                    });
                    // One row per calendar day of the calculation; an empty band means the day has
                    // no meal allowance.
                    foreach (var d in calc.MealDays)
                    {
                        // Lists the meals provided that day; with none the cell shows a dash.
                        var meals = string.Join(", ", new[]
                        {
                            d.Breakfast ? "raňajky" : null, d.Lunch ? "obed" : null, d.Dinner ? "večera" : null
                        }.Where(s => s != null));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(d.Date.ToString("d. M. yyyy", Sk));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(d.Hours.ToString("0.##", Sk));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(d.Band == "" ? "bez nároku" : d.Band);
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(FormatMoney(d.BaseAmount));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(meals == "" ? "–" : meals);
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(d.Reduction > 0 ? "-" + FormatMoney(d.Reduction) : "–");
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(FormatMoney(d.Amount));
                    }
                });
                col.Item().PaddingTop(4).AlignRight().Text("Stravné spolu: " + FormatMoney(calc.MealTotal)).SemiBold();

                // The vehicle compensation breakdown is printed only for travel by own car, even
                // if a vehicle is linked for other transport types.
                if (x.Transport == TravelTransport.OwnCar)
                {
                    col.Item().PaddingTop(12).Text("Náhrada za použitie vlastného motorového vozidla (§ 7 zákona č. 283/2002 Z. z.)").SemiBold();
                    col.Item().PaddingTop(2).Text($"Základná náhrada: {calc.VehicleKm:0.#} km × {calc.VehicleRatePerKm.ToString("0.000", Sk)} € = {FormatMoney(calc.VehicleKmAmount)}");
                    // Consumption comes from the linked vehicle, otherwise from the order itself.
                    col.Item().Text($"Náhrada za PHM: {calc.VehicleKm:0.#} km / 100 × {(vehicle?.ConsumptionPer100Km ?? x.ConsumptionPer100Km).ToString("0.##", Sk)} l = {calc.FuelLiters.ToString("0.##", Sk)} l × {calc.FuelPrice.ToString("0.000", Sk)} €/l = {FormatMoney(calc.FuelAmount)}");
                    col.Item().AlignRight().Text("Náhrada za vozidlo spolu: " + FormatMoney(calc.VehicleTotal)).SemiBold();
                }

                col.Item().PaddingTop(14).Text("Vyúčtovanie pracovnej cesty").SemiBold();
                col.Item().PaddingTop(4).Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.RelativeColumn(3);
                        cd.RelativeColumn(5);
                        cd.RelativeColumn(2);
                    });
                    t.Header(h =>
                    {
                        foreach (var name in new[] { "Druh", "Poznámka", "Suma" })
                            h.Cell().BorderBottom(1).PaddingVertical(3).Text(name).FontSize(8.5f).SemiBold();
                    });
                    // Expense rows are ordered by kind, matching the detail DTO; an order with no
                    // items gets a single spanning placeholder row.
                    foreach (var e in x.Expenses.OrderBy(e => e.Kind))
                    {
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(ExpenseKindName(e.Kind));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(e.Note ?? "");
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(FormatMoney(e.Amount));
                    }
                    if (x.Expenses.Count == 0)
                        t.Cell().ColumnSpan(3).PaddingVertical(4).Text("Vyúčtovanie zatiaľ nebolo vypočítané.").FontColor(Colors.Grey.Darken1);
                });
                col.Item().PaddingTop(8).AlignRight().Column(s =>
                {
                    s.Item().Text("Nárok spolu: " + FormatMoney(total)).Bold();
                    s.Item().Text("Poskytnutá záloha: " + FormatMoney(x.AdvanceAmount));
                    // The sign of the balance selects the wording: zero or positive is a payment
                    // to the employee, negative is the amount the employee returns.
                    s.Item().Text(balance >= 0 ? "Doplatok zamestnancovi: " + FormatMoney(balance) : "Zamestnanec vráti: " + FormatMoney(-balance)).Bold();
                });

                // Four equal-width signature fields, each a top border with its caption below.
                col.Item().PaddingTop(36).Row(r =>
                {
                    string[] lines = ["Podpis zamestnanca", "Schválil (pracovnú cestu)", "Schválil (vyúčtovanie)", "Zaúčtoval"];
                    foreach (var line in lines)
                        r.RelativeItem().PaddingHorizontal(6).Column(c2 =>
                        {
                            c2.Item().BorderTop(0.5f).PaddingTop(3).Text(line).FontSize(8).FontColor(Colors.Grey.Darken1);
                        });
                });
            });

            // The page footer shows the current and total page numbers.
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Cestovný príkaz a vyúčtovanie pracovnej cesty – strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        }));
        // Rendering happens here, synchronously, and returns the PDF bytes.
        return doc.GeneratePdf();
    }
}

// ===== Request DTOs =====

/// <summary>Položka ručne zadávaného výdavku (stravné a náhrada za vozidlo sa počítajú automaticky).</summary>
public record TravelExpenseInput(Guid? Id, TravelExpenseKind Kind, decimal Amount, string? Note);

/// <summary>Údaje cestovného príkazu z formulára.</summary>
public record TravelOrderInput(
    string EmployeeName, string Purpose, string Destination,
    DateTime DepartureAt, DateTime ArrivalAt,
    TravelTransport Transport, Guid? VehicleId, decimal DistanceKm,
    decimal ConsumptionPer100Km, decimal FuelPrice,
    decimal AdvanceAmount, int BreakfastsProvided, int LunchesProvided, int DinnersProvided,
    string? Note, List<TravelExpenseInput>? Expenses);

