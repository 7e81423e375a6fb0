/*
 * Runs before a save to stop changes that would alter the cash journal of a single-entry company.
 * It scans tracked entries for cash documents, bank lines, statements, bank accounts and cash
 * registers, and collects affected dates, record ids and account ids; every entry also goes to a
 * ClosedCashWrites collector. If anything was collected and the company uses single entry, it
 * locks the company and rejects changes in closed periods or to sources the journal already
 * records. A transaction it began is returned for the caller to commit; on failure that
 * transaction is disposed and the exception rethrown.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

public sealed class JournalSourceProtection : ICashJournalSourceGuard
{
    public async Task<IDbContextTransaction?> BeforeSave(AppDbContext db, CancellationToken ct)
    {
        var entries = db.ChangeTracker.Entries().Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted).ToList();
        var dates = new HashSet<DateOnly>();
        var ids = new HashSet<Guid>();
        var headers = new List<Guid>();
        var accounts = new List<Guid>();
        var closed = new ClosedCashWrites();
        foreach (var entry in entries)
        {
            // Added and deleted entries always count as changed; a modified entry counts only if
            // one of the named properties is modified.
            bool Changed(params string[] properties) =>
                entry.State is EntityState.Deleted or EntityState.Added || properties.Any(p => entry.Property(p).IsModified);

            closed.Collect(entry);
            switch (entry.Entity)
            {
                case Document d when d.Type is DocumentType.CashReceipt or DocumentType.CashExpense:
                    {
                        // A deleted document gets wasPostable false, so its date is checked only
                        // through willPost, using its current status.
                        var wasPostable = entry.State != EntityState.Deleted &&
                            entry.Property(nameof(Document.Status)).OriginalValue is DocumentStatus.Issued or DocumentStatus.Posted or DocumentStatus.Paid;
                        var willPost = d.Status is DocumentStatus.Issued or DocumentStatus.Posted or DocumentStatus.Paid;
                        // Skips documents never postable, and those whose postable state stays the
                        // same with no journal-relevant field changed; Draft to Issued passes
                        // through on the status flip alone.
                        if ((!wasPostable && !willPost) ||
                            (wasPostable == willPost && !Changed(
                                nameof(Document.IssueDate),
                                nameof(Document.Number),
                                nameof(Document.TotalGross),
                                nameof(Document.Currency),
                                nameof(Document.ExchangeRate),
                                nameof(Document.CashRegisterId),
                                nameof(Document.Type))))
                        {
                            break;
                        }
                        // Both the original and the new issue date are checked, so moving a
                        // document out of a closed period is refused as well as moving it in.
                        if (wasPostable) dates.Add((DateOnly)entry.Property(nameof(Document.IssueDate)).OriginalValue!);
                        if (willPost) dates.Add(d.IssueDate);
                        // Deleted documents add no id, so their deletion is checked only against
                        // closed dates.
                        if (entry.State != EntityState.Deleted) ids.Add(d.Id);
                        break;
                    }
                // The current date of a changed bank line is always checked; its original date and
                // its id only when it is not being deleted.
                case BankLine l when Changed(nameof(BankLine.Date), nameof(BankLine.Amount), nameof(BankLine.AmountEur), nameof(BankLine.BankStatementId)):
                    dates.Add(l.Date);
                    if (entry.State != EntityState.Deleted)
                    {
                        dates.Add((DateOnly)entry.Property(nameof(BankLine.Date)).OriginalValue!);
                        ids.Add(l.Id);
                    }
                    break;
                // The lines of a statement whose account or number changed are loaded later and
                // checked by id.
                case BankStatement s when entry.State != EntityState.Deleted && Changed(nameof(BankStatement.BankAccountId), nameof(BankStatement.Number)):
                    headers.Add(s.Id);
                    break;
                case BankAccount a when entry.State != EntityState.Deleted && Changed(nameof(BankAccount.Currency)):
                    accounts.Add(a.Id);
                    break;
                case CashRegister c when entry.State != EntityState.Deleted && Changed(nameof(CashRegister.Currency)):
                    // Register ids share the list with bank account ids; both are matched against
                    // the journal records' AccountId.
                    accounts.Add(c.Id);
                    break;
            }
        }

        // Because && binds tighter than ||, this returns null when nothing was collected or when
        // no company is current.
        if (!closed.Any && headers.Count == 0 && ids.Count == 0 && accounts.Count == 0 && dates.Count == 0 || db.CurrentCompanyId == Guid.Empty) return null;
        var company = db.CurrentCompanyId;
        if (!await db.Companies.AnyAsync(c => c.Id == company && c.AccountingSystem == AccountingSystem.SingleEntry, ct)) return null;

        // Begins a transaction only if none is active, so an outer transaction stays with its
        // owner and null is returned.
        var transaction = db.Database.CurrentTransaction is null ? await db.Database.BeginTransactionAsync(ct) : null;
        try
        {
            // The lock is taken first so the checks below run while the company is locked.
            await OfflineLeases.LockCompany(db, company, ct);
            if (closed.Any)
            {
                await closed.Check(db, ct);
            }
            if (headers.Count > 0)
            {
                ids.UnionWith(await db.BankStatements.Where(s => headers.Contains(s.Id)).SelectMany(s => s.Lines.Select(l => l.Id)).ToListAsync(ct));
            }
            if (dates.Count > 0)
            {
                var lockedThrough = await AccountingClosings.LockedThroughAsync(db);
                var closedYears = await db.FiscalYears.Where(f => f.CompanyId == company && f.IsClosed).Select(f => new { f.From, f.To }).ToListAsync(ct);
                // A date conflicts if it is on or before lockedThrough or falls inside any closed
                // fiscal year, bounds included.
                if (dates.Any(date => (lockedThrough is { } locked && date <= locked) || closedYears.Any(y => date >= y.From && date <= y.To))) throw ApiException.Conflict("Pohyb patrí do uzavretého obdobia peňažného denníka.", "period_closed");
            }
            // Ids match only records sourced from Cash or Bank; account ids match records of any
            // source.
            if ((ids.Count > 0 || accounts.Count > 0) && await db.CashJournalRecords.AnyAsync(r => (r.Source == "Cash" || r.Source == "Bank") && ids.Contains(r.SourceId) ||
                r.AccountId.HasValue && accounts.Contains(r.AccountId.Value), ct))
                throw ApiException.Conflict("Pohyb alebo účet má zápis v peňažnom denníku. Opravu zaevidujte samostatným dokladom.", "cash_journal_source_locked");
            return transaction;
        }
        catch
        {
            // Only a transaction begun here is disposed.
            if (transaction is not null) await transaction.DisposeAsync();
            throw;
        }
    }
}
