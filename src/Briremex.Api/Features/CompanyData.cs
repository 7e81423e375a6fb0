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
        var counts = new Dictionary<string, int>();

        var company = await db.Companies.IgnoreQueryFilters()
            .Where(c => c.Id == companyId)
            .Select(c => new { c.Name, c.OrganizationId })
            .FirstOrDefaultAsync();

        // Není-li transakce už rozjetá, smíme si ji otevřít; jinak už ji vytvořilo volající.
        var owned = db.Database.CurrentTransaction == null;
        await using var tx = owned ? await db.Database.BeginTransactionAsync() : null;

        var docIds = db.Documents.IgnoreQueryFilters()
            .Where(d => d.CompanyId == companyId).Select(d => d.Id);
        await db.Documents.IgnoreQueryFilters()
            .Where(d => d.CompanyId == companyId)
            .ExecuteUpdateAsync(s => s.SetProperty(d => d.JournalEntryId, (Guid?)null));
        var payments = await db.DocumentPayments
            .Where(p => docIds.Contains(p.DocumentId)).ExecuteDeleteAsync();
        if (payments > 0) counts["DocumentPayment"] = payments;
        await db.DocumentItems.IgnoreQueryFilters()
            .Where(i => i.AdvanceDocumentId != null && docIds.Contains(i.DocumentId))
            .ExecuteUpdateAsync(s => s.SetProperty(i => i.AdvanceDocumentId, (Guid?)null));

        await add(db.Set<OfflineReceipt>());
        await add(db.Set<OfflineLease>());
        await add(db.Set<ApiKey>());
        await add(db.Set<IdempotencyRecord>());
        await add(db.IntegrationSyncRuns);
        await add(db.IntegrationConnections);
        // Tikety podpory se nemažou, jen se odpojí od firmy.
        await db.SupportTickets.Where(t => t.CompanyId == companyId)
            .ExecuteUpdateAsync(s => s.SetProperty(t => t.CompanyId, (Guid?)null));
        await add(db.DocumentEmailLogs);
        await add(db.AuditEntries);
        await add(db.Set<EInvoicePayload>());
        await add(db.ControlFixes);
        await add(db.ControlRuns);
        await add(db.ControlIgnores);
        await add(db.Reminders);
        await add(db.ReminderSettings);
        await add(db.PaymentOrders);
        await add(db.OffsetAgreements);
        await add(db.RegistryRecords);
        await add(db.Complaints);
        await add(db.GoodsLists);
        await add(db.JobOrders);
        await add(db.RetailSales);
        await add(db.InstalmentPlans);
        await add(db.ValuableMovements);
        await add(db.ValuableTypes);
        await add(db.CalendarEvents);
        await add(db.TravelOrders);
        await add(db.TripLogs);
        await add(db.TripClosings);
        await add(db.Vehicles);
        await add(db.VehicleTaxRates);
        await add(db.TravelRatePeriods);
        await add(db.AccrualSchedules);
        await add(db.AssetClosings);
        await add(db.Assets);
        await add(db.SmallAssets);
        await add(db.StockSerials);
        await add(db.StockInventories);
        await add(db.StockMovements);
        await add(db.StockClosings);
        await add(db.BankStatements);
        await add(db.BankRules);
        await add(db.BankAccounts);
        await add(db.VatClosings);
        await add(db.VatSummaryClosings);
        await add(db.AccountingClosings);
        await add(db.Inventories);
        await add(db.NotesDocuments);
        await add(db.IncomeTaxReturns);
        await add(db.IncomeTaxLosses);
        await add(db.PropertyAssignments);
        await add(db.PropertyDefinitions);
        await add(db.ServiceItems);
        await add(db.SzcpTemplates);
        await add(db.ExchangeRates);
        await add(db.NumberSeries);
        await add(db.PostingRules);
        await add(db.CashJournalRecords);
        await add(db.SingleEntryStatementInputs);
        await add(db.JournalEntries);
        await add(db.Documents);
        await add(db.StockItems);
        await add(db.Warehouses);
        await add(db.EkasaRegisters);
        await add(db.CashRegisterClosings);
        await add(db.CashRegisters);
        await add(db.Projects);
        await add(db.CostCenters);
        await add(db.Activities);
        await add(db.Employees);
        await add(db.Partners);
        await add(db.Accounts);
        await add(db.VatRates);
        await add(db.PriceLevels);
        var userCompanies = await db.UserCompanies.Where(x => x.CompanyId == companyId).ExecuteDeleteAsync();
        if (userCompanies > 0) counts["UserCompany"] = userCompanies;
        var fiscalYears = await db.FiscalYears.IgnoreQueryFilters().Where(x => x.CompanyId == companyId).ExecuteDeleteAsync();
        if (fiscalYears > 0) counts["FiscalYear"] = fiscalYears;

        // Kontrola pokrytí: po výmazu nesmí zůstat žádný řádek entity se sloupcem CompanyId.
        foreach (var e in db.Model.GetEntityTypes()
            .Where(e => e.FindProperty("CompanyId") is { ClrType: var t }
                && t == typeof(Guid) && e.ClrType != typeof(Company)))
        {
            var left = await CountAsync(db, e.ClrType, companyId);
            if (left > 0)
                throw new InvalidOperationException(
                    $"CompanyData.DeleteAllAsync: {left} rows of {e.ClrType.Name} left for company {companyId} – add the table to the delete order.");
        }

        // Souhrn výmazu jde do auditu.
        var summary = counts.ToDictionary(kv => kv.Key, kv => kv.Value.ToString(CultureInfo.InvariantCulture));
        summary["OrganizationId"] = company?.OrganizationId?.ToString();
        if (db.Audit("CompanyDelete", "Company", companyId.ToString(), company?.Name, summary, null) != null) await db.SaveChangesAsync();

        if (tx != null) await tx.CommitAsync();

        return counts;

        async Task add<T>(DbSet<T> set) where T : class
        {
            var deleted = await Delete(set, companyId);
            if (deleted > 0) counts[typeof(T).Name] = deleted;
        }
    }

    private static async Task<int> CountAsync(AppDbContext db, Type clr, Guid companyId)
        => await (Task<int>)typeof(CompanyData)
            .GetMethod(nameof(CountOf), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!
            .MakeGenericMethod(clr)
            .Invoke(null, new object[] { db, companyId })!;

    /// <summary>Trvale odstraní firmu označenou ke smazání i se všemi jejími daty
    /// a zapíše o tom záznam do auditu.</summary>
    public static async Task PurgeAsync(AppDbContext db, Company co, DateTime now)
    {
        if (co.DeletedAt is null) throw new InvalidOperationException($"CompanyData.PurgeAsync: company {co.Id} is not marked for deletion.");
        var changes = new Dictionary<string, string[]>
        {
            ["DeletedAt"] = new[] { co.DeletedAt.Value.ToString("o", CultureInfo.InvariantCulture), null },
            ["DeletedBy"] = new[] { co.DeletedBy, null },
            ["PurgedAt"] = new[] { null, now.ToString("o", CultureInfo.InvariantCulture) },
            ["OrganizationId"] = new[] { co.OrganizationId?.ToString(), null },
        };
        db.ChangeTracker.Clear();
        await using var tx = await db.Database.BeginTransactionAsync();
        foreach (var (name, n) in await DeleteAllAsync(db, co.Id))
            changes[name] = new[] { n.ToString(CultureInfo.InvariantCulture) };
        await db.Companies.IgnoreQueryFilters().Where(c => c.Id == co.Id).ExecuteDeleteAsync();
        db.AuditEntries.Add(new AuditEntry
        {
            CompanyId = null, At = now, User = "systém",
            Entity = nameof(Company), EntityId = co.Id.ToString(), Action = "Purged",
            Label = $"{co.Name} (IČO {co.Ico})",
            Changes = System.Text.Json.JsonSerializer.Serialize(changes),
        });
        await db.SaveChangesAsync();
        await tx.CommitAsync();
    }
}
