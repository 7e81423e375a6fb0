/*
 * Immutable positional record summarizing one company's integration; the three last-sync fields
 * are nullable, and SyncFrom holds a date without a time.
 */
namespace Briremex.Api.Features.Superadmin;

public record IntegrationRowDto(Guid CompanyId, string CompanyName, string Provider, string ExternalCompanyName, bool AutoPost, DateOnly SyncFrom, DateTime? LastSyncAt, string? LastStatus, string? LastError, bool Running);
