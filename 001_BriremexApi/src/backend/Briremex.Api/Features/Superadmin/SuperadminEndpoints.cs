using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Sentry;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Superadmin;

public static partial class SuperadminEndpoints
{
    // ── People ──────────────────────────────────────────────

    private static async Task<IResult> ListUsersAsync(string? role, string? search, int page, AppDbContext db)
    {
        var q = db.Users.AsNoTracking().AsQueryable();
        if (!string.IsNullOrWhiteSpace(search))
        {
            var s = search.Trim().ToLower();
            q = q.Where(u => u.Email.ToLower().Contains(s) || u.Name.ToLower().Contains(s));
        }
        if (!string.IsNullOrWhiteSpace(role) && Enum.TryParse<UserRole>(role, true, out var r))
            q = q.Where(u => u.Role == r);

        var total = await q.CountAsync();
        var usersPage = await q.OrderByDescending(u => u.CreatedAt).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToListAsync();

        var ids = usersPage.Select(u => u.Id).ToList();
        var orgIds = usersPage.Where(u => u.OrganizationId != null).Select(u => u.OrganizationId!.Value).Distinct().ToList();
        var orgs = await db.Organizations.AsNoTracking()
            .Where(o => orgIds.Contains(o.Id)).ToDictionaryAsync(o => o.Id, o => o.Name);
        // companies per user, counted through the company membership navigation
        var companies = await db.Companies.AsNoTracking().SelectMany(c => c.Users)
            .Where(u => ids.Contains(u.Id))
            .GroupBy(u => u.Id).Select(g => new { g.Key, Cnt = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Cnt);

        var rows = usersPage.Select(u => new UserRowDto(u.Id, u.Email, u.Name, u.Role.ToString(), u.OrganizationId,
            u.OrganizationId == null ? null : orgs.GetValueOrDefault(u.OrganizationId.Value),
            companies.GetValueOrDefault(u.Id), u.EmailConfirmedAt != null,
            u.PasswordHash.Length > 0, u.LastLoginAt, u.CreatedAt)).ToList();

        return Results.Ok(new PagedDto<UserRowDto>(rows, total, Math.Max(page, 1), PageSize));
    }

    private static async Task<IResult> ListOrgsAsync(string? search, int page, AppDbContext db)
    {
        var q = db.Organizations.AsNoTracking().AsQueryable();
        if (!string.IsNullOrWhiteSpace(search))
        {
            var s = search.Trim().ToLower();
            q = q.Where(o => o.Name.ToLower().Contains(s)
                || db.Users.Any(u => u.OrganizationId == o.Id && u.Email.ToLower().Contains(s)));
        }

        var total = await q.CountAsync();
        var orgsPage = await q.OrderByDescending(o => o.CreatedAt).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToListAsync();

        var ids = orgsPage.Select(o => o.Id).ToList();
        var users = await db.Users.AsNoTracking()
            .Where(u => u.OrganizationId != null && ids.Contains(u.OrganizationId!.Value))
            .Select(u => new { u.OrganizationId, u.Email, u.Role, u.LastLoginAt, u.CreatedAt }).ToListAsync();
        var companies = await db.Companies.AsNoTracking()
            .Where(c => c.OrganizationId != null && ids.Contains(c.OrganizationId!.Value))
            .Select(c => new { c.Id, OrgId = c.OrganizationId!.Value }).ToListAsync();
        var docs = await db.Documents.AsNoTracking()
            .Where(d => db.Companies.Any(c => c.Id == d.CompanyId && c.OrganizationId != null && ids.Contains(c.OrganizationId!.Value)))
            .GroupBy(d => d.CompanyId)
            .Select(g => new { g.Key, Count = g.Count(), Last = g.Max(d => d.CreatedAt) })
            .ToDictionaryAsync(x => x.Key, x => new DocStat(x.Count, x.Last));

        var rows = orgsPage.Select(o =>
        {
            var owners = users.Where(u => u.OrganizationId == o.Id).ToList();
            var org = companies.Where(c => c.OrgId == o.Id).ToList();
            return new OrganizationRowDto(o.Id, o.Name, o.CreatedAt, owners.Count, org.Count,
                owners.OrderBy(u => u.Role == UserRole.Owner ? 0 : 1).ThenBy(u => u.CreatedAt).FirstOrDefault()?.Email,
                owners.Max(u => u.LastLoginAt), org.Sum(c => docs.GetValueOrDefault(c.Id)?.Count ?? 0));
        }).ToList();

        return Results.Ok(new PagedDto<OrganizationRowDto>(rows, total, Math.Max(page, 1), PageSize));
    }

    /// <summary>
    /// Loads the rows of one already paged <c>Companies</c> query together with
    /// their organization names, member counts, document statistics and integrations.
    /// </summary>
    private static async Task<List<CompanyRowDto>> LoadCompaniesPageAsync(IQueryable<Company> q, AppDbContext db)
    {
        var page_ = await q.ToListAsync();

        var ids = page_.Select(c => c.Id).ToList();
        var orgIds = page_.Where(c => c.OrganizationId != null).Select(c => c.OrganizationId!.Value).Distinct().ToList();
        var orgs = await db.Organizations.AsNoTracking()
            .Where(o => orgIds.Contains(o.Id)).ToDictionaryAsync(o => o.Id, o => o.Name);
        // company members counted via the EF navigation (translated to a correlated subquery)
        var users = await db.Companies.AsNoTracking().Where(c => ids.Contains(c.Id))
            .Select(c => new { c.Id, Cnt = c.Users.Count() }).ToDictionaryAsync(x => x.Id, x => x.Cnt);
        var docs = await db.Documents.AsNoTracking().Where(d => ids.Contains(d.CompanyId))
            .GroupBy(d => d.CompanyId)
            .Select(g => new { g.Key, Count = g.Count(), Last = g.Max(d => d.CreatedAt) })
            .ToDictionaryAsync(x => x.Key, x => new DocStat(x.Count, x.Last));
        var integrations = await db.CompanyAccountingIntegrations.AsNoTracking().Where(i => ids.Contains(i.CompanyId))
            .OrderByDescending(i => i.ClaimedAt)
            .Select(i => new { i.CompanyId, Provider = i.Provider.ToString() })
            .ToDictionaryAsync(x => x.CompanyId, x => x.Provider);

        var rows = page_.Select(c => new CompanyRowDto(c.Id, c.Name, c.Ico, c.OrganizationId,
            c.OrganizationId == null ? null : orgs.GetValueOrDefault(c.OrganizationId.Value),
            c.AccountingSystem.ToString(), c.IsDemo, c.IsVatPayer, c.PayrollEnabled,
            users.GetValueOrDefault(c.Id), docs.GetValueOrDefault(c.Id)?.Count ?? 0, docs.GetValueOrDefault(c.Id)?.Last, integrations.GetValueOrDefault(c.Id))).ToList();

        return rows;
    }

    private static async Task<IResult> ListMailLogAsync(string? status, string? category, string? search, int page, AppDbContext db)
    {
        var q = db.MailLogs.AsNoTracking().AsQueryable();
        if (!string.IsNullOrWhiteSpace(search))
        {
            var s = search.Trim().ToLower();
            q = q.Where(m => m.To.ToLower().Contains(s) || m.Subject.ToLower().Contains(s));
        }
        if (!string.IsNullOrWhiteSpace(status)) q = q.Where(m => m.Status == status);
        if (!string.IsNullOrWhiteSpace(category)) q = q.Where(m => m.Category == category);

        var total = await q.CountAsync();
        var rows = await q.OrderByDescending(m => m.At).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize)
            .Select(m => new MailLogDto(m.Id, m.At, m.To, m.Subject, m.Category, m.Status, m.Provider, m.Error, m.HasAttachment))
            .ToListAsync();
        return Results.Ok(new PagedDto<MailLogDto>(rows, total, Math.Max(page, 1), PageSize));
    }

    // ── Overview (#USE-13) ─────────────────────────────────────

    private static async Task<IResult> OverviewAsync(AppDbContext db, CancellationToken ct)
    {
        // grouped by Role server-side + mapping on materialized result (see rule:
        // no pattern matching like { Role: "Owner" } inside projection lambdas expressions)
        var roleCounts = await db.Users.AsNoTracking().GroupBy(u => u.Role)
            .Select(g => new { g.Key, Cnt = g.Count() }).ToListAsync(ct);
        var byRole = roleCounts.ToDictionary(x => x.Key.ToString(), x => x.Cnt);
        var companies = await db.Companies.AsNoTracking().CountAsync(ct);
        var orgs = await db.Organizations.AsNoTracking().CountAsync(ct);
        var demo = await db.Companies.AsNoTracking().CountAsync(c => c.IsDemo, ct);
        var orgless = await db.Companies.AsNoTracking().CountAsync(c => c.OrganizationId == null, ct);

        var now = DateTime.UtcNow;
        var d7 = now.AddDays(-7);
        var d30 = now.AddDays(-30);
        var users = await db.Users.AsNoTracking().Select(u => new { u.Role, u.LastLoginAt, u.CreatedAt, u.OrganizationId }).ToListAsync(ct);
        var active7 = users.Count(u => u.LastLoginAt >= d7);
        var active30 = users.Count(u => u.LastLoginAt >= d30);
        var newUsers30 = users.Count(u => u.CreatedAt >= d30);

        var since = DateOnly.FromDateTime(now.AddDays(-28));
        var recentBatches = await db.PosMergeBatches.AsNoTracking().Where(b => b.BatchDate >= since).ToListAsync(ct);
        var byDay = recentBatches.GroupBy(b => b.BatchDate)
            .OrderByDescending(g => g.Key).Take(12)
            .Select(g => new DayPointDto(g.Key.ToString("yyyy-MM-dd"), g.Count())).ToList();

        var orgIds = users.Where(u => u.OrganizationId != null).Select(u => u.OrganizationId!.Value).Distinct().ToList();
        var orgCompanies = await db.Companies.AsNoTracking().Where(c => c.OrganizationId != null && orgIds.Contains(c.OrganizationId!.Value))
            .GroupBy(c => c.OrganizationId!.Value)
            .Select(g => new { g.Key, Cnt = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Cnt, ct);
        var byWeek = Enumerable.Range(0, 12).Select(i => StartOfWeek(now.AddDays(-7 * (11 - i)))).Select(w => new WeekPointDto(
            w.ToString("yyyy-MM-dd"),
            users.Count(u => u.CreatedAt >= w && u.CreatedAt < w.AddDays(7)))).ToList();

        var orgOwners = await db.Users.AsNoTracking()
            .Where(u => u.OrganizationId != null && orgIds.Contains(u.OrganizationId!.Value)
                        && (u.Role == UserRole.Owner || u.Role == UserRole.OrganizationAdmin))
            .OrderBy(u => u.Role == UserRole.Owner ? 0 : 1).ThenBy(u => u.CreatedAt)
            .ToListAsync(ct);
        var recent = await db.Organizations.AsNoTracking().Where(o => orgIds.Contains(o.Id))
            .OrderByDescending(o => o.CreatedAt).Take(10)
            .ToListAsync(ct);
        var recentOrgs = recent.Select(o => new RecentOrganizationDto(o.Id, o.Name, o.CreatedAt,
                orgOwners.FirstOrDefault(u => u.OrganizationId == o.Id)?.Email,
                orgCompanies.GetValueOrDefault(o.Id), orgOwners.Count(u => u.OrganizationId == o.Id)))
            .ToList();

        return Results.Ok(new OverviewDto(byRole, companies, orgs, demo, orgless, active7, active30, newUsers30, byDay, byWeek, recentOrgs));
    }
}
