/*
 * Blocks saves that would alter cash vouchers, cash-book records or cash-register settings dated
 * inside a register's closed period. Collect runs for each tracked change entry and records the
 * affected register, currency and date, or the document id for later lookup. Check must then run
 * while the database still holds the pre-save state, because it reloads the stored documents and
 * the closing dates. It throws a conflict for the first closed register that is hit.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

/// Kontrola zápisov do uzavretých pokladníc: zmena pokladničného dokladu, záznamu v pokladničnej knihe alebo nastavení pokladnice v uzavretom období sa odmietne.
internal sealed class ClosedCashWrites
{
    /// <summary>
    /// True as soon as one change was collected, for example a single edited document item.
    /// </summary>
    public bool Any => vouchers.Count + parents.Count + changedRegisters.Count + changedDefaults.Count > 0;

    /// <summary>
    /// A null RegisterId means the voucher belongs to the default register of its currency.
    /// </summary>
    readonly List<(Guid? RegisterId, string Currency, DateOnly Date)> vouchers = [];
    /// <summary>
    /// Ids of existing documents whose stored values Check reloads, so editing only an item or
    /// payment of a closed voucher is refused.
    /// </summary>
    readonly HashSet<Guid> parents = [];
    readonly HashSet<Guid> changedRegisters = [];
    readonly HashSet<Guid> changedDefaults = [];

    /// Zozbiera dotknuté pokladnice zo zmeny pred uložením.
    public void Collect(EntityEntry e)
    {
        if (e.Entity is Document d)
        {
            // Edits limited to lock and closing-number fields pass, so other closings can still
            // mark vouchers in a closed cash period.
            if (e.State == EntityState.Modified && e.Properties.Where(p => p.IsModified).All(p =>
                p.Metadata.Name is "VatLocked" or "IsLocked" or "VatClosingNo" or "SvClosingNo" or "OfflineLeaseId"))
                return;
            if (e.State != EntityState.Added) parents.Add(d.Id);
            // Both the new values and the original values are recorded, so moving a voucher out of
            // a closed period or turning it into a non-cash type is refused too.
            if (e.State != EntityState.Deleted && Financial(d.Type)) vouchers.Add((d.CashRegisterId, d.Currency, d.IssueDate));
            if (Old<DocumentType>("Type", Financial, e))
                vouchers.Add(((Guid?)e.Property("CashRegisterId").OriginalValue, (string)e.Property("Currency").OriginalValue!, (DateOnly)e.Property("IssueDate").OriginalValue!));
        }
        else if (e.Entity is DocumentItem i) { parents.Add(i.DocumentId); if (e.State != EntityState.Added) parents.Add((Guid)e.Property("DocumentId").OriginalValue!); }
        else if (e.Entity is DocumentPayment p) { parents.Add(p.DocumentId); if (e.State != EntityState.Added) parents.Add((Guid)e.Property("DocumentId").OriginalValue!); }
        else if (e.Entity is CashJournalRecord c)
        {
            if (c.Source is "OpeningCash" or "Cash" && e.State != EntityState.Deleted) vouchers.Add((c.AccountId, "", c.Date));
            if (Old<string>("Source", s => s is "OpeningCash" or "Cash", e)) vouchers.Add(((Guid?)e.Property("AccountId").OriginalValue, "", (DateOnly)e.Property("Date").OriginalValue!));
        }
        else if (e.Entity is CashRegister r && e.State != EntityState.Added)
        {
            // A default-flag change moves vouchers that have no register between registers, and
            // Check tests this separately.
            if (e.Property("IsDefault").IsModified) changedDefaults.Add(r.Id);
            if (e.State == EntityState.Deleted || e.Properties.Any(p => p.IsModified
                && p.Metadata.Name is ("Currency" or "Valuation" or "AccountNumber"))) changedRegisters.Add(r.Id);
        }
    }

    /// Overí zozbierané zmeny voči uzávierkam pokladníc.
    public async Task Check(AppDbContext db, CancellationToken ct)
    {
        var registers = await db.CashRegisters.AsNoTracking().Where(r => r.ClosedThrough != null).Select(r => new { r.Id, r.Code, r.IsDefault, r.Currency, r.ClosedThrough }).ToListAsync(ct);
        // With no closed register, no change can conflict.
        if (registers.Count == 0) return;

        if (parents.Count > 0) vouchers.AddRange((await db.Documents.AsNoTracking().Where(d => parents.Contains(d.Id) && (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)).Select(d => new { d.CashRegisterId, d.Currency, d.IssueDate }).ToListAsync(ct))
            .Select(d => (d.CashRegisterId, d.Currency, d.IssueDate)));
        foreach (var register in registers)
        {
            var through = register.ClosedThrough!.Value;
            // For example, a voucher with no register, in EUR and dated on ClosedThrough, hits the
            // default EUR register, while one dated a day later does not.
            var hit = vouchers.Any(v => v.Date <= through && (v.RegisterId == register.Id || (v.RegisterId == null && register.IsDefault && v.Currency == register.Currency)));
            // This queries only stored documents, and only when this register's default flag
            // changed.
            var defaultChangeHitsClosed = changedDefaults.Contains(register.Id) && await db.Documents.AnyAsync(d => d.CashRegisterId == null
                && d.Currency == register.Currency && d.IssueDate <= through && (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense), ct);
            if (hit || changedRegisters.Contains(register.Id) || defaultChangeHitsClosed) throw ApiException.Conflict($"Pokladnica {register.Code} je uzavretá do {through.ToString("d. M. yyyy")}. Pre zmenu najskôr zrušte príslušnú uzávierku pokladnice.", "period_closed");
        }
    }

    internal static bool Financial(DocumentType t) => t is DocumentType.CashReceipt or DocumentType.CashExpense;

    /// <summary>
    /// Added entries have no original values, so they always yield false.
    /// </summary>
    static bool Old<T>(string prop, Func<T, bool> check, EntityEntry e)
        => e.State != EntityState.Added && e.Property(prop).OriginalValue is T v && check(v);
}
