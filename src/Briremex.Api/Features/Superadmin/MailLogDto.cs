/*
 * Immutable positional record for one mail log entry; Error is its only nullable field.
 */
namespace Briremex.Api.Features.Superadmin;

public record MailLogDto(Guid Id, DateTime At, string To, string Subject, string Category, string Status, string Provider, string? Error, bool HasAttachment);
