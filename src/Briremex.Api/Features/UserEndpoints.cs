/*
 * Maps the user-management routes under /users: account listing, creation, editing and deletion
 * for admins and organisation owners, plus self-service /users/me routes for password, display
 * name and appearance preferences. Admin routes resolve the caller with CurrentAsync and gate the
 * target account through InScopeAsync and the role rules before changing the tracked User and
 * saving. Changes to role, group or password rotate SecurityStamp. User responses are built by
 * ToDtoAsync, which reads group and company rows again. Deletion is a soft deactivation that
 * anonymises the row instead of removing it.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Auth;
using Briremex.Api.Features.Demo;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class UserEndpoints
{
    /// <summary>
    /// Written over the name of each account that DeactivateAsync deactivates.
    /// </summary>
    public const string DeactivatedName = "Zmazaný používateľ";

    /// <summary>
    /// The /me routes declare no role policy of their own; they identify the caller only from the
    /// NameIdentifier or sub claim.
    /// </summary>
    public static void MapUsers(this RouteGroupBuilder g)
    {
        var users = g.MapGroup("/users");

        users.MapGet("", async (ClaimsPrincipal me, AppDbContext db) =>
        {
            var current = await CurrentAsync(me, db);
            // Lists only active accounts, narrowed by ManagedBy to those the caller manages;
            // sorting by name happens in the query.
            var query = db.Users.Where(x => x.DeactivatedAt == null)
                        .ManagedBy(current);
            var list = new List<UserDto>();
            // Awaited one user at a time because a single DbContext cannot run queries
            // concurrently; each ToDtoAsync call adds its own group and company queries.
            foreach (var u in await query.OrderBy(x => x.Name).ToListAsync())
                list.Add(await ToDtoAsync(db, u));
            return Results.Ok(list);
        }).RequireAuthorization(p => p.RequireRole(nameof(UserRole.Admin), nameof(UserRole.Owner)));

        users.MapPost("", async (UserInput input, ClaimsPrincipal me, HttpRequest http,
            AppDbContext db, IMailSender mail, MailOptions mailOptions, ILoggerFactory logs,
            CancellationToken ct) =>
        {
            var current = await CurrentAsync(me, db);
            // With requirePassword false, an empty password is accepted and means an emailed
            // invitation; a non-empty one still needs at least 8 characters.
            Validate(input, requirePassword: false);
            var email = Registration.NormalizeEmail(input.Email);
            // Compares the normalised address, the same form stored below; deactivated accounts do
            // not block reuse because their address was already replaced by AnonymizedEmail.
            if (await db.Users.AnyAsync(x => x.Email == email))
                throw ApiException.Conflict("Používateľ s týmto e-mailom už existuje.");
            // Runs after the duplicate check, so an owner sending an existing email with a
            // forbidden role gets 409 rather than 403.
            EnsureRoleAllowed(current, input.Role);
            // The new account joins the caller's organisation, or none when no caller record was
            // found; the empty hash is the marker that the check at 58 relies on.
            var x = new User
            {
                Email = email,
                Name = input.Name.Trim(),
                Role = input.Role,
                OrganizationId = current?.OrganizationId,
                // Admin môže zadať heslo – prideľuje sa iba komu ho chce prezradiť.
                // Bez hesla (prázdne) dostane pozvánku mailom.
                PasswordHash = string.IsNullOrEmpty(input.Password) ? "" : PasswordHasher.Hash(input.Password!),
                GroupId = await GroupAsync(db, input.GroupId)
            };
            db.Users.Add(x);
            // For a brand-new user no UserCompanies rows exist yet, so this only adds the
            // requested companies the caller can reach.
            await ApplyCompaniesAsync(db, x, input.CompanyIds, current);
            await db.SaveChangesAsync();

            string? inviteLink = null;
            // Only passwordless accounts get a token, and it uses the PasswordReset purpose, so
            // accepting an invitation goes through the reset flow.
            if (x.PasswordHash.Length == 0)
            {
                var (raw, token) = Registration.CreateToken(x, LoginTokenPurpose.PasswordReset);
                db.LoginTokens.Add(token);
                // The token is saved before the mail goes out, so the link already works when it
                // arrives; when sending returns false the link is kept for the response.
                await db.SaveChangesAsync();
                var link = Registration.LinkFor(http, raw);
                if (!await Registration.SendLinkAsync(mail, mailOptions, x.Email,
                        LoginTokenPurpose.PasswordReset, link,
                        logs.CreateLogger("Registration"), ct))
                    inviteLink = link;
            }

            var href = $"/api/users/{x.Id}";
            // InviteLink sa vracia iba ak sa pozvánku nepodarilo odoslať mailom.
            var dto = (await ToDtoAsync(db, x)) with { InviteLink = inviteLink };
            return Results.Created(href, dto);
        }).RequireAuthorization(p => p.RequireRole(nameof(UserRole.Admin), nameof(UserRole.Owner)));

        users.MapPut("/{id:guid}", async (Guid id, UserInput input, ClaimsPrincipal me, AppDbContext db) =>
        {
            var current = await CurrentAsync(me, db);
            Validate(input, requirePassword: false);
            // Missing, deactivated and other-organisation accounts all fail here with the same
            // 404.
            var x = await InScopeAsync(db, current, id);
            // Together with EnsureRoleAllowed below, an owner can neither edit an admin or owner
            // account nor give anyone those roles.
            if (current?.Role == UserRole.Owner &&
                x.Role is UserRole.Admin or UserRole.Owner)
                throw new ApiException(StatusCodes.Status403Forbidden, "Nepovolené",
                    "Vlastníka organizácie ani správcu nemôžete upravovať.");
            EnsureRoleAllowed(current, input.Role);
            var email = Registration.NormalizeEmail(input.Email);
            // Excludes the edited account itself, so saving a user with an unchanged email is not
            // a conflict.
            if (await db.Users.AnyAsync(o => o.Email == email && o.Id != id))
                throw ApiException.Conflict("Používateľ s týmto e-mailom už existuje.");
            // Counts active admins across the whole table; with admins A active and B deactivated
            // the count is 1, so demoting A is refused with 409.
            if (x.Role == UserRole.Admin && input.Role != UserRole.Admin &&
                await db.Users.CountAsync(o => o.Role == UserRole.Admin && o.DeactivatedAt == null) == 1)
                throw ApiException.Conflict("Posledného administrátora nemožno degradovať.");
            var newGroup = await GroupAsync(db, input.GroupId);
            // Must be computed before the assignments below because it compares old values with
            // new ones; email, name and company changes alone do not rotate the stamp.
            var permissionsChanged = x.Role != input.Role || x.GroupId != newGroup ||
                                     !string.IsNullOrWhiteSpace(input.Password);
            x.Email = email;
            x.Name = input.Name.Trim();
            x.Role = input.Role;
            x.GroupId = newGroup;
            // A blank or whitespace password leaves the stored hash untouched.
            if (!string.IsNullOrWhiteSpace(input.Password))
                x.PasswordHash = PasswordHasher.Hash(input.Password!);
            if (permissionsChanged) x.SecurityStamp = Guid.NewGuid().ToString("N");
            await ApplyCompaniesAsync(db, x, input.CompanyIds, current);
            await db.SaveChangesAsync();
            return Results.Ok(await ToDtoAsync(db, x));
        }).RequireAuthorization(p => p.RequireRole(nameof(UserRole.Admin), nameof(UserRole.Owner)));

        users.MapDelete("/{id:guid}", async (Guid id, ClaimsPrincipal me, AppDbContext db) =>
        {
            var current = await CurrentAsync(me, db);
            await DeactivateAsync(db, current, me, id);
            return Results.NoContent();
        }).RequireAuthorization(p => p.RequireRole(nameof(UserRole.Admin), nameof(UserRole.Owner)));

        // Zmena vlastného hesla – bežná funkcia každého používateľa.
        // Vyžaduje aktuálne heslo; po zmene sa vystaví nový JWT s aktuálnym
        // Stampom (existujúce tokeny sa zneplatnia). 400 = neplatné aktuálne heslo.
        users.MapPost("/me/password", async (PasswordChange input, ClaimsPrincipal me, HttpContext http,
            AppDbContext db, TokenService tokens) =>
        {
            // Uses the NameIdentifier claim, falling back to the JWT sub claim.
            var id = Guid.Parse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue(JwtRegisteredClaimNames.Sub)!);
            var x = await db.Users.FindAsync(id) ?? throw ApiException.NotFound("Používateľ");
            // Accounts without a password (invited, never set) may set one without supplying a
            // current password; all others must match it, and a mismatch is logged as a security
            // event before the 400.
            if (x.PasswordHash.Length > 0 &&
                !PasswordHasher.Verify(input.CurrentPassword ?? "", x.PasswordHash))
            {
                SecurityEvents.PasswordChangeRejected(http, x.Id);
                throw ApiException.BadRequest("Aktuálne heslo nie je správne.", "wrong_current_password");
            }
            // Checked only after the current password, so a wrong current password is reported
            // before a too-short new one.
            if (input.NewPassword.Length < 8)
                throw ApiException.Validation(new Dictionary<string, string[]>
                {
                    ["newPassword"] = new[] { "Heslo musí mať aspoň 8 znakov." }
                });

            // Device tokens are revoked with reason password_change and the user's own email as
            // the actor.
            await DeviceTokens.RevokeAllAsync(db, x.Id, "password_change", x.Email, DateTime.UtcNow);
            x.PasswordHash = PasswordHasher.Hash(input.NewPassword);
            // Nové SecurityStamp zneplatní všetky existujúce tokeny..
            x.SecurityStamp = Guid.NewGuid().ToString("N");
            await db.SaveChangesAsync();

            // ..a k nim patriace refresh tokeny. Aktívna relácia zostane prihlásená
            // cez nový JWT s aktuálnym SecurityStamp.
            return Results.Ok(new PasswordChanged(tokens.Create(x)));
        });

        // Úprava vlastného profilu – používateľ mení IBA svoje meno (uloží sa
        // trimované). Email aj heslo cez tento endpoint meniť nemôže.
        users.MapPut("/me", async (ProfileInput input, ClaimsPrincipal me, AppDbContext db) =>
        {
            // SelfAsync turns a missing or deactivated caller into 404.
            var x = await SelfAsync(me, db);
            // The demo and impersonation guards run before validation, so those sessions get 403
            // even for invalid input.
            EnsureOwnAccount(me, x);
            // A null name counts as empty; "  Ann  " is stored as "Ann", and a name still longer
            // than 100 characters after trimming is rejected.
            var name = (input.Name ?? "").Trim();
            if (name.Length == 0)
                throw ApiException.Validation(new Dictionary<string, string[]>
                {
                    ["name"] = new[] { "Meno je povinné." }
                });
            if (name.Length > 100)
                throw ApiException.Validation(new Dictionary<string, string[]>
                {
                    ["name"] = new[] { "Meno môže mať najviac 100 znakov." }
                });
            x.Name = name;
            await db.SaveChangesAsync();
            return Results.Ok(await ToDtoAsync(db, x));
        }).Produces<UserDto>();

        // Používateľské predvoľby vzhľadu – načítanie (chýbajúce polia doplnené
        // predvolenými hodnotami) a čiastočná aktualizácia.
        users.MapGet("/me/preferences", async (ClaimsPrincipal me, AppDbContext db) =>
        {
            // Reading has no EnsureOwnAccount check, so demo and impersonated sessions can still
            // load preferences.
            var x = await SelfAsync(me, db);
            return Results.Ok(UserPreferences.Parse(x.PreferencesJson));
        }).Produces<UserPreferencesDto>();

        users.MapPut("/me/preferences", async (HttpRequest http, ClaimsPrincipal me,
            AppDbContext db, CancellationToken ct) =>
        {
            var x = await SelfAsync(me, db);
            EnsureOwnAccount(me, x);
            var current = UserPreferences.Parse(x.PreferencesJson);
            // The body is read as a partial document and merged over the stored values, so omitted
            // fields keep their current setting.
            var patch = await UserPreferences.ReadBodyAsync(http, ct);
            var merged = UserPreferences.Merge(current, patch);
            var json = UserPreferences.Serialize(merged);
            // Saves only when the serialised result differs, so repeating an identical PUT does no
            // write; the merged values are returned either way.
            if (json != x.PreferencesJson)
            {
                x.PreferencesJson = json;
                await db.SaveChangesAsync(ct);
            }
            return Results.Ok(merged);
        }).Accepts<UserPreferencesDto>("application/json").Produces<UserPreferencesDto>();
    }

    /// <summary>
    /// Matches only a non-null user whose DeactivatedAt is null; anything else becomes 404.
    /// </summary>
    static async Task<User> SelfAsync(ClaimsPrincipal me, AppDbContext db) =>
        await CurrentAsync(me, db)
        is { DeactivatedAt: null } u ? u : throw ApiException.NotFound("Používateľ");

    // Demo rola, verejný demo účet a prihlásenie správcu za používateľa
    // nemôžu meniť profil ani predvoľby používateľa.
    static void EnsureOwnAccount(ClaimsPrincipal me, User x)
    {
        // Checked in order: demo role, then the public demo accounts, then any non-empty
        // impersonator claim; the first match decides the error code.
        if (x.Role == UserRole.Demo)
            throw new ApiException(StatusCodes.Status403Forbidden, "Demo režim",
                "V ukážkovom režime nie je táto funkcia dostupná.");
        if (DemoAccounts.IsDemoAccountUser(x.Id))
            throw new ApiException(StatusCodes.Status403Forbidden, "Demo účet",
                "V demo účte nemožno meniť profil ani ukladať predvoľby na účet – " +
                "prihlasovacie údaje sú verejné (www.briremex.example/demo-ucty). " +
                "Vzhľad sa uloží v tomto prehliadači.", errorCode: "demo_account");
        if (me.FindFirstValue("impersonator") is { Length: > 0 })
            throw new ApiException(StatusCodes.Status403Forbidden, "Nepovolené",
                "Pri prihlásení správcu za používateľa (\u201eprihlásiť sa ako\u201c) sa " +
                "profil ani predvoľby používateľa nemenia.", errorCode: "impersonation");
    }

    /// <summary>Anonymná e-mailová adresa po zmazaní používateľa (rovnaká forma ako anonymizovaná firma).</summary>
    public static string AnonymizedEmail(Guid id) => $"zmazany-{id:N}@anonymizovany.invalid";

    /// <summary>
    /// Logické zmazanie používateľa: účet zostane v databáze kvôli historickým väzbám
    /// (audit, kto dokument schválil, kontrola, vytvoril), ale prihlásenie bude nemožné.
    /// Osobné údaje sa z účtu odstránia – meno nahradí "Zmazaný používateľ", skutočný
    /// e-mail sa anonymizuje (uvoľní sa na opakované použitie), heslo sa zmaže a
    /// všetky prihlasovacie tokeny aj refresh tokeny sa zneplatnia. Aktívne relácie
    /// končia pri ďalšej požiadavke (zneplatnený SecurityStamp / aktívny filter).
    /// </summary>
    public static async Task<User> DeactivateAsync(AppDbContext db, User? current,
        ClaimsPrincipal me, Guid id)
    {
        // Same scope and owner rules as the edit route, applied before any change.
        var x = await InScopeAsync(db, current, id);
        if (current?.Role == UserRole.Owner &&
            x.Role is UserRole.Admin or UserRole.Owner)
            throw new ApiException(StatusCodes.Status403Forbidden, "Nepovolené",
                "Vlastníka organizácie ani správcu nemôžete zmazať.");

        var meId = me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue(JwtRegisteredClaimNames.Sub);
        // Compares the target id with the caller's claim so that an admin cannot deactivate their
        // own account.
        if (x.Id.ToString() == meId)
            throw ApiException.Conflict("Nemôžete zmazať sami seba.");
        // Same last-active-admin rule as in the edit route.
        if (x.Role == UserRole.Admin && await db.Users.CountAsync(o => o.Role == UserRole.Admin && o.DeactivatedAt == null) == 1)
            throw ApiException.Conflict("Posledného administrátora nemožno zmazať.");

        x.DeactivatedAt = DateTime.UtcNow;
        x.Name = DeactivatedName;
        // AnonymizedEmail embeds the account id, so each deactivated account gets a distinct
        // address and the real one becomes free for a new account.
        x.Email = AnonymizedEmail(x.Id);
        x.PasswordHash = ""; // bez hesla sa nikto nedostane ani cez zabudnuté heslo
        x.GroupId = null;
        x.PreferencesJson = null;
        // A fresh stamp makes tokens issued with the old stamp stale.
        x.SecurityStamp = Guid.NewGuid().ToString("N");
        // Records the acting user's email, or "system" when DeactivateAsync is called without a
        // current user.
        await DeviceTokens.RevokeAllAsync(db, id, "deactivated", current?.Email ?? "system", DateTime.UtcNow);
        // Firemné priradenia sú živé konfigurácia prístupu. Historické väzby
        // pri dokumentoch, auditoch a kontrolách zostávajú zachované.
        db.UserCompanies.RemoveRange(db.UserCompanies.Where(c => c.UserId == id));
        // Nevyčerpané prihlasovacie tokeny (reset hesla / aktivácia) sa zneplatnia.
        db.LoginTokens.RemoveRange(db.LoginTokens.Where(t => t.UserId == id));

        // A single SaveChanges commits the anonymisation together with the removed company links
        // and login tokens.
        await db.SaveChangesAsync();
        return x;
    }

    /// <summary>Aktuálne prihlásený používateľ (podľa identity v JWT).</summary>
    public static async Task<User?> CurrentAsync(ClaimsPrincipal me, AppDbContext db)
    {
        // Returns null when neither claim is present or the value is not a Guid; deactivated users
        // are returned too, so callers filter them.
        var idStr = me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue(JwtRegisteredClaimNames.Sub);
        return Guid.TryParse(idStr, out var id) ? await db.Users.FindAsync(id) : null;
    }

    static async Task<User> InScopeAsync(AppDbContext db, User? current, Guid id)
    {
        // FindAsync consults tracked entities before querying the database.
        var x = await db.Users.FindAsync(id) ?? throw ApiException.NotFound("Používateľ");
        if (x.DeactivatedAt != null) throw ApiException.NotFound("Používateľ");
        // A null current skips the organisation check entirely.
        if (current is not null && !OrganisationScope.Manages(current, x))
            throw ApiException.NotFound("Používateľ"); // iná organizácia sa netýka
        return x;
    }

    /// <summary>Vlastník organizácie môže pridávať účtovníkov aj používateľov.</summary>
    static void EnsureRoleAllowed(User? current, UserRole role)
    {
        // A null caller or any role other than Owner is not restricted here.
        if (current?.Role == UserRole.Owner && role != UserRole.Accountant && role != UserRole.User)
            throw new ApiException(StatusCodes.Status403Forbidden, "Nepovolené",
                "Vlastník organizácie môže pridávať účtovníkov a používateľov.");
    }

    /// <summary>
    /// Premapuje návrh firiem podľa autority používateľa: zachová firmy mimo
    /// jeho rozsahu a prijme iba tie, ktoré sú dosiahnuteľné.
    /// </summary>
    static async Task ApplyCompaniesAsync(AppDbContext db, User x,
        List<Guid>? companyIds, User? manager)
    {
        // Example: assigned {A,B}, requested {B,C,C}, and the manager reaches A and C but not B.
        // Rows for A are removed, B is kept because it is out of reach, and C is added once,
        // leaving {B,C}.
        var current = await db.UserCompanies
            .Where(c => c.UserId == x.Id)
            .ToListAsync();
        var assigned = current.Select(c => c.CompanyId).ToList();
        // Only the User role keeps company assignments; for other roles the request is empty, so
        // every reachable existing link is removed.
        var requested = x.Role == UserRole.User ? companyIds ?? [] : [];
        // IgnoreQueryFilters lets companies hidden by global filters still count, so their
        // existing links are judged by ReachableBy like any other.
        var reachable = await db.Companies.IgnoreQueryFilters()
            .Where(c => assigned.Contains(c.Id) || requested.Contains(c.Id))
            .ReachableBy(manager, db)
            .Select(c => c.Id)
            .ToListAsync();
        var reachableSet = reachable.ToHashSet();

        // Only reachable links are removed; links outside the manager's authority survive
        // untouched.
        db.UserCompanies.RemoveRange(current.Where(c => reachableSet.Contains(c.CompanyId)));
        foreach (var companyId in requested.Distinct().Where(reachableSet.Contains))
            db.UserCompanies.Add(new UserCompany { UserId = x.Id, CompanyId = companyId });
    }

    /// <summary>
    /// Null means no group; an unknown id is rejected with 404 instead of being stored.
    /// </summary>
    static async Task<Guid?> GroupAsync(AppDbContext db, Guid? groupId)
    {
        if (groupId is null) return null;
        if (!await db.UserGroups.AnyAsync(g => g.Id == groupId)) throw ApiException.NotFound("Skupina užívateľov");
        return groupId;
    }

    /// <summary>
    /// Verejná reprezentácia používateľa – e-mail, rola, organizácia, skupina,
    /// priradené firmy a efektívne práva podľa roly a skupiny.
    /// </summary>
    public static async Task<UserDto> ToDtoAsync(AppDbContext db, User x)
    {
        // Read with AsNoTracking because the group is only used for display and permission
        // calculation.
        var group = x.GroupId is { } gid
            ? await db.UserGroups.AsNoTracking().FirstOrDefaultAsync(g => g.Id == gid)
            : null;
        // Non-User roles always report an empty company list, even if UserCompanies rows exist for
        // them.
        var companyIds = x.Role == UserRole.User
            ? await db.UserCompanies.Where(c => c.UserId == x.Id)
                .Select(c => c.CompanyId).ToListAsync()
            : [];
        // Permission values are sent as integers, and the has-password flag is derived from a
        // non-empty hash.
        return new UserDto(
            x.Id, x.Email, x.Name, x.Role.ToString(),
            x.GroupId, group?.Name,
            companyIds,
            Permissions.Effective(x.Role, group).ToDictionary(k => k.Key, k => (int)k.Value),
            x.OrganizationId,
            x.PasswordHash.Length > 0,
            x.EmailConfirmedAt);
    }

    /// <summary>
    /// Collects every field error before throwing once; the email check only requires a non-blank
    /// value containing '@'.
    /// </summary>
    static void Validate(UserInput i, bool requirePassword)
    {
        var errs = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Email) || !i.Email.Contains('@'))
            errs["email"] = new[] { "Zadajte platný e-mail." };
        if (string.IsNullOrWhiteSpace(i.Name)) errs["name"] = new[] { "Meno je povinné." };
        // Both callers pass false, so the password is checked only when one was actually supplied.
        if (requirePassword || !string.IsNullOrEmpty(i.Password))
            if ((i.Password?.Length ?? 0) < 8)
                errs["password"] = new[] { "Heslo musí mať aspoň 8 znakov." };
        if (errs.Count > 0) throw ApiException.Validation(errs);
    }
}
