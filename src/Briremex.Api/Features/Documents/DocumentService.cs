/*
 * Issues a draft document in a fixed order: DocumentCommand checks it, company settings are read,
 * a VAT period check may run, then the status change and any stock issue are saved inside a
 * transaction. Posting, when enabled, runs only after that save.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Domain;
using Briremex.Api.Data;
using Briremex.Api.Features;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public partial class DocumentService(
    AppDbContext db,
    ICompanyContext company)
{
    /// <summary>
    /// Vystaví rozpracovaný doklad. Pri faktúre podľa nastavenia firmy vytvorí
    /// výdajku zo skladu a doklad zaúčtuje. Všetko prebehne v jednej transakcii.
    /// </summary>
    public async Task<Document> IssueAsync(Document d)
    {
        DocumentCommand.CheckAndAdopt(db, d);
        if (d.Status != DocumentStatus.Draft)
            throw ApiException.Conflict("Vystaviť možno iba rozpracovaný doklad.", null);

        var settings = await db.Companies
            .Where(c => c.Id == company.RequireCompany())
            .Select(c => new { c.AutoStockIssueOnIssue, c.AutoPostOnIssue, c.AccountingSystem })
            .FirstOrDefaultAsync();
        // With no company row, settings is null and isInvoice is false, so no stock issue or
        // posting follows.
        var isInvoice = settings != null && d.Type == DocumentType.Invoice;

        // Throws before anything changes when a command is current and a stock issue would be
        // needed.
        if (DocumentCommand.Current != null && isInvoice && settings!.AutoStockIssueOnIssue
            && d.Items.Any(i => i.StockItemId != null))
            throw DocumentCommand.Unavailable();

        if (settings is { AccountingSystem: AccountingSystem.SingleEntry })
            await EnsureVatPeriodOpenAsync(d, null);

        // A transaction is opened only if none is active; otherwise the caller's transaction is
        // used and left for the caller to commit.
        await using IDbContextTransaction? transaction = db.Database.CurrentTransaction == null
            ? await db.Database.BeginTransactionAsync()
            : null;

        d.Status = DocumentStatus.Issued;
        d.UpdatedAt = DocumentCommand.Now;
        // Any existing stock movement for this document skips creating another issue.
        if (isInvoice && settings!.AutoStockIssueOnIssue && d.Items.Any(i => i.StockItemId != null)
            && !await db.StockMovements.AnyAsync(m => m.DocumentId == d.Id))
            await StockEndpoints.CreateIssueFromDocumentAsync(db, this, company.RequireCompany(), d, null);
        await db.SaveChangesAsync();
        if (transaction != null)
            await transaction.CommitAsync();

        // Posting runs after the commit, only when AutoPostOnIssue is 2 and bookkeeping is not
        // single-entry.
        if (isInvoice && settings!.AutoPostOnIssue == 2 && settings.AccountingSystem != AccountingSystem.SingleEntry)
            await PostAsync(d, false);
        return d;
    }
}
