/*
 * Immutable record for a single ticket message.
 */
namespace Briremex.Api.Features.Support;

public record TicketMessageDto(Guid Id, string Author, string AuthorEmail, string Body, string Via,
    bool Internal, DateTime CreatedAt, DateTime? EmailedAt)
{
    /// <summary>
    /// Init-only, so it stays null unless set in an object initializer.
    /// </summary>
    public IncomingMessageDto? Inbound { get; init; }
}
