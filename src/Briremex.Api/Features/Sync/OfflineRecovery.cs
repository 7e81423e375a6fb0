/*
 * Checks that an offline backup may be recovered for a device and records that check. The caller's
 * company, user and current device come from OfflineLeases.Access. The device recheck, the proof
 * queries, the audit entry and the save all run in one transaction and share one `now`. The grant
 * echoes the user, requested device and company and is sent uncached.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Sync;

public sealed record OfflineRecoveryRequest(Guid DeviceId);

public sealed record OfflineRecoveryGrant(Guid UserId, Guid DeviceId, Guid CompanyId);

/// <summary>
/// Overí, že záloha patrí k odvolanému alebo uplynutému zariadeniu toho istého používateľa, ktoré malo
/// offline prístup k firme, a zaznamená to do auditu. Endpoint neprihlasuje zariadenie ani nevydáva token.
/// </summary>
public sealed class OfflineRecovery : IEndpointModule
{
    public string Prefix => "/sync/recovery";
    public string PermissionModule => "";

    public void Map(RouteGroupBuilder secured)
    {
        secured.MapPost(Prefix + "/authorize", Authorize).Produces<OfflineRecoveryGrant>();
    }

    private static async Task<IResult> Authorize(OfflineRecoveryRequest request, HttpContext http,
        AppDbContext db, TimeProvider clock, CancellationToken ct)
    {
        var (company, user, current) = await OfflineLeases.Access(http, db, ct);
        var now = clock.GetUtcNow().UtcDateTime;
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        // The current device is rechecked only after the transaction opens, using the same `now`
        // as the revocation test below.
        await OfflineLeases.RecheckDevice(db, current, user, now, ct);
        // A session counts as expired when ExpiresAt equals `now`, not only when it is earlier.
        var revoked = await db.Set<DeviceSession>()
            .AnyAsync(d => d.Id == request.DeviceId && d.UserId == user
                && (d.RevokedAt != null || d.ExpiresAt <= now), ct);
        // Naming the caller's own current device is refused even if it is revoked. The lease query
        // runs only when both earlier conditions hold.
        var proved = request.DeviceId != current && revoked &&
            await db.Set<OfflineLease>().AnyAsync(l => l.DeviceId == request.DeviceId && l.UserId == user
                && l.CompanyId == company, ct);
        if (!proved)
            throw ApiException.Forbidden(
                "Táto záloha nepatrí k odvolanému alebo uplynutému zariadeniu vášho účtu a firmy.",
                "offline_recovery_forbidden");
        // The audit entry is saved and committed together with the transaction.
        db.Audit("OfflineRecoveryAuthorized", "DeviceSession", request.DeviceId.ToString(), null,
            new Dictionary<string, string> { ["authorizedDevice"] = current.ToString() }, company);
        await db.SaveChangesAsync(ct); await tx.CommitAsync(ct);
        http.Response.Headers.CacheControl = "no-store";
        return Results.Ok(new OfflineRecoveryGrant(user, request.DeviceId, company));
    }
}
