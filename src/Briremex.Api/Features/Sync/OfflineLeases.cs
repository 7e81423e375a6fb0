/*
 * Manages one offline writer lease per company, plus the rejected-receipt discards tied to it. The
 * admin endpoints Current and ForceRelease are gated by RequireAdminCompanyAsync. The device
 * endpoints Acquire, Recover, Release and Discard are gated by Access, which needs a device
 * session and module rights. Each mutating handler first opens a transaction and runs LockCompany
 * on the company row. Only then does it read lease or receipt rows and commit, so two concurrent
 * requests for the same company cannot both see "no live lease". Both gates check the
 * Replica:WriteEnabled setting first and answer 503 when it is off or missing.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Sync;

// Exclusive company writer lease. Every change runs under the company row lock, so at most one
// live lease exists per company.
public sealed partial class OfflineLeases : IEndpointModule
{
    public string Prefix => "/sync/lease";
    public string PermissionModule => "";

    public void Map(RouteGroupBuilder secured)
    {
        var group = secured.MapGroup(Prefix);
        group.MapGet("/current", Current).Produces<OfflineLeaseDto>().Produces(204);
        group.MapPost("/{leaseId:guid}/force-release", ForceRelease).Produces(204);
        // POST to the group root acquires a new lease or renews the caller's own live lease.
        group.MapPost("", Acquire).Produces<OfflineLeaseDto>();
        group.MapDelete("/{leaseId:guid}", Release).Produces(204);
        group.MapPost("/{leaseId:guid}/recover", Recover).Produces<OfflineLeaseDto>();
        group.MapPost("/{leaseId:guid}/conflicts/{commandId:guid}/discard", Discard).Produces(204);
    }

    private static async Task<Guid> RequireAdminCompanyAsync(HttpContext http, AppDbContext db, CancellationToken ct)
    {
        // GetValue<bool> yields false for a missing key, so an absent setting disables these
        // endpoints just like an explicit false.
        if (!http.RequestServices.GetRequiredService<IConfiguration>().GetValue<bool>("Replica:WriteEnabled"))
            throw new ApiException(StatusCodes.Status503ServiceUnavailable, "Offline účtovanie nie je zapnuté", null, null, "sync_feed_disabled");
        var cid = http.RequestServices.GetRequiredService<ICompanyContext>().RequireCompany();
        var user = await UserEndpoints.CurrentAsync(http.User, db);
        // The property pattern also rejects a null user, and API-key principals are refused even
        // when their role would pass.
        if (user is not { Role: UserRole.Owner or UserRole.Admin } || ApiKeyPrincipal.IsApiKey(http.User))
            throw ApiException.Forbidden("Výpožičky firmy môže spravovať jej vlastník alebo správca.");
        // Leases are account-owned.  Demo companies are never lent, and an administrator
        // who is not the owner must belong to the company's organization.
        var company = await CompanyEndpoints.LoadAsync(db, http.User, cid, false, false);
        // Because && binds tighter than ||, a demo company is always refused. A non-owner is
        // refused only when the organizations differ: an Admin of organization A on a company of
        // organization B fails, while an Owner passes regardless of organization.
        if (company.IsDemo || user.Role != UserRole.Owner && company.OrganizationId != user.OrganizationId)
            throw ApiException.Forbidden("K tejto firme nemáte prístup.", "sync_scope_forbidden");
        return cid;
    }

    private static async Task<IResult> Current(HttpContext http, AppDbContext db, TimeProvider clock, CancellationToken ct)
    {
        var cid = await RequireAdminCompanyAsync(http, db, ct);
        // This read takes no lock. SingleOrDefaultAsync relies on the one-live-lease rule and
        // would throw if two live rows existed.
        var current = await Active(db, cid, clock.GetUtcNow().UtcDateTime).AsNoTracking()
            .SingleOrDefaultAsync(ct);
        return current is null ? Results.NoContent()
            : Results.Ok(new OfflineLeaseDto(current.LeaseId, current.ExpiresAt, current.LastSeq));
    }

    private static async Task<IResult> ForceRelease(Guid leaseId, HttpContext http, AppDbContext db,
        TimeProvider clock, CancellationToken ct)
    {
        var cid = await RequireAdminCompanyAsync(http, db, ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        // Locking before reading the lease makes this wait behind any Acquire or Recover running
        // for the same company.
        await LockCompany(db, cid, ct);
        var now = clock.GetUtcNow().UtcDateTime;
        // An id that is not currently live matches nothing, and the call still answers 204, so
        // repeats are harmless.
        var current = await Active(db, cid, now).SingleOrDefaultAsync(x => x.LeaseId == leaseId, ct);
        if (current is not null)
        {
            // Only ExpiresAt is moved; ReleasedAt stays null, so the holder can later call Recover
            // if no other lease has become live.
            current.ExpiresAt = now;
            db.Audit("OfflineLeaseForceReleased", "OfflineLease", leaseId.ToString(), null, [], cid);
            await db.SaveChangesAsync(ct);
        }
        await tx.CommitAsync(ct);
        return Results.NoContent();
    }

    // Session checks are intentionally NoTracking to keep the general middleware cheap.  A write
    // must never outlive a concurrent revocation across its single or multi-transaction window.
    internal static async Task RecheckDevice(AppDbContext db, Guid deviceId, Guid userId,
        DateTime now, CancellationToken ct)
    {
        // The update assigns Name to itself, so it changes nothing. Its matched-row count tells
        // whether the session is still unrevoked, unexpired and owned by this user. Because it
        // runs inside the caller's transaction, the check happens at the same point as the lease
        // work rather than at middleware time.
        var affected = await db.Set<DeviceSession>().Where(d => d.Id == deviceId
                && d.UserId == userId && d.RevokedAt == null && d.ExpiresAt > now)
            .ExecuteUpdateAsync(s => s.SetProperty(d => d.Name, d => d.Name), ct);
        // SQLite classifies direct ExecuteUpdate as a writing operation too.
        if (affected == 0) throw new ApiException(StatusCodes.Status401Unauthorized,
            "Relácia zariadenia už nie je platná.", null, null, "device_revoked");
    }

    // Runtime grant rule: read every module, and accounting and documents both write.
    public static async Task<(Guid Company, Guid User, Guid Device)> Access(HttpContext http,
        AppDbContext db, CancellationToken ct)
    {
        if (!http.RequestServices.GetRequiredService<IConfiguration>().GetValue<bool>("Replica:WriteEnabled"))
            throw new ApiException(StatusCodes.Status503ServiceUnavailable, "Offline účtovanie nie je zapnuté", null, null, "sync_feed_disabled");
        var companyId = http.RequestServices.GetRequiredService<ICompanyContext>().RequireCompany();
        // A DeviceSession object must be stored under that Items key, and the user id from the
        // NameIdentifier claim (falling back to "sub") must parse and equal the session's user.
        if (http.Items["briremex.device-session"] is not DeviceSession device
            || !Guid.TryParse(http.User.FindFirstValue(ClaimTypes.NameIdentifier)
                ?? http.User.FindFirstValue("sub"), out var userId) || device.UserId != userId)
            throw ApiException.Forbidden("Offline účtovanie vyžaduje prihlásenú aplikáciu.", "sync_device_required");
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId, ct);
        // SingleAsync throws when no user row exists for the claim's id.
        var user = await db.Users.AsNoTracking().SingleAsync(x => x.Id == userId, ct);
        // Unlike the admin gate, the Admin role is always refused here. Non-owners also need a
        // matching organization, and plain users additionally need a UserCompanies link to this
        // company.
        if (company is null || company.DeletedAt is not null || company.IsDemo || user.Role == UserRole.Admin
            || user.Role != UserRole.Owner && company.OrganizationId != user.OrganizationId
            || user.Role == UserRole.User && !await db.UserCompanies.AnyAsync(
                x => x.UserId == userId && x.CompanyId == companyId, ct))
            throw ApiException.Forbidden("K tejto firme nemáte offline prístup.", "sync_scope_forbidden");
        var group = user.GroupId is { } g ? await db.UserGroups.AsNoTracking().FirstOrDefaultAsync(x => x.Id == g, ct) : null;
        var rights = Permissions.Effective(user.Role, group);
        // The effective rights must give Read or better on every listed module and Write on both
        // uctovnictvo and fakturacia.
        if (Permissions.Modules.Any(m => rights.GetValueOrDefault(m) < AccessLevel.Read)
            || rights.GetValueOrDefault("uctovnictvo") < AccessLevel.Write
            || rights.GetValueOrDefault("fakturacia") < AccessLevel.Write)
            throw ApiException.Forbidden("Offline účtovanie vyžaduje čítanie modulov firmy a zápis dokladov a účtovníctva.",
                "sync_rights_insufficient");
        return (companyId, user.Id, device.Id);
    }

    // Provider-neutral equivalent of SELECT ... FOR UPDATE; one immediate SQL statement, so
    // SQLite cannot acquire the reader flow we use to preserve the replay snapshot.
    internal static Task<int> LockCompany(AppDbContext db, Guid company, CancellationToken ct) =>
        db.Companies.Where(c => c.Id == company)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.Name, c => c.Name), ct);

    private static async Task<IResult> Acquire(HttpContext http, AppDbContext db, TimeProvider clock, CancellationToken ct)
    {
        var (company, user, device) = await Access(http, db, ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        if (await LockCompany(db, company, ct) != 1) throw ApiException.NotFound("Firma");
        var now = clock.GetUtcNow().UtcDateTime;
        // The session is rechecked after the lock, so a revocation committed while this request
        // waited is still caught.
        await RecheckDevice(db, device, user, now, ct);
        var current = await Active(db, company, now).SingleOrDefaultAsync(ct);
        // A live lease held by another device or user blocks with 423. The same device and user
        // falls through and renews its existing row, keeping its LeaseId and LastSeq.
        if (current is not null && (current.DeviceId != device || current.UserId != user))
            throw Locked(http, current.ExpiresAt, now);
        if (current is null)
        {
            current = new OfflineLease
            { CompanyId = company, LeaseId = Guid.CreateVersion7(), DeviceId = device,
              UserId = user, AcquiredAt = now };
            db.Add(current);
        }
        // Every acquire or renewal moves expiry to 14 days from now, not 14 days from the previous
        // expiry.
        current.ExpiresAt = now.AddDays(14);
        // Old rejected/pending rows are diagnostics, not part of the company snapshot.
        await db.Set<OfflineReceipt>().Where(r => r.ReceivedAt < now.AddDays(-30)
            && (r.Status < 300 || r.DiscardedAt != null)).ExecuteDeleteAsync(ct);
        // The ExecuteDeleteAsync cleanup before this line has already run inside the same
        // transaction. Saving here persists the lease, and the commit makes both changes visible
        // together.
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return Results.Ok(new OfflineLeaseDto(current.LeaseId, current.ExpiresAt, current.LastSeq));
    }

    private static async Task<IResult> Recover(Guid leaseId, HttpContext http, AppDbContext db,
        TimeProvider clock, CancellationToken ct)
    {
        var (company, user, device) = await Access(http, db, ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        await LockCompany(db, company, ct);
        // The row must belong to this user and device and must never have been released; a lease
        // ended by ForceRelease still qualifies.
        var row = await db.Set<OfflineLease>().SingleOrDefaultAsync(x => x.LeaseId == leaseId
            && x.UserId == user && x.DeviceId == device && x.ReleasedAt == null, ct);
        if (row is null) throw ApiException.Forbidden("Táto výpožička už nie je dostupná.", "lease_invalid");
        var now = clock.GetUtcNow().UtcDateTime;
        await RecheckDevice(db, device, user, now, ct);
        // Any other live lease for the company blocks recovery with 423.
        var current = await Active(db, company, now).FirstOrDefaultAsync(x => x.LeaseId != leaseId, ct);
        if (current is not null) throw Locked(http, current.ExpiresAt, now);
        // Only an expired lease is extended and audited. For example, expiry yesterday becomes now
        // plus 14 days, while a still-live lease is returned unchanged.
        if (row.ExpiresAt <= now)
        {
            row.ExpiresAt = now.AddDays(14);
            db.Audit("OfflineLeaseRecovered", "OfflineLease", leaseId.ToString(), null, [], company);
            await db.SaveChangesAsync(ct);
        }
        await tx.CommitAsync(ct);
        return Results.Ok(new OfflineLeaseDto(row.LeaseId, row.ExpiresAt, row.LastSeq));
    }

    /// <summary>
    /// Retry-After is the seconds until expiry clamped to 1..300. Expiry ten minutes away gives
    /// 600, which becomes 300, and an already passed expiry gives a negative value, which becomes
    /// 1. The exception is returned, not thrown, so callers decide when to throw it.
    /// </summary>
    internal static ApiException Locked(HttpContext? http, DateTime expiry, DateTime now)
    {
        if (http is not null)
            http.Response.Headers.RetryAfter =
                Math.Max(1, Math.Min(300, (int)(expiry - now).TotalSeconds)).ToString(System.Globalization.CultureInfo.InvariantCulture);
        return new(StatusCodes.Status423Locked, "Firma je vypožičaná",
            "Túto účtovnú operáciu dokončite po vrátení offline výpožičky.", null, "company_checked_out");
    }

    private static async Task<IResult> Release(Guid leaseId, HttpContext http, AppDbContext db,
        TimeProvider clock, CancellationToken ct)
    {
        var (company, user, device) = await Access(http, db, ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        await LockCompany(db, company, ct);
        // The lookup is by id alone; an unknown id answers 204, so repeated releases are harmless.
        var row = await db.Set<OfflineLease>().SingleOrDefaultAsync(x => x.LeaseId == leaseId, ct);
        if (row is null)
        {
            await tx.CommitAsync(ct);
            return Results.NoContent();
        }
        if (row.DeviceId != device || row.UserId != user)
            throw ApiException.Forbidden("Výpožička patrí inému zariadeniu.", "lease_invalid");
        // Rejected or unreviewed mutations may still depend on this exact exclusive row.
        // Holding it until they are repaired protects every later transaction in the chain.
        var dependent = await db.Set<OfflineReceipt>().AnyAsync(r => r.LeaseId == leaseId
            && r.Status >= 400 && r.DiscardedAt == null, ct);
        // A receipt with status 400 or more that has not been discarded keeps the lease held and
        // answers 409.
        if (dependent) throw ApiException.Conflict("Najprv vyriešte odmietnutý doklad.", "offline_conflict_open");
        if (row.ReleasedAt is null)
        {
            // ExpiresAt is set to now as well, so expiry-based checks also treat the lease as
            // ended; an already released row is left untouched.
            row.ReleasedAt = row.ExpiresAt = clock.GetUtcNow().UtcDateTime;
            await db.SaveChangesAsync(ct);
        }
        await tx.CommitAsync(ct);
        return Results.NoContent();
    }

    private static async Task<IResult> Discard(Guid leaseId, Guid commandId, HttpContext http,
        AppDbContext db, TimeProvider clock, CancellationToken ct)
    {
        var (company, user, device) = await Access(http, db, ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        await LockCompany(db, company, ct);
        // Only a rejected receipt (status 400 or more) of this lease, user and device can be
        // discarded; anything else is 404.
        var receipt = await db.Set<OfflineReceipt>().SingleOrDefaultAsync(x => x.LeaseId == leaseId
            && x.Id == commandId && x.UserId == user && x.DeviceId == device && x.Status >= 400, ct);
        if (receipt is null) throw ApiException.NotFound("Konflikt");
        // Discarding twice is a no-op that still answers 204.
        if (!receipt.DiscardedAt.HasValue)
        {
            var lease = await db.Set<OfflineLease>().SingleOrDefaultAsync(x => x.LeaseId == leaseId, ct);
            // LastSeq advances only when the discarded receipt is the very next sequence. With
            // LastSeq 7, discarding Seq 8 sets 8, while discarding Seq 10 leaves 7.
            if (lease is not null && lease.LastSeq == receipt.Seq - 1) lease.LastSeq = receipt.Seq;
            receipt.DiscardedAt = clock.GetUtcNow().UtcDateTime;
            db.Audit("OfflineConflictDiscarded", "OfflineReceipt", commandId.ToString(), null, [], company);
            await db.SaveChangesAsync(ct);
        }
        await tx.CommitAsync(ct);
        return Results.NoContent();
    }
}
