using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

/// <summary>Ukážkový (demo) režim: verejné prihlásenie do ukážkovej firmy, jej reset a stav, a brána pre demo používateľa.</summary>
public static class DemoEndpoints
{
    /// <summary>
    /// Any POST whose path ends in "/email" counts, case-insensitive, whatever comes before it. A
    /// null path is read as empty, so it never matches.
    /// </summary>
    static bool IsEmailSend(HttpContext ctx) =>
        ctx.Request.Method == "POST" && (ctx.Request.Path.Value ?? "").EndsWith("/email", StringComparison.OrdinalIgnoreCase);

    /// <summary>Zaregistruje koncové body skupiny /demo.</summary>
    public static void MapDemo(this RouteGroupBuilder g)
    {
        // All demo routes hang under this subgroup. Each one sets its own access level: start and
        // status are anonymous, reset needs a signed-in user.
        var d = g.MapGroup("/demo");

        // Prihlásenie do ukážky (bez hesla): pripraví ukážkovú firmu a vráti token.
        d.MapPost("/start", async (IServiceProvider sp, TokenService tokens) =>
        {
            // Passes reset = false. Reset is triggered only through the /reset route.
            var (c, u) = await RunSeeder(sp, false);
            // The response mirrors a normal login: a token plus the user DTO. It also carries the
            // company id and name the seeder returned.
            return Results.Ok(new { token = tokens.Create(u), user = new UserDto(u.Id, u.Email, u.Name, u.Role.ToString()), company_id = c.Id, company_name = c.Name });
        }).AllowAnonymous();

        // Celkový reset ukážkového sandboxu.
        d.MapPost("/reset", async (ClaimsPrincipal me, IServiceProvider sp, TokenService tokens) =>
        {
            var role = me.FindFirstValue(ClaimTypes.Role);
            // RequireAuthorization only asks for a signed-in user. This role check is what limits
            // reset to the "Demo" and "Admin" roles; any other role, or no role claim, gets 403.
            if (role != "Demo" && role != "Admin") throw new ApiException(403, "Nepovolené", "Reset demo dát môže spustiť iba demo používateľ alebo administrátor.");
            var (c, u) = await RunSeeder(sp, true);
            // The token is issued for the user returned after the reset, not for the caller's
            // identity.
            return Results.Ok(new { token = tokens.Create(u), company_id = c.Id, company_name = c.Name, reset_at = DateTime.UtcNow });
        }).RequireAuthorization();

        // Či je demo firma nasadená a jej údaje. Verejné.
        d.MapGet("/status", async (AppDbContext db) =>
        {
            var c = await db.Companies.FirstOrDefaultAsync(x => x.IsDemo);
            // enabled is always true. When no company is flagged IsDemo, company_id is null and
            // the fixed display name is returned instead.
            return Results.Ok(new { enabled = true, company_id = c?.Id, company_name = c?.Name ?? "Ukážková firma, s. r. o." });
        }).AllowAnonymous();
    }

    /// <summary>
    /// Matching is a case-insensitive text prefix, not a path segment. Any path that starts with
    /// these characters is covered.
    /// </summary>
    static readonly string[] BlockedPrefixes = ["/api/users", "/api/import", "/api/companies"];

    public static async Task<(Company, User)> RunSeeder(IServiceProvider sp, bool reset)
    {
        // The seeder gets its own DI scope. The context is built by hand so that DbContext,
        // DocumentService and DemoSeeder all share one DemoCompanyScope instance. The scope is
        // disposed when this method returns.
        using var scope = sp.CreateScope();
        var scopeCtx = new DemoCompanyScope();
        var db = new AppDbContext(scope.ServiceProvider.GetRequiredService<DbContextOptions<AppDbContext>>(), scopeCtx, null, null);
        var docs = new DocumentService(db, scopeCtx);
        return await new DemoSeeder(db, scopeCtx, docs).EnsureAsync(reset);
    }

    /// <summary>Brána pre ukážkový login (rola „Demo"): blokuje správu používateľov, import, zmeny firiem
    /// (čítanie firiem cez GET ostáva povolené) a odosielanie e-mailov, a obmedzuje prístup iba na ukážkovú firmu.</summary>
    public static async Task DemoGuard(HttpContext ctx, Func<Task> next)
    {
        // Only authenticated requests whose role claim is exactly "Demo" are inspected. Every
        // other request goes straight to next().
        if (ctx.User.Identity?.IsAuthenticated == true && ctx.User.FindFirstValue(ClaimTypes.Role) == "Demo")
        {
            var p = ctx.Request.Path.Value ?? "";
            // && binds tighter than ||, so a request is blocked in two cases. The first is a
            // blocked prefix unless it is a GET on "/api/companies". The second is any email send,
            // wherever it is routed.
            if (BlockedPrefixes.Any(x => p.StartsWith(x, StringComparison.OrdinalIgnoreCase))
                && !(p.StartsWith("/api/companies", StringComparison.OrdinalIgnoreCase) && ctx.Request.Method == "GET")
                || IsEmailSend(ctx))
            { ctx.Response.StatusCode = 403; await ctx.Response.WriteAsJsonAsync(new { error = "Demo režim", message = "V ukážkovom režime nie je táto funkcia dostupná." }); return; }

            // Ukážkový používateľ sa nemá dostať mimo ukážkovú firmu. Porovnáva sa s firmou, ktorá je
            // v databáze označená ako ukážková (nie s pevne zapísaným názvom).
            // Bez hlavičky nič nevnucujeme: požiadavky, ktoré firmu nepotrebujú, ostanú funkčné.
            var cid = ctx.Request.Headers["X-Company-Id"].FirstOrDefault();
            // The demo company id is looked up on each request that carries the header.
            if (!string.IsNullOrEmpty(cid))
            {   // ukážková firma je stav v DB, nie konštanta
                var demoId = await ctx.RequestServices.GetRequiredService<AppDbContext>().Companies.Where(c => c.IsDemo).Select(c => c.Id).FirstOrDefaultAsync();
                // A header that doesn't parse as a Guid is rejected the same way as a Guid of
                // another company.
                if (!Guid.TryParse(cid, out var g) || g != demoId)
                { ctx.Response.StatusCode = 403; await ctx.Response.WriteAsJsonAsync(new { error = "Demo režim", message = "Demo používateľ má prístup iba k ukážkovej firme." }); return; }
            }
        }
        await next();
    }
}
