/*
 * Exposes HTTP endpoints that connect a company to fakturuj.si, check an API key against the
 * provider's company list, start background sync or repair runs, report status and disconnect. Key
 * only checks the key's shape; FakturujClient.CompaniesAsync then confirms the provider accepts
 * it. The connect endpoint stores the key encrypted by a Data Protection protector created with
 * ProtectorPurpose. Sync and repair refuse to start without a stored connection or while
 * FakturujSyncRunner reports a run for the company, then start a detached task and answer 202.
 * StatusAsync builds the status DTO returned by the read, connect, sync and repair endpoints.
 */
using System.Security.Cryptography;
using System.Security.Claims;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// Integrácia s fakturuj.si: API kľúč sa zadá v nastaveniach firmy (uloží sa šifrovaný cez Data Protection),
/// synchronizácia a oprava prevzatých dokladov bežia na pozadí.
/// </summary>
public sealed class FakturujModule : IEndpointModule
{
    /// <summary>
    /// Data Protection ties ciphertext to this purpose string, so changing it makes every stored
    /// ApiKeyProtected value impossible to unprotect.
    /// </summary>
    public const string ProtectorPurpose = "Briremex.Integrations.Fakturuj.ApiKey";

    public string Prefix => "/integrations/fakturuj";
    public string PermissionModule => "nastavenia";

    public void Map(RouteGroupBuilder secured)
    {
        var group = secured.MapGroup(Prefix);
        // The status GET stays on the plain group, while test, connect, sync, repair and
        // disconnect additionally require the Admin or Owner role.
        var admin = group.MapGroup("").RequireAuthorization(p => p.RequireRole("Admin", "Owner"));

        group.MapGet("", async (AppDbContext db, ICompanyContext cc, ClaimsPrincipal me, FakturujOptions options) =>
                Results.Ok(await StatusAsync(db, cc.RequireCompany(), me, options)))
            .WithSummary("Stav napojenia firmy na fakturuj.si a posledné behy synchronizácie")
            .Produces<FakturujStatusDto>();

        admin.MapPost("/test", async (FakturujTestInput input, AppDbContext db, ICompanyContext cc, FakturujClient client,
            CancellationToken ct) =>
        {
            var key = Key(input.ApiKey);
            // The current company's ICO is loaded so each returned provider company can be flagged
            // as matching it; FirstAsync throws if the company row is missing.
            var ico = await db.Companies.Where(c => c.Id == cc.RequireCompany()).Select(c => c.Ico).FirstAsync(ct);
            List<FakturujCompany> list;
            try { list = await client.CompaniesAsync(key, ct); }
            catch (FakturujException ex)
            {
                // A 401 from the provider means the supplied key is wrong, so the client gets 400;
                // any other provider failure becomes 502 carrying the provider's message.
                throw new ApiException(ex.Status == 401 ? 400 : 502, "Kľúč fakturuj.si neprešiel",
                    ex.Status == 401 ? "fakturuj.si kľúč odmietlo (401) – skontrolujte ho v aplikácii fakturuj.si (Integrácie → REST API)." : ex.Message,
                    errorCode: "fakturuj_key_rejected");
            }
            return Results.Ok(list.Select(c => new FakturujCompanyDto(c.Id, c.Title, c.Ico, c.Dic, c.IcDph,
                c.VatPayerType, c.Ico == ico)).ToList());
        }).WithSummary("Overí kľúč fakturuj.si a vráti firmy účtu (kľúč sa neukladá)")
          .Produces<List<FakturujCompanyDto>>();

        admin.MapPut("", async (FakturujConnectInput input, AppDbContext db, ICompanyContext cc, ClaimsPrincipal me,
            FakturujClient client, IDataProtectionProvider dp, FakturujOptions options, CancellationToken ct) =>
        {
            var companyId = cc.RequireCompany();
            var conn = await db.IntegrationConnections.FirstOrDefaultAsync(c => c.CompanyId == companyId && c.Provider == FakturujSyncService.Provider, ct);
            // A blank key means "keep the stored key", which only works for an existing
            // connection; a non-blank key must still pass Key's format check.
            var key = string.IsNullOrWhiteSpace(input.ApiKey) ? null : Key(input.ApiKey);
            if (key is null && conn is null) throw ApiException.BadRequest("Zadajte API kľúč fakturuj.si.");
            var protector = dp.CreateProtector(ProtectorPurpose);
            // When key is null the guard above guarantees conn exists, so the stored key is
            // decrypted and checked against the provider again.
            var usedKey = key ?? protector.Unprotect(conn!.ApiKeyProtected);

            // zvolená firma musí byť medzi firmami tohto kľúča
            List<FakturujCompany> list;
            try { list = await client.CompaniesAsync(usedKey, ct); }
            catch (FakturujException ex)
            {
                throw new ApiException(ex.Status == 401 ? 400 : 502, "Kľúč fakturuj.si neprešiel", ex.Message, errorCode: "fakturuj_key_rejected");
            }
            // The trimmed ExternalCompanyId, with null treated as empty, must equal the Id of a
            // company returned for this key, otherwise the request fails with 400.
            var ext = list.FirstOrDefault(c => c.Id == (input.ExternalCompanyId ?? "").Trim())
                      ?? throw ApiException.BadRequest("Zvolená firma fakturuj.si nie je medzi firmami tohto kľúča.");

            // A connection row is created only when none exists. CreatedByUserId comes from the
            // NameIdentifier or "sub" claim and stays null if it is not a GUID. SyncFrom defaults
            // to 1 January of the server's current local year unless input.SyncFrom overrides it
            // below.
            conn ??= db.IntegrationConnections.Add(new IntegrationConnection
            {
                CompanyId = companyId,
                Provider = FakturujSyncService.Provider,
                CreatedByUserId = Guid.TryParse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub"), out var uid) ? uid : null,
                SyncFrom = new DateOnly(DateTime.Today.Year, 1, 1),
            }).Entity;
            if (key is not null)
            {
                conn.ApiKeyProtected = protector.Protect(key);
                // Only a plaintext prefix is kept for display; because Key demands at least 20
                // characters, it is always 12 characters: "fk_live_" plus four more.
                conn.ApiKeyPrefix = key[..Math.Min(12, key.Length)];
            }
            conn.ExternalCompanyId = ext.Id;
            conn.ExternalCompanyName = ext.Title;
            // AutoPost is always overwritten by the input, while SyncFrom changes only when a
            // value is supplied.
            conn.AutoPost = input.AutoPost;
            if (input.SyncFrom is { } sf) conn.SyncFrom = sf;
            conn.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync(ct);

            return Results.Ok(await StatusAsync(db, companyId, me, options));
        }).WithSummary("Pripojí firmu k fakturuj.si (kľúč sa uloží šifrovaný) alebo zmení nastavenia napojenia")
          .Produces<FakturujStatusDto>();

        admin.MapPost("/sync", async (AppDbContext db, ICompanyContext cc, ClaimsPrincipal me,
            IServiceScopeFactory scopes, ILoggerFactory logs, FakturujOptions options, bool full = false) =>
        {
            var companyId = cc.RequireCompany();
            var trigger = full ? "manual-full" : "manual";
            // A 404 is returned when the company has no fakturuj.si connection.
            if (!await db.IntegrationConnections.AnyAsync(c => c.CompanyId == companyId && c.Provider == FakturujSyncService.Provider, default))
                throw ApiException.NotFound("Napojenie na fakturuj.si");
            // A 409 is returned if FakturujSyncRunner already reports a run for this company.
            if (FakturujSyncRunner.IsRunning(companyId))
                throw ApiException.Conflict("Synchronizácia s fakturuj.si práve beží.", "fakturuj_sync_running");
            var log = logs.CreateLogger("FakturujSync");
            // The run needs its own scope from IServiceScopeFactory because the request's scoped
            // services end with the response; CancellationToken.None keeps it alive after the
            // request ends, and exceptions are logged because nothing awaits this task.
            _ = Task.Run(async () =>
            {
                try { await FakturujSyncRunner.RunAsync(scopes, companyId, trigger, log, CancellationToken.None); }
                catch (Exception ex) { log.LogError(ex, "fakturuj.si manual sync failed"); }
            });
            // The short pause lets the background task start before the status is read, so the
            // returned running flag may already reflect it; this is not guaranteed.
            await Task.Delay(50);
            return Results.Accepted($"/api{Prefix}", await StatusAsync(db, companyId, me, options));
        }).WithSummary("Spustí synchronizáciu s fakturuj.si na pozadí (?full=true = znova prejde všetky doklady od dátumu „preberať od“) – priebeh v GET")
          .Produces<FakturujStatusDto>(StatusCodes.Status202Accepted);

        admin.MapPost("/repair", async (AppDbContext db, ICompanyContext cc, ClaimsPrincipal me,
            IServiceScopeFactory scopes, ILoggerFactory logs, FakturujOptions options, bool apply = false) =>
        {
            var companyId = cc.RequireCompany();
            // Without ?apply=true the run uses the preview trigger, which is described as making
            // no changes.
            var trigger = apply ? FakturujSyncService.RepairTrigger : FakturujSyncService.RepairPreviewTrigger;
            // The requester's email is read before the task starts, while the request context is
            // still available.
            var requestedBy = cc.UserEmail;
            if (!await db.IntegrationConnections.AnyAsync(c => c.CompanyId == companyId && c.Provider == FakturujSyncService.Provider, default))
                throw ApiException.NotFound("Napojenie na fakturuj.si");
            if (FakturujSyncRunner.IsRunning(companyId))
                throw ApiException.Conflict("Synchronizácia s fakturuj.si práve beží.", "fakturuj_sync_running");
            var log = logs.CreateLogger("FakturujSync");
            _ = Task.Run(async () =>
            {
                try { await FakturujSyncRunner.RunAsync(scopes, companyId, trigger, log, CancellationToken.None, requestedBy); }
                catch (Exception ex) { log.LogError(ex, "fakturuj.si repair failed"); }
            });
            await Task.Delay(50);
            return Results.Accepted($"/api{Prefix}", await StatusAsync(db, companyId, me, options));
        }).WithSummary("Oprava už prevzatých faktúr a dobropisov, ktorých suma sa líši od fakturuj.si – bez ?apply=true len náhľad bez zmien; beží na pozadí, výsledok je v správe behu (GET)")
          .Produces<FakturujStatusDto>(StatusCodes.Status202Accepted);

        admin.MapDelete("", async (AppDbContext db, ICompanyContext cc) =>
        {
            // Imported documents are left in place; only the connection and its run history are
            // removed.
            await DisconnectAsync(db, cc.RequireCompany());
            return Results.NoContent();
        }).WithSummary("Odpojí firmu od fakturuj.si (prevzaté doklady ostávajú)");
    }

    /// <summary>
    /// Removes the company's fakturuj.si run history and connection and audits the removal.
    /// </summary>
    public static async Task DisconnectAsync(AppDbContext db, Guid companyId)
    {
        // The connection is read untracked before deletion so its values can still be written to
        // the audit entry.
        var conn = await db.IntegrationConnections.AsNoTracking().FirstOrDefaultAsync(c => c.CompanyId == companyId && c.Provider == FakturujSyncService.Provider);
        // ExecuteDeleteAsync runs directly in the database without the change tracker; runs are
        // deleted first and their count goes into the audit.
        var runs = await db.IntegrationSyncRuns.Where(r => r.CompanyId == companyId && r.Provider == FakturujSyncService.Provider)
            .ExecuteDeleteAsync();
        var deleted = await db.IntegrationConnections.Where(c => c.CompanyId == companyId && c.Provider == FakturujSyncService.Provider)
            .ExecuteDeleteAsync();
        // No audit is written when nothing was deleted, so a repeated disconnect does nothing.
        if (deleted == 0 || conn is null) return;
        // SaveChangesAsync runs only when Audit returns a non-null result.
        if (db.Audit("Disconnect", nameof(IntegrationConnection), conn.Id.ToString(), "fakturuj.si – " + conn.ExternalCompanyName,
            new Dictionary<string, string?>
            {
                ["Provider"] = "fakturuj.si", ["ExternalCompanyName"] = conn.ExternalCompanyName,
                ["ApiKeyPrefix"] = conn.ApiKeyPrefix, ["AutoPost"] = conn.AutoPost ? "áno" : "nie",
                ["SyncFrom"] = conn.SyncFrom.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                ["SyncRuns"] = runs.ToString(System.Globalization.CultureInfo.InvariantCulture),
            }, companyId) is not null)
            await db.SaveChangesAsync();
    }

    /// <summary>
    /// Trims the key and requires the ordinal prefix "fk_live_" and a trimmed length of at least
    /// 20; for example "  fk_live_abc  " trims to 11 characters and is rejected with 400.
    /// </summary>
    private static string Key(string? raw)
    {
        var k = (raw ?? "").Trim();
        if (!k.StartsWith("fk_live_", StringComparison.Ordinal) || k.Length < 20)
            throw ApiException.BadRequest("API kľúč fakturuj.si začína na fk_live_ – vygenerujte ho v aplikácii fakturuj.si (Integrácie → REST API).");
        return k;
    }

    /// <summary>
    /// Builds the status from the connection row (all fields null or false when disconnected), the
    /// ten newest runs by StartedAt, the runner's running flag and the daily schedule.
    /// </summary>
    private static async Task<FakturujStatusDto> StatusAsync(AppDbContext db, Guid companyId, ClaimsPrincipal me, FakturujOptions options)
    {
        var conn = await db.IntegrationConnections.AsNoTracking()
            .FirstOrDefaultAsync(c => c.CompanyId == companyId && c.Provider == FakturujSyncService.Provider);
        var runs = await db.IntegrationSyncRuns.AsNoTracking()
            .Where(r => r.CompanyId == companyId && r.Provider == FakturujSyncService.Provider)
            .OrderByDescending(r => r.StartedAt).Take(10)
            .Select(r => new FakturujRunDto(r.StartedAt, r.FinishedAt, r.Ok, r.Trigger, r.Partners, r.Created, r.Updated, r.Skipped, r.Posted, r.Errors, r.Message,
                r.BankStatements, r.BankLines, r.BankMatched, r.BankUnmatched, r.BankPosted))
            .ToListAsync();
        // Only the first role claim is compared with ImportRoles, so a user whose first role is
        // not listed gets canManage false.
        var canManage = LegacyImportEndpoints.ImportRoles.Contains(me.FindFirstValue(ClaimTypes.Role));
        // The daily time is formatted as HH:mm or left null when DailyTime returns null; a
        // negative SyncEveryMinutes is reported as 0.
        return new FakturujStatusDto(conn is not null, conn?.ExternalCompanyId, conn?.ExternalCompanyName, conn?.ApiKeyPrefix,
            conn?.AutoPost ?? false, conn?.SyncFrom, conn?.LastSyncAt, conn?.LastStatus, conn?.LastError,
            FakturujSyncRunner.IsRunning(companyId), canManage, runs,
            FakturujSyncJob.DailyTime(options)?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture), FakturujSyncJob.NextDailyRunAt,
            Math.Max(0, options.SyncEveryMinutes));
    }
}
