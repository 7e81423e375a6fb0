/*
 * Immutable records bundle a ticket, its messages, and an optional draft and scheduled message,
 * either of which may be null.
 */
namespace Briremex.Api.Features.Support;

public record TicketThreadDto(
    TicketDto Ticket,
    List<TicketMessageDto> Messages,
    TicketDraftDto? Draft,
    TicketScheduledDto? Scheduled);

public record TicketScheduledDto(
    string Body,
    string Author,
    DateTime SendAt,
    DateTime CreatedAt,
    int UndoSecondsLeft,
    bool Sending);
