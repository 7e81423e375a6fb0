/*
 * Builds a platform-wide dashboard summary in one handler. Small projections of companies and
 * users are loaded into memory, and flag, role, login-recency and signup counts are taken there.
 * Totals for organizations, documents, journal entries, tickets, mail and integrations are counted
 * in the database. The eight newest organizations are joined with their company counts and an
 * ordered user list to pick a contact email. A twelve-week signup series comes from the same user
 * projection.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Shared;

namespace Briremex.Api.Features.Superadmin;

public static partial class SuperadminEndpoints
{
    public static async Task<IResult> Summary(AppDbContext db)
    {
        // Taken once so every window (24 hours, 7 and 30 days, weekly buckets) is measured from
        // the same instant.
        var now = DateTime.UtcNow;
        var d7 = now.AddDays(-7);
        var d30 = now.AddDays(-30);
        // The 30-day cutoff becomes a DateOnly, dropping the time of day, to compare against
        // document issue dates.
        var since = DateOnly.FromDateTime(d30);

        var companies = await db.Companies.AsNoTracking()
            .Select(c => new { c.IsDemo, c.AccountingSystem, c.PayrollEnabled, c.IsVatPayer })
            .ToListAsync();

        var users = await db.Users.AsNoTracking()
            .Select(u => new { u.Role, u.LastLoginAt, u.CreatedAt, u.OrganizationId })
            .ToListAsync();

        var orgs = await db.Organizations.AsNoTracking()
            .OrderByDescending(o => o.CreatedAt).Take(8).ToListAsync();
        var orgIds = orgs.Select(o => o.Id).ToList();

        // Only organizations with at least one company get an entry; the others are read as 0
        // through GetValueOrDefault below.
        var orgCompanies = await db.Companies.AsNoTracking()
            .Where(c => c.OrganizationId != null && orgIds.Contains(c.OrganizationId.Value))
            .GroupBy(c => c.OrganizationId!.Value)
            .Select(x => new { x.Key, Count = x.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Count);

        // Admins sort before every other role, then oldest first, so the first match per
        // organization is its earliest admin, or its earliest user if it has none.
        var orgOwners = await db.Users.AsNoTracking()
            .Where(u => u.OrganizationId != null && orgIds.Contains(u.OrganizationId.Value))
            .OrderBy(u => u.Role == UserRole.Admin ? 0 : 1).ThenBy(u => u.CreatedAt)
            .ToListAsync();

        // Gives twelve week starts at midnight, oldest first: i=0 is today minus 77 days and i=11
        // is today.
        var all = Enumerable.Range(0, 12)
            .Select(i => now.AddDays(-7 * (11 - i)).Date)
            .ToList();
        // Each point counts users created in [start, start+7) and, cumulatively, all users created
        // before that week ends.
        var series = all.Select(start =>
        {
            var end = start.AddDays(7);
            return new WeekPointDto(
                start.ToString("MM-dd"),
                users.Count(u => u.CreatedAt >= start && u.CreatedAt < end),
                users.Count(u => u.CreatedAt < end));
        }).ToList();

        var orgTotal = await db.Organizations.CountAsync();
        // IgnoreQueryFilters makes these counts include rows the context's global query filters
        // would otherwise exclude.
        var totalDocs = await db.Documents.IgnoreQueryFilters().CountAsync();
        var docs30 = await db.Documents.IgnoreQueryFilters().CountAsync(d => d.IssueDate >= since);
        var jeTotal = await db.JournalEntries.IgnoreQueryFilters().CountAsync();
        var tOpen = await db.SupportTickets.CountAsync(t => t.Status == "open");
        var mail24 = await db.MailLogs.CountAsync(m => m.At >= now.AddHours(-24));
        var mailFail = await db.MailLogs.CountAsync(m => m.At >= d7 && m.Status == "failed");
        var integ = await db.IntegrationConnections.IgnoreQueryFilters().CountAsync();
        var integErr = await db.IntegrationConnections.IgnoreQueryFilters().CountAsync(c => c.LastStatus == "error");

        // An organization with no users gets an empty contact email.
        return Results.Ok(new SuperadminOverviewDto(
            Organizations: orgTotal,
            Companies: companies.Count,
            DemoCompanies: companies.Count(c => c.IsDemo),
            CompaniesOptima: companies.Count(c => c.AccountingSystem == AccountingSystem.Optima),
            CompaniesInsert: companies.Count(c => c.AccountingSystem == AccountingSystem.Insert),
            CompaniesPayroll: companies.Count(c => c.PayrollEnabled),
            CompaniesVat: companies.Count(c => c.IsVatPayer),
            Users: users.Count,
            Owners: users.Count(u => u.Role == UserRole.Owner),
            ActiveUsers7: users.Count(u => u.LastLoginAt >= d7),
            ActiveUsers30: users.Count(u => u.LastLoginAt >= d30),
            NewUsers30: users.Count(u => u.CreatedAt >= d30),
            Documents: totalDocs,
            DocumentsLast30: docs30,
            JournalEntries: jeTotal,
            OpenTickets: tOpen,
            Mail24h: mail24,
            MailFailed7d: mailFail,
            Integrations: integ,
            IntegrationErrors: integErr,
            Weekly: series,
            RecentOrgs: orgs.Select(o => new RecentOrganizationDto(
                o.Id, o.Name, o.Plan, o.CreatedAt,
                orgOwners.FirstOrDefault(u => u.OrganizationId == o.Id)?.Email ?? "",
                orgCompanies.GetValueOrDefault(o.Id))).ToList()));
    }
}
