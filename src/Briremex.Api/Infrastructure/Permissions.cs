using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Auth;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Prístupové práva k modulom programu. Odtiaľto sa berie zoznam modulov, ich popisy
/// aj mapovanie API ciest na moduly.
/// <para>
/// Práva sa vyhodnocujú v strážcovi <see cref="Guard"/>. Každá cesta pod <c>/api/</c> musí byť
/// buď <i>odpustená</i> (prihlásenie, demo, health…), alebo patriť k modulu. Cesta, ktorá
/// nepatrí do žiadneho modulu, sa odmietne.
/// </para>
/// </summary>
public static class Permissions
{
    /// <summary>
    /// Kľúč v <see cref="HttpContext.Items"/>, pod ktorým strážca odkladá načítanú reláciu zariadenia.
    /// </summary>
    public const string DeviceSessionItem = "briremex.device-session";

    /// <summary>
    /// Zoznam modulov práv. Názvy sú kľúčmi v JSON uloženom
    /// v <see cref="UserGroup.PermissionsJson"/>: meniť ich znamená migrovať uložené skupiny.
    /// </summary>
    public static readonly string[] Modules =
    [
        "uctovnictvo",
        "fakturacia",
        "sklad",
        "majetok",
        "ciselniky",
        "prehlady",
        "nastavenia",
        "mzdy",
    ];

    /// <summary>
    /// Every name in Modules needs a label here: Guard and GuardApiKeyAsync index this dictionary
    /// directly with the resolved module when building a 403 message.
    /// </summary>
    public static readonly Dictionary<string, string> ModuleLabels = new()
    {
        ["uctovnictvo"] = "Účtovníctvo (doklady, DPH, banka, pokladňa, uzávierky)",
        ["fakturacia"] = "Fakturácia (faktúry, partneri, upomienky)",
        ["sklad"] = "Sklad",
        ["majetok"] = "Majetok",
        ["ciselniky"] = "Číselníky",
        ["prehlady"] = "Prehľady a tlač",
        ["nastavenia"] = "Nastavenia firmy a programu",
        ["mzdy"] = "Mzdy a personalistika (modul Mzdy)",
    };

    /// <summary>
    /// Vstavané mapovanie «API prefix → modul»; moduly ho dopĺňajú cez <see cref="Register"/>.
    /// </summary>
    private static readonly (string Prefix, string Mod)[] BuiltInMap =
    [
        ("/documents/renumber", "uctovnictvo"),
        ("/journal", "uctovnictvo"),
        ("/vat-closings", "uctovnictvo"),
        ("/vat-return", "uctovnictvo"),
        ("/vat", "uctovnictvo"),
        ("/vat-summary-closings", "uctovnictvo"),
        ("/year-end", "uctovnictvo"),
        ("/fx-cash", "uctovnictvo"),
        ("/fx-differences", "uctovnictvo"),
        ("/inventories", "uctovnictvo"),
        ("/notes", "uctovnictvo"),
        ("/statements", "uctovnictvo"),
        ("/control", "uctovnictvo"),
        ("/bank", "uctovnictvo"),
        ("/cash", "uctovnictvo"),
        ("/cash-registers", "uctovnictvo"),
        ("/payment-orders", "uctovnictvo"),
        ("/instalment-plans", "uctovnictvo"),
        ("/offset-agreements", "uctovnictvo"),
        ("/valuables", "uctovnictvo"),
        ("/trips", "uctovnictvo"),
        ("/travel-orders", "uctovnictvo"),
        ("/filing", "uctovnictvo"),
        ("/closings", "uctovnictvo"),
        ("/calendar", "uctovnictvo"),
        ("/documents", "fakturacia"),
        ("/partners", "fakturacia"),
        ("/reminders", "fakturacia"),
        ("/email", "fakturacia"),
        ("/register", "fakturacia"),
        ("/registry", "fakturacia"),
        ("/complaints", "fakturacia"),
        ("/goods-lists", "fakturacia"),
        ("/job-orders", "fakturacia"),
        ("/retail", "fakturacia"),
        ("/stock", "sklad"),
        ("/stock/transfers", "sklad"),
        ("/price-levels", "sklad"),
        ("/ekasa", "sklad"),
        ("/assets", "majetok"),
        ("/small-assets", "majetok"),
        ("/asset-movements", "majetok"),
        ("/accounts", "ciselniky"),
        ("/vat-rates", "ciselniky"),
        ("/number-series", "ciselniky"),
        ("/posting-rules", "ciselniky"),
        ("/exchange-rates", "ciselniky"),
        ("/cost-centers", "ciselniky"),
        ("/projects", "ciselniky"),
        ("/activities", "ciselniky"),
        ("/employees", "ciselniky"),
        ("/szcp-templates", "ciselniky"),
        ("/szcp", "ciselniky"),
        ("/services", "ciselniky"),
        ("/vehicles", "ciselniky"),
        ("/valuable-types", "ciselniky"),
        ("/catalogs", "ciselniky"),
        ("/vehicle-tax", "ciselniky"),
        ("/income-tax", "uctovnictvo"),
        ("/properties", "ciselniky"),
        ("/reports", "prehlady"),
        ("/reports/intrastat", "prehlady"),
        ("/print", "prehlady"),
        ("/companies", "nastavenia"),
        ("/settings", "nastavenia"),
        ("/users", "nastavenia"),
        ("/user-groups", "nastavenia"),
        ("/import", "nastavenia"),
        ("/import/upload", "nastavenia"),
        ("/import/jobs", "nastavenia"),
        ("/audit", "nastavenia"),
    ];

    /// <summary>Odpustené cesty, ktoré nepatria do žiadneho modulu.</summary>
    private static readonly string[] BuiltInExempt =
    [
        "/auth",
        "/demo",
        "/health",
        "/users/me",
        "/companies/select",
        "/docs",
        "/client-errors",
        "/support",
        "/superadmin",
        "/admin",
    ];

    /// <summary>Aktuálna mapa prefixov (vstavaná + registrované moduly).</summary>
    private static volatile IReadOnlyList<(string Prefix, string Mod)> _map = BuiltInMap;
    /// <summary>Aktuálny zoznam odpustených prefixov.</summary>
    private static volatile IReadOnlyList<string> _exempt = BuiltInExempt;
    /// <summary>
    /// This only serialises concurrent Register calls; ModuleOf and IsExempt read the current
    /// snapshots without locking.
    /// </summary>
    private static readonly object Sync = new();

    /// <summary>Snapshot aktuálnej mapy prefixov na moduly.</summary>
    public static IReadOnlyList<(string Prefix, string Mod)> Map => _map;
    /// <summary>Snapshot odpustených prefixov.</summary>
    public static IReadOnlyList<string> Exempt => _exempt;

    /// <summary>
    /// Zaradí prefixy modulov do mapy práv. Modul s prázdnym <c>PermissionModule</c> pridá svoj
    /// prefix medzi odpustené. Neznámy modul alebo rovnaký prefix v dvoch moduloch je chyba.
    /// </summary>
    public static void Register(IEnumerable<IEndpointModule> modules)
    {
        lock (Sync)
        {
            // Copy-on-write: both lists are built as copies and swapped in at the end. Readers of
            // the volatile fields never take the lock and never see a list being changed.
            var map = _map.ToList();
            var exempt = _exempt.ToList();
            foreach (var m in modules)
            {
                var prefix = m.Prefix;
                if (m.PermissionModule == "")
                {
                    if (!exempt.Contains(prefix, StringComparer.OrdinalIgnoreCase)) exempt.Add(prefix);
                    continue;
                }
                // This is an ordinal, case-sensitive match against Modules, so "Sklad" throws even
                // though "sklad" exists. Prefixes themselves are compared case-insensitively.
                if (!Array.Exists(Modules, x => x == m.PermissionModule))
                    throw new InvalidOperationException($"{m.GetType().Name}: neznámy modul práv \"{m.PermissionModule}\".");
                var existing = map.FirstOrDefault(x => x.Prefix.Equals(prefix, StringComparison.OrdinalIgnoreCase));
                if (existing.Prefix != null && existing.Mod != m.PermissionModule)
                    throw new InvalidOperationException(
                        $"{m.GetType().Name}: prefix {prefix} je už zaradený do modulu {existing.Mod}, nie {m.PermissionModule}.");
                // A prefix is added only once. Registering the same prefix with the same module
                // again changes nothing, so calling Register repeatedly with the same modules is
                // harmless.
                if (existing.Prefix == null) map.Add((prefix, m.PermissionModule));
                // rovnaký pár prefix+modul je no-op
            }
            _map = map;
            _exempt = exempt;
        }
    }

    /// <summary>Modul cesty (najdlhší prefix vyhráva); null ak cesta nie je zaradená.</summary>
    public static string? ModuleOf(string path) =>
        _map.Where(m => path.Equals(m.Prefix, StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith(m.Prefix + "/", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(m => m.Prefix.Length)
            .FirstOrDefault().Mod;

    /// <summary>True ak cesta spadá do odpustených prefixov.</summary>
    public static bool IsExempt(string path) =>
        _exempt.Any(e => path.Equals(e, StringComparison.OrdinalIgnoreCase)
                         || path.StartsWith(e + "/", StringComparison.OrdinalIgnoreCase));

    /// <summary>Úroveň práv potrebná na volanie cesty.</summary>
    public static AccessLevel RequiredLevel(string method, string path)
    {
        // Archív firmy je citlivý export celého účtovného záznamu.
        if (IsCompanyArchive(path)) return AccessLevel.Everything;
        // This comes after the archive check on purpose: a GET of a company archive still needs
        // Everything, while every other read needs only Light.
        if (method is "GET" or "HEAD" or "OPTIONS") return AccessLevel.Light;
        // Predvyplnenie priznania nič neukladá.
        if (method == "POST" && path.TrimEnd('/').Equals("/filing/dpfo-b/2025/predvyplnit", StringComparison.OrdinalIgnoreCase))
            return AccessLevel.Light;
        // Náhľad mesačného importu nič neukladá.
        if (method == "POST" && path.TrimEnd('/').Equals("/import/omega-month/preview", StringComparison.OrdinalIgnoreCase))
            return AccessLevel.Light;
        // Any DELETE needs Everything, whatever the path.
        if (method == "DELETE") return AccessLevel.Everything;
        // These are substring tests on the whole relative path, so they apply in every module. For
        // example, POST "/stock/transfers/5/cancel" needs Everything. Any path containing
        // "/import" does too, except the preview that was let through as Light above, which is why
        // that check must come first.
        var p = path.ToLowerInvariant();
        if (p.Contains("/cancel") || p.Contains("/closings") || p.Contains("/cash-closings") || p.Contains("/close")
            || p.Contains("/lock") || p.Contains("/year-end") || p.Contains("/unpost") || p.Contains("/renumber")
            || p.Contains("/purge") || p.Contains("/import"))
            return AccessLevel.Everything;
        // Any other write (POST, PUT, PATCH) needs only Write.
        return AccessLevel.Write;
    }

    /// <summary><c>/companies/{guid}/export</c> – archív firmy.</summary>
    private static bool IsCompanyArchive(string path)
    {
        // The trailing slash is trimmed first. The length test ensures a non-empty middle segment,
        // and that segment must parse as a GUID, so "/companies/select/export" is not an archive.
        var p = path.TrimEnd('/');
        const string prefix = "/companies/", suffix = "/export";
        return p.Length > prefix.Length + suffix.Length
               && p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
               && p.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)
               && Guid.TryParse(p.AsSpan(prefix.Length, p.Length - prefix.Length - suffix.Length), out _);
    }

    /// <summary>
    /// Rozparsuje JSON mapu modul → úroveň. Neznáme moduly sa ignorujú, hodnoty sa orežú
    /// na rozsah 0–3; chýbajúce moduly ostanú Žiadne.
    /// </summary>
    public static Dictionary<string, AccessLevel> Parse(string? json)
    {
        // Every known module starts at None, so the result always holds all Modules keys
        // regardless of the JSON.
        var all = Modules.ToDictionary(m => m, _ => AccessLevel.None);
        if (string.IsNullOrWhiteSpace(json)) return all;
        try
        {
            // A JSON literal null becomes an empty map. Values are clamped, so 7 becomes 3 and -2
            // becomes 0. Keys are matched case-sensitively, and any key not in Modules is dropped.
            var raw = JsonSerializer.Deserialize<Dictionary<string, int>>(json) ?? new Dictionary<string, int>();
            foreach (var (key, val) in raw)
                if (all.ContainsKey(key)) all[key] = (AccessLevel)Math.Clamp(val, 0, 3);
        }
        catch (JsonException) { /* poškodený JSON – moduly ostanú Žiadne */ }
        return all;
    }

    /// <summary>
    /// Efektívne práva používateľa. Admin, Superadmin a Owner majú všetko bez ohľadu na skupinu.
    /// Ostatným platia práva skupiny; Manager bez skupiny má všetko, ostatní bez skupiny
    /// predvolené práva (Fakturácia a Sklad zápis, Mzdy nič, zvyšok čítanie).
    /// </summary>
    public static Dictionary<string, AccessLevel> Effective(UserRole role, UserGroup? group)
    {
        // Role is checked before the group, so a group never restricts Admin, Superadmin or Owner.
        if (role is UserRole.Admin or UserRole.Superadmin or UserRole.Owner)
            return Modules.ToDictionary(m => m, _ => AccessLevel.Everything);
        // An assigned group replaces the role defaults, including for Manager, whose full rights
        // apply only without a group.
        if (group != null) return Parse(group.PermissionsJson);
        if (role == UserRole.Manager)
            return Modules.ToDictionary(m => m, _ => AccessLevel.Everything);
        return Modules.ToDictionary(m => m, m => m is "fakturacia" or "sklad"
            ? AccessLevel.Write
            : (m == "mzdy" ? AccessLevel.None : AccessLevel.Light));
    }

    /// <summary>
    /// Práva prihláseného používateľa pre daný modul, načítané z DB. <c>None</c> pri
    /// neznámom používateľovi.
    /// </summary>
    public static async Task<AccessLevel> LevelAsync(ClaimsPrincipal me, AppDbContext db, string module)
    {
        if (!Guid.TryParse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub"), out var uid)) return AccessLevel.None;
        var user = await db.Users.AsNoTracking().FirstOrDefaultAsync(u => u.Id == uid);
        if (user == null) return AccessLevel.None;
        var group = user.GroupId is { } gid
            ? await db.UserGroups.AsNoTracking().FirstOrDefaultAsync(g => g.Id == gid)
            : null;
        // A module name not in Modules yields None.
        return Effective(user.Role, group).GetValueOrDefault(module, AccessLevel.None);
    }

    /// <summary>True ak má používateľ modul aspoň na úrovni <paramref name="required"/>.</summary>
    public static bool Allows(Dictionary<string, AccessLevel> rights, string? module, AccessLevel required) =>
        module != null && rights.GetValueOrDefault(module, AccessLevel.None) >= required;

    /// <summary>
    /// Overí každý API request prihláseného používateľa: anonymné endpointy a odpustené cesty
    /// prejdú, API kľúče sa vyhodnotia podľa rozsahu, relácia zariadenia a stav účtu sa overia
    /// v DB a ostatné cesty musia patriť do modulu, na ktorý efektívne práva stačia.
    /// Odmietnutie vracia 401 alebo 403 s detailom a kódom dôvodu.
    /// </summary>
    public static async Task Guard(HttpContext ctx, Func<Task> next)
    {
        var path = ctx.Request.Path.Value ?? "";
        // Unauthenticated or non-API requests pass through untouched; rejecting them is left to
        // authentication and authorization further down.
        if (ctx.User.Identity?.IsAuthenticated != true || !path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase))
        {
            await next();
            return;
        }
        // Endpoints treated as anonymous skip every check here, even for signed-in users,
        // including endpoints without IAuthorizeData whose route starts with "/api/".
        if (IsAnonymousEndpoint(ctx.GetEndpoint()))
        {
            await next();
            return;
        }

        // The "/api/" check above guarantees this slice keeps the leading slash, so "/api/stock/1"
        // becomes "/stock/1".
        var rel = path[4..];                // bez "/api"
        var db = ctx.RequestServices.GetRequiredService<AppDbContext>();

        // API kľúč nemá zariadenie ani používateľa s rolou –
        // vyhodnocuje sa svojím rozsahom a väzbou na firmu (hlavička X-Company-Id).
        if (ApiKeyPrincipal.IsApiKey(ctx.User))
        {
            // API keys return here and never reach the device, account or group checks below.
            await GuardApiKeyAsync(ctx, next, rel, db);
            return;
        }

        var deviceClaim = ctx.User.FindFirst(DeviceTokens.Claim)?.Value;
        // When GuardDeviceAsync returns false, it has already written the 401.
        if (deviceClaim != null && !await GuardDeviceAsync(ctx, db, deviceClaim)) return;

        // Živý stav účtu, skupiny a zvolenej firmy jedným dotazom – platnosť tokenu sama nestačí.
        Guid? cid = Guid.TryParse(ctx.Request.Headers["X-Company-Id"].FirstOrDefault(), out var headerId) ? headerId : null;
        var me = ctx.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? ctx.User.FindFirstValue("sub");
        var gf = Guid.TryParse(me, out var uid)
            ? await ReadAsync(db, uid, cid ?? Guid.Empty, SignedOutSessions.KeyOf(ctx.User))
            : null;
        // The order fixes which reason code the client sees: missing account, then deactivated,
        // then stale stamp, then signed out. A token without "ver" skips the stamp check.
        if (gf == null) { await Unauthorized(ctx, "Účet neexistuje – prihláste sa znova.", "user_not_found"); return; }
        if (gf.DeactivatedAt != null) { await Unauthorized(ctx, "Účet bol deaktivovaný – obráťte sa na správcu.", "user_deactivated"); return; }
        var ver = ctx.User.FindFirst("ver")?.Value;
        if (ver != null && ver != gf.SecurityStamp) { await Unauthorized(ctx, "Prístupové práva účtu sa zmenili – prihláste sa znova.", "token_stale"); return; }
        if (gf.SignedOut) { await Unauthorized(ctx, "Boli ste odhlásený – prihláste sa znova.", "signed_out"); return; }

        // Exempt paths still require a live, active, current account, but skip company and module
        // checks.
        if (IsExempt(rel)) { await next(); return; }

        // Zoznam firiem je spoločný pre všetky moduly (výber firmy po prihlásení).
        if (rel.Equals("/companies", StringComparison.OrdinalIgnoreCase) && ctx.Request.Method == "GET")
        {
            await next();
            return;
        }

        // Firma označená na zmazanie – povolené sú len cesty na jej správu a obnovenie.
        if (gf.CompanyDeletedAt != null && !ManagesCompanies(rel))
        {
            await Forbid(ctx, "Firma je označená na zmazanie – obnovte ju (Firma → Nastavenie firmy → Zmazanie firmy) alebo vyberte inú firmu.", "company_deleted");
            return;
        }

        // Admin a Superadmin prechádzajú bez kontroly modulov.
        if (gf.Role is UserRole.Admin or UserRole.Superadmin)
        {
            // Admin and Superadmin also skip the organisation and assignment checks below. Owner
            // does not: it gets full module rights but is still checked against the selected
            // company.
            await next();
            return;
        }

        // A group that exists but has a null JSON column becomes "{}", so every module is None. A
        // missing or dangling group gives null and the role defaults.
        var group = gf.GroupFound ? new UserGroup { PermissionsJson = gf.GroupPermissions ?? "{}" } : null;

        // Longest matching prefix wins, and a prefix matches only the whole path or a path
        // continuing with "/". So "/documents/renumber/5" goes to uctovnictvo rather than
        // fakturacia, and "/vat-rates/1" goes to ciselniky, not to "/vat". A path matching nothing
        // gives null here.
        var mod = ModuleOf(rel);
        if (mod == null) { await Forbid(ctx, "Nemáte oprávnenie: cesta nie je zaradená do žiadneho modulu práv.", "permission_module_missing"); return; }
        if (!Allows(Effective(gf.Role, group), mod, RequiredLevel(ctx.Request.Method, rel)))
        {
            await Forbid(ctx, $"Nemáte oprávnenie: modul {ModuleLabels[mod]} vyžaduje právo {LevelLabel(RequiredLevel(ctx.Request.Method, rel))}.", "forbidden");
            return;
        }

        // Organisation and assignment are checked only when the X-Company-Id header parsed as a
        // GUID.
        if (cid != null)
        {
            if (!OrganisationScope.ReachesCompany(gf.Role, gf.OrganizationId, gf.CompanyOrganizationId))
            {
                await Forbid(ctx, "Táto firma nepatrí do vašej organizácie.", "company_other_organisation");
                return;
            }
            // Only the plain User role needs an explicit assignment to the company; other roles
            // need only to reach its organisation.
            if (gf.Role == UserRole.User && !gf.Assigned)
            {
                await Forbid(ctx, "Nemáte prístup k tejto firme – požiadajte správcu o priradenie.", "company_not_assigned");
                return;
            }
        }

        await next();
    }

    /// <summary>
    /// Či ide o aktívny účet administrátora: rola Admin v tokene aj v DB, účet nie je deaktivovaný
    /// ani odhlásený, token zodpovedá bezpečnostnej pečiatke a relácia zariadenia (ak je v tokene)
    /// je platná.
    /// </summary>
    public static async Task<bool> IsActiveAdminAsync(HttpContext ctx, AppDbContext db, CancellationToken ct = default)
    {
        var u = ctx.User;
        // The role claim in the token is only the first filter; the role stored in the database
        // must also be Admin.
        if (u.Identity?.IsAuthenticated != true || ApiKeyPrincipal.IsApiKey(u) || !u.IsInRole("Admin")) return false;
        if (!Guid.TryParse(u.FindFirstValue(ClaimTypes.NameIdentifier) ?? u.FindFirstValue("sub"), out var userId)) return false;
        var device = u.FindFirst(DeviceTokens.Claim)?.Value;
        if (device != null)
        {
            // This only checks that the session is unrevoked and unexpired; unlike
            // GuardDeviceAsync, it neither caches the session nor updates LastSeenAt.
            var now = ctx.RequestServices.GetRequiredService<TimeProvider>().GetUtcNow().UtcDateTime;
            if (!Guid.TryParse(device, out var sessionId)
                || !await db.Set<DeviceSession>().AnyAsync(s => s.Id == sessionId
                                                               && s.RevokedAt == null
                                                               && s.ExpiresAt > now, ct)) return false;
        }
        // No company is needed here; only the account fields of the facts are used.
        var f = await ReadAsync(db, userId, Guid.Empty, SignedOutSessions.KeyOf(u), ct);
        return f != null && f.DeactivatedAt == null && !f.SignedOut && f.Role == UserRole.Admin
               && (u.FindFirst("ver")?.Value == null || u.FindFirst("ver")?.Value == f.SecurityStamp);
    }

    /// <summary>Načíta fakty pre strážcu jedným dotazom: účet, skupinu, zvolenú firmu, priradenie a odhlásenie.</summary>
    private static Task<GuardFacts?> ReadAsync(AppDbContext db, Guid userId, Guid companyId, string signedOutKey, CancellationToken ct = default) =>
        db.Users.AsNoTracking().IgnoreQueryFilters()
            .Where(u => u.Id == userId)
            .Select(u => new GuardFacts
            {
                Role = u.Role,
                OrganizationId = u.OrganizationId,
                DeactivatedAt = u.DeactivatedAt,
                SecurityStamp = u.SecurityStamp,
                GroupFound = db.UserGroups.Any(g => g.Id == u.GroupId),
                GroupPermissions = db.UserGroups.Where(g => g.Id == u.GroupId).Select(g => g.PermissionsJson).FirstOrDefault(),
                CompanyOrganizationId = db.Companies.Where(c => c.Id == companyId).Select(c => c.OrganizationId).FirstOrDefault(),
                CompanyDeletedAt = db.Companies.Where(c => c.Id == companyId).Select(c => c.DeletedAt).FirstOrDefault(),
                Assigned = db.UserCompanies.Any(x => x.UserId == u.Id && x.CompanyId == companyId),
                SignedOut = db.LoginTokens.Any(t => t.TokenHash == signedOutKey),
            })
            .FirstOrDefaultAsync(ct);

    /// <summary>Zobrazovaný názov úrovne práv.</summary>
    public static string LevelLabel(AccessLevel l) => l switch
    {
        AccessLevel.Everything => "Všetko",
        AccessLevel.Write => "Zápis",
        AccessLevel.Light => "Čítanie",
        _ => "Žiadne",
    };

    /// <summary>Fakty pre rozhodovanie práv v strážcovi, načítané jedným dotazom.</summary>
    private sealed class GuardFacts
    {
        public required UserRole Role { get; init; }
        public string SecurityStamp { get; init; } = "";
        public Guid? OrganizationId { get; init; }
        public DateTime? DeactivatedAt { get; init; }
        /// <summary>
        /// This is kept apart from GroupPermissions so that "group row exists with null JSON" can
        /// be told from "no group", because the two lead to different rights.
        /// </summary>
        public bool GroupFound { get; init; }
        public string? GroupPermissions { get; init; }
        public Guid? CompanyOrganizationId { get; init; }
        public DateTime? CompanyDeletedAt { get; init; }
        public bool Assigned { get; init; }
        public bool SignedOut { get; init; }
    }

    /// <summary>
    /// Povolenie API kľúčom podľa jeho rozsahu a väzby na firmu. Prihlásenie, správa používateľov,
    /// firiem a kľúčov a odpustené cesty sú nedostupné (403 <c>api_key_scope</c>); hlavička
    /// X-Company-Id sa musí zhodovať s firmou kľúča; firma musí existovať a nesmie byť označená
    /// na zmazanie; rozsah Čítanie povoľuje iba GET/HEAD/OPTIONS; cesta musí patriť do modulu,
    /// na ktorý rozsah kľúča stačí.
    /// </summary>
    private static async Task GuardApiKeyAsync(HttpContext ctx, Func<Task> next, string rel, AppDbContext db)
    {
        var scope = ApiKeyPrincipal.ScopeOf(ctx.User).GetValueOrDefault();
        var boundCompany = ApiKeyPrincipal.CompanyOf(ctx.User) ?? Guid.Empty;

        // Exempt paths are open to signed-in users but closed to API keys.
        if (ApiKeyAccess.IsForbidden(rel) || IsExempt(rel))
        {
            await Forbid(ctx, "API kľúč nemôže volať túto operáciu – prihlásenie, správa používateľov, firiem a API kľúčov, demo a import sú len pre prihláseného používateľa.", "api_key_scope");
            return;
        }

        var headerCompany = ctx.Request.Headers["X-Company-Id"].FirstOrDefault();
        // The header is optional for a key, but if sent it must parse and equal the key's bound
        // company.
        if (!string.IsNullOrEmpty(headerCompany) &&
            !(Guid.TryParse(headerCompany, out var headerId) && headerId == boundCompany))
        {
            await Forbid(ctx, "Hlavička X-Company-Id sa nezhoduje s firmou API kľúča – vynechajte ju alebo pošlite id firmy, pre ktorú bol kľúč vytvorený.", "api_key_company_mismatch");
            return;
        }
        // Query filters are ignored so that a company marked for deletion is still found and
        // reported as company_deleted rather than as an invalid key.
        var company = await db.Companies.IgnoreQueryFilters().Where(c => c.Id == boundCompany)
            .Select(c => new { c.DeletedAt }).FirstOrDefaultAsync();
        if (company == null) { await Unauthorized(ctx, "API kľúč je neplatný, zneplatnený alebo expirovaný.", "api_key_invalid"); return; }
        if (company.DeletedAt != null) { await Forbid(ctx, "Firma je označená na zmazanie – obnovte ju (Firma → Nastavenie firmy → Zmazanie firmy) alebo vyberte inú firmu.", "company_deleted"); return; }

        // Checked before the module lookup so that a read-only key gets the specific
        // api_key_read_only code rather than a generic scope refusal.
        if (scope == ApiKeyScope.Read
            && ctx.Request.Method is not ("GET" or "HEAD" or "OPTIONS"))
        {
            await Forbid(ctx, "API kľúč má rozsah Čítanie – povolené sú iba požiadavky GET.", "api_key_read_only");
            return;
        }

        var mod = ModuleOf(rel);
        if (mod == null) { await Forbid(ctx, "Nemáte oprávnenie: cesta nie je zaradená do žiadneho modulu práv.", "permission_module_missing"); return; }
        var required = RequiredLevel(ctx.Request.Method, rel);
        if (!Allows(ApiKeyAccess.Rights(scope), mod, required))
        {
            await Forbid(ctx, $"API kľúč s rozsahom {ApiKeyAccess.ScopeLabel(scope)} nemá právo {LevelLabel(required)} v module {ModuleLabels[mod]}.", "api_key_scope");
            return;
        }

        await next();
    }

    /// <summary>Cesty, ktoré sú povolené aj pri firme označenej na zmazanie: zoznam zmazaných firiem a ich obnovenie.</summary>
    private static bool ManagesCompanies(string rel) =>
        rel.Equals("/companies/deleted", StringComparison.OrdinalIgnoreCase)
        || (rel.StartsWith("/companies/", StringComparison.OrdinalIgnoreCase)
            && rel.EndsWith("/restore", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Či je endpoint anonymný podľa jeho metadát a šablóny cesty.
    /// </summary>
    private static bool IsAnonymousEndpoint(Endpoint? endpoint)
    {
        if (endpoint == null) return false;
        var metadata = endpoint.Metadata;
        return IsAnonymousEndpoint(metadata, (endpoint as RouteEndpoint)?.RoutePattern.RawText);
    }

    /// <summary>
    /// Endpoint je anonymný, ak má <see cref="IAllowAnonymous"/>, alebo ak nemá žiadne
    /// <see cref="IAuthorizeData"/> a jeho šablóna cesty začína <c>/api/</c>.
    /// </summary>
    public static bool IsAnonymousEndpoint(IEnumerable<object> metadata, string? routeTemplate) =>
        metadata.OfType<IAllowAnonymous>().Any()
        || (!metadata.OfType<IAuthorizeData>().Any()
            && routeTemplate is { } t
            && t.StartsWith("/api/", StringComparison.OrdinalIgnoreCase));

    private static async Task<bool> GuardDeviceAsync(HttpContext ctx, AppDbContext db, string deviceClaim)
    {
        // Reuses a session already loaded during this request, so the database is queried at most
        // once per request.
        var session = ctx.Items[DeviceSessionItem] as DeviceSession;
        // A claim that is not a GUID leaves the session null and is refused below as revoked.
        if (session is null && Guid.TryParse(deviceClaim, out var sessionId))
        {
            session = await db.Set<DeviceSession>()
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.Id == sessionId);
            if (session is not null)
                ctx.Items[DeviceSessionItem] = session;
        }
        if (session is null || session.RevokedAt != null)
        {
            // When no session row is found, wipeRequested is reported as true.
            await Unauthorized(ctx, DeviceTokens.RevokeDetail(session?.RevokeReason), "device_revoked", session?.WipeRequested ?? true);
            return false;
        }

        var now = ctx.RequestServices.GetRequiredService<TimeProvider>().GetUtcNow().UtcDateTime;
        if (session.ExpiresAt <= now)
        {
            await Unauthorized(ctx, "Platnosť prihlásenia zariadenia vypršala – prihláste sa znova.", "device_expired");
            return false;
        }

        // LastSeenAt is written only when it was never set or at least LastSeenWriteInterval has
        // passed, which keeps each request from causing a write. ExecuteUpdateAsync goes straight
        // to the database, so the cached session keeps its old LastSeenAt, and a null IP keeps the
        // stored one.
        if (session.LastSeenAt is not { } seenAt || now - seenAt >= DeviceTokens.LastSeenWriteInterval)
        {
            var ip = ctx.Connection.RemoteIpAddress?.ToString();
            await db.Set<DeviceSession>()
                .Where(s => s.Id == session.Id)
                .ExecuteUpdateAsync(s =>
                    s.SetProperty(x => x.LastSeenAt, now)
                     .SetProperty(x => x.LastSeenIp, x => ip ?? x.LastSeenIp));
        }
        return true;
    }

    private static async Task Forbid(HttpContext ctx, string detail, string code)
    {
        // The reason code is recorded for request logging before the body is written.
        RequestLogging.SetCode(ctx, code);
        ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
        await ctx.Response.WriteAsJsonAsync(new
        {
            title = "Prístup zamietnutý",
            status = StatusCodes.Status403Forbidden,
            detail,
            code,
            instance = ctx.TraceIdentifier,
        });
    }

    /// <summary>401 s kódom dôvodu; pri zrušenom zariadení sa pridáva aj príznak <c>wipeRequested</c>.</summary>
    private static async Task Unauthorized(HttpContext ctx, string detail, string code, bool? wipeRequested = null)
    {
        RequestLogging.SetCode(ctx, code);
        ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
        // Two shapes are used so that the wipeRequested field appears in the body only when a
        // value was given.
        object problem = wipeRequested.HasValue
            ? new
            {
                title = "Prístup zamietnutý",
                status = StatusCodes.Status401Unauthorized,
                detail,
                code,
                wipeRequested = wipeRequested.Value,
                instance = ctx.TraceIdentifier,
            }
            : new
            {
                title = "Prístup zamietnutý",
                status = StatusCodes.Status401Unauthorized,
                detail,
                code,
                instance = ctx.TraceIdentifier,
            };
        await ctx.Response.WriteAsJsonAsync(problem);
    }
}
