/*
 * Immutable value record reporting whether a daily job is enabled, its schedule, and the results
 * of its latest run.
 */
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Bank;

/// <summary>
/// Only Enabled and DailyAt are required; omitted run fields default to null or zero.
/// </summary>
public sealed record EcbJobStatus(
    bool Enabled,
    string DailyAt,
    DateTimeOffset? NextRunAt = null,
    DateTimeOffset? LastRunAt = null,
    DateOnly? LastRateDate = null,
    int LastCompanies = 0,
    int LastCreated = 0,
    int LastUpdated = 0,
    string? LastError = null);
