/*
 * Locks a vehicle's trip log up to a chosen date, previews the trips not yet locked, lists lock
 * status per vehicle and cancels the newest lock. A lock is a TripClosing row, and
 * LockedThroughAsync takes the latest ClosedThrough among uncancelled rows for the vehicle or with
 * no vehicle; EnsureOpenAsync, CreateAsync and PreviewAsync all build on that date. Creating a
 * lock runs PreviewAsync and stores its counts, kilometres and per-vehicle summary (as JSON) in
 * the row, which Dto later reads back. Cancelling only sets CancelledAt, so the vehicle's lock
 * date falls back to its next-latest active row.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Uzávierka jázd – uzamknutie knihy jázd vozidla do zvoleného dátumu, s možnosťou zrušenia poslednej uzávierky.
/// </summary>
public static class TripClosings
{
    public static void MapTripClosings(this RouteGroupBuilder g)
    {
        var a = g.MapGroup("/trips/closings");

        a.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await StatusAsync(db));
        });

        a.MapGet("/preview", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Both query values are required: a missing or unparsable date or vehicle id ends the
            // request with a bad-request error before any query runs.
            var through = DateOnly.TryParse(req.Query["through"], out var d)
                ? d
                : throw ApiException.BadRequest("Zadajte dátum uzávierky.");
            if (!Guid.TryParse(req.Query["vehicleId"], out var vehicleId))
                throw ApiException.BadRequest("Vyberte vozidlo – uzávierka jázd sa robí pre každé vozidlo zvlášť.");
            return Results.Ok(await PreviewAsync(db, vehicleId, through));
        });

        a.MapPost("", async (TripClosingInput input, AppDbContext db, ICompanyContext cc) =>
        {
            // RequireCompany's result is the company id stamped on the new row.
            var c = await CreateAsync(db, cc.RequireCompany(), input);
            // The row holds only VehicleId, so the plate for the response is read separately.
            var plate = await PlateAsync(db, c.VehicleId);
            return Results.Created($"/api/trips/closings/{c.Id}", Dto(c, plate));
        });

        a.MapPost("/{id:guid}/cancel", async (Guid id, AppDbContext db) =>
        {
            var c = await CancelAsync(db, id);
            var plate = await PlateAsync(db, c.VehicleId);
            return Results.Ok(Dto(c, plate));
        });
    }

    /// <summary>Posledný uzavretý deň aktívnych uzávierok vozidla (vrátane starých celofiremných), inak null.</summary>
    public static async Task<DateOnly?> LockedThroughAsync(AppDbContext db, Guid vehicleId)
    {
        // Staré uzávierky bez vozidla (VehicleId == null) platia pre všetky vozidlá firmy.
        return await db.TripClosings.Where(c =>
                c.CancelledAt == null &&
                (c.VehicleId == vehicleId || c.VehicleId == null))
            .MaxAsync(c => (DateOnly?)c.ClosedThrough);
    }

    /// <summary>
    /// Vyhodí konflikt, ak dátum <paramref name="date"/> patrí do uzavretého obdobia vozidla.
    /// </summary>
    public static async Task EnsureOpenAsync(AppDbContext db, Guid vehicleId, DateOnly date)
    {
        var locked = await LockedThroughAsync(db, vehicleId);
        // The locked day itself counts as closed: locked through 31.3 rejects a trip on 31.3 and
        // allows one on 1.4.
        if (locked is { } d && date <= d)
            throw ApiException.Conflict(
                $"Jazdy vozidla sú uzavreté do {d:d. M. yyyy} (uzávierka jázd) – pre opravu najprv zrušte uzávierku jázd tohto vozidla.");
    }

    // ── Stav / zoznam ──

    public static async Task<TripClosingStatusDto> StatusAsync(AppDbContext db)
    {
        // Cancelled rows are included so the list shows full history, newest lock date first, with
        // creation time breaking ties.
        var rows = await db.TripClosings.OrderByDescending(c => c.ClosedThrough)
            .ThenByDescending(c => c.CreatedAt).ToListAsync();

        // Všetky vozidlá firmy podľa evidenčného čísla – aj nepoužité vozidlo sa ukáže
        var vehicles = await db.Vehicles.OrderBy(v => v.Plate).ToListAsync();
        var plates = vehicles.ToDictionary(v => v.Id, v => v.Plate);

        var active = rows.Where(c => c.CancelledAt == null).ToList();
        // Stará celofiremná uzávierka (bez vozidla) platí pre všetky vozidlá.
        var legacy = active.Where(c => c.VehicleId == null).Select(c => (DateOnly?)c.ClosedThrough).Max();
        var vehicleRows = vehicles.Select(v =>
        {
            // The effective lock is the later of the vehicle's own lock and the legacy one, e.g.
            // own 31.1 and legacy 28.2 give 28.2.
            var own = active.Where(c => c.VehicleId == v.Id).Select(c => (DateOnly?)c.ClosedThrough).Max();
            var locked = (own, legacy) switch
            {
                ({ } o, { } l) => o > l ? o : l,
                ({ } o, _) => (DateOnly?)o,
                (_, { } l) => l,
                _ => null,
            };
            return new TripClosingVehicleDto(v.Id, v.Plate, (v.Brand + " " + v.Model).Trim(), locked,
                NextDate(locked), v.IsActive);
        }).ToList();

        // Company-wide latest lock date across every active row, whatever its vehicle.
        DateOnly? closed = active.Select(c => (DateOnly?)c.ClosedThrough).Max();
        return new TripClosingStatusDto(closed, NextDate(closed),
            rows.Select(c => Dto(c, c.VehicleId is { } b ? plates.GetValueOrDefault(b) : null)).ToList(),
            vehicleRows);
    }

    // ── Vytvorenie ──

    public static async Task<TripClosing> CreateAsync(AppDbContext db, Guid companyId, TripClosingInput input)
    {
        if (input.VehicleId is not { } vehicleId)
            throw ApiException.BadRequest("Vyberte vozidlo – uzávierka jázd sa robí pre každé vozidlo zvlášť.");
        var v = await db.Vehicles.FindAsync(vehicleId) ?? throw ApiException.NotFound("Vozidlo");

        var locked = await LockedThroughAsync(db, vehicleId);
        // A new lock must end strictly after the current one; an equal date is rejected as already
        // closed.
        if (locked is { } d && input.ClosedThrough <= d)
            throw ApiException.Conflict($"Jazdy vozidla {v.Plate} sú už uzavreté do {d:d. M. yyyy}.");
        // Checked against the server's local date, so today is allowed but tomorrow is not.
        if (input.ClosedThrough > DateOnly.FromDateTime(DateTime.Today))
            throw ApiException.BadRequest("Dátum uzávierky jázd nemôže byť v budúcnosti.");

        // The preview is taken before saving, so the snapshot covers only trips after the current
        // lock up to the new date; ValidFrom below is the day after that lock, or null for a first
        // lock.
        var preview = await PreviewAsync(db, vehicleId, input.ClosedThrough);
        var c = new TripClosing
        {
            CompanyId = companyId,
            VehicleId = vehicleId,
            ValidFrom = locked.HasValue ? locked.Value.AddDays(1) : null,
            ClosedThrough = input.ClosedThrough,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
            TripCount = preview.TripCount,
            TotalKm = preview.TotalKm,
            BusinessKm = preview.BusinessKm,
            PrivateKm = preview.PrivateKm,
            SummaryJson = JsonSerializer.Serialize(preview.Vehicles)
        };
        db.TripClosings.Add(c);
        await db.SaveChangesAsync();
        return c;
    }

    // ── Zrušenie ──

    public static async Task<TripClosing> CancelAsync(AppDbContext db, Guid id)
    {
        var c = await db.TripClosings.FirstOrDefaultAsync(x => x.Id == id) ??
                throw ApiException.NotFound("Uzávierka jázd");
        if (c.CancelledAt != null)
            throw ApiException.Conflict("Uzávierka jázd je už zrušená.");

        // Only active rows of the same vehicle compete; c itself is among them, so FirstAsync
        // always finds a row. Requiring c to be the newest keeps cancellations unwinding lock
        // dates in order.
        var latest = await db.TripClosings
            .Where(x => x.CancelledAt == null && x.VehicleId == c.VehicleId)
            .OrderByDescending(x => x.ClosedThrough)
            .ThenByDescending(x => x.CreatedAt)
            .FirstAsync();
        if (latest.Id != c.Id)
            throw ApiException.Conflict("Zrušiť možno iba poslednú uzávierku jázd tohto vozidla.");

        // The row is kept and stays in the status list; only its timestamp takes it out of lock
        // calculations.
        c.CancelledAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return c;
    }

    // ── Náhľad: jazdy vozidla až do uzávierky, čo ešte nie sú v žiadnej uzávierke jázd ──

    public static async Task<TripClosingPreviewDto> PreviewAsync(AppDbContext db, Guid vehicleId, DateOnly through)
    {
        var v = await db.Vehicles.FindAsync(vehicleId) ?? throw ApiException.NotFound("Vozidlo");
        var locked = await LockedThroughAsync(db, vehicleId);

        // Vozidlo bez uzávierky: jazdy vozidla až do uzávierky. S uzávierkou: voľný blok za ňou.
        var q = db.TripLogs.Where(t => t.VehicleId == vehicleId && t.Date <= through);
        // With a lock on 31.3 and through 30.6, only trips from 1.4 to 30.6 are counted.
        if (locked is { } d)
            q = q.Where(t => t.Date > d);

        var rows = await q.ToListAsync();

        // All rows belong to one vehicle, so there is at most one group; with no trips the list is
        // empty.
        var vehicles = rows.GroupBy(x => x.VehicleId).Select(g =>
        {
            // Sorting by date then start odometer makes the first and last trips give the block's
            // starting and ending odometer.
            var ordered = g.OrderBy(x => x.Date).ThenBy(x => x.OdometerStart).ToList();
            return new TripSummaryRow(g.Key, v.Plate, (v.Brand + " " + v.Model).Trim(), g.Count(),
                g.Sum(x => x.DistanceKm), g.Where(x => !x.IsPrivate).Sum(x => x.DistanceKm),
                g.Where(x => x.IsPrivate).Sum(x => x.DistanceKm),
                ordered.First().OdometerStart, ordered.Last().OdometerEnd);
        }).ToList();

        // The last value is the first open day, or null when the vehicle has no lock.
        return new TripClosingPreviewDto(through, rows.Count,
            rows.Sum(t => t.DistanceKm), rows.Where(t => !t.IsPrivate).Sum(t => t.DistanceKm),
            rows.Where(t => t.IsPrivate).Sum(t => t.DistanceKm), vehicles,
            v.Id, v.Plate, locked is { } l ? l.AddDays(1) : null);
    }

    /// <summary>
    /// Suggests the next lock date: the end of the month holding the day after the lock, capped at
    /// today. Locked 31.3 with today 15.5 gives 30.4; locked 30.4 gives 31.5, capped to 15.5; with
    /// no lock it is the last day of the previous month, 30.4.
    /// </summary>
    private static DateOnly NextDate(DateOnly? locked)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        if (locked is { } d)
        {
            var next = d.AddDays(1);
            var end = new DateOnly(next.Year, next.Month, DateTime.DaysInMonth(next.Year, next.Month));
            return end > today ? today : end;
        }
        return new DateOnly(today.Year, today.Month, 1).AddDays(-1);
    }

    /// <summary>
    /// A row with no vehicle, or a vehicle that no longer exists, yields a null plate.
    /// </summary>
    private static async Task<string?> PlateAsync(AppDbContext db, Guid? vehicleId) =>
        vehicleId is { } id ? await db.Vehicles.Where(v => v.Id == id).Select(v => v.Plate).FirstOrDefaultAsync() : null;

    /// <summary>
    /// A null SummaryJson, or JSON that deserializes to null, becomes an empty summary list.
    /// </summary>
    public static TripClosingDto Dto(TripClosing c, string? plate = null) => new(
        c.Id, c.ClosedThrough, c.CreatedAt, c.CancelledAt, c.Note, c.TripCount, c.TotalKm,
        c.BusinessKm, c.PrivateKm,
        c.SummaryJson == null ? new() : JsonSerializer.Deserialize<List<TripSummaryRow>>(c.SummaryJson) ?? new(),
        c.VehicleId, plate, c.ValidFrom);
}
