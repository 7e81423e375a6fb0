/*
 * Immutable records that carry single audit entries, and pages of them with paging counts and
 * lists of entity and user names.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Briremex.Api.Features;

/// <summary>
/// The four trailing fields default to null, so callers may leave them out.
/// </summary>
public record AuditEntryDto(Guid Id, DateTime At, string User, string Entity,
    string EntityId, string Action, string Label, Dictionary<string, string[]> Changes,
    string? Origin = null, Guid? DeviceSessionId = null, Guid? CommandId = null, DateTime? OccurredAt = null);
public record AuditPage(List<AuditEntryDto> Items, int Total, int Page, int PageSize,
    List<string> Entities, List<string> Users);
