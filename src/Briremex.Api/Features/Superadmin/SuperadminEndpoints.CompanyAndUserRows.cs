/*
 * Builds the super-admin list rows for companies and users. Each builder first runs the caller's
 * query, collects the resulting ids and then issues separate lookups keyed by those ids: user
 * links, organization names, document statistics and integration status. It joins the results in
 * memory into DTOs. Documents and integration connections are read with IgnoreQueryFilters, so
 * rows from every company are included.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Superadmin;

/// <summary>
/// Globalny widok super-admina.
/// Zestawienia pomijają filtr per-firma, więc widzi wszystkie firmy i użytkowników.
/// </summary>
public static partial class SuperadminEndpoints
{
    private record DocStat(int Count, DateOnly? Last);

    public static async Task<List<CompanyRowDto>> CompaniesAsync(IQueryable<Company> q, AppDbContext db)
    {
        // The query is materialized first so that the id list can feed the Contains filters of
        // every later lookup.
        var companies = await q.ToListAsync();
        var ids = companies.Select(c => c.Id).ToList();

        var docs = await DocumentCountsAsync(db, ids);
        var users = await db.UserCompanies.AsNoTracking()
            .Where(uc => ids.Contains(uc.CompanyId))
            .GroupBy(uc => uc.CompanyId)
            .Select(x => new { x.Key, Count = x.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Count);

        var orgIds = companies.Where(c => c.OrganizationId.HasValue).Select(c => c.OrganizationId!.Value).Distinct().ToList();
        var orgs = await db.Organizations.AsNoTracking()
            .Where(o => orgIds.Contains(o.Id))
            .ToDictionaryAsync(o => o.Id, o => o.Name);

        // A null LastStatus is reported as "connected". Companies with no connection get null from
        // GetValueOrDefault.
        var integrations = await db.IntegrationConnections.IgnoreQueryFilters().AsNoTracking()
            .Where(c => ids.Contains(c.CompanyId))
            .ToDictionaryAsync(c => c.CompanyId, c => c.LastStatus ?? "connected");

        return companies.Select(c =>
        {
            // A miss leaves d null, which yields a document count of 0 and no last date.
            docs.TryGetValue(c.Id, out var d);
            orgs.TryGetValue(c.OrganizationId ?? Guid.Empty, out var org);
            return new CompanyRowDto(
                c.Id, c.Name, c.Ico, c.OrganizationId, org, c.AccountingSystem.ToString(), c.IsDemo, c.IsVatPayer, c.PayrollEnabled, users.GetValueOrDefault(c.Id),
                d?.Count ?? 0, d?.Last, integrations.GetValueOrDefault(c.Id));
        }).ToList();
    }

    private static async Task<Dictionary<Guid, DocStat>> DocumentCountsAsync(AppDbContext db, List<Guid> companyIds)
    {
        // An empty id list returns at once without querying the database.
        if (companyIds.Count == 0) return new Dictionary<Guid, DocStat>();
        // Counting and the latest IssueDate are computed per company in a single grouped query.
        var rows = await db.Documents
            .IgnoreQueryFilters().AsNoTracking()
            .Where(d => companyIds.Contains(d.CompanyId))
            .GroupBy(d => d.CompanyId)
            .Select(x => new { x.Key, Count = x.Count(), Last = x.Max(d => d.IssueDate) })
            .ToListAsync();
        return rows.ToDictionary(r => r.Key, r => new DocStat(r.Count, r.Last));
    }

    public static async Task<List<UserRowDto>> UserRowsAsync(AppDbContext db, IQueryable<Domain.User> q)
    {
        var users = await q.ToListAsync();
        var ids = users.Select(u => u.Id).ToList();

        var companies = await db.UserCompanies.AsNoTracking()
            .Where(uc => ids.Contains(uc.UserId))
            .GroupBy(uc => uc.UserId)
            .Select(x => new { x.Key, Count = x.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Count);

        var orgIds = users.Where(u => u.OrganizationId != null).Select(u => u.OrganizationId!.Value).Distinct().ToList();
        var orgs = await db.Organizations.AsNoTracking()
            .Where(o => orgIds.Contains(o.Id))
            .ToDictionaryAsync(o => o.Id, o => o.Name);

        // HasPassword is derived from a non-empty PasswordHash, and confirmation from
        // EmailConfirmedAt being set. Users without company links get a count of 0, and users
        // without an organization get a null organization name.
        return users.Select(u => new UserRowDto(
            u.Id, u.Email, u.Name, u.Role.ToString(), u.OrganizationId, u.OrganizationId == null ? null : orgs.GetValueOrDefault(u.OrganizationId.Value),
            companies.GetValueOrDefault(u.Id), u.EmailConfirmedAt != null, u.PasswordHash.Length > 0, u.LastLoginAt, u.CreatedAt)).ToList();
    }
}
