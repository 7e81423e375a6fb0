/*
 * Runs a hosted background loop that hands stored selections to the partner endpoint. Each round
 * opens its own DI scope and DbContext, takes the due selections oldest first, posts each one and
 * saves its outcome before the next, then waits for the next poll. The selection row is the only
 * shared state: NextAttemptAt decides whether and when it is tried again, and ForwardedAt marks it
 * done.
 */
using System.Net.Http.Headers;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Integrations.Vpds;

/// <summary>
/// Odovzdáva prijaté výbery FS (<see cref="VpdsSelections"/>) partnerovi na <see cref="VpdsOptions.Destination"/>
/// cez HttpClient <c>vpds-relay</c>: telo bez zmeny, s pôvodným Content-Type a hlavičkou <c>x-pds-secret</c>.
/// Na odovzdanie čakajú výbery s <c>NextAttemptAt</c>; neúspech sa opakuje s narastajúcim odstupom.
/// </summary>
public sealed class VpdsRelay(
    IServiceScopeFactory scopes,
    IHttpClientFactory http,
    VpdsOptions options,
    TimeProvider clock,
    ILogger<VpdsRelay> log) : BackgroundService
{
    private static readonly TimeSpan Poll = TimeSpan.FromSeconds(15);
    private const int Batch = 20;
    private const int MaxAttempts = 12;

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // Without a usable destination the service returns and forwards nothing for the rest of
        // the process lifetime; selections stay stored in the database.
        if (options.Destination() is not { } destination)
        {
            log.LogWarning("VPDS relay has no valid destination (Vpds:ForwardUrl) – selections are kept, nothing is forwarded");
            return;
        }
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // A full batch of 20 means more may be waiting, so the round repeats at once; a
                // shorter batch ends it, and the 15 s wait follows.
                while (await ForwardBatchAsync(destination, ct) == Batch) { }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "VPDS relay round failed");
            }
            try { await Task.Delay(Poll, clock, ct); }
            catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>Jedno kolo: odovzdá najviac <see cref="Batch"/> výberov, ktorých čas nastal; vráti ich počet.</summary>
    private async Task<int> ForwardBatchAsync(Uri destination, CancellationToken ct)
    {
        using var scope = scopes.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        db.AuditEnabled = false;
        var now = clock.GetUtcNow().UtcDateTime;
        var due = await db.VpdsSelections
            .Where(s => s.ForwardedAt == null && s.NextAttemptAt != null && s.NextAttemptAt <= now)
            .OrderBy(s => s.NextAttemptAt).Take(Batch).ToListAsync(ct);
        var client = http.CreateClient("vpds-relay");
        foreach (var s in due)
        {
            int? status = null;
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, destination)
                {
                    Content = new ByteArrayContent(s.RawBody),
                };
                request.Content.Headers.ContentType = MediaTypeHeaderValue.TryParse(s.ContentType, out var type)
                    ? type : new MediaTypeHeaderValue("application/json");
                request.Headers.TryAddWithoutValidation("x-pds-secret", s.Signature);
                using var response = await client.SendAsync(request, ct);
                status = (int)response.StatusCode;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Shutdown cancellation escapes so that ExecuteAsync can stop; a timeout of the
                // HttpClient itself falls into the next catch and counts as a failed attempt.
                throw;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                log.LogWarning("VPDS relay: selection {Id} not delivered ({Error})", s.Id[..12], ex.GetType().Name);
            }

            var at = clock.GetUtcNow().UtcDateTime;
            s.Attempts++;
            s.LastHttpStatus = status;
            // Any answer outside 2xx, or no answer at all (status null), schedules a retry.
            // Attempt 1 waits 1 minute, attempt 5 waits 16, and attempt 10 would wait 512 but is
            // capped at 360. After attempt 12, NextAttemptAt becomes null, so the due query skips
            // the selection.
            if (status is >= 200 and < 300)
            {
                s.ForwardedAt = at;
                s.NextAttemptAt = null;
            }
            else
            {
                // 1, 2, 4 … minút, najviac 6 hodín; po MaxAttempts pokusoch čaká na ručný zásah
                s.NextAttemptAt = s.Attempts >= MaxAttempts
                    ? null
                    : at.AddMinutes(Math.Min(360, Math.Pow(2, s.Attempts - 1)));
                log.LogWarning("VPDS relay: selection {Id} answered {Status}, attempt {Attempts}", s.Id[..12], status, s.Attempts);
            }
            // Saving after every selection keeps the results already reached if a later send or
            // save throws.
            await db.SaveChangesAsync(ct);
        }
        return due.Count;
    }
}
