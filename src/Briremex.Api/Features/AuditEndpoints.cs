/*
 * Builds the read-only audit query: all entries of the current company, plus the signed-in user's
 * own entries that have no company and whose entity is in PlatformEntities.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static partial class AuditEndpoints
{
    /// <summary>Rozsah auditu: zmeny vo firme a technické záznamy platformy (<see cref="PlatformEntities"/>)
    /// samotného prihláseného používateľa.</summary>
    private static Task<IQueryable<AuditEntry>> ScopeAsync(AppDbContext db, ICompanyContext cc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // RequireCompany runs first, so a request without a company fails before any query is
        // built.
        var companyId = cc.RequireCompany();
        var user = cc.UserEmail;
        // Without a user e-mail, the platform entries are left out entirely.
        return Task.FromResult(db.AuditEntries.AsNoTracking().Where(x => x.CompanyId == companyId
            || (x.CompanyId == null && user != null && x.User == user && PlatformEntities.Contains(x.Entity))));
    }
}
