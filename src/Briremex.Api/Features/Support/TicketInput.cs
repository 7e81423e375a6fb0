/*
 * Positional records carry the input for support tickets: a new ticket, messages, notes, drafts,
 * replies, status changes, and an incoming message with its file list; each record is immutable
 * and compares by value.
 */
using System.Collections.Generic;

namespace Briremex.Api.Features.Support;

public record TicketInput(string Subject, string Category, string Body);

public record TicketMessageInput(string Body);

public record TicketNoteInput(string Body, string? Author = null);

public record TicketDraftInput(string Body, string? Author = null);

public record TicketReplyInput(
    string Body,
    System.DateTime? SendAt = null,
    string? Author = null);

/// <summary>
/// A caller that gives only Status leaves both flags false and Actor null.
/// </summary>
public record TicketStatusInput(
    string Status,
    bool NotifyRequester = false,
    bool MarkDoNotContact = false,
    string? Actor = null);

public record IncomingMessageDto(
    string Recipient,
    bool SenderVerified,
    bool Automated,
    IReadOnlyList<TicketFileDto> Files);

public record TicketFileDto(System.Guid Id, string FileName, int ByteCount);
