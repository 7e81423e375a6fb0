using Briremex.Api.Features.Demo;
using Briremex.Api.Features.Integrations.Fakturuj;

namespace Briremex.Api.Features.Ops;

/// <summary>Health fragment of one scheduled job – derived from its options + last-run snapshot.</summary>
public sealed record JobHealthDto(string Status, DateTime? LastRunAt, DateTime? NextRunAt, string? Message);

/// <summary>
/// Pure mappers from background-job state to <see cref="JobHealthDto"/>. The value of this layer is the
/// decisions themselves (a disabled job ≠ failed job), kept free of HTTP and scheduling concerns so they
/// can be unit-tested directly.
/// </summary>
public static class JobsHealth
{
    /// <summary>
    /// Each job's fragment is decided on its own. IsAlarming later reads only their Status values.
    /// </summary>
    public static JobsHealthDto From(
        DemoAccountsOptions demo, DemoAccountsStatus demoStatus,
        FakturujOptions fakturuj, FakturujSyncJob.DailyResult? lastDaily, DateTime? nextDaily) =>
        new(Demo(demo, demoStatus), Fakturuj(fakturuj, lastDaily, nextDaily));

    /// <summary>The disabled state is reported as such, not as a failure.</summary>
    public static JobHealthDto Demo(DemoAccountsOptions options, DemoAccountsStatus s) =>
        !options.Enabled
            ? new("disabled", null, null, null)
            : new(s.Running ? "running" : s.LastRunAt is null ? "unknown" : s.LastOk == true ? "ok" : "failed",
                s.LastRunAt, s.NextRunAt,
                s.LastRunAt is null ? null
                    : $"{(s.LastKind == "reset" ? "reset" : "doplnenie")} za {s.LastDurationMs / 1000.0:0.#} s"
                        + (s.LastOk == false && s.LastError is not null ? " – " + s.LastError : ""));

    /// <summary>
    /// Status precedence: "failed" if any company run crashed, else "errors" if any finished with
    /// sync errors, else "ok". Example: 5 companies, 1 with errors and 0 crashed gives "errors",
    /// which does not trip IsAlarming.
    /// </summary>
    public static JobHealthDto Fakturuj(FakturujOptions options, FakturujSyncJob.DailyResult? last, DateTime? next)
    {
        // Without a configured daily time the job is off, so it reports "disabled" and never
        // "failed".
        if (FakturujSyncJob.DailyTime(options) is null)
            return new("disabled", null, null, null);
        // No result yet still shows the next scheduled run.
        if (last is null)
            return new("unknown", null, next, null);
        // a per-company sync error is business data (wrong key…), not a failure of the job itself
        return new(last.Crashed > 0 ? "failed" : last.WithErrors > 0 ? "errors" : "ok",
            last.FinishedAt, next,
            $"{last.Companies} napojení, {last.WithErrors} s chybou synchronizácie, {last.Crashed} nedokončených");
    }

    /// <summary>The "the system is unwell" signal is reserved for a job that was meant to run and did not.</summary>
    public static bool IsAlarming(JobsHealthDto jobs) =>
        jobs.DemoReset.Status == "failed" || jobs.FakturujDaily.Status == "failed";
}
