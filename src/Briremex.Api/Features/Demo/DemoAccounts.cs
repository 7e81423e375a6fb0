/*
 * Defines a fixed set of public demo tenants, each with published credentials and one or more
 * client companies. It exposes them through three endpoints: an anonymous listing, an anonymous
 * one-click login, and an admin-only reset that runs the seeder in the background. The Guard
 * middleware checks the tenants' user ids, collected once into a set, and answers email sending,
 * password changes and profile or preference writes by demo users with a 403 JSON body.
 * UntilNextReset computes the delay until the next daily reset in a configured time zone. Company
 * ids are hashed from their keys, so they come out the same on every start without being stored.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http.HttpResults;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

/// <summary>
/// Verejné demo účty pre www.briremex.si/demo-ucty: každý účet má verejné prihlasovacie údaje
/// a jednu alebo viac klientskych firiem. Heslá sú napevno v kóde (sú vystavené na stránke)
/// a údaje sa pravidelne resetujú na východisko.
/// </summary>
public static class DemoAccounts
{
    /// <summary>Doména e-mailu demo účtov.</summary>
    public const string Domain = "demo.briremex.si";
    /// <summary>
    /// Reported by the listing endpoint as a string through ToString.
    /// </summary>
    public const UserRole Role = UserRole.Accountant;

    /// <summary>
    /// Legal-form labels passed as the legalForm argument of Co and returned verbatim as legalForm
    /// in the listing.
    /// </summary>
    private const string Business = "Podnikateľský subjekt";
    private const string Person = "Fyzická osoba – podnikateľ";
    private const string NonProfit = "Nezisková organizácia";

    /// <summary>Odpoveď na zapisovanie profilu/predvolieb v demo účte (frontend zobrazí hláseniu s touto správou).</summary>
    public const string ProfileRefusal =
        "V demo účte nemožno meniť profil ani ukladať predvoľby na účet – prihlasovacie údaje sú verejné (www.briremex.si/demo-ucty). Vzhľad sa uloží v tomto prehliadači.";

    /// <summary>
    /// Shorthand that forwards its arguments in the same order to DemoCompanyDef; sample defaults
    /// to false, so only the calls that pass true set the last argument.
    /// </summary>
    private static DemoCompanyDef Co(string key, string name, string ico, string dic, string? icDph, string street,
        string city, string zip, string iban, bool vat, VatPeriod period, AccountingSystem system,
        bool payroll, string legalForm, AccountingUnitType unit, string nace, bool sample = false)
        => new(key, name, ico, dic, icDph, street, city, zip, iban, vat, period, system, payroll,
            legalForm, unit, nace, sample);

    /// <summary>Stabilné UUID klientskej firmy odvodené z jej kľúča (identické v každom nasadení, bez perzistencie).</summary>
    public static Guid Id(string key)
    {
        // The fixed prefix plus the key is hashed with SHA-256, so the same key yields the same 32
        // bytes on every machine and run; changing the prefix or a key changes the resulting id.
        var bytes = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes("briremex.si/demo-ucty/" + key));
        // Only the first 16 of the 32 hash bytes are used, which is exactly the size a Guid
        // constructor takes from a span.
        return new Guid(bytes.AsSpan(0, 16));
    }

    /// <summary>
    /// Demo účty: každý s verejným heslom, menom používateľa, názvom organizácie a klientskymi firmami.
    /// </summary>
    public static readonly IReadOnlyList<DemoTenant> Tenants =
    [
        new DemoTenant("kancelaria", "Demo-Kancelaria-2026", "Účtovná kancelária s tromi klientmi: s. r. o. platiteľ DPH, SZČO v jednoduchom účtovníctve a reštaurácia so mzdami",
            "Mária Hrašková", "Účtovná kancelária HRAŠKOVÁ (demo účet)",
        [
            Co("kancelaria/media-plus", "MEDIA PLUS, s. r. o.", "99000111", "2099000111", "SK2099000111",
                "Panenská 7", "Bratislava", "811 03", "SK5475000000000000001111", true, VatPeriod.Monthly,
                AccountingSystem.DoubleEntry, false,
                Business, AccountingUnitType.Large, "73110", true),
            Co("kancelaria/novak", "Ján Novák – stolárstvo", "99000112", "1099000112", null,
                "Lazovná 18", "Banská Bystrica", "974 01", "SK7002000000000000001112", false, VatPeriod.Monthly,
                AccountingSystem.SingleEntry, false,
                Person, AccountingUnitType.Micro, "16230"),
            Co("kancelaria/gastro-duo", "GASTRO DUO, s. r. o.", "99000113", "2099000113", "SK2099000113",
                "Štefánikova trieda 44", "Nitra", "949 01", "SK4711000000000000001113", true, VatPeriod.Quarterly,
                AccountingSystem.DoubleEntry, true,
                Business, AccountingUnitType.Micro, "56101", true),
        ]),
        new DemoTenant("alfastav", "Demo-AlfaStav-2026", "Stavebná s. r. o., platiteľ DPH mesačne – podvojné účtovníctvo s dokladmi, bankou a skladom",
            "Peter Krajčí", "ALFA STAV (demo účet)",
        [
            Co("alfastav", "ALFA STAV, s. r. o.", "99000121", "2099000121", "SK2099000121",
                "Bratislavská 12", "Trnava", "917 01", "SK7809000000000000001121", true, VatPeriod.Monthly,
                AccountingSystem.DoubleEntry, false,
                Business, AccountingUnitType.Large, "41200", true),
        ]),
        new DemoTenant("gamaservis", "Demo-GamaServis-2026", "Malá servisná s. r. o., neplatiteľ DPH – podvojné účtovníctvo bez DPH",
            "Lucia Mrázová", "GAMA SERVIS (demo účet)",
        [
            Co("gamaservis", "GAMA SERVIS, s. r. o.", "99000131", "2099000131", null,
                "Kysucká 3", "Žilina", "010 01", "SK9675000000000000001131", false, VatPeriod.Monthly,
                AccountingSystem.DoubleEntry, false,
                Business, AccountingUnitType.Micro, "95110"),
        ]),
        new DemoTenant("deltalogistik", "Demo-DeltaLogistik-2026", "Akciová spoločnosť so zamestnancami – podvojné účtovníctvo + Mzdy, veľká účtovná jednotka",
            "Zuzana Tóthová", "DELTA LOGISTIK (demo účet)",
        [
            Co("deltalogistik", "DELTA LOGISTIK, a. s.", "99000141", "2099000141", "SK2099000141",
                "Južná trieda 66", "Košice", "040 01", "SK6302000000000000001141", true, VatPeriod.Monthly,
                AccountingSystem.DoubleEntry, true,
                Business, AccountingUnitType.Large, "49410", true),
        ]),
        new DemoTenant("kadernictvo", "Demo-Kadernictvo-2026", "SZČO neplatiteľ DPH – jednoduché účtovníctvo",
            "Eva Kováčová", "Eva Kováčová (demo účet)",
        [
            Co("kadernictvo", "Eva Kováčová – kaderníctvo", "99000151", "1099000151", null,
                "Hlavná 92", "Prešov", "080 01", "SK8811000000000000001151", false, VatPeriod.Monthly,
                AccountingSystem.SingleEntry, false,
                Person, AccountingUnitType.Micro, "96020"),
        ]),
        new DemoTenant("elektro", "Demo-Elektro-2026", "SZČO so zamestnancami – jednoduché účtovníctvo + Mzdy",
            "Martin Baláž", "Martin Baláž (demo účet)",
        [
            Co("elektro", "Martin Baláž – elektroinštalácie", "99000161", "1099000161", null,
                "Winterova 5", "Piešťany", "921 01", "SK6509000000000000001161", false, VatPeriod.Monthly,
                AccountingSystem.SingleEntry, true,
                Person, AccountingUnitType.Micro, "43210"),
        ]),
        new DemoTenant("autodoprava", "Demo-Autodoprava-2026", "SZČO platiteľ DPH – jednoduché účtovníctvo s DPH",
            "Peter Horváth", "Peter Horváth (demo účet)",
        [
            Co("autodoprava", "Peter Horváth – autodoprava", "99000171", "1099000171", "SK1099000171",
                "Legionárska 21", "Trenčín", "911 01", "SK8375000000000000001171", true, VatPeriod.Monthly,
                AccountingSystem.SingleEntry, false,
                Person, AccountingUnitType.Micro, "49410"),
        ]),
        new DemoTenant("zetagastro", "Demo-ZetaGastro-2026", "Reštaurácia, platiteľ DPH štvrťročne – podvojné účtovníctvo + Mzdy",
            "Tomáš Ďurica", "ZETA GASTRO (demo účet)",
        [
            Co("zetagastro", "ZETA GASTRO, s. r. o.", "99000181", "2099000181", "SK2099000181",
                "Námestie sv. Egídia 10", "Poprad", "058 01", "SK5002000000000000001181", true, VatPeriod.Quarterly,
                AccountingSystem.DoubleEntry, true,
                Business, AccountingUnitType.Micro, "56101", true),
        ]),
        new DemoTenant("centrumpomoci", "Demo-CentrumPomoci-2026", "Nezisková organizácia so zamestnancami, neplatiteľ DPH – podvojné účtovníctvo + Mzdy",
            "Jana Sabová", "Centrum pomoci rodinám (demo účet)",
        [
            Co("centrumpomoci", "Centrum pomoci rodinám, n. o.", "99000191", "2099000191", null,
                "Námestie SNP 2", "Zvolen", "960 01", "SK7511000000000000001191", false, VatPeriod.Monthly,
                AccountingSystem.DoubleEntry, true,
                NonProfit, AccountingUnitType.Micro, "88990"),
        ]),
        new DemoTenant("epsilon", "Demo-Epsilon-2026", "Výrobná s. r. o. so skladom a zamestnancami – podvojné účtovníctvo + Mzdy",
            "Richard Lacko", "EPSILON VÝROBA (demo účet)",
        [
            Co("epsilon", "EPSILON VÝROBA, s. r. o.", "99000201", "2099000201", "SK2099000201",
                "Priemyselná 9", "Martin", "036 01", "SK5209000000000000001201", true, VatPeriod.Monthly,
                AccountingSystem.DoubleEntry, true,
                Business, AccountingUnitType.Large, "25620", true),
        ]),
    ];

    /// <summary>
    /// Built once during static initialization; static field initializers run in textual order, so
    /// Tenants must stay declared above this field or it would still be null here.
    /// </summary>
    private static readonly HashSet<Guid> UserIds = Tenants.Select(t => t.UserId).ToHashSet();

    /// <summary>
    /// A set lookup keeps the per-request check in Guard to a single hash probe instead of a scan
    /// over all tenants.
    /// </summary>
    public static bool IsDemoAccountUser(Guid userId) => UserIds.Contains(userId);

    /// <summary>
    /// Middleware: demo účty nemôžu odosielať e-maily, meniť heslo ani meniť profil a predvoľby
    /// na účet – prihlasovacie údaje sú verejné na www.briremex.si/demo-ucty.
    /// </summary>
    public static async Task Guard(HttpContext ctx, Func<Task> next)
    {
        // Cheap checks come first: anonymous requests and paths outside the restricted set go
        // straight to next without any claim being read.
        if (ctx.User.Identity?.IsAuthenticated == true && IsRestricted(ctx.Request))
        {
            // The user id comes from the NameIdentifier claim, falling back to a raw sub claim
            // when NameIdentifier is absent.
            var claim = ctx.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier)
                        ?? ctx.User.FindFirstValue("sub");
            // A missing claim, a claim that is not a Guid, or an id that is not a demo user lets
            // the request through unchanged.
            if (Guid.TryParse(claim, out var user) && IsDemoAccountUser(user))
            {
                // The status must be set before the body is written, because writing the body
                // starts the response.
                ctx.Response.StatusCode = StatusCodes.Status403Forbidden;
                // Profile and preference writes get the refusal that mentions appearance being
                // kept in the browser; email and password requests get the shorter message.
                var profile = IsProfileWrite(ctx.Request);
                var message = profile
                    ? ProfileRefusal
                    : "V demo účte nemožno odosielať e-maily ani meniť heslo – prihlasovacie údaje sú verejné (www.briremex.si/demo-ucty).";
                await ctx.Response.WriteAsJsonAsync(new { error = "Demo účet", message, code = "demo_account" });
                // Returning without calling next ends the pipeline here, so the targeted endpoint
                // never runs.
                return;
            }
        }
        await next();
    }

    /// <summary>Zápis profilu <c>PUT /api/users/me</c> a predvolieb <c>PUT /api/users/me/preferences</c>.</summary>
    private static bool IsProfileWrite(HttpRequest r) =>
        r.Method == HttpMethods.Put
        && ((r.Path.Value ?? "").TrimEnd('/').Equals("/api/users/me", StringComparison.OrdinalIgnoreCase)
            || (r.Path.Value ?? "").TrimEnd('/').Equals("/api/users/me/preferences", StringComparison.OrdinalIgnoreCase));

    /// <summary>Obmedzená v demo účtoch: e-maily (všetky POST …/email), zmena hesla a zápis profilu/predvolieb.</summary>
    private static bool IsRestricted(HttpRequest r)
    {
        // A null path counts as empty and a trailing slash is dropped, so POST
        // /api/users/me/password/ matches like the form without the slash.
        var path = (r.Path.Value ?? "").TrimEnd('/');
        // Profile writes are tested before the method check because they are PUT requests, which
        // the POST-only rule below would let through; IsProfileWrite matches only PUT to
        // /api/users/me or /api/users/me/preferences, ignoring case and a trailing slash.
        if (IsProfileWrite(r)) return true;
        if (r.Method != HttpMethods.Post) return false;
        // Any POST whose path ends in /email is blocked whatever resource it belongs to, e.g. POST
        // /api/invoices/5/email; a GET to the same path passes.
        return path.EndsWith("/email", StringComparison.OrdinalIgnoreCase)
               || path.Equals("/api/users/me/password", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Čas do najbližšieho resetu (zajtra v <c>ResetAt</c> podľa časovej zóny <c>TimeZone</c>).</summary>
    public static TimeSpan UntilNextReset(DateTimeOffset nowUtc, DemoAccountsOptions options)
    {
        // ResetAt is parsed with the invariant culture; a missing or unparsable value falls back
        // to 03:00.
        var at = TimeOnly.TryParse(options.ResetAt, System.Globalization.CultureInfo.InvariantCulture, out var t)
            ? t : new TimeOnly(3, 0);
        // An unknown or corrupt zone id falls back to UTC instead of failing the caller; any other
        // exception from the lookup still propagates.
        TimeZoneInfo zone;
        try { zone = TimeZoneInfo.FindSystemTimeZoneById(options.TimeZone); }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException) { zone = TimeZoneInfo.Utc; }
        // The current instant is turned into wall-clock time in the zone so the reset time is
        // placed on the local calendar day.
        var local = TimeZoneInfo.ConvertTime(nowUtc, zone);
        var next = local.Date.Add(at.ToTimeSpan());
        // Equality counts as passed: at exactly 03:00 local with ResetAt 03:00, the next reset is
        // tomorrow's 03:00 rather than zero time away.
        if (next <= local.DateTime) next = next.AddDays(1);
        // The UTC offset is taken for the target moment, not for now, so a daylight-saving change
        // between now and the reset is reflected in the wait.
        var wait = new DateTimeOffset(next, zone.GetUtcOffset(next)).ToUniversalTime() - nowUtc;
        // The wait never drops below one minute; e.g. at 02:59:30 local with ResetAt 03:00 the
        // computed 30 seconds becomes 1 minute.
        return wait >= TimeSpan.FromMinutes(1) ? wait : TimeSpan.FromMinutes(1);
    }

    /// <summary>
    /// GET /api/demo/accounts — anonymná sonda: či sú demo účty zapnuté, stav resetu, čas resetu
    /// a verejné prihlasovacie údaje účtov (aj heslá – rovnaké ako na www.briremex.si/demo-ucty; sonda nemá
    /// rate limit).
    /// POST /api/demo/accounts/{slug}/login — anonymné prihlásenie do účtu jedným klikom
    /// (<c>company</c> = poradie firmy v účte; mimo rozsahu → 404).
    /// POST /api/demo/accounts/reset — ručný reset (správca): spustí reset na pozadí, keď práve
    /// nebeží iný; priebeh sleduje GET.
    /// </summary>
    public static void MapDemoAccounts(this Microsoft.AspNetCore.Routing.RouteGroupBuilder g)
    {
        // Anonymous listing that returns passwords together with the seeder's status object, so
        // one call both shows credentials and lets a client follow a running reset.
        g.MapGet("/demo/accounts", (DemoAccountsOptions options) => Results.Ok(new
        {
            enabled = options.Enabled,
            status = DemoAccountsSeeder.Status,
            resetAt = options.ResetAt,
            timeZone = options.TimeZone,
            role = Role.ToString(),
            accounts = Tenants.Select(t => new
            {
                slug = t.Slug,
                email = t.Email,
                password = t.Password,
                userName = t.UserName,
                title = t.Title,
                organizationName = t.OrganizationName,
                companies = t.Companies.Select(c => new
                {
                    id = c.Id,
                    name = c.Name,
                    city = c.City,
                    accountingSystem = c.AccountingSystem.ToString(),
                    payrollEnabled = c.PayrollEnabled,
                    isVatPayer = c.IsVatPayer,
                    vatPeriod = c.VatPeriod.ToString(),
                    legalForm = c.LegalForm,
                    sampleData = c.SampleData,
                }),
            }),
        }))
        .WithSummary("Zoznam demo účtov s verejnými prihlasovacími údajmi (www.briremex.si/demo-ucty)")
        .AllowAnonymous();

        // company is an optional zero-based index into the tenant's Companies; without it the
        // first company is used.
        g.MapPost("/demo/accounts/{slug}/login", async (string slug, AppDbContext db, TokenService tokens, int company = 0) =>
        {
            // The slug is compared with ordinary case-sensitive string equality, so a differently
            // cased slug gives 404.
            var tenant = Tenants.FirstOrDefault(t => t.Slug == slug)
                ?? throw ApiException.NotFound("Demo účet");
            // Negative or too-large indexes give 404 rather than being clamped into range.
            if (company < 0 || company >= tenant.Companies.Count)
                throw ApiException.NotFound("Firma demo účtu");

            // Only an active user row with the tenant's UserId qualifies; a missing or deactivated
            // row is answered with 503 and the demo_account_not_ready code, which a client can
            // retry on.
            var user = await db.Users.FirstOrDefaultAsync(u => u.Id == tenant.UserId && u.DeactivatedAt == null);
            if (user == null)
                // účet sa práve zakladá (štart aj nočný reset beží na pozadí) – klient skúsi znova
                throw new ApiException(StatusCodes.Status503ServiceUnavailable, "Demo účet sa pripravuje",
                    "Demo účty sa zakladajú pri štarte aplikácie – skúste to o chvíľu alebo sa prihláste e-mailom a heslom zo stránky www.briremex.si/demo-ucty.",
                    null,
                    "demo_account_not_ready");

            // The login timestamp is saved before the token is created, so if the save throws, no
            // token is returned.
            user.LastLoginAt = DateTime.UtcNow;
            await db.SaveChangesAsync();

            // The chosen company is only echoed back in the response; the token is created from
            // the user alone.
            var demoCompany = tenant.Companies[company];
            var token = tokens.Create(user);
            return Results.Ok(new { token, user = await UserEndpoints.ToDtoAsync(db, user),
                companyId = demoCompany.Id, company = demoCompany.Name,
                accountingSystem = demoCompany.AccountingSystem.ToString(),
                payrollEnabled = demoCompany.PayrollEnabled });
        })
        .WithSummary("Prihlásenie do demo účtu jedným klikom (tlačidlo na www.briremex.si/demo-ucty)")
        .AllowAnonymous()
        .RequireRateLimiting("login");

        g.MapPost("/demo/accounts/reset", (IServiceScopeFactory scopes, ILoggerFactory logs) =>
        {
            // Status is a shared static object; a reset already marked as running is rejected with
            // 409 instead of a second run being queued.
            var status = DemoAccountsSeeder.Status;
            if (status.Running)
                throw ApiException.Conflict("Reset demo účtov práve beží – priebeh je v GET /api/demo/accounts.", "demo_reset_running");
            status.Begin();
            var log = logs.CreateLogger("DemoAccounts");
            // Fire-and-forget: the task receives the scope factory rather than services from the
            // request, whose scope ends once the 202 is returned; a failure is only logged and
            // never reaches the caller.
            _ = Task.Run(async () =>
            {
                try { await DemoAccountsSeeder.ResetAsync(scopes, log); }
                catch (Exception ex) { log.LogError(ex, "Demo accounts: manual reset failed"); }
            });
            // The 202 Accepted response points its location at the listing endpoint, where the
            // same status object can be polled.
            return Results.Accepted("/api/demo/accounts", status);
        })
        .WithSummary("Spustí reset všetkých demo účtov na pozadí (správca) – priebeh v GET /api/demo/accounts")
        .RequireAuthorization(p => p.RequireRole("Admin"));
    }
}
