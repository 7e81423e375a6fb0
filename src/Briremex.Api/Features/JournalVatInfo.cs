/*
 * Looks up, in a single query, the documents behind a set of journal entries, and keeps each one's
 * VAT closing number and the period label shown in the VAT return. Pcu and Period then answer per
 * document id from memory, returning null for a null id or an id with no map entry.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// DPH údaje zápisov denníka (podľa ich dokladov): číslo uzávierky DPH
/// a obdobie zobrazenia v priznaní – „MM/rrrr (N/U)", „MM/rrrr (§ 68d)" alebo
/// „neuplatniť".
/// </summary>
public sealed class JournalVatInfo
{
    private readonly Dictionary<Guid, (int? Pcu, string? Period)> _map;
    private JournalVatInfo(Dictionary<Guid, (int? Pcu, string? Period)> map) => _map = map;

    public int? Pcu(Guid? docId) =>
        docId is Guid g && _map.TryGetValue(g, out var v) ? v.Pcu : null;

    public string? Period(Guid? docId) =>
        docId is Guid g && _map.TryGetValue(g, out var v) ? v.Period : null;

    public static async Task<JournalVatInfo> LoadAsync(AppDbContext db, IEnumerable<JournalEntry> entries)
    {
        // Entries without a document are skipped, and duplicate ids are removed so each document
        // is requested once.
        var ids = entries.Where(e => e.DocumentId.HasValue).Select(e => e.DocumentId!.Value).Distinct().ToList();
        var map = new Dictionary<Guid, (int? Pcu, string? Period)>();
        // No query is run when no entry references a document.
        if (ids.Count == 0) return new JournalVatInfo(map);
        var rows = await db.Documents.Where(d => ids.Contains(d.Id))
            .Select(d => new { d.Id, d.Type, d.VatClosingNo, d.VatApplyDate, d.TaxDate, d.VatNotApplied, d.VatOnPayment, d.IsOpeningItem })
            .ToListAsync();
        foreach (var d in rows)
        {
            // Opening items and document types without VAT get no map entry, so both lookups
            // return null for them.
            if (d.IsOpeningItem || !HasVat(d.Type)) continue; // počiatočný stav sa do priznania neprenáša
            var apply = d.VatApplyDate ?? d.TaxDate;
            // VatNotApplied wins over everything and gives "neuplatniť". Otherwise VAT on payment
            // gives "MM/yyyy (§ 68d)", and the rest get "(N)" while VatClosingNo is null and "(U)"
            // once it is set.
            var period = !d.VatNotApplied ? (d.VatOnPayment ? $"{apply:MM/yyyy} (§ 68d)" : $"{apply:MM/yyyy} ({(d.VatClosingNo == null ? "N" : "U")})") : "neuplatniť";
            map[d.Id] = (d.VatClosingNo, period);
        }
        return new JournalVatInfo(map);
    }

    private static bool HasVat(DocumentType t) => t == DocumentType.Invoice || t == DocumentType.ReceivedInvoice
        || t == DocumentType.CreditNote || t == DocumentType.PaymentOrder
        || t == DocumentType.ReceivedCreditNote || t == DocumentType.CashReceipt || t == DocumentType.CashExpense;
}
