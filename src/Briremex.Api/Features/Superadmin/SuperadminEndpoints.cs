/*
 * Serves the platform-administration API: every route hangs off one route group that only callers
 * in the Admin role may reach. The read endpoints gather counts and pages across all
 * organizations, companies, users, mail logs, audit entries and integrations, often bypassing EF
 * Core global query filters so that no tenant scope applies. List endpoints share one paging
 * scheme: a page number clamped to at least 1, a fixed PageSize and a total counted before
 * Skip/Take. The write endpoints (role change, login link, impersonation) first resolve the
 * calling admin, then save an audit entry, and only after that raise a security event.
 */
namespace Briremex.Api.Features.Superadmin;

using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Data;
using Domain;
using Features.Auth;
using Features.Bank;
using Features.Demo;
using Features.Integrations.Fakturuj;
using Features.Integrations.Vpds;
using Infrastructure;

/// <summary>Správca platformy: iba rola <c>Admin</c> – organizácie (nájomcovia), firmy, používatelia naprieč nimi a log udalostí.</summary>
public static partial class SuperadminEndpoints
{
    /// <summary>
    /// Extension on the already secured group, so these routes add the Admin role requirement on
    /// top of whatever authorization the parent group imposes.
    /// </summary>
    public static void MapSuperadmin(this RouteGroupBuilder secured)
    {
        // Every route below, including the VPDS notification routes, inherits this policy because
        // it is mapped onto this group rather than onto the parent.
        var group = secured.MapGroup(Prefix).RequireAuthorization(p => p.RequireRole("Admin"));

        VpdsNotifications.MapAdmin(group);

        // Each count in the DTO is awaited in turn, so the overview issues many sequential
        // database queries on one context; none of them run in parallel.
        group.MapGet("/overview", async (AppDbContext db) =>
        {
            var now = DateTime.UtcNow;
            // Rolling 30-day cutoff in UTC used by every "30d" figure below; comparisons are
            // strict, so a row stamped exactly at the cutoff is excluded.
            var day30 = now.AddDays(-30);
            // Deferred query, never executed on its own: it is embedded as a subquery. Only public
            // (non-internal) messages sent via "admin" or "assistant" count as an agent reply.
            var agent = db.SupportMessages.Where(m => !m.Internal && (m.Via == "admin" || m.Via == "assistant"));
            // A ticket counts as answered if it has at least one agent reply or its status has
            // left "open", so a ticket closed without any reply still counts.
            var answered = await db.SupportTickets.AsNoTracking().CountAsync(t => agent.Any(m => m.TicketId == t.Id) || t.Status != "open");
            // The first agent reply per ticket is computed in SQL, but the minute difference is
            // computed in memory. Average over nullable doubles yields null when no ticket has a
            // reply; for example, replies after 10 and 25 minutes average 17.5 and round to 18.
            var avg = (await db.SupportTickets.AsNoTracking()
                    .Select(t => new { t.CreatedAt, FirstAgentReplyAt = agent.Where(m => m.TicketId == t.Id).Min(m => (DateTime?)m.CreatedAt) })
                    .Where(t => t.FirstAgentReplyAt != null).ToListAsync())
                .Select(t => (double?)(t.FirstAgentReplyAt!.Value - t.CreatedAt).TotalMinutes)
                .Average();
            // Arguments are positional and must follow the SuperadminOverviewDto parameter order.
            // Response rate example: 7 answered of 9 tickets gives 77.8, rounded away from zero to
            // 78; with no answered ticket it short-circuits to 0 without counting the total.
            return Results.Ok(new SuperadminOverviewDto(
                await db.Organizations.AsNoTracking().CountAsync(),
                await db.Companies.AsNoTracking().CountAsync(),
                await db.Users.AsNoTracking().CountAsync(),
                await db.Documents.AsNoTracking().IgnoreQueryFilters().CountAsync(),
                await db.Documents.AsNoTracking().IgnoreQueryFilters().CountAsync(d => d.CreatedAt > day30),
                await db.MailLogs.AsNoTracking().CountAsync(l => l.At > day30),
                await db.MailLogs.AsNoTracking().CountAsync(l => l.At > day30 && l.Status == "failed"),
                await db.Users.AsNoTracking().CountAsync(u => u.EmailConfirmedAt != null),
                await db.Users.AsNoTracking().CountAsync(u => u.CreatedAt > day30),
                await db.Users.AsNoTracking().CountAsync(u => u.LastLoginAt > day30),
                await db.SupportTickets.AsNoTracking().CountAsync(t => t.Status == "open"),
                await db.SupportTickets.AsNoTracking().CountAsync(t => t.Status == "answered"),
                await db.SupportTickets.AsNoTracking().CountAsync(t => t.Status == "closed"),
                answered == 0 ? 0 : (int)Math.Round(100.0 * answered / Math.Max(1, await db.SupportTickets.AsNoTracking().CountAsync()), MidpointRounding.AwayFromZero),
                avg is null ? null : (int)Math.Round(avg.Value),
                await db.IntegrationConnections.AsNoTracking().IgnoreQueryFilters().CountAsync(),
                await db.IntegrationConnections.AsNoTracking().IgnoreQueryFilters().CountAsync(c => c.AutoPost),
                await db.IntegrationSyncRuns.AsNoTracking().IgnoreQueryFilters().Where(r => r.StartedAt > day30).Select(r => r.CompanyId).Distinct().CountAsync(),
                await db.IntegrationSyncRuns.AsNoTracking().IgnoreQueryFilters().CountAsync(r => r.StartedAt > day30 && r.Ok),
                await db.IntegrationSyncRuns.AsNoTracking().IgnoreQueryFilters().CountAsync(r => r.StartedAt > day30 && !r.Ok),
                await RegistrationTrendAsync(db)));
        }).Produces<SuperadminOverviewDto>().WithSummary("Prehľad platformy: organizácie, firmy, používatelia, doklady, tickety, e-maily, integrácie, registrácie po týždňoch");

        // A missing search returns all organizations; page 0 or a negative page is treated as page
        // 1.
        group.MapGet("/organizations", async (AppDbContext db, string? search, int page = 1) =>
        {
            var q = db.Organizations.AsNoTracking();
            if (!string.IsNullOrWhiteSpace(search))
            {
                // Lower-casing both the term and the column makes the Contains match
                // case-insensitive regardless of database collation.
                var s = search.Trim().ToLower();
                q = q.Where(o => o.Name.ToLower().Contains(s));
            }

            var total = await q.CountAsync();
            var now = DateTime.UtcNow;
            // Start of the current calendar month at midnight UTC. The per-organization document
            // figure counts from here, so it is a month-to-date count rather than a rolling 30
            // days.
            var monthUtc = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            // Every per-row figure is a correlated subquery inside the projection, and documents
            // and connections are tied to the organization through their company. Example: page 3
            // skips 2 × PageSize rows. LastLoginAt is null when the organization has no user with
            // a login.
            var rows = await q.OrderBy(o => o.Name).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize)
                .Select(o => new OrganizationRowDto(
                    o.Id, o.Name, o.CreatedAt,
                    db.Users.Count(u => u.OrganizationId == o.Id), db.Users.Count(u => u.OrganizationId == o.Id && u.EmailConfirmedAt != null), db.Companies.Count(c => c.OrganizationId == o.Id),
                    db.Documents.IgnoreQueryFilters().Count(d => d.CreatedAt >= monthUtc && db.Companies.Any(c => c.Id == d.CompanyId && c.OrganizationId == o.Id)),
                    db.SupportTickets.Count(t => t.OrganizationId == o.Id && t.Status == "open"),
                    db.Users.Where(u => u.OrganizationId == o.Id).Max(u => u.LastLoginAt),
                    db.IntegrationConnections.IgnoreQueryFilters().Any(i => db.Companies.Any(c => c.Id == i.CompanyId && c.OrganizationId == o.Id)),
                    db.IntegrationConnections.IgnoreQueryFilters().Any(i => i.LastStatus == "error" && db.Companies.Any(c => c.Id == i.CompanyId && c.OrganizationId == o.Id)))).ToListAsync();
            // The echoed page is the clamped value, so a client that asked for page 0 sees page 1.
            return Results.Ok(new PagedDto<OrganizationRowDto>(rows, total, Math.Max(page, 1), PageSize));
        }).Produces<PagedDto<OrganizationRowDto>>().WithSummary("Organizácie (nájomcovia) s počtom používateľov, firiem a dokladov");

        // Users and companies are returned unpaged, whatever their number.
        group.MapGet("/organizations/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var org = await db.Organizations.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id)
                ?? throw ApiException.NotFound("Organizácia");
            // The shared row builders receive a filtered query, so this detail view and the global
            // lists produce identical row shapes.
            var users = await UserRowsAsync(db, db.Users.AsNoTracking().Where(u => u.OrganizationId == id));
            var companies = await CompanyRowsAsync(db, db.Companies.AsNoTracking().Where(c => c.OrganizationId == id));
            return Results.Ok(new OrganizationDetailDto(org.Id, org.Name, org.CreatedAt, users, companies));
        }).Produces<OrganizationDetailDto>().WithSummary("Detail organizácie: používatelia a firmy");

        group.MapGet("/companies", async (AppDbContext db, string? search, int page = 1) =>
        {
            var q = db.Companies.AsNoTracking();
            if (!string.IsNullOrWhiteSpace(search))
            {
                var s = search.Trim().ToLower();
                // The company ID number (Ico) is matched against the lowered term without lowering
                // the column itself.
                q = q.Where(c => c.Name.ToLower().Contains(s) || c.Ico.Contains(s));
            }

            var total = await q.CountAsync();
            var rows = await CompanyRowsAsync(db, q.OrderBy(c => c.Name).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize));
            return Results.Ok(new PagedDto<CompanyRowDto>(rows, total, Math.Max(page, 1), PageSize));
        }).Produces<PagedDto<CompanyRowDto>>().WithSummary("Firmy všetkých organizácií: režim, DPH, mzdy, používatelia, doklady, integrácia");

        // Unlike the other lists, users are sorted newest activity first, falling back to the
        // creation time for users who never logged in.
        group.MapGet("/users", async (AppDbContext db, string? search, string? role, int page = 1) =>
        {
            var q = db.Users.AsNoTracking();
            if (!string.IsNullOrWhiteSpace(search))
            {
                var s = search.Trim().ToLower();
                q = q.Where(u => u.Email.ToLower().Contains(s) || u.Name.ToLower().Contains(s));
            }

            // Case-insensitive parse. A null or unrecognised role simply drops the filter instead
            // of returning a validation error.
            if (Enum.TryParse<UserRole>(role, true, out var r))
                q = q.Where(u => u.Role == r);

            var total = await q.CountAsync();
            var rows = await UserRowsAsync(db, q.OrderByDescending(u => u.LastLoginAt ?? u.CreatedAt).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize));
            return Results.Ok(new PagedDto<UserRowDto>(rows, total, Math.Max(page, 1), PageSize));
        }).Produces<PagedDto<UserRowDto>>().WithSummary("Používatelia všetkých organizácií s rolou, organizáciou a posledným prihlásením");

        // Check order matters: the caller is resolved, the role is parsed, the target is loaded, a
        // self-change is rejected, and only then is the last-admin guard evaluated.
        group.MapPost("/users/{id:guid}/role", async (Guid id, RoleInput input, ClaimsPrincipal me, HttpContext http, AppDbContext db) =>
        {
            var admin = await UserEndpoints.CurrentAsync(me, db) ?? throw ApiException.Forbidden("Neznámy správca.");
            // The role is validated before any database read, so a bad value answers with a field
            // error even for an unknown user.
            if (!Enum.TryParse<UserRole>(input.Role, true, out var role))
                throw ApiException.Validation(new Dictionary<string, string[]>
                    { ["role"] = ["Rola musí byť Admin, Owner, Accountant alebo User."] });

            var u = await db.Users.FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Používateľ");
            // Because self-change is refused here, the last-admin guard below only ever concerns
            // demoting another admin.
            if (u.Id == admin.Id)
                throw ApiException.Conflict("Vlastnú rolu si správca nemení.");

            // posledný správca platformy (Admin) nesmie prísť o rolu
            if (u.Role == UserRole.Admin && role != UserRole.Admin
                && await db.Users.CountAsync(x => x.Role == UserRole.Admin) <= 1)
                throw ApiException.Conflict("Posledný správca platformy nemôže prísť o rolu Admin.");

            // The previous role is captured before the assignment so that both the audit label and
            // the security event can show the transition.
            var before = u.Role;
            u.Role = role;
            // A fresh random 32-character hex stamp is stored together with the role change.
            u.SecurityStamp = Guid.NewGuid().ToString("N");
            // The audit row is added to the same unit of work, so the role change and its audit
            // entry persist together or not at all.
            db.AuditEntries.Add(Audit(admin.Email, "User", u.Id, "RoleChange", $"{u.Email}: {before} → {role}"));
            await db.SaveChangesAsync();
            // Raised only after a successful save, so a failed save produces no security event.
            SecurityEvents.AdminAction(http, "role_change", u.Id, $"{before} -> {role}");
            // Re-reads through the shared row builder to return the updated row; Single relies on
            // the id matching exactly one user.
            return Results.Ok((await UserRowsAsync(db, db.Users.AsNoTracking().Where(x => x.Id == id))).Single());
        }).Produces<UserRowDto>().WithSummary("Zmení rolu používateľa (Admin = superadmin); posledný Admin ostáva, vlastná rola sa nemení");

        // The token is persisted before any mail is attempted, so the link is usable whether it is
        // delivered by e-mail or handed to the admin.
        group.MapPost("/users/{id:guid}/login-link", async (Guid id, ClaimsPrincipal me, HttpRequest http, AppDbContext db,
                IMailSender mail, MailOptions mailOptions, ILoggerFactory logs, CancellationToken ct) =>
        {
            var admin = await UserEndpoints.CurrentAsync(me, db) ?? throw ApiException.Forbidden("Neznámy správca.");
            var u = await db.Users.FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Používateľ");

            // A user who still needs to accept the agreement gets an invite-purpose token; every
            // other user gets an ordinary login token.
            var purpose = Registration.NeedsAgreement(u) ? LoginTokenPurpose.Invite : LoginTokenPurpose.Login;
            // Only the token entity is stored; the raw value exists only in the link built below.
            var (raw, token) = Registration.CreateToken(u, purpose);
            db.LoginTokens.Add(token);
            db.AuditEntries.Add(Audit(admin.Email, "User", u.Id, "LoginLink", u.Email));
            await db.SaveChangesAsync(ct);

            var link = Registration.LinkFor(http, raw);
            bool sent;
            // Only ApiException is treated as a failed send. Any other exception propagates after
            // the token and the audit entry have already been saved.
            try
            {
                sent = await Registration.SendLinkAsync(mail, mailOptions, u.Email, purpose, link, logs.CreateLogger("Superadmin"), ct);
            }
            catch (ApiException)
            {
                sent = false;
            }

            SecurityEvents.AdminAction(http.HttpContext, "login_link", u.Id, sent ? "sent by e-mail" : "handed to the admin");
            // The link is exposed in the response only when e-mail delivery failed, so the admin
            // can pass it on manually.
            return Results.Ok(new LoginLinkDto(sent, sent ? null : link));
        }).Produces<LoginLinkDto>().WithSummary("Pošle používateľovi jednorazový prihlasovací odkaz (bez e-mailu vráti odkaz na odovzdanie)");

        // The audit entry is saved before the token is minted, so every impersonation attempt that
        // passes the checks leaves a record even if token creation then fails.
        group.MapPost("/users/{id:guid}/impersonate", async (Guid id, ClaimsPrincipal me, HttpContext http, AppDbContext db, TokenService tokens) =>
        {
            var admin = await UserEndpoints.CurrentAsync(me, db) ?? throw ApiException.Forbidden("Neznámy správca.");
            var u = await db.Users.FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Používateľ");
            // Impersonating any Admin is refused, which also covers the caller trying to
            // impersonate themselves.
            if (u.Role == UserRole.Admin)
                throw ApiException.Conflict("Ako iného správcu platformy sa prihlásiť nedá.");

            db.AuditEntries.Add(Audit(admin.Email, "User", u.Id, "Impersonate", u.Email));
            await db.SaveChangesAsync();
            SecurityEvents.AdminAction(http, "impersonate", u.Id, null);

            // The admin is passed alongside the target user, in line with the endpoint summary, so
            // that changes made under the token can name the admin as their author.
            var token = tokens.CreateImpersonation(u, admin);
            var dto = await UserEndpoints.ToDtoAsync(db, u);
            return Results.Ok(new LoginResponse(token, dto));
        }).Produces<LoginResponse>().WithSummary("Prihlásenie ako používateľ (podpora): vráti jeho token so správcom ako autorom zmien; zapíše sa do auditu");

        group.MapGet("/mails", async (AppDbContext db, string? search, string? eventFilter, string? result, int page = 1) =>
        {
            var q = db.MailLogs.AsNoTracking();
            // Category must match exactly and case-sensitively, unlike the search term below.
            if (!string.IsNullOrWhiteSpace(eventFilter))
                q = q.Where(l => l.Category == eventFilter);
            if (!string.IsNullOrWhiteSpace(result))
            {
                // Only "ok" (status sent) and "error" (status failed) filter; any other value
                // leaves the result unfiltered.
                var k = result.Trim().ToLower();
                q = k == "ok" ? q.Where(l => l.Status == "sent")
                    : k == "error" ? q.Where(l => l.Status == "failed")
                    : q;
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                var s = search.Trim().ToLower();
                q = q.Where(l => l.To.ToLower().Contains(s) || l.Subject.ToLower().Contains(s) || l.Category.ToLower().Contains(s));
            }

            var total = await q.CountAsync();
            var rows = await q.OrderByDescending(l => l.At).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize)
                .Select(l => new MailLogDto(l.Id, l.At, l.To, l.Subject, l.Category, l.Status, l.Provider, l.Error, l.HasAttachment)).ToListAsync();
            return Results.Ok(new PagedDto<MailLogDto>(rows, total, Math.Max(page, 1), PageSize));
        }).Produces<PagedDto<MailLogDto>>().WithSummary("Denník odoslaných e-mailov platformy (bez tela správy)");

        // Filters combine with AND, and companyId and action both require an exact match.
        group.MapGet("/logs", async (AppDbContext db, string? search, Guid? companyId, string? action, int page = 1) =>
        {
            // Query filters are ignored so that entries of every company, plus platform entries
            // with no company, are visible.
            var q = db.AuditEntries.AsNoTracking().IgnoreQueryFilters();
            if (companyId is { } cid) q = q.Where(a => a.CompanyId == cid);
            if (!string.IsNullOrWhiteSpace(action)) q = q.Where(a => a.Action == action);
            if (!string.IsNullOrWhiteSpace(search))
            {
                var s = search.Trim().ToLower();
                // The lowered term is also matched against EntityId as stored, without lowering
                // that column.
                q = q.Where(a => a.User.ToLower().Contains(s) || a.Entity.ToLower().Contains(s)
                    || (a.Label != null && a.Label.ToLower().Contains(s)) || a.EntityId.Contains(s));
            }

            var total = await q.CountAsync();
            var rows = await q.OrderByDescending(a => a.At).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToListAsync();
            // Company names are resolved in one extra query, for the current page's distinct
            // company ids only.
            var cids = rows.Where(r => r.CompanyId is not null).Select(r => r.CompanyId!.Value).Distinct().ToList();
            var names = await db.Companies.AsNoTracking().Where(c => cids.Contains(c.Id)).ToDictionaryAsync(c => c.Id, c => c.Name);

            // Platform-level entries, and entries whose company is no longer found, get a null
            // company name.
            return Results.Ok(new PagedDto<AuditRowDto>(
                rows.Select(a => new AuditRowDto(a.Id, a.At, a.User, a.CompanyId,
                        a.CompanyId is { } c ? names.GetValueOrDefault(c) : null,
                        a.Entity, a.EntityId, a.Action, a.Label))
                    .ToList(),
                total, Math.Max(page, 1), PageSize));
        }).Produces<PagedDto<AuditRowDto>>().WithSummary("Auditný log všetkých firiem a platformy (zmena roly, prihlásenie ako, odkazy)");

        // Connections are not paged, whereas runs are capped at the 30 most recent across all
        // companies.
        group.MapGet("/integrations", async (AppDbContext db) =>
        {
            var conns = await db.IntegrationConnections.AsNoTracking().IgnoreQueryFilters().ToListAsync();
            var runs = await db.IntegrationSyncRuns.AsNoTracking().IgnoreQueryFilters()
                .OrderByDescending(r => r.StartedAt).Take(30).ToListAsync();
            // Names are looked up for companies appearing in either list; a company with no match
            // is shown as "?" and, having a null sort key, is listed first.
            var ids = conns.Select(c => c.CompanyId).Concat(runs.Select(r => r.CompanyId)).Distinct().ToList();
            var names = await db.Companies.AsNoTracking().Where(c => ids.Contains(c.Id)).ToDictionaryAsync(c => c.Id, c => c.Name);

            // The running flag comes from FakturujSyncRunner.IsRunning per company, not from the
            // stored connection status.
            return Results.Ok(new IntegrationsDto(
                conns.OrderBy(c => names.GetValueOrDefault(c.CompanyId)).Select(c => new IntegrationRowDto(
                    c.CompanyId, names.GetValueOrDefault(c.CompanyId) ?? "?", c.Provider, c.ExternalCompanyName,
                    c.AutoPost, c.SyncFrom, c.LastSyncAt, c.LastStatus, c.LastError,
                    FakturujSyncRunner.IsRunning(c.CompanyId))).ToList(),
                runs.Select(r => new IntegrationRunRowDto(
                    r.CompanyId, names.GetValueOrDefault(r.CompanyId) ?? "?", r.Trigger, r.StartedAt, r.FinishedAt,
                    r.Ok, r.Created, r.Posted, r.Skipped, r.Errors, r.Message)).ToList(),
                FakturujSyncJob.NextDailyRunAt));
        }).Produces<IntegrationsDto>().WithSummary("Napojenia na fakturuj.si všetkých firiem a posledné behy synchronizácie");

        // Synchronous and database-free: each row is assembled from option objects and the static
        // status snapshots that the jobs expose.
        group.MapGet("/jobs", (FakturujOptions fk, DemoAccountsOptions demo) =>
        {
            var dm = DemoAccountsSeeder.Status;
            var ecb = EcbRateJob.Status;
            var daily = FakturujSyncJob.DailyTime(fk);
            var last = FakturujSyncJob.LastDaily;
            // With SyncEveryMinutes at 15 this reads "every 15 min"; zero or a negative value
            // reports the continuous run as switched off.
            var every = fk.SyncEveryMinutes > 0 ? $"priebežne každých {fk.SyncEveryMinutes} min" : "priebežný beh vypnutý";
            return Results.Ok(new List<JobDto>
            {
                new("fakturuj-daily", "fakturuj.si – nočný úplný beh",
                    daily is { } t ? $"denne o {t:HH\\:mm} ({fk.TimeZone})" : "vypnutý",
                    daily is not null, false, FakturujSyncJob.NextDailyRunAt,
                    last?.FinishedAt, last is null ? null : last.Crashed == 0,
                    last is null ? every : $"{last.Companies} napojení, {last.WithErrors} s chybou synchronizácie, {last.Crashed} nedokončených · {every}"),
                new("demo-reset", "Demo účty – denný reset",
                    demo.Enabled ? $"denne o {demo.ResetAt} ({demo.TimeZone})" : "vypnutý",
                    demo.Enabled, dm.Running, dm.NextRunAt, dm.LastRunAt, dm.LastOk,
                    dm.LastOk == false && dm.LastError is not null ? $"{dm.LastKind}: {dm.LastError}" : dm.LastKind),
                new("ecb", "Kurzový lístok ECB",
                    ecb.Enabled ? "denne o " + ecb.DailyAt : "vypnutý",
                    ecb.Enabled, false, ecb.NextRunAt?.UtcDateTime, ecb.LastRunAt?.UtcDateTime,
                    ecb.LastRunAt is null ? null : ecb.LastError is null,
                    ecb.LastError ?? (ecb.LastRunAt is null ? null : $"{ecb.LastCompanies} firiem, {ecb.LastCreated} nových kurzov, {ecb.LastUpdated} upravených")),
                new("support-replies", "Podpora – naplánované odpovede", "každých 30 s", true, false, null, null, null, null),
                new("company-purge", "Fyzické zmazanie firiem po 30 dňoch", "denne", true, false, null, null, null, null),
            });
        }).Produces<List<JobDto>>().WithSummary("Stav naplánovaných úloh platformy");
    }
}

/// <summary>
/// Positional record filled by the overview endpoint: TicketsNew carries the "open" count,
/// TicketsOnCustomer the "answered" count, and TicketResponseRate a whole percentage from 0 to 100.
/// </summary>
public record SuperadminOverviewDto(
    int Organizations, int Companies, int Users, int Documents,
    int Documents30d,
    int MailsSent30d, int MailsErrors30d,
    int Registered, int Registrations30d, int SeenLast30d,
    int TicketsNew, int TicketsOnCustomer, int TicketsClosed,
    int TicketResponseRate, int? TicketAvgFirstReplyMinutes,
    int IntegrationsTotal, int IntegrationsAutoPost,
    int IntegrationCompanies30d, int IntegrationRunsOk30d, int IntegrationRunsErrors30d,
    int[] RegistrationsByWeek);

/// <summary>
/// Documents30d is filled by the organization list with a count since the first day of the current
/// UTC month, not a rolling 30 days.
/// </summary>
public record OrganizationRowDto(
    Guid Id, string Name, DateTime CreatedAt,
    int Users, int Registered, int Companies, int Documents30d, int TicketsOpen,
    DateTime? LastLoginAt, bool IntegrationConnected, bool IntegrationError);

/// <summary>Odkaz na prihlásenie. Pošle sa e-mailom; ak sa to nepodarí (<see cref="EmailSent"/> je false), vráti sa <see cref="Link"/> na odovzdanie.</summary>
public record LoginLinkDto(bool EmailSent, string? Link);
