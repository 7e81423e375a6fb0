/*
 * Exposes the module entity sets of the application's EF Core context as one part of the partial
 * AppDbContext class, which also implements IDataProtectionKeyContext so ASP.NET Core data
 * protection can keep its keys through this same context. Each property is a read-only expression
 * body that calls Set<T>() on every read. EF Core caches the set per context instance, so repeated
 * reads return the same set and share that context's change tracker. Because they are public DbSet
 * getters, EF Core's conventions also pick up their entity types when building the model.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Data;

public partial class AppDbContext : DbContext, IDataProtectionKeyContext {
    /// <summary>
    /// Adding a module entity needs only one more line in this form: no backing field, setter or
    /// constructor assignment, since the getter resolves the set from the context each time.
    /// </summary>
    public DbSet<AssetMovement> AssetMovements => Set<AssetMovement>();
    public DbSet<AssetClosing> AssetClosings => Set<AssetClosing>();
    /// <summary>
    /// Header types and their line types get separate sets, so lines can be queried or filtered
    /// directly without first loading their header.
    /// </summary>
    public DbSet<AssetClosingLine> AssetClosingLines => Set<AssetClosingLine>();
    public DbSet<PaymentOrder> PaymentOrders => Set<PaymentOrder>();
    public DbSet<PaymentOrderLine> PaymentOrderLines => Set<PaymentOrderLine>();
    public DbSet<Reminder> Reminders => Set<Reminder>();
    public DbSet<ReminderDocument> ReminderDocuments => Set<ReminderDocument>();
    public DbSet<ReminderSetting> ReminderSettings => Set<ReminderSetting>();
    public DbSet<SmallAsset> SmallAssets => Set<SmallAsset>();
    public DbSet<ServiceItem> ServiceItems => Set<ServiceItem>();
    public DbSet<StockInventory> StockInventories => Set<StockInventory>();
    public DbSet<StockInventoryLine> StockInventoryLines => Set<StockInventoryLine>();
    public DbSet<StockClosing> StockClosings => Set<StockClosing>();

    /// <summary>
    /// Queries and changes made through any of these sets belong to the owning context's unit of
    /// work, and added or modified entities stay pending until SaveChanges is called on that
    /// context.
    /// </summary>
    public DbSet<TripClosing> TripClosings => Set<TripClosing>();

    public DbSet<VehicleTaxRate> VehicleTaxRates => Set<VehicleTaxRate>();

    public DbSet<CashJournalRecord> CashJournalRecords => Set<CashJournalRecord>();
    public DbSet<SingleEntryStatementInput> SingleEntryStatementInputs => Set<SingleEntryStatementInput>();
    public DbSet<IncomeTaxReturn> IncomeTaxReturns => Set<IncomeTaxReturn>();
    public DbSet<IncomeTaxLoss> IncomeTaxLosses => Set<IncomeTaxLoss>();
    public DbSet<AuditEntry> AuditEntries => Set<AuditEntry>();
    public DbSet<PropertyDefinition> PropertyDefinitions => Set<PropertyDefinition>();
    public DbSet<PropertyAssignment> PropertyAssignments => Set<PropertyAssignment>();
    public DbSet<AccrualSchedule> AccrualSchedules => Set<AccrualSchedule>();
    public DbSet<AccrualScheduleMonth> AccrualScheduleMonths => Set<AccrualScheduleMonth>();
    public DbSet<VatSummaryClosing> VatSummaryClosings => Set<VatSummaryClosing>();
    public DbSet<ExchangeRate> ExchangeRates => Set<ExchangeRate>();
    public DbSet<VatClosing> VatClosings => Set<VatClosing>();
    public DbSet<DocumentEmailLog> DocumentEmailLogs => Set<DocumentEmailLog>();
    public DbSet<ControlRun> ControlRuns => Set<ControlRun>();
    public DbSet<ControlFinding> ControlFindings => Set<ControlFinding>();
    public DbSet<ControlIgnore> ControlIgnores => Set<ControlIgnore>();
    public DbSet<ControlFix> ControlFixes => Set<ControlFix>();
    public DbSet<ValuableType> ValuableTypes => Set<ValuableType>();
    public DbSet<PriceLevel> PriceLevels => Set<PriceLevel>();
    public DbSet<EkasaRegister> EkasaRegisters => Set<EkasaRegister>();
    public DbSet<StockSerial> StockSerials => Set<StockSerial>();
    public DbSet<CalendarEvent> CalendarEvents => Set<CalendarEvent>();
    public DbSet<RegistryRecord> RegistryRecords => Set<RegistryRecord>();
    public DbSet<Complaint> Complaints => Set<Complaint>();
    public DbSet<GoodsList> GoodsLists => Set<GoodsList>();
    public DbSet<GoodsListLine> GoodsListLines => Set<GoodsListLine>();
    public DbSet<JobOrder> JobOrders => Set<JobOrder>();
    public DbSet<JobOrderLine> JobOrderLines => Set<JobOrderLine>();
    public DbSet<RetailSale> RetailSales => Set<RetailSale>();
    public DbSet<ValuableMovement> ValuableMovements => Set<ValuableMovement>();
    public DbSet<InstalmentPlan> InstalmentPlans => Set<InstalmentPlan>();
    public DbSet<Instalment> Instalments => Set<Instalment>();
    public DbSet<OffsetAgreement> OffsetAgreements => Set<OffsetAgreement>();
    public DbSet<OffsetAgreementLine> OffsetAgreementLines => Set<OffsetAgreementLine>();
    public DbSet<CostCenter> CostCenters => Set<CostCenter>();
    public DbSet<Project> Projects => Set<Project>();
    public DbSet<Activity> Activities => Set<Activity>();
    // Personalistyka + Listy płac
    public DbSet<PayrollContractRevision> PayrollContractRevisions => Set<PayrollContractRevision>();
    public DbSet<Employee> Employees => Set<Employee>();
    // SZCP
    public DbSet<SzcpTemplate> SzcpTemplates => Set<SzcpTemplate>();
    public DbSet<SzcpTemplateItem> SzcpTemplateItems => Set<SzcpTemplateItem>();
    /// <summary>
    /// The grouping comments only sort the sets visually; the getters behave the same wherever they
    /// sit in the class.
    /// </summary>
    public DbSet<Vehicle> Vehicles => Set<Vehicle>();
    public DbSet<TripLog> TripLogs => Set<TripLog>();
    // Delegacje krajowe i zagraniczne
    public DbSet<TravelOrder> TravelOrders => Set<TravelOrder>();
    public DbSet<TravelRatePeriod> TravelRatePeriods => Set<TravelRatePeriod>();
    /// <summary>
    /// Lifetime follows the context: a set read from a disposed context cannot be queried.
    /// </summary>
    public DbSet<TravelExpense> TravelExpenses => Set<TravelExpense>();
}
