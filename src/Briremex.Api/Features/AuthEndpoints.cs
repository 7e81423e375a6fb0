/*
 * Maps the authentication routes under /auth: password sign-in, passwordless registration and
 * sign-in by an emailed one-time link, redemption of that link for a JWT, a current-user lookup,
 * and sign-out. Password and link requests first pass SignInGuard, which can refuse with a wait
 * per address and per IP before any database or hashing work; failures are then counted back into
 * it. Register and login-link share CountLinkRequest and IssueLinkAsync, which store a LoginToken
 * and mail the raw link. /confirm finds the token by hash and claims it inside a transaction with
 * a conditional update, so a link works only once.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Auth;
using Briremex.Api.Infrastructure;
using Briremex.Api.Infrastructure.Hosting;

namespace Briremex.Api.Features;

public static class AuthEndpoints
{
    /// <summary>
    /// Extension on an existing route group, so every path here is relative to g plus "/auth". The
    /// sign-in, registration, link and confirm routes also carry the "login" rate-limiting policy.
    /// </summary>
    public static void MapAuth(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/auth");

        // ---------------------------------------------------------------
        // Prihlásenie heslom
        // ---------------------------------------------------------------
        group.MapPost("/login", async (
            LoginRequest req, HttpContext http, AppDbContext db, TokenService tokens,
            SignInGuard guard, HostingOptions hosting) =>
        {
            // Trimmed and lowercased so that different spellings of one address hit the same
            // database row and the same guard counters.
            var email = req.Email.Trim().ToLower();
            var ip = SecurityEvents.ClientIp(http);

            // Throttled: neprejdeme k hashovacej práci ani k DB. Per adresa a per IP
            // každú tvoria nezávislé obmedzenia – obe musia byť pod prahom.
            if (guard.RetryAfter(email) is { } wait)
            {
                // The address limit is checked before the IP limit. When both are exceeded, the
                // response reports the address wait.
                SecurityEvents.SignInThrottled(http, "password", guard.Tag(email), wait);
                throw SignInGuard.TooManyAttempts(http, wait);
            }
            if (guard.RetryAfterIp(ip) is { } waitIp)
            {
                SecurityEvents.SignInThrottledByIp(http, "password", waitIp);
                // fromNetwork marks the refusal as IP-based rather than address-based.
                throw SignInGuard.TooManyAttempts(http, waitIp, fromNetwork: true);
            }

            User? user;
            string? refused; // dôvod odmietnutia pre audit; nezobrazuje sa používateľovi
            // The lookup and hash verification run inside the disposable scope from
            // guard.PasswordWorkAsync, which ends with this using block. The request-aborted token
            // lets waiting for that scope stop if the client disconnects.
            using (await guard.PasswordWorkAsync(http, http.RequestAborted))
            {
                user = await db.Users.FirstOrDefaultAsync(u => u.Email == email);
                // The chain stops at the first matching reason. For example, a deactivated user
                // with the correct password gets "deactivated", and Verify is never called for
                // unknown, deactivated or passwordless accounts. Null means every check passed.
                refused = user is null ? "unknown_account"
                    : user.DeactivatedAt is not null ? "deactivated"
                    : user.PasswordHash.Length == 0 ? "no_password"
                    : !PasswordHasher.Verify(req.Password, user.PasswordHash) ? "wrong_password"
                    : null;

                if (refused is null)
                {
                    // Runs only on success, while the plaintext password is still available for
                    // rehashing.
                    await UpgradePasswordHashAsync(db, user!, req.Password, http);
                }
                else if (refused != "wrong_password")
                {
                    // Ostatné odmietnutia musia trvať rovnako dlho ako zlé heslo,
                    // inak by sa podľa času dalo rozoznať, či účet existuje.
                    PasswordHasher.VerifyNothing(req.Password);
                }
            }

            // Každé odmietnutie sa počíta do limitu adresy aj IP.
            if (refused is not null)
            {
                // Each failure is reported to the guard for the address and for the IP. A
                // limit-reached event is logged only when the call returns true, together with the
                // configured threshold.
                if (guard.Failed(email))
                    SecurityEvents.SignInLimitReached(
                        http, "password", guard.Tag(email), user?.Id,
                        hosting.SignInFailuresPerAddress, guard.Window);
                if (guard.FailedIp(ip))
                    SecurityEvents.SignInIpLimitReached(
                        http, "password", hosting.SignInFailuresPerIpPerMinute);
                SecurityEvents.SignInFailed(http, "password", refused, user?.Id);
                // All four reasons give the same 401 and message. The specific reason reaches only
                // the SignInFailed event.
                throw new ApiException(401, "Prihlásenie zlyhalo", "Nesprávny e-mail alebo heslo.", errorCode: "invalid_credentials");
            }
            guard.Succeeded(email);

            // user is non-null here because refused is null only when an account was found.
            user!.LastLoginAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            SecurityEvents.SignedIn(http, "password", user.Id);

            var token = tokens.Create(user);
            var dto = await UserEndpoints.ToDtoAsync(db, user);
            return new LoginResponse(token, dto);
        }).RequireRateLimiting("login");

        // ---------------------------------------------------------------
        // Registrácia (bez hesla – mágický link)
        // ---------------------------------------------------------------
        group.MapPost("/register", async (
            RegisterRequest req, HttpRequest http, AppDbContext db, IMailSender mail,
            MailOptions mailOptions, ILoggerFactory logs, IHostEnvironment env,
            IConfiguration config, SignInGuard guard, CancellationToken ct) =>
        {
            // A client that sends the terms version it displayed gets a 409 if that version is no
            // longer current. Omitting the version skips this check.
            if (req.PresentedTermsVersion is not null && req.PresentedTermsVersion != Registration.AgreementVersion)
                throw ApiException.Conflict("Obnovte registračnú stránku a skontrolujte aktuálnu verziu podmienok.", "terms_version_changed");

            var email = Registration.NormalizeEmail(req.Email);
            // Counting happens before the lookup, so known and unknown addresses use up the limits
            // alike.
            CountLinkRequest(http.HttpContext, guard, email);

            var user = await db.Users.FirstOrDefaultAsync(u => u.Email == email);
            // Existing accounts start with a Confirm link and new ones with a Register link.
            // IssueLinkAsync can still switch Confirm to Register.
            var purpose = LoginTokenPurpose.Confirm;
            if (user is null)
            {
                // The organization and user are only added to the context here. They are written
                // by the SaveChangesAsync in IssueLinkAsync, together with the token.
                var (org, created) = Registration.NewAccount(email, req.Name);
                db.Organizations.Add(org);
                db.Users.Add(created);
                user = created;
                purpose = LoginTokenPurpose.Register;
            }
            else if (user.Role == UserRole.SuperAdmin)
            {
                // Neobsluhuje sa verejne.
                throw ApiException.BadRequest("Túto adresu nemožno zaregistrovať.");
            }

            return await IssueLinkAsync(db, http, mail, mailOptions, logs,
                LinksWithoutMail(config, env), user, purpose, ct);
        }).RequireRateLimiting("login");

        // ---------------------------------------------------------------
        // Nový mágický link pre existujúci účet (reset / potvrdenie adresy)
        // ---------------------------------------------------------------
        // Odpoveď je rovnaká pre existujúcu aj neznámu adresu, aby sa nedal zistiť zoznam účtov.
        group.MapPost("/login-link", async (
            EmailRequest req, HttpRequest http, AppDbContext db, IMailSender mail,
            MailOptions mailOptions, ILoggerFactory logs, IHostEnvironment env,
            IConfiguration config, SignInGuard guard, CancellationToken ct) =>
        {
            var email = Registration.NormalizeEmail(req.Email);
            CountLinkRequest(http.HttpContext, guard, email);

            // SuperAdmin accounts are filtered out in the query, so here they look like unknown
            // addresses, whereas /register answers them with a 400.
            var user = await db.Users.FirstOrDefaultAsync(u => u.Email == email && u.Role != UserRole.SuperAdmin);
            if (user is null)
            {
                // Rovnaká odpoveď ako pri existujúcom účte: nevieme o tom povedať,
                // bez toho aby sme sprístupnili zoznam adries.
                return new LoginLinkResponse(EmailSent: true, DevLink: null);
            }

            return await IssueLinkAsync(db, http, mail, mailOptions, logs,
                LinksWithoutMail(config, env), user, LoginTokenPurpose.Confirm, ct);
        }).RequireRateLimiting("login");

        // ---------------------------------------------------------------
        // Konzumácia mágického linku → JWT
        // ---------------------------------------------------------------
        group.MapPost("/confirm", async (
            ConfirmRequest req, HttpContext http, AppDbContext db, TokenService tokens) =>
        {

            if (string.IsNullOrWhiteSpace(req.Token))
                throw ApiException.BadRequest("Chýba token.");

            // The trimmed token is hashed for lookup. The same trimmed form is checked for its
            // prefix further down.
            var hash = Registration.Hash(req.Token.Trim());
            // AsNoTracking makes t a read-only snapshot. The link is actually consumed by the
            // conditional update below.
            var t = await db.LoginTokens.AsNoTracking().FirstOrDefaultAsync(x => x.TokenHash == hash);

            // Logs the failure reason, with the user id when a token was found, and returns the
            // exception so each rejection is both recorded and answered.
            ApiException InvalidLink(string reason, ApiException answer)
            {
                SecurityEvents.SignInFailed(http, "link", reason, t?.UserId);
                return answer;
            }

            // The checks run in order: unknown token gives 400, then already used gives 410, then
            // expired gives 410.
            if (t is null) throw InvalidLink("invalid_link", new ApiException(400,
                "Neplatný odkaz", "Odkaz je neplatný. Vyžiadajte si nový na prihlasovacej stránke.", errorCode: "link_invalid"));
            if (t.UsedAt is not null) throw InvalidLink("used_link", new ApiException(410,
                "Odkaz už bol použitý", "Každý odkaz funguje iba raz. Vyžiadajte si nový na prihlasovacej stránke.", errorCode: "link_used"));
            if (t.ExpiresAt < DateTime.UtcNow) throw InvalidLink("expired_link", new ApiException(410,
                "Odkaz vypršal", "Vyžiadajte si nový odkaz na prihlasovacej stránke.", errorCode: "link_expired"));

            // A token whose user is missing gives 404, without a SignInFailed event.
            var user = await db.Users.FindAsync(t.UserId)
                ?? throw ApiException.NotFound("Používateľ");
            if (user.DeactivatedAt is not null)
                throw InvalidLink("deactivated", new ApiException(410,
                    "Účet bol zrušený", "Tento účet bol deaktivovaný – obráťte sa na správcu organizácie.",
                    errorCode: "user_deactivated"));
            var now = DateTime.UtcNow;
            var needsAcceptance = t.Purpose == LoginTokenPurpose.Register;
            // A Confirm link is refused when the user still needs the agreement, or has never
            // confirmed the address but has had a Register token. This mirrors the rule in
            // IssueLinkAsync that issues Register links in those cases.
            if (!needsAcceptance && (Registration.NeedsAgreement(user) || !user.EmailConfirmedAt.HasValue &&
                    await db.LoginTokens.AnyAsync(x => x.UserId == user.Id && x.Purpose == LoginTokenPurpose.Register)))
                throw ApiException.Conflict("Vyžiadajte si nový registračný odkaz a potvrďte aktuálne podmienky služby.", "terms_acceptance_required");
            // A Register link needs exactly the current accepted version and a raw token starting
            // with "register.1.0.". Failing either gives a 409 before the link is claimed, so it
            // stays usable.
            if (needsAcceptance && (req.AcceptedTermsVersion != Registration.AgreementVersion ||
                !req.Token.Trim().StartsWith("register.1.0.", StringComparison.Ordinal)))
                throw ApiException.Conflict("Skontrolujte aktuálne podmienky na registračnej stránke a potvrďte ich prijatie. Pri zmene verzie si vyžiadajte nový odkaz.", "terms_acceptance_required");

            // Použitie linku = dôkaz, že ho mal v rukách majiteľ schránky
            // (v prvom rade tu sa overuje vlastníctvo adresy). Pri dvoch súčasných
            // použitiach jedného odkazu rozhoduje podmienený update.
            await using var tx = await db.Database.BeginTransactionAsync();
            // Only an unused row that has not expired at `now` matches. If a concurrent confirm
            // already set UsedAt, this returns 0 rows and the request gets 410.
            var claimed = await db.LoginTokens
                .Where(x => x.Id == t.Id && x.UsedAt == null && x.ExpiresAt > now)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.UsedAt, now));
            if (claimed != 1) throw InvalidLink("used_link", new ApiException(410,
                "Odkaz už nie je platný", "Vyžiadajte si nový odkaz.", errorCode: "link_used"));

            // EmailConfirmedAt is set only while it is still null, so firstAcceptance is true just
            // for the request that confirmed the address. Later links neither report a first
            // sign-in nor write a second audit entry.
            var firstAcceptance = await db.Users
                .Where(x => x.Id == user.Id && x.EmailConfirmedAt == null)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.EmailConfirmedAt, now)) == 1;
            // ExecuteUpdateAsync bypasses the tracked entity. Reloading brings the new
            // EmailConfirmedAt into user before it is saved and turned into a DTO.
            await db.Entry(user).ReloadAsync();
            // Acceptance is audited only for a Register link, on first confirmation, for a
            // Dispatcher. The entry stores the version and organization as JSON.
            if (needsAcceptance && firstAcceptance && user.Role == UserRole.Dispatcher)
                db.AuditEntries.Add(new AuditEntry { At = now, User = user.Id.ToString(), Entity = Registration.AgreementEntity, EntityId = user.Id.ToString(), Action = "Accepted", Label = "VOP a sprostredkovateľská zmluva", Changes = System.Text.Json.JsonSerializer.Serialize(new {
                    Versions = new[] { Registration.AgreementVersion }, Organizations = new[] { user.OrganizationId.ToString() }
                }) });
            user.LastLoginAt = now;
            // The LastLoginAt change and the audit entry are saved in the same transaction as the
            // claim. An exception before commit rolls everything back when tx is disposed, leaving
            // the link unused.
            await db.SaveChangesAsync();
            await tx.CommitAsync();
            SecurityEvents.SignedIn(http, firstAcceptance ? "link, first sign-in" : "link", user.Id);

            var jwt = tokens.Create(user);
            // firstAcceptance tells the client whether this was the first sign-in.
            return new ConfirmResponse(jwt, await UserEndpoints.ToDtoAsync(db, user), firstAcceptance);
        }).RequireRateLimiting("login");

        // ---------------------------------------------------------------
        // Aktuálny používateľ z JWT
        // ---------------------------------------------------------------
        // Obnovuje obsah relácie po zmene údajov aj rýchle odstránenie odpojeného používateľa,
        // ktorého platné JWT inak dovtedy ostávalo platné.
        group.MapGet("/me", async (ClaimsPrincipal principal, AppDbContext db) =>
        {
            // The user id comes from the NameIdentifier claim, falling back to a raw "sub" claim.
            var sub = principal.FindFirstValue(ClaimTypes.NameIdentifier) ?? principal.FindFirstValue("sub");
            var user = await db.Users.FindAsync(Guid.Parse(sub!)) ?? throw ApiException.NotFound("Používateľ");
            // Checked against the database on every call, so a deactivated account is refused here
            // even while its JWT is still valid.
            if (user.DeactivatedAt is not null)
                throw new ApiException(401, "Prístup zamietnutý", "Účet bol deaktivovaný – obráťte sa na správcu.", errorCode: "user_deactivated");
            return await UserEndpoints.ToDtoAsync(db, user);
        }).RequireAuthorization();


        // ---------------------------------------------------------------
        // Odhlásenie
        // ---------------------------------------------------------------
        group.MapPost("/logout", async (
            ClaimsPrincipal me, HttpContext http, AppDbContext db, TimeProvider clock, CancellationToken ct) =>
        {
            // SignedOut is logged only when SignOutAsync returns true. The response is 204 either
            // way.
            if (await SignedOutSessions.SignOutAsync(db, me, clock.GetUtcNow().UtcDateTime, ct))
                SecurityEvents.SignedOut(http);
            return Results.NoContent();
        }).RequireAuthorization().Produces(StatusCodes.Status204NoContent);
    }

    /// <summary>Obmedzí žiadosti o odkaz podľa adresy aj IP a započíta túto žiadosť.</summary>
    private static void CountLinkRequest(HttpContext http, SignInGuard guard, string email)
    {
        var ip = SecurityEvents.ClientIp(http);
        // Address first, then IP. LinkRequested runs only after both pass, so refused requests are
        // not counted.
        if (guard.LinkRetryAfter(email) is { } wait)
        {
            SecurityEvents.SignInThrottled(http, "link", guard.Tag(email), wait);
            throw SignInGuard.TooManyLinks(http, wait);
        }
        if (guard.LinkRetryAfterIp(ip) is { } waitIp)
        {
            SecurityEvents.SignInThrottledByIp(http, "link", waitIp);
            throw SignInGuard.TooManyLinks(http, waitIp, fromNetwork: true);
        }
        guard.LinkRequested(email, ip);
    }

    /// <summary>Či sa odkaz smie vrátiť v odpovedi, keď sa nepodarí poslať e-mail:
    /// podľa Auth:LinksWithoutMail, inak len v prostredí Development.</summary>
    private static bool LinksWithoutMail(IConfiguration config, IHostEnvironment env) =>
        config.GetValue<bool?>("Auth:LinksWithoutMail") ?? env.IsDevelopment();

    /// <summary>Prepíše zastaraný hash hesla na aktuálny tvar, len ak sa uložený
    /// hash medzitým nezmenil.</summary>
    public static async Task UpgradePasswordHashAsync(
        AppDbContext db, User user, string password, HttpContext http, CancellationToken ct = default)
    {
        // Hashes already in the current format return early, so most sign-ins write nothing.
        if (!PasswordHasher.NeedsRehash(user.PasswordHash)) return;
        var old = user.PasswordHash;
        var upgraded = PasswordHasher.Hash(password);
        // The update matches only while the stored hash still equals old. If a password change
        // saved a different hash in between, 0 rows match and replaced is false, so the newer hash
        // survives.
        var replaced = await db.Users
            .Where(u => u.Id == user.Id && u.PasswordHash == old)
            .ExecuteUpdateAsync(s => s.SetProperty(u => u.PasswordHash, upgraded), ct) == 1;
        SecurityEvents.PasswordHashUpgraded(http, user.Id, replaced);
    }

    private static async Task<LoginLinkResponse> IssueLinkAsync(
        AppDbContext db, HttpRequest http, IMailSender mail, MailOptions mailOptions,
        ILoggerFactory logs, bool linksWithoutMail, User user, LoginTokenPurpose purpose, CancellationToken ct)
    {
        // Read before SaveChangesAsync, which turns the Added state from /register into Unchanged.
        var newAccount = db.Entry(user).State == EntityState.Added;
        // Example: someone registered but never used the link, then asks via /login-link. They
        // have no EmailConfirmedAt but do have a Register token, so they get a Register link
        // again, which /confirm requires in that case.
        var needsRegistrationLink = purpose == LoginTokenPurpose.Confirm && (Registration.NeedsAgreement(user) ||
            !user.EmailConfirmedAt.HasValue &&
                await db.LoginTokens.AnyAsync(x => x.UserId == user.Id && x.Purpose == LoginTokenPurpose.Register, ct));
        if (needsRegistrationLink) purpose = LoginTokenPurpose.Register;
        // raw goes into the emailed link and token is what gets stored. /confirm hashes the raw
        // value again to find it.
        var (raw, token) = Registration.CreateToken(user, purpose);
        db.LoginTokens.Add(token);
        // This single save persists a new organization and user together with the token.
        await db.SaveChangesAsync();
        if (newAccount)
            SecurityEvents.AccountRegistered(http.HttpContext, user.Id, user.OrganizationId);

        var link = Registration.LinkFor(http, raw);
        var log = logs.CreateLogger("Registration");
        if (await Registration.SendLinkAsync(mail, mailOptions, user.Email, purpose, link, log, ct))
        {
            SecurityEvents.LinkIssued(http.HttpContext, purpose.ToString(), user.Id,
                sent: true);
            return new LoginLinkResponse(EmailSent: true, DevLink: null);
        }

        SecurityEvents.LinkIssued(http.HttpContext, purpose.ToString(), user.Id,
            sent: false);
        // When mail fails and LinksWithoutMail allows it, the raw link is returned in DevLink.
        if (linksWithoutMail)
            return new LoginLinkResponse(EmailSent: false, DevLink: link);

        // Ani e-mail, ani odpoveď z produkcie. Povedať to používateľovi nemôžeme
        // bez toho, aby sme sprístupnili zoznam adries – zaznamenáme na strane
        // nášho servera, kde to uvidí administrátor systému.
        log.LogError("Mail is not configured: the {Purpose} link was neither sent nor returned (Auth:LinksWithoutMail is off)", purpose);
        // Otherwise the response matches a successful send, and the failure shows only in the
        // server log.
        return new LoginLinkResponse(EmailSent: true, DevLink: null);
    }
}
