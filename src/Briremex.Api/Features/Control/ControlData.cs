/*
 * Builds a read-only snapshot of accounting data from the database, loaded without change
 * tracking, and places it in one object made of lists and company settings. When a start or end
 * date is given, documents, journal entries and stock movements are cut to that inclusive range,
 * and every other list is loaded whole. The company's VAT coefficient, exchange-difference flag
 * and VAT status fill the remaining properties, each with a default when the company row is
 * absent.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features.Control;

public sealed class ControlData
{
    /// <summary>
    /// Set to the local date when the object is created, and LoadAsync does not change it.
    /// </summary>
    public DateOnly Today { get; set; } = DateOnly.FromDateTime(DateTime.Today);
    public List<FiscalYear> FiscalYears { get; set; } = new();
    public List<Document> Documents { get; set; } = new();
    public List<JournalEntry> Entries { get; set; } = new();
    public List<Account> Accounts { get; set; } = new();
    public List<Partner> Partners { get; set; } = new();
    public List<StockItem> StockItems { get; set; } = new();
    public List<StockMovement> StockMovements { get; set; } = new();
    public List<Asset> Assets { get; set; } = new();
    public List<Reminder> Reminders { get; set; } = new();
    public List<VatClosing> VatClosings { get; set; } = new();
    public List<CashRegister> CashRegisters { get; set; } = new();
    /// <summary>
    /// Holds the journal entry ids of posted instalments; the inner join keeps only instalments
    /// whose plan exists.
    /// </summary>
    public HashSet<Guid> InstalmentEntryIds { get; set; } = new();
    public decimal VatCoefficient { get; set; } = 1m;
    public bool FxDiffInTaxBase { get; set; } = true;
    public Vat.VatStatus? Vat { get; set; }

    /// <summary>
    /// Inclusive bounds, and either one may be null to leave that side open.
    /// </summary>
    public DateOnly? From { get; set; }
    public DateOnly? To { get; set; }

    // Cislování zůstává celoroční i v období.
    public List<Document>? AllDocuments { get; set; }
    /// <summary>
    /// After an unbounded load AllDocuments is null, so this returns the same list as Documents.
    /// </summary>
    public List<Document> DocumentsForNumbering => AllDocuments ?? Documents;

    /// <summary>
    /// Passes no bounds, so nothing is filtered and AllDocuments stays null.
    /// </summary>
    public static Task<ControlData> LoadAsync(AppDbContext db, Guid companyId)
        => LoadAsync(db, companyId, null, null);

    public static async Task<ControlData> LoadAsync(AppDbContext db, Guid companyId, DateOnly? from, DateOnly? to)
    {
        var allDocs = await db.Documents.AsNoTracking().Include(d => d.Items)
            .ToListAsync();
        // With only To set, for example, every document dated on or before To is kept.
        bool periodic = from.HasValue || to.HasValue;
        var data = new ControlData { From = from, To = to };
        data.FiscalYears = await db.FiscalYears.AsNoTracking().Where(f => f.CompanyId == companyId)
            .ToListAsync();
        data.AllDocuments = periodic ? allDocs : null;
        data.Documents = (periodic
            ? allDocs.Where(d => (!from.HasValue || d.IssueDate >= from)
                && (!to.HasValue || d.IssueDate <= to)).ToList()
            : allDocs);
        var entries = await db.JournalEntries.AsNoTracking()
            .Include(e => e.Lines).ToListAsync();
        // Shared by entries and stock movements, and it uses the same inclusive test applied to
        // document issue dates above.
        bool inPeriod(DateOnly d) => (!from.HasValue || d >= from) && (!to.HasValue || d <= to);
        data.Entries = entries.Where(e => !periodic || inPeriod(e.Date)).ToList();
        data.Accounts = await db.Accounts.AsNoTracking().ToListAsync();
        data.Partners = await db.Partners.AsNoTracking().ToListAsync();
        data.StockItems = await db.StockItems.AsNoTracking().ToListAsync();
        var movs = await db.StockMovements.AsNoTracking()
            .Include(m => m.Lines).ToListAsync();
        data.StockMovements = movs.Where(m => !periodic || inPeriod(m.Date)).ToList();
        data.Assets = await db.Assets.AsNoTracking().Include(a => a.Plan).ToListAsync();
        data.Reminders = await db.Reminders.AsNoTracking()
            .Include(r => r.Documents).ToListAsync();
        data.VatClosings = await db.VatClosings.AsNoTracking().ToListAsync();
        data.CashRegisters = await db.CashRegisters.AsNoTracking().ToListAsync();
        // The query is only composed here and runs at ToListAsync; the HashSet collapses any
        // repeated entry id.
        var splitPosted = db.Instalments.Where(i => i.IsPosted && i.JournalEntryId != null)
            .Join(db.InstalmentPlans, i => i.PlanId, p => p.Id, (i, p) => i.JournalEntryId!.Value);
        data.InstalmentEntryIds = (await splitPosted.ToListAsync()).ToHashSet();
        // A missing company yields 0, and zero or negative values are replaced by 1.
        var vc = await db.Companies.Where(c => c.Id == companyId)
            .Select(c => c.VatCoefficient).FirstOrDefaultAsync();
        data.VatCoefficient = vc > 0 ? vc : 1m;
        // The cast to bool? lets a missing company read as null, which becomes true instead of
        // false.
        var fxb = await db.Companies.Where(c => c.Id == companyId).Select(c => (bool?)c.FxDiffInTaxBase)
            .FirstOrDefaultAsync();
        data.FxDiffInTaxBase = fxb ?? true;
        // VatPolicy is queried only when the company exists; otherwise Vat stays null.
        data.Vat = await db.Companies.AnyAsync(c => c.Id == companyId)
            ? await VatPolicy.OfAsync(db, companyId) : null;
        return data;
    }
}
