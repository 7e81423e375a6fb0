/*
 * Records that carry superadmin integration data: per-company run results, a combined view of
 * connections and runs, and the status of scheduled jobs.
 */
namespace Briremex.Api.Features.Superadmin;

/// <summary>
/// Próba integracji firmy.
/// </summary>
public record IntegrationRunRowDto(
    Guid CompanyId,
    string CompanyName,
    string Trigger,
    DateTime StartedAt,
    DateTime? FinishedAt,
    bool Ok,
    int Created,
    int Posted,
    int Skipped,
    int Errors,
    string? Message);

/// <summary>
/// A null NextDailyRunAt means no next daily run time is given.
/// </summary>
public record IntegrationsDto(
    List<IntegrationRowDto> Connections,
    List<IntegrationRunRowDto> Runs,
    DateTime? NextDailyRunAt);

/// <summary>
/// The nullable Last fields allow a job with no recorded run.
/// </summary>
public record JobDto(
    string Key,
    string Name,
    string Schedule,
    bool Enabled,
    bool Running,
    DateTime? NextRunAt,
    DateTime? LastRunAt,
    bool? LastOk,
    string? LastInfo);
