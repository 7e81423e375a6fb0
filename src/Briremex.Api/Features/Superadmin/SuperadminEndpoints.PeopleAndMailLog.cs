/*
 * Superadmin list queries for users, companies and mail log entries. Each one filters an untracked
 * query, counts all matches, takes one page ordered newest first, then loads related data for only
 * that page's ids in separate batched queries. The results are joined in memory into row DTOs. A
 * page below 1 is treated as page 1, and every page holds PageSize rows. CompanyRowsAsync expects
 * a query that is already paged and returns plain rows rather than an HTTP result.
 */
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
            // Both the term and the columns are lowercased, so the substring match on email or
            // name ignores case.
            var s = search.Trim().ToLower();
            q = q.Where(u => u.Email.ToLower().Contains(s) || u.Name.ToLower().Contains(s));
        }
        // The role name is parsed ignoring case, and an unknown name drops the filter instead of
        // failing the request.
        if (!string.IsNullOrWhiteSpace(role) && Enum.TryParse<UserRole>(role, true, out var r))
            q = q.Where(u => u.Role == r);

        // The total is counted before paging, so it covers every filtered user, not just this
        // page.
        var total = await q.CountAsync();
        // With page 0 or 1 nothing is skipped. With page 3, 2 * PageSize rows are skipped.
        var usersPage = await q.OrderByDescending(u => u.CreatedAt).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToListAsync();

        var ids = usersPage.Select(u => u.Id).ToList();
        // Users without an organization are left out, and Distinct keeps duplicate ids out of the
        // Contains list.
        var orgIds = usersPage.Where(u => u.OrganizationId != null).Select(u => u.OrganizationId!.Value).Distinct().ToList();
        var orgs = await db.Organizations.AsNoTracking()
            .Where(o => orgIds.Contains(o.Id)).ToDictionaryAsync(o => o.Id, o => o.Name);
        // companies per user, counted through the company membership navigation
        var companies = await db.UserCompanies.AsNoTracking().Select(uc => new { Id = uc.UserId })
            .Where(u => ids.Contains(u.Id))
            .GroupBy(u => u.Id).Select(g => new { g.Key, Cnt = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Cnt);

        // A user with no company membership gets 0 from GetValueOrDefault. The password flag is
        // true whenever the stored hash is non-empty.
        var rows = usersPage.Select(u => new UserRowDto(u.Id, u.Email, u.Name, u.Role.ToString(), u.OrganizationId,
            u.OrganizationId == null ? null : orgs.GetValueOrDefault(u.OrganizationId.Value),
            companies.GetValueOrDefault(u.Id), u.EmailConfirmedAt != null,
            u.PasswordHash.Length > 0, u.LastLoginAt, u.CreatedAt)).ToList();

        return Results.Ok(new PagedDto<UserRowDto>(rows, total, Math.Max(page, 1), PageSize));
    }

    /// <summary>
    /// Loads the rows of one already paged <c>Companies</c> query together with
    /// their organization names, member counts, document statistics and integrations.
    /// </summary>
    private static async Task<List<CompanyRowDto>> CompanyRowsAsync(AppDbContext db, IQueryable<Company> q)
    {
        // Paging must already be applied to q, because every row it yields is loaded here.
        var companies = await q.ToListAsync();

        var ids = companies.Select(c => c.Id).ToList();
        var orgIds = companies.Where(c => c.OrganizationId != null).Select(c => c.OrganizationId!.Value).Distinct().ToList();
        var orgs = await db.Organizations.AsNoTracking()
            .Where(o => orgIds.Contains(o.Id)).ToDictionaryAsync(o => o.Id, o => o.Name);
        // company members counted from UserCompanies (a correlated subquery)
        var users = await db.Companies.AsNoTracking().Where(c => ids.Contains(c.Id))
            .Select(c => new { c.Id, Cnt = db.UserCompanies.Count(uc => uc.CompanyId == c.Id) }).ToDictionaryAsync(x => x.Id, x => x.Cnt);
        // IgnoreQueryFilters lets documents hidden by global filters still count. Last is the
        // latest IssueDate, or null.
        var docs = await db.Documents.AsNoTracking().IgnoreQueryFilters().Where(d => ids.Contains(d.CompanyId))
            .GroupBy(d => d.CompanyId)
            .Select(g => new { g.Key, Count = g.Count(), Last = g.Max(d => (DateOnly?)d.IssueDate) })
            .ToDictionaryAsync(x => x.Key, x => new DocStat(x.Count, x.Last));
        // Rows are sorted by UpdatedAt descending before grouping in memory, so First gives the
        // provider of each company's most recently updated connection.
        var integrations = (await db.IntegrationConnections.AsNoTracking().IgnoreQueryFilters().Where(i => ids.Contains(i.CompanyId))
            .OrderByDescending(i => i.UpdatedAt)
            .Select(i => new { i.CompanyId, Provider = i.Provider.ToString() })
            .ToListAsync()).GroupBy(x => x.CompanyId).ToDictionary(g => g.Key, g => g.First().Provider);

        // A company with no documents gets a count of 0 and a null last date, and one with no
        // integration gets a null provider.
        var rows = companies.Select(c => new CompanyRowDto(c.Id, c.Name, c.Ico, c.OrganizationId,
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
        // Status and category are compared by plain equality, without the trimming and lowercasing
        // used for search.
        if (!string.IsNullOrWhiteSpace(status)) q = q.Where(m => m.Status == status);
        if (!string.IsNullOrWhiteSpace(category)) q = q.Where(m => m.Category == category);

        var total = await q.CountAsync();
        // Projecting into MailLogDto inside the query means only these columns are read, after
        // ordering newest first and paging.
        var rows = await q.OrderByDescending(m => m.At).Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize)
            .Select(m => new MailLogDto(m.Id, m.At, m.To, m.Subject, m.Category, m.Status, m.Provider, m.Error, m.HasAttachment))
            .ToListAsync();
        return Results.Ok(new PagedDto<MailLogDto>(rows, total, Math.Max(page, 1), PageSize));
    }
}
