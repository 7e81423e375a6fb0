/*
 * Handles device sign-in and device sessions. A native app signs in with email and password and
 * receives a long-lived device secret and a short-lived access token. It later trades that secret
 * for a new secret and a new token, and users or their organisation's managers can list and revoke
 * the sessions. Only a hash and a display prefix of each secret are stored in a DeviceSession row;
 * the plain secret appears only in the response. Sign-in failures feed SignInGuard counters per
 * address and per IP, and every failure reason except a demo account ends in the same 401.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Briremex.Api.Infrastructure.Hosting;

namespace Briremex.Api.Features.Auth;

public static class DeviceSessionEndpoints
{
    /// <summary>
    /// Logger category used for the mails and warnings written by login and token refresh.
    /// </summary>
    private const string LogCategory = "DeviceSessions";

    /// <summary>
    /// Presná odpoveď na zlé údaje – a na zamknutý alebo deaktivovaný účet. Žiaden iný kód by nedal
    /// odhaliť e-mail v databáze; dôvod do záznamu sa dopĺňa zvlášť.
    /// </summary>
    private static ApiException InvalidCredentials() =>
        new(401, "Prihlásenie zlyhalo", "Nesprávny e-mail alebo heslo.", errorCode: "invalid_credentials");

    /// <summary>
    /// Prihlásenie zariadenia: rovnaké meno a heslo ako vo webe, no vzniká <i>oddelená</i> relácia – odhlásenie
    /// na jednom nezhodí druhé. Ukážkový účet sa v aplikácii neprihlasuje.
    /// </summary>
    public static async Task<DeviceLoginResponse> LoginAsync(
        DeviceLoginRequest req, HttpContext ctx, AppDbContext db, TokenService tokens, TimeProvider clock,
        IConfiguration configuration, IMailSender mail, MailOptions mailOptions,
        ILoggerFactory logs, SignInGuard guard, HostingOptions hosting, CancellationToken ct)
    {
        // Validate throws a single validation error listing every bad field before any throttling
        // or database work. It returns the email trimmed and lower-cased, so guard keys and the
        // user lookup ignore case.
        var (email, deviceName, platform, shellVersion) = Validate(req);
        var ip = SecurityEvents.ClientIp(ctx);

        // The address throttle is checked before the IP throttle, and both come before the
        // password work, so a throttled request costs no hash verification.
        if (guard.RetryAfter(email) is { } wait)
        {
            SecurityEvents.SignInThrottled(ctx, "device", guard.Tag(email), wait);
            throw SignInGuard.TooManyAttempts(ctx, wait);
        }
        if (guard.RetryAfterIp(ip) is { } ipWait)
        {
            SecurityEvents.SignInThrottledByIp(ctx, "device", ipWait);
            throw SignInGuard.TooManyAttempts(ctx, ipWait, fromNetwork: true);
        }
        var now = clock.GetUtcNow().UtcDateTime;

        User? user;
        string? reason;
        // The scope from PasswordWorkAsync is held across the lookup, the verification and the
        // rehash, and is released when the block ends.
        using (await guard.PasswordWorkAsync(ctx, ct))
        {
            user = await db.Users.FirstOrDefaultAsync(u => u.Email == email, ct);
            // The chain stops at the first failing check, so the password is verified only for an
            // existing, active account that has a hash. A demo account is recognised only after a
            // correct password: a demo user with a wrong password gets "wrong_password" and the
            // generic 401.
            reason = user is null ? "unknown_account"
                : user.DeactivatedAt is not null ? "deactivated"
                : user.PasswordHash.Length == 0 ? "no_password"
                : !PasswordHasher.Verify(req.Password, user.PasswordHash) ? "wrong_password"
                : user.Role == UserRole.Demo ? "demo_account"
                : null;

            // Rovnaká cena overenia bez ohľadu na dôvod – inak by sa existencia e-mailu dala hádať aj na čas.
            if (reason is "unknown_account" or "deactivated" or "no_password")
                PasswordHasher.VerifyNothing(req.Password);
            // The hash upgrade runs only on success and still inside the guarded scope, while the
            // plain password is at hand.
            if (reason is null)
                await AuthEndpoints.UpgradePasswordHashAsync(db, user!, req.Password, ctx, ct);
        }

        // A null reason always comes with a non-null user, so the user check only narrows the type
        // for the code after this block.
        if (reason is not null || user is null)
        {
            // Rovnaký limit pre každý dôvod zlyhania – inak by odpoveď odhalila účty. Účty pre ukážku
            // sa do neho nerátajú: skúšajúci by si ním zámok na e-mail z telefónu sám vytvoril.
            // Ukážka je verejná – bráni jej len limit IP.
            if (reason != "demo_account" && guard.Failed(email))
                SecurityEvents.SignInLimitReached(ctx, "device", guard.Tag(email), user?.Id, hosting.SignInFailuresPerAddress, guard.Window);
            // Demo failures skip both counters but are still logged below as failed sign-ins.
            if (reason != "demo_account" && guard.FailedIp(ip))
                SecurityEvents.SignInIpLimitReached(ctx, "device", hosting.SignInFailuresPerIpPerMinute);
            SecurityEvents.SignInFailed(ctx, "device", reason ?? "unknown_account", user?.Id);
            if (reason == "demo_account") throw new ApiException(StatusCodes.Status403Forbidden, "Prístup zamietnutý",
                "Ukážková firma sa v aplikácii neprihlasuje – vyskúšajte ju v prehliadači.", errorCode: "sync_demo");
            throw InvalidCredentials();
        }
        // The success is reported to the guard only after every failure path has thrown.
        guard.Succeeded(email);

        // Počet spárovaných zariadení je na účet obmedzený; pri prekročení odpadajú najstaršie spárovania.
        var max = DeviceTokens.MaxSessions(configuration);
        var active = await db.Set<DeviceSession>()
            .Where(s => s.UserId == user.Id && s.RevokedAt == null && s.ExpiresAt > now)
            .OrderBy(s => s.CreatedAt).ToListAsync(ct);
        // Makes room for the new session. With max 3 and 3 active sessions, Take(1) revokes the
        // oldest, leaving 2 plus the new one. With 1 active, Max(0, -1) is 0 and nothing is
        // revoked. These revocations change tracked rows and are committed by the later
        // SaveChangesAsync.
        foreach (var s in active.Take(Math.Max(0, active.Count - max + 1))) DeviceTokens.Revoke(s, "limit", "system", now);
        var retentionEdge = now - DeviceTokens.RevokedRetention;
        // ExecuteDeleteAsync runs in the database at once, outside SaveChangesAsync. It purges
        // this user's sessions that were revoked before the retention edge.
        await db.Set<DeviceSession>()
            .Where(s => s.UserId == user.Id && s.RevokedAt != null && s.RevokedAt < retentionEdge)
            .ExecuteDeleteAsync(ct);

        // The plain secret exists only in memory and in the response; the row keeps its hash and a
        // prefix for display.
        var secret = DeviceTokens.Generate();
        var session = new DeviceSession
        {
            UserId = user.Id,
            Name = deviceName,
            Platform = platform,
            ShellVersion = shellVersion,
            Prefix = DeviceTokens.DisplayPrefix(secret),
            TokenHash = DeviceTokens.Hash(secret),
            CreatedAt = now,
            LastSeenAt = now,
            LastSeenIp = DeviceTokens.ClientIp(ctx),
            ExpiresAt = now.AddDays(DeviceTokens.TokenDays(configuration)),
        };
        db.Add(session);
        user.LastLoginAt = now;
        // One save commits the limit revocations, the new session and LastLoginAt together.
        await db.SaveChangesAsync(ct);

        SecurityEvents.SignedIn(ctx, $"device ({platform}, session {session.Prefix})", user.Id);
        await DeviceMails.SendAsync(mail, mailOptions, logs.CreateLogger(LogCategory), DeviceMailKind.NewDevice, user.Email, session, now, ct);

        // The access token is created with the session Id, which is read after the save.
        var token = tokens.Create(user, device: session.Id, now);
        return new DeviceLoginResponse(secret,
            new DeviceSummary(session.Id, session.Name, session.Prefix, session.ExpiresAt),
            token, tokens.ExpiresAt(now), await UserEndpoints.ToDtoAsync(db, user));
    }

    /// <summary>
    /// Obnova prístupového tokenu za spárované zariadenie: v parametri uložený tajný reťazec, vo výsledku
    /// nový. Predošlý zostáva ešte krátku chvíľu platný.
    /// </summary>
    public static async Task<DeviceTokenResponse> TokenAsync(
        DeviceTokenRequest req, HttpContext ctx, AppDbContext db, TokenService tokens, TimeProvider clock,
        IConfiguration configuration, IMailSender mail, MailOptions mailOptions, ILoggerFactory logs,
        CancellationToken ct)
    {
        // A null token becomes empty and fails IsWellFormed. Malformed and unknown secrets give
        // the same 401 code, and a malformed one never reaches the database.
        var submitted = (req.DeviceToken ?? "").Trim();
        if (!DeviceTokens.IsWellFormed(submitted))
            throw DeviceTokens.Problem401("device_token_invalid", "Prihlásenie zariadenia je neplatné – prihláste sa znova.");
        var hash = DeviceTokens.Hash(submitted);

        // Matching the previous hash too lets a client that missed the last rotation find its
        // session; which hash matched is decided below.
        var session = await db.Set<DeviceSession>()
            .FirstOrDefaultAsync(s => s.TokenHash == hash || s.PreviousTokenHash == hash, ct)
            ?? throw DeviceTokens.Problem401("device_token_invalid", "Prihlásenie zariadenia je neplatné – prihláste sa znova.");
        var now = clock.GetUtcNow().UtcDateTime;
        // Revocation is checked before expiry, so a revoked session reports Revoked even after it
        // has expired.
        if (session.RevokedAt is not null) throw DeviceTokens.Revoked(session);
        if (session.ExpiresAt <= now) throw DeviceTokens.Expired();

        var user = await db.Users.FirstOrDefaultAsync(u => u.Id == session.UserId, ct)
            ?? throw DeviceTokens.Problem401("user_not_found", "Účet neexistuje – prihláste sa znova.", wipeRequested: true);
        // The session is revoked and saved before the 401, so later calls stop at the RevokedAt
        // check.
        if (user.DeactivatedAt is not null)
        {
            DeviceTokens.Revoke(session, "deactivated", "system", now);
            await db.SaveChangesAsync(ct);
            throw DeviceTokens.Problem401("user_deactivated", "Účet bol deaktivovaný – obráťte sa na správcu.", wipeRequested: true);
        }

        var log = logs.CreateLogger(LogCategory);

        // Krátke okienko ešte púšťa predošlý tajný reťazec: bez neho by klient, ktorý nestihol uložiť
        // nový, vypadol zo synchronizácie navždy. Po okne znovupoužitý starý reťazec znamená únik.
        if (DeviceTokens.HashEquals(hash, session.TokenHash))
        {
            session.PreviousTokenHash = session.TokenHash;
            session.PreviousValidUntil = now + DeviceTokens.PreviousTokenGrace;
        }
        else if (session.PreviousValidUntil is null || now > session.PreviousValidUntil.Value)
        {
            // Nedá sa rozlíšiť, kto tajný reťazec vlastní – reláciu treba zavrieť ako pri útoku.
            DeviceTokens.Revoke(session, "token_reuse", "system", now);
            // The revocation is saved before the warning and the mail.
            await db.SaveChangesAsync(ct);
            log.LogWarning("Device token reuse detected for session {Prefix} of user {UserId} – session revoked",
                session.Prefix, session.UserId);
            await DeviceMails.SendAsync(mail, mailOptions, log, DeviceMailKind.TokenReuse, user.Email, session, now, ct);
            throw DeviceTokens.Revoked(session);
        }

        var secret = DeviceTokens.Generate();
        session.TokenHash = DeviceTokens.Hash(secret);
        session.Prefix = DeviceTokens.DisplayPrefix(secret);
        // Every refresh pushes expiry forward by the configured days, so a device that keeps
        // refreshing never expires.
        session.ExpiresAt = now.AddDays(DeviceTokens.TokenDays(configuration));

        // Zmena adresy pošle e-mail, najviac raz za určený interval.
        var ip = DeviceTokens.ClientIp(ctx);
        // Both addresses must be known and differ, so the first address ever recorded never
        // triggers a mail. If the interval were one day, a second change an hour after a mail only
        // updates LastSeenIp.
        var newAddress = ip != null && session.LastSeenIp != null && ip != session.LastSeenIp;
        var addressMail = newAddress && (session.AddressMailSentAt is null
            || now - session.AddressMailSentAt.Value >= DeviceTokens.AddressMailInterval);
        session.LastSeenAt = now;
        if (ip != null) session.LastSeenIp = ip;
        if (addressMail) session.AddressMailSentAt = now;

        var shell = (req.ShellVersion ?? "").Trim();
        // An empty or overlong shell version is ignored here and the stored value stays; login
        // rejects the same input instead.
        if (shell.Length is > 0 and <= DeviceTokens.MaxShellVersionLength) session.ShellVersion = shell;
        // AddressMailSentAt is saved before the mail is sent.
        await db.SaveChangesAsync(ct);
        if (addressMail)
            await DeviceMails.SendAsync(mail, mailOptions, log, DeviceMailKind.NewAddress, user.Email, session, now, ct);

        var token = tokens.Create(user, device: session.Id, now);
        return new DeviceTokenResponse(token, tokens.ExpiresAt(now), secret, await UserEndpoints.ToDtoAsync(db, user));
    }

    /// <summary>Zariadenia účtu. Iného účtu len správca alebo vlastník jeho organizácie.</summary>
    public static async Task<List<DeviceSessionDto>> ListAsync(Guid? userId, ClaimsPrincipal me, AppDbContext db)
    {
        var current = await UserEndpoints.CurrentAsync(me, db) ?? throw Unauthorized();
        var target = current.Id;
        // Passing the caller's own id is treated the same as passing none.
        if (userId is { } other && other != current.Id)
        {
            if (current.Role is not (UserRole.Manager or UserRole.Supervisor))
                throw ApiException.Forbidden("Zariadenia iných používateľov vidí len správca alebo vlastník organizácie.");
            // A user outside the caller's scope gets the same 404 as a missing user.
            target = (await InScopeAsync(db, current, other))?.Id
                ?? throw ApiException.NotFound("Používateľ");
        }
        // Null when the caller's token names no device session, and then no row is flagged as the
        // current one.
        var mine = DeviceTokens.SessionOf(me);
        var sessions = await db.Set<DeviceSession>().AsNoTracking().Where(s => s.UserId == target).ToListAsync();
        // false sorts before true, so active sessions come first, then the most recent activity
        // (falling back to CreatedAt), then the newest creation.
        return sessions.OrderBy(s => s.RevokedAt != null).ThenByDescending(s => s.LastSeenAt ?? s.CreatedAt)
            .ThenByDescending(s => s.CreatedAt).Select(s => ToDto(s, mine)).ToList();
    }

    /// <summary>
    /// Používateľ odvolá ktorékoľvek svoje zariadenie; správca a vlastník aj zariadenie používateľa
    /// vo svojej organizácii. Cudzie zariadenie sa javí ako neexistujúce.
    /// </summary>
    public static async Task<IResult> RevokeAsync(Guid id, ClaimsPrincipal me, AppDbContext db, TimeProvider clock)
    {
        var current = await UserEndpoints.CurrentAsync(me, db) ?? throw Unauthorized();
        var session = await db.Set<DeviceSession>().FirstOrDefaultAsync(s => s.Id == id)
            ?? throw ApiException.NotFound("Zariadenie");
        // The check short-circuits, so InScopeAsync queries only for managers and supervisors. A
        // session the caller may not touch gets the same 404 as a missing one.
        if (session.UserId != current.Id &&
            (current.Role is not (UserRole.Manager or UserRole.Supervisor) || await InScopeAsync(db, current, session.UserId) is null))
            throw ApiException.NotFound("Zariadenie");
        // Revoking twice returns 204 and keeps the first revoker and reason.
        if (session.RevokedAt is null)
        {
            DeviceTokens.Revoke(session, "user", current.Email, clock.GetUtcNow().UtcDateTime);
            await db.SaveChangesAsync();
        }
        return Results.NoContent();
    }

    /// <summary>
    /// Odvolá všetky zariadenia účtu a zmení bezpečnostnú pečiatku. Ak volanie neprišlo zo zariadenia,
    /// vráti nový prístupový token.
    /// </summary>
    public static async Task<RevokeAllResponse> RevokeAllAsync(ClaimsPrincipal me, AppDbContext db, TokenService tokens, TimeProvider clock)
    {
        var current = await UserEndpoints.CurrentAsync(me, db) ?? throw Unauthorized();
        var now = clock.GetUtcNow().UtcDateTime;
        var revoked = await DeviceTokens.RevokeAllAsync(db, current.Id, "revoke_all", current.Email, now);

        // The new stamp is saved in the same SaveChangesAsync as the revocations. The replacement
        // token is created from the updated user and only for callers whose token names no device
        // session.
        current.SecurityStamp = Guid.NewGuid().ToString("N");
        await db.SaveChangesAsync();
        return new RevokeAllResponse(revoked, DeviceTokens.SessionOf(me) is null ? tokens.Create(current) : null);
    }

    private static ApiException Unauthorized() => new(401, "Neprihlásený", "Prihláste sa, prosím.", errorCode: "unauthorized");

    /// <summary>
    /// Returns null both when the user is missing and when the caller does not manage them, so
    /// callers cannot tell the two apart. The lookup is no-tracking, so the result is only read.
    /// </summary>
    private static async Task<User?> InScopeAsync(AppDbContext db, User current, Guid id)
    {
        var target = await db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == id);
        return target is not null && OrganisationScope.Manages(current, target) ? target : null;
    }

    private static DeviceSessionDto ToDto(DeviceSession s, Guid? mine) => new(s.Id, s.UserId, s.Name, s.Platform,
        s.ShellVersion, s.Prefix, s.CreatedAt, s.LastSeenAt, s.LastSeenIp, s.LastSeenCountry, s.ExpiresAt,
        s.RevokedAt, s.RevokedBy, s.RevokeReason, s.WipeRequested, s.ReplicaEnabled, s.AuditReplication, mine == s.Id);

    /// <summary>
    /// Collects every field error before throwing once. The email check needs only 1 to 254
    /// characters and an '@'. Platform is lower-cased before DevicePlatforms.IsKnown, so "Windows"
    /// is accepted.
    /// </summary>
    private static (string Email, string DeviceName, string Platform, string ShellVersion) Validate(DeviceLoginRequest req)
    {
        var errors = new Dictionary<string, string[]>();
        var email = (req.Email ?? "").Trim().ToLowerInvariant();
        if (email.Length == 0 || email.Length > 254 || !email.Contains('@')) errors["email"] = ["Zadajte platnú e-mailovú adresu."];
        if (string.IsNullOrEmpty(req.Password)) errors["password"] = ["Zadajte heslo."];

        var device = (req.DeviceName ?? "").Trim();
        if (device.Length == 0) errors["deviceName"] = ["Zadajte názov zariadenia."];
        else if (device.Length > DeviceTokens.MaxNameLength) errors["deviceName"] = ["Názov zariadenia má najviac 80 znakov."];

        var platform = (req.Platform ?? "").Trim().ToLowerInvariant();
        if (!DevicePlatforms.IsKnown(platform))
            errors["platform"] = ["Platforma musí byť windows, macos, linux, android alebo ios."];

        var shell = (req.ShellVersion ?? "").Trim();
        if (shell.Length == 0) errors["shellVersion"] = ["Chýba verzia aplikácie."];
        else if (shell.Length > DeviceTokens.MaxShellVersionLength) errors["shellVersion"] = ["Verzia aplikácie má najviac 32 znakov."];

        if (errors.Count > 0) throw ApiException.Validation(errors);
        return (email, device, platform, shell);
    }
}
