/*
 * Exposes the calendar API: one read returns the combined calendar items for a date range, and the
 * other endpoints list, create, update and delete stored calendar events. Every handler first
 * calls RequireCompany. The range reads turn optional from/to strings into a date pair with
 * Calendars.Range. Writes run Calendars.Validate before Calendars.Apply copies input onto the
 * entity, then save and map the result back through Calendars.ToDto.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Calendar;

// Modul Kalendár — položky kalendára na dátumový rozsah a správa udalostí kalendára.
public record CalendarItemDto(
    string Id, string Kind, string Code, DateOnly Date,
    TimeOnly? Time, string Title, string Detail, decimal? Amount, int? Count,
    string? Link, bool Done,
    // Referencia na `CalendarEvent` a pôvodný dátum, ak položka z udalosti pochádza.
    Guid? EventId = null,
    CalendarEventKind? EventKind = null,
    string? Note = null,
    DateOnly? OriginalDate = null);

/// <summary>
/// Echoes the dates Calendars.Range produced rather than the raw query strings.
/// </summary>
public sealed record CalendarRangeDto(DateOnly From, DateOnly To, List<CalendarItemDto> Items);

public sealed class CalendarModule : IEndpointModule
{
    public string Prefix => "/calendar";
    public string PermissionModule => "uctovnictvo";

    public void Map(RouteGroupBuilder secured)
    {
        // Routes are relative to Prefix inside the secured group.
        var g = secured.MapGroup(Prefix);

        // Položky kalendára na dátumový rozsah.
        g.MapGet("", async (string? from, string? to, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var (f, t) = Calendars.Range(from, to);
            // Items are gathered for the company id that RequireCompany returned.
            return new CalendarRangeDto(f, t, await Calendars.ItemsAsync(db, companyId, f, t));
        }).Produces<CalendarRangeDto>();

        // Udalosti na dátumový rozsah.
        g.MapGet("/events", async (string? from, string? to, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var (f, t) = Calendars.Range(from, to);
            var rows = await db.CalendarEvents
                .Where(e => e.Date >= f && e.Date <= t)
                .OrderBy(e => e.Date).ThenBy(e => e.Time).ThenBy(e => e.Title).ToListAsync();
            return rows.Select(Calendars.ToDto).ToList();
        }).Produces<List<CalendarEventDto>>();

        // Vytvorenie / úprava / zmazanie udalosti.
        g.MapPost("/events", async (CalendarEventInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Validation runs before the entity is built, so invalid input saves nothing.
            Calendars.Validate(input);
            // Company and author come from the request context, not the input; Apply runs
            // afterwards to fill the remaining fields.
            var e = new CalendarEvent { CompanyId = companyId, CreatedBy = cc.UserEmail };
            Calendars.Apply(e, input);
            db.CalendarEvents.Add(e);
            await db.SaveChangesAsync();
            // Responds 201 with a Location built from the event's Id after saving.
            return Results.Created($"/api/calendar/events/{e.Id}", Calendars.ToDto(e));
        }).Produces<CalendarEventDto>(StatusCodes.Status201Created);

        g.MapPut("/events/{id:guid}", async (Guid id, CalendarEventInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            Calendars.Validate(input);
            // FindAsync looks up by primary key; a missing id becomes a not-found error.
            var e = await db.CalendarEvents.FindAsync(id) ?? throw ApiException.NotFound("Udalosť kalendára");
            Calendars.Apply(e, input);
            // Stamped in UTC after Apply, so this value is the one saved.
            e.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(Calendars.ToDto(e));
        }).Produces<CalendarEventDto>();

        g.MapDelete("/events/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var e = await db.CalendarEvents.FindAsync(id) ?? throw ApiException.NotFound("Udalosť kalendára");
            db.CalendarEvents.Remove(e);
            await db.SaveChangesAsync();
            // The row is removed outright and the response is 204 with no body.
            return Results.NoContent();
        }).Produces(StatusCodes.Status204NoContent);
    }
}
