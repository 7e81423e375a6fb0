/*
 * Decides whether a pending write must be refused because a company has an active offline lease,
 * and opens a transaction to hold company locks when none is open yet. BeforeSave scans added,
 * modified and deleted tracked entries, collecting companies whose non-draft documents or closing
 * and journal rows change, plus the drafts involved; BeforeSetBasedWrite checks one company
 * directly. Check locks each company, reads its active lease, and throws a locked error when that
 * company is affected or one of its drafts already belongs to the lease. A returned transaction
 * belongs to the caller; null means nothing was opened here.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using System.Linq.Expressions;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Sync;

/// <summary>
/// Runs before every <see cref="AppDbContext.SaveChangesAsync(CancellationToken)"/> made outside
/// an offline command. Seeing the tracked set means every server write goes through here, so
/// no write path can slip past an active offline lease. Inside an existing transaction this
/// only checks; the outer owner keeps its transaction.
/// </summary>
public sealed class AccountingWriteGuard : IAccountingWriteGuard
{
    private readonly TimeProvider _clock;
    private readonly IHttpContextAccessor _http;

    public AccountingWriteGuard(TimeProvider clock, IHttpContextAccessor http) => (_clock, _http) = (clock, http);

    public async Task<IDbContextTransaction?> BeforeSetBasedWrite(AppDbContext db, Guid companyId, CancellationToken ct)
        => await Check(db, [companyId], [], ct);

    public async Task<IDbContextTransaction?> BeforeSave(AppDbContext db, CancellationToken ct)
    {
        // While a document command is ambient, the write belongs to that command, so no check is
        // made.
        if (DocumentCommand.Current is not null) return null;
        HashSet<Guid> affected = [];
        List<Document> offlineDrafts = [];
        foreach (var e in db.ChangeTracker.Entries())
        {
            if (e.State is not (EntityState.Added or EntityState.Modified or EntityState.Deleted)) continue;
            switch (e.Entity)
            {
                case Document doc when doc.Status != DocumentStatus.Draft:
                    affected.Add(doc.CompanyId);
                    break;
                case Document doc:
                    // A newly added draft without a lease is skipped; drafts that are added with a
                    // lease, modified or deleted are checked against their stored rows.
                    if (e.State == EntityState.Added && doc.OfflineLeaseId is null)
                        continue;
                    offlineDrafts.Add(doc);
                    break;
                case CompanyEntity row when e.Entity is
                    CashRegisterClosing or JournalEntry or AccountingClosing or VatClosing or VatSummaryClosing
                    or CashJournalRecord or SingleEntryStatementInput: affected.Add(row.CompanyId); break;
                // Adding a fiscal year is not guarded; changing or deleting one is.
                case FiscalYear fy when e.State != EntityState.Added: affected.Add(fy.CompanyId); break;
                // These rows are attributed to the context's current company; when that is
                // Guid.Empty they add nothing.
                case JournalLine or DocumentPayment: if (db.CurrentCompanyId != Guid.Empty) affected.Add(db.CurrentCompanyId); break;
            }
        }
        if (affected.Count == 0 && offlineDrafts.Count == 0) return null;
        return await Check(db, affected, offlineDrafts, ct);
    }

    private async Task<IDbContextTransaction?> Check(AppDbContext db, HashSet<Guid> affected,
        List<Document> offlineDrafts, CancellationToken ct)
    {
        // A transaction is begun only when none is open, so the locks taken below last until the
        // caller ends it.
        IDbContextTransaction? tx = db.Database.CurrentTransaction is null
            ? await db.Database.BeginTransactionAsync(ct)
            : null;
        try
        {
            var now = _clock.GetUtcNow().UtcDateTime;
            // Locking distinct companies in sorted order gives concurrent writers the same lock
            // sequence.
            foreach (var company in affected.Concat(offlineDrafts.Select(x => x.CompanyId)).Distinct().Order())
            {
                await OfflineLeases.LockCompany(db, company, ct);
                var lease = await OfflineLeases.Active(db, company, now).AsNoTracking().FirstOrDefaultAsync(ct);
                if (lease is null) continue;
                var documentIds = offlineDrafts.Where(x => x.CompanyId == company).Select(x => x.Id).ToList();
                // Example: if company A has an active lease and only draft D is listed, this
                // throws only when the stored D already carries that lease's ID.
                if (affected.Contains(company)
                    || await db.Documents.IgnoreQueryFilters().AnyAsync(d => d.CompanyId == company
                        && documentIds.Contains(d.Id) && d.OfflineLeaseId == lease.LeaseId, ct))
                    throw OfflineLeases.Locked(_http.HttpContext, lease.ExpiresAt, now);
            }
            return tx;
        }
        catch
        {
            // A transaction begun here is disposed on failure; an outer one is left to its owner.
            if (tx is not null) await tx.DisposeAsync();
            throw;
        }
    }
}
