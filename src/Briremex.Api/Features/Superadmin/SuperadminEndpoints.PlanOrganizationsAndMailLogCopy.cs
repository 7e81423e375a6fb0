/*
 * Serves two paged superadmin listings: organizations with owner, activity and usage totals, and
 * the outgoing mail log with optional filters. Both trim and lowercase the search text for a
 * case-insensitive substring match, count every filtered row, then return one page ordered newest
 * first using the shared PageSize. Organization totals are fetched in bulk for the page's ids and
 * then grouped in memory per organization.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Superadmin;

public static partial class SuperadminEndpoints
{
    /// <summary>
    /// The search matches the organization name or the email of any user belonging to it.
    /// </summary>
    public static async Task<IResult> ListOrganizations(
        AppDbContext db,
        string? search,
        int page = 1)
    {
        var orgs = db.Organizations.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(search))
        {
            var s = search.Trim().ToLower();
            orgs = orgs.Where(o => o.Name.ToLower().Contains(s) ||
                db.Users.Any(u => u.OrganizationId == o.Id && u.Email.ToLower().Contains(s)));
        }

        // Counting happens before paging, so total covers all matches rather than just this page.
        var total = await orgs.CountAsync();
        // A page of 0 or below is treated as 1, so with a PageSize of 20, page 3 skips 40 rows and
        // page 0 skips none.
        var items = await orgs.OrderByDescending(o => o.CreatedAt)
            .Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToListAsync();

        // Only this page's ids limit the user, company and document queries below.
        var ids = items.Select(o => o.Id).ToList();

        // Jeden round-trip na tabelę z indeksem (bez OR-join po OrganizationId):
        var users = await db.Users.AsNoTracking()
            .Where(u => u.OrganizationId != null && ids.Contains(u.OrganizationId.Value))
            .Select(u => new { u.OrganizationId, u.Email, u.Role, u.LastLoginAt, u.CreatedAt })
            .ToListAsync();
        var companies = await db.Companies.AsNoTracking()
            .Where(c => c.OrganizationId != null && ids.Contains(c.OrganizationId.Value))
            .Select(c => new { c.Id, OrgId = c.OrganizationId!.Value })
            .ToListAsync();
        // Companies with no entry in the returned lookup count as 0 documents and 0 cost.
        var docs = await DocumentCountsAsync(db, companies.Select(c => c.Id).ToList());

        var rows = items.Select(o =>
        {
            var orgUsers = users.Where(u => u.OrganizationId == o.Id).ToList();
            // The owner is the earliest-created user; with no users it is null, so the owner email
            // is null.
            var owner = orgUsers.OrderBy(u => u.CreatedAt).FirstOrDefault();
            // This stays null when no user has ever logged in.
            var lastLogin = orgUsers.Select(u => u.LastLoginAt).Where(d => d != null)
                .OrderByDescending(d => d).FirstOrDefault();
            var orgCompanyIds = companies.Where(c => c.OrgId == o.Id).Select(c => c.Id).ToList();
            var orgDocs = orgCompanyIds.Sum(cid => docs.TryGetValue(cid, out var s) ? s.Total : 0);
            var orgCost = orgCompanyIds.Sum(cid => docs.TryGetValue(cid, out var s) ? s.CostTotal : 0m);

            // An organization without a plan counts as blocked, whatever its status.
            var blocked = o.Status == OrganizationStatus.Blocked || o.Status == OrganizationStatus.TrialExpired ||
                          o.Plan == null;
            return new OrganizationRowDto(o.Id, o.Name, o.CreatedAt, owner?.Email, o.TaxId, o.Plan?.Code, o.Plan?.Name,
                o.Status, o.CurrentPeriodEnd, lastLogin, orgCompanyIds.Count, orgUsers.Count, orgDocs, orgCost,
                blocked);
        }).ToList();

        // The clamped page number is echoed back, not the raw value.
        return Results.Ok(new PagedDto<OrganizationRowDto>(rows, total, Math.Max(page, 1), PageSize));
    }

    public static async Task<IResult> ListMailLog(
        AppDbContext db,
        string? status,
        string? category,
        string? search,
        int page = 1)
    {
        var q = db.MailLogs.AsNoTracking();
        // Status and category must match exactly, while search may hit the recipient email, the
        // subject or a non-null recipient name.
        if (!string.IsNullOrWhiteSpace(status)) q = q.Where(m => m.Status == status);
        if (!string.IsNullOrWhiteSpace(category)) q = q.Where(m => m.Category == category);
        if (!string.IsNullOrWhiteSpace(search))
        {
            var s = search.Trim().ToLower();
            q = q.Where(m => m.ToEmail.ToLower().Contains(s) ||
                             m.Subject.ToLower().Contains(s) ||
                             (m.ToName != null && m.ToName.ToLower().Contains(s)));
        }

        var total = await q.CountAsync();
        var items = await q.OrderByDescending(m => m.CreatedAt)
            .Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize).ToListAsync();
        var rows = items.Select(m => new MailLogDto(m.Id, m.ToEmail, m.ToName, m.Subject,
            m.TemplateKey, m.Category, m.Status, m.AttemptCount, m.ProviderMessageId, m.Error, m.CreatedAt,
            m.SentAt)).ToList();
        return Results.Ok(new PagedDto<MailLogDto>(rows, total, Math.Max(page, 1), PageSize));
    }
}
