using System.Globalization;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Auth;

/// <summary>Odhlásenie access JWT: jeho <c>jti</c> sa zapíše do <see cref="LoginToken.TokenHash"/> s účelom <see cref="LoginTokenPurpose.SignedOut"/>.</summary>
public static class SignedOutSessions
{
    /// <summary><c>jwt:</c> + <c>jti</c>.</summary>
    private const string Prefix = "jwt:";
    /// <summary>
    /// Equals the bare prefix, which KeyOf returns when the JWT has no jti.
    /// </summary>
    public const string NoKey = Prefix;

    /// <summary>Pre access JWT bez <c>jti</c> vráti <see cref="NoKey"/>.</summary>
    public static string KeyOf(ClaimsPrincipal me)
    {
        var jti = me.FindFirstValue("jti");
        return jti is { Length: > 0 } ? Prefix + jti : Prefix;
    }

    /// <summary>Zapíše záznam odhlásenia a uloží ho. False, ak JWT nemá <c>jti</c>, patrí relácii zariadenia alebo nemá platné Id používateľa.</summary>
    public static async Task<bool> SignOutAsync(AppDbContext db, ClaimsPrincipal me, DateTime now,
        CancellationToken ct = default)
    {
        var key = KeyOf(me);
        // Tokens without jti and device-session JWTs are never recorded here.
        if (key == Prefix || me.FindFirst(DeviceTokens.Claim) is not null) return false;
        // Tries the mapped NameIdentifier claim first, then the raw "sub" claim.
        if (!Guid.TryParse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub"), out var userId)) return false;

        // Expired sign-out records are pruned on each sign-out, so old JWTs do not pile up.
        await db.LoginTokens.Where(t => t.Purpose == LoginTokenPurpose.SignedOut && t.ExpiresAt < now)
            .ExecuteDeleteAsync(ct);
        // Signing out an already signed-out JWT returns true without a second insert.
        if (await db.LoginTokens.AnyAsync(t => t.TokenHash == key, ct)) return true;

        // ExpiresAt comes from the token's exp claim plus 5 minutes, so an exp of 10:00 UTC keeps
        // the record until 10:05. An unreadable exp keeps it one day.
        db.LoginTokens.Add(new LoginToken
        {
            UserId = userId,
            TokenHash = key,
            Purpose = LoginTokenPurpose.SignedOut,
            CreatedAt = now,
            // Záznam žije aspoň do exspirácie access JWT.
            ExpiresAt = ExpiryOf(me, now),
            UsedAt = now,
        });

        // Dve súbežné odhlásenia rovnakého JWT sa môžu predbehnúť pri zápise.
        var skipAdded = db.AuditSkipAdded;
        // The flag is changed for this save only and restored in finally, so the caller's setting
        // survives.
        db.AuditSkipAdded = true;
        try { await db.SaveChangesAsync(ct); }
        catch (DbUpdateException)
        {
            // Ak záznam medzitým zapísal súbežný požiadavok, odhlásenie platí; inak sa chyba prepustí.
            db.ChangeTracker.Clear();
            // Clear detaches the failed insert, so the recheck and later saves on this context do
            // not retry it.
            if (!await db.LoginTokens.AsNoTracking().AnyAsync(t => t.TokenHash == key, ct)) throw;
        }
        finally { db.AuditSkipAdded = skipAdded; }
        return true;
    }

    /// <summary>Exspirácia JWT (<c>exp</c>) + 5 minút; ak sa nedá prečítať, o deň.</summary>
    private static DateTime ExpiryOf(ClaimsPrincipal me, DateTime now) =>
        long.TryParse(me.FindFirstValue("exp"), NumberStyles.None, CultureInfo.InvariantCulture, out var secs)
            ? DateTimeOffset.FromUnixTimeSeconds(secs).UtcDateTime.AddMinutes(5)
            : now.AddDays(1);
}
