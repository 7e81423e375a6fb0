using Briremex.Api.Domain;

namespace Briremex.Api.Features.Calendar;

/// <summary>Payload of create/update of a calendar note (time is optional → all-day).</summary>
public record CalendarEventInput(DateOnly Date, TimeOnly? Time, string Title, string? Note = null,
    CalendarEventKind Kind = CalendarEventKind.Event, bool Done = false);

/// <summary>DTO of a calendar note – also within offline synchronization (stable
/// <see cref="Id"/> = both the offline-row key and the server primary key).</summary>
public record CalendarEventDto(Guid Id, DateOnly Date, TimeOnly? Time, string Title, string? Note,
    CalendarEventKind Kind, bool Done, string CreatedBy, DateTime CreatedAt, DateTime? UpdatedAt);
