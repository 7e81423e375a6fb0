/*
 * Groups one integration's connection details, sync settings, latest outcome, recent runs and
 * schedule into a single immutable value.
 */
namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// As a positional record, equality compares every value, but Runs by list reference, not contents.
/// </summary>
public record FakturujStatusDto(
    bool Connected,
    string? ExternalCompanyId,
    string? ExternalCompanyName,
    string? ApiKeyPrefix,
    bool AutoPost,
    DateOnly? SyncFrom,
    DateTime? LastSyncAt,
    string? LastStatus,
    string? LastError,
    bool Running,
    bool CanManage,
    List<FakturujRunDto> Runs,
    string DailyAt,
    DateTime? NextDailyRunAt,
    int IncrementalEveryMinutes);
