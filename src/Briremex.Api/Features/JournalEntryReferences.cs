/*
 * Before a journal entry is hard-deleted, the code checks a fixed series of tables for any row
 * whose foreign key points at that entry. On the first match it throws a conflict whose message
 * names that referrer. The checks run as separate sequential queries and stop at the first hit, so
 * only one referrer is reported even when several exist. It is meant to run before the delete so
 * the user sees which record blocks it.
 */
namespace Briremex.Api.Features;

using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

/// <summary>
/// Kontrola referenčnej integrity zápisu denníka pred tvrdým zmazaním
/// (§ 10 ods. 4 ZoÚ — doklad sa nasledovne po zúčtovaní nemení ani neničí; ak bol
/// zaúčtovaný chybne, opraví sa stornom). Zistí, či na zápis z iného miesta API
/// vedie cudzí kľúč, a ak áno, vráti prehľadnú chybu namiesto nečitateľného
/// DELETE-restrict zlyhania.
/// </summary>
public static class JournalEntryReferences
{
    /// <summary>
    /// Completes normally when nothing refers to the entry; otherwise it ends only by throwing, and
    /// it returns no value.
    /// </summary>
    public static async Task EnsureUnreferencedAsync(AppDbContext db, Guid entryId)
    {
        // Each nested conditional awaits its AnyAsync only when all earlier checks were false, so
        // the order sets priority. For example, an entry that is both a reversal of another entry
        // and linked to a document reports the reversal. Payments, instalments and travel orders
        // are matched on either of two columns.
        string? problem =
            await db.JournalEntries.AnyAsync(x => x.CancelledByEntryId == entryId)
                ? "stornovaný zápis, ktorého je protizápisom (storno zostáva v denníku ako stopa, § 34 ZoÚ)"
                : await db.Documents.AnyAsync(d => d.JournalEntryId == entryId)
                    ? "doklad (zrušte jeho zaúčtovanie)"
                : await db.DocumentPayments.AnyAsync(p => p.JournalEntryId == entryId || p.VatEntryId == entryId)
                    ? "úhrada dokladu (stornujte platbu)"
                : await db.BankLines.AnyAsync(l => l.JournalEntryId == entryId)
                    ? "riadok bankového výpisu (zrušte jeho zaúčtovanie)"
                : await db.StockMovements.AnyAsync(m => m.JournalEntryId == entryId)
                    ? "skladový pohyb (zrušte jeho zaúčtovanie)"
                : await db.AssetMovements.AnyAsync(m => m.JournalEntryId == entryId)
                    ? "pohyb dlhodobého majetku"
                : await db.DepreciationRows.AnyAsync(r => r.JournalEntryId == entryId)
                    ? "odpis dlhodobého majetku (zrušte uzávierku DM)"
                : await db.AssetClosings.AnyAsync(c => c.JournalEntryId == entryId)
                    ? "uzávierka dlhodobého majetku"
                : await db.Instalments.AnyAsync(i => i.JournalEntryId == entryId || i.PaymentEntryId == entryId)
                    ? "splátka splátkového kalendára"
                : await db.OffsetAgreements.AnyAsync(a => a.JournalEntryId == entryId)
                    ? "dohoda o zápočte (zrušte jej zaúčtovanie)"
                : await db.ValuableMovements.AnyAsync(m => m.JournalEntryId == entryId)
                    ? "pohyb cenín"
                : await db.TravelOrders.AnyAsync(t => t.AdvanceJournalEntryId == entryId || t.SettlementJournalEntryId == entryId)
                    ? "cestovný príkaz (preddavok alebo vyúčtovanie)"
                : await db.AccrualSchedules.AnyAsync(s => s.SourceEntryId == entryId)
                    ? "plán časového rozlíšenia"
                : await db.VatClosings.AnyAsync(c => c.TransferEntryId == entryId)
                    ? "uzávierka DPH (preúčtovanie zostatkov)"
                    : null;
        // A null value means every query in the chain returned false.
        if (problem is not null)
            throw ApiException.Conflict($"Zápis nemožno zmazať – používa ho {problem}.");
    }
}
