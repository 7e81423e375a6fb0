/*
 * Immutable ticket summary with contact, status, timestamps and draft state.
 */
namespace Briremex.Api.Features.Support;

/// <summary>
/// Positional record, so constructor calls must supply all twenty values in exactly this order.
/// </summary>
public record TicketDto(Guid Id, string Ref, string Email, string? FromName, string Subject, string Category, string Status,
    string Source, DateTime CreatedAt, DateTime UpdatedAt, DateTime LastMessageAt,
    Guid? UserId, Guid? CompanyId, string? CompanyName, Guid? OrganizationId, bool DoNotContact,
    bool HasDraft, string? DraftAuthor, DateTime? ScheduledAt, int Messages);
