/*
 * Cancels documents and removes their postings, and builds the balanced journal entries that both
 * of these rely on. RemovePostingAsync deletes the document's journal entry and returns the
 * document to Issued. CancelAsync keeps the existing entries and adds mirror entries with debit
 * and credit swapped; for proforma documents this also covers payment entries. CreateEntryAsync
 * only adds the new entry to the context, so the caller must call SaveChangesAsync, as CancelAsync
 * does at its end. Helper members pick an exchange rate, an exchange-difference account and a
 * variable symbol, and validate and trim document input.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Fx;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features.Documents;

/// <summary>Doklady – vystavovanie, zaúčtovanie, storno, platba, duplikát.</summary>
public partial class DocumentService
{
    /// <summary>
    /// One row per document and VAT rate code, holding that rate's tax base and VAT amount.
    /// </summary>
    public record AdvanceVatRow(
        Guid DocumentId, string DocumentNumber, DocumentType Type, bool Issued,
        string? PartnerName, string? PartnerIcDph, DateOnly Date,
        string VatRateCode, decimal Rate, decimal Base, decimal Vat);

    /// <summary>
    /// The guards run in a fixed order: VAT closing, summary-report closing, document lock,
    /// payment-document check, then the VAT period. Each one throws a Conflict before anything is
    /// changed.
    /// </summary>
    private async Task<Document> RemovePostingAsync(Document d)
    {
        if (d.VatClosingNo is { } vc)
            throw ApiException.Conflict($"Doklad je zahrnutý v uzávierke DPH č. {vc} – najprv zrušte uzávierku DPH.");
        if (d.SvClosingNo is { } sc)
            throw ApiException.Conflict($"Doklad je zahrnutý v uzávierke súhrnného výkazu DPH č. {sc} – najprv zrušte uzávierku súhrnného výkazu.");
        if (d.IsLocked)
            throw ApiException.Conflict("Doklad je zamknutý – najprv ho odomknite.");
        if (d.PaysDocumentId is not null)
            throw ApiException.Conflict("Úhradový doklad – úhradu zrušte na uhrádzanom doklade (Storno platby).");
        await EnsureVatPeriodOpenAsync(d);
        // If the referenced entry no longer exists, the document is still reset to Issued and its
        // link is cleared.
        if (d.JournalEntryId is { } jid)
        {
            var entry = await db.JournalEntries.Include(j => j.Lines).FirstOrDefaultAsync(j => j.Id == jid);
            if (entry != null)
            {
                if (entry.IsLocked) throw ApiException.Conflict("Účtovný zápis je v uzavretom období – zrušenie zaúčtovania nie je možné.");
                await EnsureOpenPeriodAsync(entry.Date);
                db.JournalEntries.Remove(entry);
            }
        }
        d.JournalEntryId = null;
        d.Status = DocumentStatus.Issued;
        d.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return d;
    }

    /// <summary>
    /// Calling this on a document that is already cancelled returns it unchanged. Every period and
    /// lock check runs before any reversal entry is created.
    /// </summary>
    public async Task<Document> CancelAsync(Document d, DateOnly? date = null)
    {
        if (d.Status == DocumentStatus.Cancelled) return d;
        EnsureNotVatLocked(d);
        EnsureNotLocked(d);
        await EnsureVatPeriodOpenIfInReturnAsync(d);
        foreach (var p in d.Payments) await EnsurePaymentVatPeriodOpenAsync(d, p.Date);
        // When no date is given, the reversal is posted on today's date, and that date's period
        // must be open.
        var at = date ?? DateOnly.FromDateTime(DateTime.Today);
        await EnsureOpenPeriodAsync(at);
        if (d.JournalEntryId is { } jid)
        {
            // FirstAsync throws if the linked entry is missing, whereas RemovePostingAsync
            // tolerates a missing entry.
            var entry = await db.JournalEntries.Include(j => j.Lines).FirstAsync(j => j.Id == jid);
            if (entry.IsLocked) throw ApiException.Conflict("Doklad je v uzavretom období, storno nie je možné.");
            // Each reversal line swaps debit and credit. For example, a line with debit 100 and
            // credit 0 becomes debit 0 and credit 100, so the two entries cancel out per account.
            var lines = entry.Lines.Select(l => Line(l.AccountNumber, l.Credit, l.Debit, l.PartnerId, "Storno " + l.Text, l.VatRateCode)).ToList();
            await CreateEntryAsync(at, "Storno " + d.Number, lines, d);
        }
        if (IsProforma(d.Type))
        {
            // A proforma that has been deducted on another document is refused, and the first such
            // document's number is named in the error.
            var deducting = await DeductingDocumentsAsync(db, d.Id);
            if (deducting.Count > 0)
                throw ApiException.Conflict($"Preddavková faktúra je odpočítaná na doklade {deducting[0].Number}. Najprv stornujte alebo upravte tento doklad.");
            // Both the payment entry and the VAT entry of each payment are collected, and null ids
            // are skipped.
            var payEntryIds = d.Payments.SelectMany(p => new[] { p.JournalEntryId, p.VatEntryId }).Where(x => x.HasValue).Select(x => x!.Value).ToList();
            // The payment entries are reversed in order of date, then entry number.
            var ops = await db.JournalEntries.Include(j => j.Lines).Where(j => payEntryIds.Contains(j.Id)).OrderBy(j => j.Date).ThenBy(j => j.Number).ToListAsync();
            foreach (var op in ops)
            {
                if (op.IsLocked) throw ApiException.Conflict("Úhrada preddavku je v uzavretom období, storno nie je možné.");
                var lines = op.Lines.Select(l => Line(l.AccountNumber, l.Credit, l.Debit, l.PartnerId, "Storno " + l.Text, l.VatRateCode)).ToList();
                await CreateEntryAsync(at, "Storno " + op.Description, lines, d);
            }
        }
        d.Status = DocumentStatus.Cancelled;
        d.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return d;
    }

    /// <summary>
    /// Both sides are compared after rounding to two decimals, so 100.004 against 100.00 passes.
    /// Passing checkTotal false skips the check. The entry number comes from the company's sequence
    /// for the fiscal year that contains the date.
    /// </summary>
    public async Task<JournalEntry> CreateEntryAsync(DateOnly date, string description, List<JournalLine> lines, Document? source = null, string? extraSearch = null, bool isSystem = false, bool checkTotal = true)
    {
        var companyId = company.RequireCompany();
        var md = lines.Sum(l => l.Debit);
        var cr = lines.Sum(l => l.Credit);
        if (checkTotal && Money.R2(md) != Money.R2(cr)) throw new ApiException(500, "Nevyvážený zápis", $"MD {md} sa nerovná D {cr}");
        var fyYear = await FiscalYears.YearForAsync(db, companyId, date);
        int next = await JournalNumbers.NextAsync(db, companyId, fyYear);
        var entry = new JournalEntry
        {
            Id = DocumentCommand.NextId("JournalEntry"), CreatedAt = DocumentCommand.Now, CompanyId = companyId, Number = next, Date = date, Description = description,
            DocumentId = source?.Id, DocumentNumber = source?.Number, FiscalYear = fyYear, IsSystem = isSystem,
            SearchKey = SearchText.Key(description, source?.Number, source?.PartnerName, extraSearch)
        };
        int lineNo = 1;
        // Lines with zero debit and zero credit are dropped. The kept lines are renumbered from 1
        // without gaps, and the passed line objects are modified in place.
        foreach (var l in lines.Where(l => l.Debit != 0 || l.Credit != 0))
        {
            l.LineNo = lineNo++;
            l.JournalEntryId = entry.Id;
            entry.Lines.Add(l);
        }
        // The entry is only added to the context; nothing is saved here.
        db.JournalEntries.Add(entry);
        return entry;
    }

    /// <summary>
    /// Debit and credit are rounded to two decimals when the line is created.
    /// </summary>
    public static JournalLine Line(string account, decimal debit, decimal credit, Guid? partnerId, string text, string? vatCode = null, string? vatSumType = null, string? kvSection = null)
        => new()
        {
            Id = DocumentCommand.NextId("JournalLine"), AccountNumber = account,
            Debit = Money.R2(debit), Credit = Money.R2(credit),
            PartnerId = partnerId, Text = text, VatRateCode = vatCode, VatSumType = vatSumType, KvSection = kvSection
        };

    /// <summary>Plán účtovania dokladu – dátum, riadky a účty, ktoré v rozvrhu chýbajú.</summary>
    public sealed partial record PostingPlan(DateOnly Date, List<JournalLine> Lines, List<string> MissingAccounts);

    /// <summary>Kurz platný k danému dňu – po precenení kurz precenenia, inak kurz dokladu.</summary>
    public static decimal EffectiveRate(Document d, DateOnly asOf)
        => d.RevaluedRate > 0 && d.RevaluedAt is { } at && asOf >= at ? d.RevaluedRate!.Value : d.ExchangeRate;

    /// <summary>
    /// A prefix starting with 563 selects the company's loss account, and any other prefix selects
    /// the gain account.
    /// </summary>
    private async Task<string> FxAccountAsync(string prefix)
    {
        var a = await FxAccounts.ResolveAsync(db, db.CurrentCompanyId);
        return prefix.StartsWith("563") ? a.Loss : a.Gain;
    }

    /// <summary>Len číslice z textu; null, ak v ňom žiadne nie sú.</summary>
    private static string? DigitsOf(string? s) =>
        s is null ? null : new string(s.Where(char.IsDigit).ToArray()) is { Length: > 0 } x ? x : null;

    /// <summary>Variabilný symbol – pri prijatých dokladoch z externého čísla, inak z čísla dokladu.</summary>
    private static string? DefaultVariableSymbol(Document d)
        => (IsReceivedSide(d.Type) ? DigitsOf(d.ExternalNumber) : null) ?? DigitsOf(d.Number);

    /// <summary>
    /// All errors are collected under field-path keys such as items[2].quantity and thrown together
    /// as one validation error.
    /// </summary>
    private static void Validate(DocumentInput i)
    {
        var e = new Dictionary<string, string[]>();
        if (i.Items.Count == 0) e["items"] = new[] { "Doklad musí mať aspoň jednu položku." };
        for (int k = 0; k < i.Items.Count; k++)
        {
            if (string.IsNullOrWhiteSpace(i.Items[k].Description)) e[$"items[{k}].description"] = new[] { "Popis položky je povinný." };
            if (i.Items[k].Quantity == 0) e[$"items[{k}].quantity"] = new[] { "Množstvo nesmie byť 0." };
            if (i.Items[k].DiscountPercent is < 0 or > 100) e[$"items[{k}].discountPercent"] = new[] { "Zľava musí byť 0 až 100 %." };
        }
        // The due-date check runs even when the item list is empty.
        if (i.DueDate is { } dd && dd < i.IssueDate) e["dueDate"] = new[] { "Splatnosť nemôže byť pred dátumom vystavenia." };
        if (e.Count > 0) throw ApiException.Validation(e);
    }

    /// <summary>
    /// Only the description and the rate code are trimmed; every other value is passed through
    /// unchanged.
    /// </summary>
    internal static (string description, decimal qty, decimal price, string rate, decimal discount, Guid? stock, Guid? advance)
        TrimItem(string description, decimal qty, decimal price, string rate, decimal discount, Guid? stock, Guid? advance)
        => (description.Trim(), qty, price, rate.Trim(), discount, stock, advance);
}
