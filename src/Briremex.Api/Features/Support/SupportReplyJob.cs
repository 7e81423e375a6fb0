using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Support;

/// <summary>Every 30 seconds, sends drafted Replies whose ScheduledSendAt has
/// passed. The atomic conditional UPDATE is the claim, so a reply is taken by
/// one dispatch only.</summary>
public sealed class SupportReplyJob(IServiceScopeFactory scopes,
                                      SupportOptions options,
                                      ILogger<SupportReplyJob> log) : BackgroundService
{
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // Waits 45 seconds before the first run; stopping during this wait ends the service
        // without running.
        try { await Task.Delay(TimeSpan.FromSeconds(45), ct); } catch (OperationCanceledException) { return; }
        while (!ct.IsCancellationRequested)
        {
            // A failed run is logged and the loop keeps going; only cancellation ends it.
            try { await RunOnceAsync(scopes, options, log, ct); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log.LogError(ex, "Support: sending scheduled replies failed");
            }
            try { await Task.Delay(Interval, ct); } catch (OperationCanceledException) { break; }
        }
    }

    public static async Task<int> RunOnceAsync(IServiceScopeFactory scopes,
                                                SupportOptions options,
                                                ILogger log,
                                                CancellationToken ct)
    {
        using var scope = scopes.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var now = DateTime.UtcNow;
        // At most the 50 oldest due replies are taken per run; the rest wait for later runs.
        var due = await db.SupportTickets.Where(t => t.ScheduledSendAt != null && t.ScheduledSendAt <= now)
            .OrderBy(t => t.ScheduledSendAt).Take(50).ToListAsync(ct);
        var sent = 0;
        foreach (var t in due)
        {
            var body = t.ScheduledBody ?? "";
            var author = t.ScheduledAuthor ?? "team";
            // Advance due time and rotate token atomically: the token names the
            // single claim that may mutate this row until it sends or fails.
            var claimedUntil = DateTime.UtcNow.AddMinutes(5);
            var dispatch = Guid.NewGuid();
            // Zero rows means another dispatch or an edit changed the row, or an email requester
            // is do-not-contact. If sending stops midway, the row falls due again after five
            // minutes.
            if (await db.SupportTickets
                    .Where(s => s.Id == t.Id && s.ScheduledSendAt == t.ScheduledSendAt
                                && s.ScheduledCreatedAt == t.ScheduledCreatedAt
                                && s.ScheduledDispatchToken == t.ScheduledDispatchToken
                                && (s.Source != "email" || !s.DoNotContact))
                    .ExecuteUpdateAsync(s => s
                        .SetProperty(x => x.ScheduledSendAt, claimedUntil)
                        .SetProperty(x => x.ScheduledDispatchToken, dispatch), ct) == 0)
                continue;
            // ExecuteUpdateAsync bypasses the change tracker, so t holds pre-claim values until
            // reloaded.
            await db.Entry(t).ReloadAsync(ct);
            // Revalidate that this dispatch token is still current before sending.
            if (t.ScheduledDispatchToken != dispatch) continue;
            // Other errors abort the batch; the row stays claimed until its five minutes pass.
            try
            {
                await SupportEndpoints.SendToRequesterAsync(scope.ServiceProvider, options,
                    scope.ServiceProvider.GetRequiredService<ILoggerFactory>(), t, body, author, ct, true, true);
            }
            catch (ApiException ex) when (ex.Code == "support_delivery_unavailable")
            {
                // Mail provider is down: give the claim back and stay due, so
                // a later tick retries once the claim time has passed.
                await db.SupportTickets.Where(s => s.Id == t.Id && s.ScheduledDispatchToken == dispatch)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.ScheduledDispatchToken, (Guid?)null), ct);
                continue;
            }
            sent++;
            // An author containing '@' is logged as "staff member", not as the address.
            log.LogInformation("Support: reply sent for ticket {Ref} ({AuthorKind})",
                t.Ref, author.Contains('@') ? "staff member" : author);
        }
        return sent;
    }
}
