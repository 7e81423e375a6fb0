using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Sync;

public sealed partial class OfflineLeases
{
    // The live lease of a company at the given instant: neither released nor expired.  The company
    // is named explicitly, so callers checking another company than the request's see it too.
    internal static IQueryable<OfflineLease> Active(AppDbContext db, Guid company, DateTime now) =>
        db.Set<OfflineLease>().IgnoreQueryFilters()
            .Where(l => l.CompanyId == company && l.ReleasedAt == null && l.ExpiresAt > now);

    // The document a replayed command addresses (/api/documents/{id}/…), when the lease holds it;
    // null for creations and for documents outside the lease.
    internal static Task<Document?> AuthorizedDocument(HttpContext http, AppDbContext db, Guid leaseId,
        CancellationToken ct)
    {
        var s = (http.Request.Path.Value ?? "").Trim('/').Split('/');
        // TryParse accepts any Guid format, wider than the "D" format Supports requires.
        if (s.Length < 3 || s[0] != "api" || s[1] != "documents" || !Guid.TryParse(s[2], out var id))
            return Task.FromResult<Document?>(null);
        // A document held by another lease comes back null, the same as a missing one; the result
        // is not tracked.
        return db.Documents.AsNoTracking().FirstOrDefaultAsync(d => d.Id == id && d.OfflineLeaseId == leaseId, ct);
    }
}
