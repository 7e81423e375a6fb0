/*
 * Immutable positional record for one audit row; the company fields and the entity id are
 * nullable.
 */
namespace Briremex.Api.Features.Superadmin;

public record AuditRowDto(Guid Id, DateTime At, string User, Guid? CompanyId, string? CompanyName, string Entity, string? EntityId, string Action, string Label);
