/*
 * Immutable record carrying a ticket's draft body, with optional author and last-update time.
 */
namespace Briremex.Api.Features.Support;

public record TicketDraftDto(string Body, string? Author, DateTime? UpdatedAt);
