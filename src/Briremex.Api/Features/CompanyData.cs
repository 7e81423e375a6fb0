/*
 * Deletes every row that belongs to one company, table by table, in foreign-key order so that
 * dependent rows go before the rows they point to. It then uses the EF model to check that no
 * entity with a non-nullable Guid CompanyId still has rows for that company, audits a summary and
 * commits. DeleteAllAsync joins a caller's transaction if one is active and otherwise opens and
 * commits its own. PurgeAsync always opens the transaction itself and runs DeleteAllAsync inside
 * it. It then removes the company row and writes one audit entry that lists the per-type counts.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Data;

namespace Briremex.Api.Features;

/// <summary>Hromadné výmazy dat patřících firmě.</summary>
public static partial class CompanyData
{
    /// <summary>Hromadně smaže data firmy v pořadí podle cizích klíčů (závislé tabulky napřed)
    /// a vrátí počty smazaných řádků podle typu.</summary>
    public static async Task<IReadOnlyDictionary<string, int>> DeleteAllAsync(AppDbContext db, Guid companyId)
    {
        // Only types with at least one deleted row get an entry, so a company with no data returns
        // an empty dictionary.
        var counts = new Dictionary<string, int>();

        // Read before anything is deleted, because the audit summary needs the name and
        // organization. IgnoreQueryFilters lets it find companies hidden by global filters, and a
        // missing company gives null, which the later ?. accesses tolerate.
        var company = await db.Companies.IgnoreQueryFilters()
            .Where(c => c.Id == companyId)
            .Select(c => new { c.Name, c.OrganizationId })
            .FirstOrDefaultAsync();

        // Není-li transakce už rozjetá, smíme si ji otevřít; jinak už ji vytvořilo volající.
        var owned = db.Database.CurrentTransaction == null;
        // When the caller already has a transaction, tx is null, so the commit below is skipped
        // and the caller decides. An owned transaction that is disposed without a commit, for
        // example after the coverage exception, is rolled back.
        await using var tx = owned ? await db.Database.BeginTransactionAsync() : null;

        // This is a deferred query, not a list, so each Contains below runs it as a subquery. It
        // must be used before Documents are deleted, or it would match nothing.
        var docIds = db.Documents.IgnoreQueryFilters()
            .Where(d => d.CompanyId == companyId).Select(d => d.Id);
        // Documents are deleted after JournalEntries, so their journal links must be cleared
        // first.
        await db.Documents.IgnoreQueryFilters()
            .Where(d => d.CompanyId == companyId)
            .ExecuteUpdateAsync(s => s.SetProperty(d => d.JournalEntryId, (Guid?)null));
        // Payments carry no company key of their own here, so they are selected through the
        // company's documents.
        var payments = await db.DocumentPayments
            .Where(p => docIds.Contains(p.DocumentId)).ExecuteDeleteAsync();
        if (payments > 0) counts["DocumentPayment"] = payments;
        // Clears advance-document links on the company's document items before any documents are
        // deleted.
        await db.DocumentItems.IgnoreQueryFilters()
            .Where(i => i.AdvanceDocumentId != null && docIds.Contains(i.DocumentId))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.AdvanceDocumentId, (Guid?)null));

        // Each DeleteTable removes one entity's rows for the company, and the order matters.
        // ControlFixes go before ControlRuns, TripLogs before Vehicles, and JournalEntries before
        // Documents. Moving a table ahead of one that references it can break on a foreign key.
        await DeleteTable(db.Set<OfflineReceipt>());
        await DeleteTable(db.Set<OfflineLease>());
        await DeleteTable(db.Set<ApiKey>());
        await DeleteTable(db.Set<IdempotencyRecord>());
        await DeleteTable(db.IntegrationSyncRuns);
        await DeleteTable(db.IntegrationConnections);
        // Tikety podpory se nemažou, jen se odpojí od firmy.
        await db.SupportTickets.Where(t => t.CompanyId == companyId)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.CompanyId, (Guid?)null));
        await DeleteTable(db.DocumentEmailLogs);
        await DeleteTable(db.AuditEntries);
        await DeleteTable(db.Set<EInvoicePayload>());
        await DeleteTable(db.ControlFixes);
        await DeleteTable(db.ControlRuns);
        await DeleteTable(db.ControlIgnores);
        await DeleteTable(db.Reminders);
        await DeleteTable(db.ReminderSettings);
        await DeleteTable(db.PaymentOrders);
        await DeleteTable(db.OffsetAgreements);
        await DeleteTable(db.RegistryRecords);
        await DeleteTable(db.Complaints);
        await DeleteTable(db.GoodsLists);
        await DeleteTable(db.JobOrders);
        await DeleteTable(db.RetailSales);
        await DeleteTable(db.InstalmentPlans);
        await DeleteTable(db.ValuableMovements);
        await DeleteTable(db.ValuableTypes);
        await DeleteTable(db.CalendarEvents);
        await DeleteTable(db.TravelOrders);
        await DeleteTable(db.TripLogs);
        await DeleteTable(db.TripClosings);
        await DeleteTable(db.Vehicles);
        await DeleteTable(db.VehicleTaxRates);
        await DeleteTable(db.TravelRatePeriods);
        await DeleteTable(db.AccrualSchedules);
        await DeleteTable(db.AssetClosings);
        await DeleteTable(db.Assets);
        await DeleteTable(db.SmallAssets);
        await DeleteTable(db.StockSerials);
        await DeleteTable(db.StockInventories);
        await DeleteTable(db.StockMovements);
        await DeleteTable(db.StockClosings);
        await DeleteTable(db.BankStatements);
        await DeleteTable(db.BankRules);
        await DeleteTable(db.BankAccounts);
        await DeleteTable(db.VatClosings);
        await DeleteTable(db.VatSummaryClosings);
        await DeleteTable(db.AccountingClosings);
        await DeleteTable(db.Inventories);
        await DeleteTable(db.NotesDocuments);
        await DeleteTable(db.IncomeTaxReturns);
        await DeleteTable(db.IncomeTaxLosses);
        await DeleteTable(db.PropertyAssignments);
        await DeleteTable(db.PropertyDefinitions);
        await DeleteTable(db.ServiceItems);
        await DeleteTable(db.SzcpTemplates);
        await DeleteTable(db.ExchangeRates);
        await DeleteTable(db.NumberSeries);
        await DeleteTable(db.PostingRules);
        await DeleteTable(db.CashJournalRecords);
        await DeleteTable(db.SingleEntryStatementInputs);
        await DeleteTable(db.JournalEntries);
        await DeleteTable(db.Documents);
        await DeleteTable(db.StockItems);
        await DeleteTable(db.Warehouses);
        await DeleteTable(db.EkasaRegisters);
        await DeleteTable(db.CashRegisterClosings);
        await DeleteTable(db.CashRegisters);
        await DeleteTable(db.Projects);
        await DeleteTable(db.CostCenters);
        await DeleteTable(db.Activities);
        await DeleteTable(db.Employees);
        await DeleteTable(db.Partners);
        await DeleteTable(db.Accounts);
        await DeleteTable(db.VatRates);
        await DeleteTable(db.PriceLevels);
        // UserCompanies is filtered without IgnoreQueryFilters, unlike FiscalYears.
        var userCompanies = await db.UserCompanies.Where(x => x.CompanyId == companyId).ExecuteDeleteAsync();
        if (userCompanies > 0) counts["UserCompany"] = userCompanies;
        var fiscalYears = await db.FiscalYears.IgnoreQueryFilters().Where(x => x.CompanyId == companyId).ExecuteDeleteAsync();
        if (fiscalYears > 0) counts["FiscalYear"] = fiscalYears;

        // Kontrola pokrytí: po výmazu nesmí zůstat žádný řádek entity se sloupcem CompanyId.
        foreach (var e in db.Model.GetEntityTypes()
            .Where(e => e.FindProperty("CompanyId") is { ClrType: var t }
                && t == typeof(Guid) && e.ClrType != typeof(Company)))
        {
            // Only entities whose CompanyId is a non-nullable Guid are checked, so SupportTickets,
            // with its nullable key, is not counted.
            var left = await CountAsync(db, e.ClrType, companyId);
            if (left > 0)
                throw new InvalidOperationException(
                    $"CompanyData.DeleteAllAsync: {left} rows of {e.ClrType.Name} left for company {companyId} – add the table to the delete order.");
        }

        // Souhrn výmazu jde do auditu.
        var summary = counts.ToDictionary(kv => kv.Key, kv => kv.Value.ToString(CultureInfo.InvariantCulture));
        // Stays null when the company was not found or has no organization.
        summary["OrganizationId"] = company?.OrganizationId?.ToString();
        // A save happens only when db.Audit returns a non-null result.
        if (db.Audit("CompanyDelete", "Company", companyId.ToString(), company?.Name, summary, null) != null) await db.SaveChangesAsync();

        // This is reached only after the coverage check passed for every entity type.
        if (tx != null) await tx.CommitAsync();

        return counts;

        // Records counts under the CLR type name, so deleting 4 OfflineReceipt rows sets
        // counts["OfflineReceipt"] = 4.
        async Task DeleteTable<T>(DbSet<T> set) where T : class
        {
            var deleted = await Delete(set, companyId);
            if (deleted > 0) counts[typeof(T).Name] = deleted;
        }
    }

    /// <summary>
    /// Closes the private static generic CountOf over a runtime type and awaits its boxed
    /// Task&lt;int&gt;. Renaming CountOf, making it public or changing its parameters makes
    /// GetMethod return null.
    /// </summary>
    private static async Task<int> CountAsync(AppDbContext db, Type clr, Guid companyId)
        => await (Task<int>)typeof(CompanyData)
            .GetMethod(nameof(CountOf), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!
            .MakeGenericMethod(clr)
            .Invoke(null, new object[] { db, companyId })!;

    /// <summary>Trvale odstraní firmu označenou ke smazání i se všemi jejími daty
    /// a zapíše o tom záznam do auditu.</summary>
    public static async Task PurgeAsync(AppDbContext db, Company co, DateTime now)
    {
        // Only a company already marked with DeletedAt may be purged.
        if (co.DeletedAt is null) throw new InvalidOperationException($"CompanyData.PurgeAsync: company {co.Id} is not marked for deletion.");
        // Maps each field to [old, new]. Per-type counts are added later as one-element arrays,
        // such as "OfflineReceipt" → ["4"].
        var changes = new Dictionary<string, string[]>
        {
            ["DeletedAt"] = new[] { co.DeletedAt.Value.ToString("o", CultureInfo.InvariantCulture), null },
            ["DeletedBy"] = new[] { co.DeletedBy, null },
            ["PurgedAt"] = new[] { null, now.ToString("o", CultureInfo.InvariantCulture) },
            ["OrganizationId"] = new[] { co.OrganizationId?.ToString(), null },
        };
        // Clearing the tracker drops pending tracked changes, so the saves below write only the
        // audit rows.
        db.ChangeTracker.Clear();
        // Because this transaction is active, DeleteAllAsync neither opens nor commits its own,
        // and everything commits together at the end.
        await using var tx = await db.Database.BeginTransactionAsync();
        foreach (var (name, n) in await DeleteAllAsync(db, co.Id))
            changes[name] = new[] { n.ToString(CultureInfo.InvariantCulture) };
        // The company row goes last, after every table that references it.
        await db.Companies.IgnoreQueryFilters().Where(c => c.Id == co.Id).ExecuteDeleteAsync();
        // CompanyId is null because the company no longer exists. The entry is added after
        // AuditEntries was emptied, so it survives the purge.
        db.AuditEntries.Add(new AuditEntry
        {
            CompanyId = null, At = now, User = "systém",
            Entity = nameof(Company), EntityId = co.Id.ToString(), Action = "Purged",
            Label = $"{co.Name} (IČO {co.Ico})",
            Changes = System.Text.Json.JsonSerializer.Serialize(changes),
        });
        await db.SaveChangesAsync();
        // A failure before this line leaves the whole purge rolled back when tx is disposed.
        await tx.CommitAsync();
    }
}
