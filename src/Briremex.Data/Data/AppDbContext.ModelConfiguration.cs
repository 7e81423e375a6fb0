/*
 * Builds the Entity Framework model for this context: a decimal precision convention, keys,
 * cascading child relationships, column lengths, concurrency tokens and indexes, then foreign keys
 * for the remaining Guid reference columns, and finally row filters. Explicit relationships are
 * declared before ConfigureReferenceForeignKeys runs, so those columns already count as foreign
 * keys and are skipped there. ConfigureReferenceForeignKeys fails model building when a Guid
 * column ending in "Id" has no known target. ApplyCompanyFilters runs last and adds a per-company
 * filter only to types that have no filter yet.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Briremex.Api.Domain;

namespace Briremex.Api.Data;

public partial class AppDbContext : DbContext, IDataProtectionKeyContext
{
    /// <summary>
    /// Applies to every decimal property unless a configuration sets its own precision: 18 digits
    /// in total, 4 after the point, so the largest magnitude is 14 integer digits, as in
    /// 99999999999999.9999.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder c)
    {
        c.Properties<decimal>().HavePrecision(18, 4);
    }

    protected override void OnModelCreating(ModelBuilder b)
    {
        // Runs the IEntityTypeConfiguration classes in this assembly first; the calls below can
        // then refine or override the same entity types.
        b.ApplyConfigurationsFromAssembly(typeof(AppDbContext).Assembly);
        // A user is linked to a company at most once, because the pair itself is the primary key.
        b.Entity<UserCompany>().HasKey(x => new { x.UserId, x.CompanyId });
        // Relationships without navigation properties: deleting a ControlRun makes the database
        // delete its findings and its fixes as well.
        b.Entity<ControlFinding>().HasOne<ControlRun>().WithMany().HasForeignKey(x => x.RunId).OnDelete(DeleteBehavior.Cascade);
        b.Entity<ControlFix>().HasOne<ControlRun>().WithMany().HasForeignKey(x => x.RunId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a plan, agreement or schedule removes its child rows in the database, and EF
        // also deletes tracked children.
        b.Entity<InstalmentPlan>().HasMany(x => x.Instalments).WithOne().HasForeignKey(x => x.PlanId).OnDelete(DeleteBehavior.Cascade);
        b.Entity<OffsetAgreement>().HasMany(x => x.Lines).WithOne().HasForeignKey(x => x.AgreementId).OnDelete(DeleteBehavior.Cascade);
        b.Entity<AccrualSchedule>().HasMany(x => x.Months).WithOne().HasForeignKey(x => x.ScheduleId).OnDelete(DeleteBehavior.Cascade);
        // Deleting a SupportMessage deletes the InboundMail rows and ticket attachments that point
        // at it.
        b.Entity<InboundMail>().HasOne<SupportMessage>().WithMany().HasForeignKey(x => x.SupportMessageId).OnDelete(DeleteBehavior.Cascade);
        b.Entity<TicketAttachment>().HasOne<SupportMessage>().WithMany().HasForeignKey(x => x.MessageId).OnDelete(DeleteBehavior.Cascade);
        // EF puts the original Version in the WHERE clause of each update. If another writer
        // changed it in the meantime, no row matches and SaveChanges throws
        // DbUpdateConcurrencyException. A competing write is caught only if that write changed
        // Version.
        b.Entity<NumberSeries>().Property(x => x.Version).IsConcurrencyToken();
        // Sets the column sizes used for these string columns, for example 8 characters for CnCode
        // and 2 for OriginCountry.
        b.Entity<StockItem>().Property(x => x.CnCode).HasMaxLength(8);
        b.Entity<StockItem>().Property(x => x.OriginCountry).HasMaxLength(2);
        b.Entity<StockItem>().Property(x => x.SupplementaryUnit).HasMaxLength(10);
        b.Entity<Document>().Property(x => x.IntrastatDeliveryTerms).HasMaxLength(3);
        b.Entity<Document>().Property(x => x.IntrastatTransactionKind).HasMaxLength(2);
        b.Entity<BankLine>().Property(x => x.ExternalId).HasMaxLength(64);
        b.Entity<BankLine>().Property(x => x.MatchedBy).HasMaxLength(32);
        b.Entity<User>().Property(x => x.PreferencesJson).HasMaxLength(4000);
        // Works the same way as the NumberSeries Version token above, with Revision as the value
        // that is compared.
        b.Entity<SingleEntryStatementInput>().Property(x => x.Revision).IsConcurrencyToken();
        // Uniqueness is per company: two companies may each have an account 311, but one company
        // cannot have it twice.
        b.Entity<Account>().HasIndex(x => new { x.CompanyId, x.Number }).IsUnique();
        b.Entity<Activity>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<Asset>().HasIndex(x => new { x.CompanyId, x.InventoryNumber }).IsUnique();
        // Non-unique indexes such as this one serve lookups only and allow duplicate keys.
        b.Entity<AuditEntry>().HasIndex(x => new { x.CompanyId, x.At });
        b.Entity<BankLine>().HasIndex(x => x.BankStatementId);
        // Only rows with an ExternalId take part, so one statement may hold any number of lines
        // without one, but the same external id cannot appear twice in it. The filter SQL is
        // written per provider: brackets on SQL Server, double quotes elsewhere.
        b.Entity<BankLine>().HasIndex(x => new { x.BankStatementId, x.ExternalId }).IsUnique()
            .HasFilter(Database.IsSqlServer() ? "[ExternalId] IS NOT NULL" : "\"ExternalId\" IS NOT NULL");
        b.Entity<BankRule>().HasIndex(x => new { x.CompanyId, x.SequenceNo });
        b.Entity<BankStatement>().HasIndex(x => new { x.CompanyId, x.BankAccountId, x.Number });
        b.Entity<CashRegister>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        // Complaints are unique twice over: by year and sequence, and separately by their number.
        b.Entity<Complaint>().HasIndex(x => new { x.CompanyId, x.Year, x.Sequence }).IsUnique();
        b.Entity<Complaint>().HasIndex(x => new { x.CompanyId, x.Number }).IsUnique();
        b.Entity<ControlFinding>().HasIndex(x => new { x.RunId, x.SequenceNo });
        b.Entity<ControlIgnore>().HasIndex(x => new { x.CompanyId, x.Code, x.EntityId });
        b.Entity<CostCenter>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<Document>().HasIndex(x => x.SearchKey);
        b.Entity<Document>().HasIndex(x => new { x.CompanyId, x.Type, x.Number });
        b.Entity<Document>().HasIndex(x => new { x.CompanyId, x.ImportKey });
        b.Entity<Document>().HasIndex(x => new { x.CompanyId, x.EkasaRegisterId });
        b.Entity<DocumentEmailLog>().HasIndex(x => new { x.CompanyId, x.DocumentId });
        b.Entity<EkasaRegister>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<Employee>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<ExchangeRate>().HasIndex(x => new { x.CompanyId, x.Date, x.Currency }).IsUnique();
        b.Entity<GoodsList>().HasIndex(x => new { x.CompanyId, x.Year, x.Sequence }).IsUnique();
        b.Entity<InboundMail>().HasIndex(x => x.DeliveryKey).IsUnique();
        b.Entity<InstalmentPlan>().HasIndex(x => new { x.CompanyId, x.Number }).IsUnique();
        b.Entity<Inventory>().HasIndex(x => new { x.CompanyId, x.AsOf });
        b.Entity<JobOrder>().HasIndex(x => new { x.CompanyId, x.Year, x.Sequence }).IsUnique();
        // Gets a fixed database name from JournalNumbers.IndexName instead of the name EF would
        // generate.
        b.Entity<JournalEntry>().HasIndex(x => new { x.CompanyId, x.FiscalYear, x.Number }).IsUnique().HasDatabaseName(JournalNumbers.IndexName);
        b.Entity<JournalLine>().HasIndex(x => x.AccountNumber);
        b.Entity<JournalLine>().HasIndex(x => x.CostCenterId);
        b.Entity<JournalLine>().HasIndex(x => x.ProjectId);
        // Allows at most one notes document per company and year.
        b.Entity<NotesDocument>().HasIndex(x => new { x.CompanyId, x.Year }).IsUnique();
        // A series is identified by company, document type, year and code together, so the same
        // code may repeat across years or document types.
        b.Entity<NumberSeries>().HasIndex(x => new { x.CompanyId, x.DocumentType, x.Year, x.Code }).IsUnique();
        b.Entity<OffsetAgreement>().HasIndex(x => new { x.CompanyId, x.Number }).IsUnique();
        b.Entity<Partner>().HasIndex(x => x.SearchKey);
        b.Entity<Partner>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<Partner>().HasIndex(x => new { x.CompanyId, x.ExternalId });
        b.Entity<PostingRule>().HasIndex(x => new { x.CompanyId, x.DocumentType }).IsUnique();
        b.Entity<Project>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<PropertyAssignment>().HasIndex(x => x.PropertyId);
        b.Entity<PropertyAssignment>().HasIndex(x => new { x.CompanyId, x.Scope, x.TargetId });
        b.Entity<PropertyDefinition>().HasIndex(x => new { x.CompanyId, x.Scope, x.Code }).IsUnique();
        b.Entity<RegistryRecord>().HasIndex(x => new { x.CompanyId, x.Year, x.Sequence }).IsUnique();
        b.Entity<ServiceItem>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<SmallAsset>().HasIndex(x => new { x.CompanyId, x.InventoryNumber }).IsUnique();
        b.Entity<StockClosing>().HasIndex(x => new { x.CompanyId, x.ClosedThrough });
        b.Entity<StockInventory>().HasIndex(x => new { x.CompanyId, x.AsOf });
        b.Entity<StockItem>().HasIndex(x => x.SearchKey);
        b.Entity<StockItem>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<StockMovement>().HasIndex(x => new { x.CompanyId, x.Number });
        b.Entity<SzcpTemplate>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<TravelOrder>().HasIndex(x => new { x.CompanyId, x.Number }).IsUnique();
        b.Entity<TripLog>().HasIndex(x => new { x.CompanyId, x.VehicleId, x.Date });
        // Email is unique across all users, not only within one company.
        b.Entity<User>().HasIndex(x => x.Email).IsUnique();
        b.Entity<ValuableMovement>().HasIndex(x => new { x.CompanyId, x.Date });
        b.Entity<ValuableType>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        b.Entity<VatClosing>().HasIndex(x => new { x.CompanyId, x.SequenceNo }).IsUnique();
        // Not unique: the same code and start date may be stored more than once.
        b.Entity<VatRate>().HasIndex(x => new { x.CompanyId, x.Code, x.ValidFrom });
        b.Entity<VatSummaryClosing>().HasIndex(x => new { x.CompanyId, x.SequenceNo });
        b.Entity<Vehicle>().HasIndex(x => new { x.CompanyId, x.Plate }).IsUnique();
        b.Entity<Warehouse>().HasIndex(x => new { x.CompanyId, x.Code }).IsUnique();
        // The provider flag is passed on because cascade behaviour for some columns differs on SQL
        // Server.
        ConfigureReferenceForeignKeys(b, Database.IsSqlServer());
        // A company in the trash is seen only through IgnoreQueryFilters (trash list, restore, purge).
        b.Entity<Company>().HasQueryFilter(x => x.DeletedAt == null);
        // Runs after the Company filter and after the configurations applied above, so any entity
        // type that already declares a filter is left as it is.
        ApplyCompanyFilters(b);
    }

    /// <summary>
    /// For each selected type, builds the lambda x =&gt; x.CompanyId == this.CurrentCompanyId by
    /// hand, because the CLR type is known only at run time. EF turns a reference to the context
    /// into a query parameter, so each query compares with the CurrentCompanyId of the context that
    /// runs it, not with the value present when the model was built.
    /// </summary>
    private void ApplyCompanyFilters(ModelBuilder b)
    {
        // Only concrete subclasses of CompanyEntity that declare no filter of their own are
        // selected, and abstract bases are skipped.
        foreach (IMutableEntityType et in b.Model.GetEntityTypes()
                     .Where(e => typeof(CompanyEntity).IsAssignableFrom(e.ClrType) && !e.ClrType.IsAbstract && e.GetDeclaredQueryFilters().Count == 0))
        {
            ParameterExpression p = Expression.Parameter(et.ClrType, "x");
            // Expression.Equal needs both sides to have the same type. If CompanyId and
            // CurrentCompanyId differed, it would throw while the model is being built.
            BinaryExpression body = Expression.Equal(Expression.Property(p, nameof(CompanyEntity.CompanyId)),
                Expression.Property(Expression.Constant(this), nameof(CurrentCompanyId)));
            b.Entity(et.ClrType).HasQueryFilter(Expression.Lambda(body, p));
        }
    }

    /// <summary>
    /// Enforces a naming rule: every Guid or Guid? property whose name ends in "Id", other than Id
    /// and CompanyId, must already be a foreign key, be listed in indexOnly, or have its name in
    /// references. Anything else stops model building with an exception, so a new reference column
    /// needs a decision here.
    /// </summary>
    private static void ConfigureReferenceForeignKeys(ModelBuilder b, bool sqlServer)
    {
        // Keyed by property name alone, with ordinal comparison, so a name maps to the same target
        // in every entity. For example, any property named TypeId points at ValuableType.
        Dictionary<string, Type> references = new(StringComparer.Ordinal) {
            ["PartnerId"] = typeof(Partner),
            ["DefaultSupplierId"] = typeof(Partner),
            ["DocumentId"] = typeof(Document),
            ["AdvanceDocumentId"] = typeof(Document),
            ["ConvertedToId"] = typeof(Document),
            ["CreditedDocumentId"] = typeof(Document),
            ["MatchedDocumentId"] = typeof(Document),
            ["PayingDocumentId"] = typeof(Document),
            ["PaysDocumentId"] = typeof(Document),
            ["PenaltyInvoiceId"] = typeof(Document),
            ["SourceDocumentId"] = typeof(Document),
            ["CreditNoteId"] = typeof(Document),
            ["JournalEntryId"] = typeof(JournalEntry),
            ["AdvanceJournalEntryId"] = typeof(JournalEntry),
            ["PaymentEntryId"] = typeof(JournalEntry),
            ["SettlementJournalEntryId"] = typeof(JournalEntry),
            ["SourceEntryId"] = typeof(JournalEntry),
            ["TransferEntryId"] = typeof(JournalEntry),
            ["VatEntryId"] = typeof(JournalEntry),
            ["CancelledByEntryId"] = typeof(JournalEntry),
            ["CostCenterId"] = typeof(CostCenter),
            ["ProjectId"] = typeof(Project),
            ["ActivityId"] = typeof(Activity),
            ["EmployeeId"] = typeof(Employee),
            ["AssetId"] = typeof(Asset),
            ["BankAccountId"] = typeof(BankAccount),
            ["BankLineId"] = typeof(BankLine),
            ["RuleId"] = typeof(BankRule),
            ["CashRegisterId"] = typeof(CashRegister),
            ["StockItemId"] = typeof(StockItem),
            ["WarehouseId"] = typeof(Warehouse),
            ["AdjustmentMovementId"] = typeof(StockMovement),
            ["VehicleId"] = typeof(Vehicle),
            ["TypeId"] = typeof(ValuableType),
            ["PropertyId"] = typeof(PropertyDefinition),
            ["UserId"] = typeof(User),
            ["GroupId"] = typeof(UserGroup),
            ["OrganizationId"] = typeof(Organization),
            ["TicketId"] = typeof(SupportTicket),
            ["PriceLevelId"] = typeof(PriceLevel),
            ["DefaultPriceLevelId"] = typeof(PriceLevel),
            ["InvoiceId"] = typeof(Document),
            ["DeliveryNoteId"] = typeof(Document),
            ["ServiceId"] = typeof(ServiceItem),
            ["CashDocumentId"] = typeof(Document),
            ["EkasaRegisterId"] = typeof(EkasaRegister),
            ["ReceivedMovementId"] = typeof(StockMovement),
            ["IssuedMovementId"] = typeof(StockMovement),
            ["IssuedDocumentId"] = typeof(Document),
            ["StockMovementId"] = typeof(StockMovement),
        };
        // Entity and property pairs that stay plain Guid columns, with no relationship and no
        // constraint created here.
        HashSet<(Type, string)> indexOnly = new() {
            (typeof(CashJournalRecord), nameof(CashJournalRecord.SourceId)),
            (typeof(CashJournalRecord), nameof(CashJournalRecord.AccountId)),
            (typeof(AuditEntry), nameof(AuditEntry.CommandId)),
            (typeof(AuditEntry), nameof(AuditEntry.DeviceSessionId)),
            (typeof(Document), nameof(Document.OfflineLeaseId)),
            (typeof(OfflineLease), nameof(OfflineLease.LeaseId)),
            (typeof(OfflineLease), nameof(OfflineLease.DeviceId)),
            (typeof(OfflineLease), nameof(OfflineLease.UserId)),
            (typeof(OfflineReceipt), nameof(OfflineReceipt.LeaseId)),
            (typeof(OfflineReceipt), nameof(OfflineReceipt.DeviceId)),
            (typeof(OfflineReceipt), nameof(OfflineReceipt.UserId)),
            (typeof(IntegrationConnection), nameof(IntegrationConnection.CreatedByUserId)),
            (typeof(DocumentEmailLog), nameof(DocumentEmailLog.DocumentId)),
            (typeof(PropertyAssignment), nameof(PropertyAssignment.TargetId)),
            // Self-checks re-read findings by their id – no canonical link.
            (typeof(ControlFinding), nameof(ControlFinding.EntityId)),
            (typeof(ControlIgnore), nameof(ControlIgnore.EntityId)),
            (typeof(ControlFinding), nameof(ControlFinding.FixId)),
            (typeof(ControlFix), nameof(ControlFix.EntityId)),
            (typeof(ControlFix), nameof(ControlFix.FindingId)),
            (typeof(ControlFix), nameof(ControlFix.JournalEntryId)),
        };
        // Delete behaviour for each entity and property. Pairs not listed get ClientNoAction: the
        // database takes no action and EF does not null out tracked dependents, so deleting a row
        // that is still referenced fails at the constraint.
        Dictionary<(Type, string), DeleteBehavior> deletes = new() {
            [(typeof(UserCompany), nameof(UserCompany.UserId))] = DeleteBehavior.Cascade,
            [(typeof(LoginToken), nameof(LoginToken.UserId))] = DeleteBehavior.Cascade,
            [(typeof(User), nameof(User.GroupId))] = DeleteBehavior.SetNull,
            [(typeof(PropertyAssignment), nameof(PropertyAssignment.PropertyId))] = DeleteBehavior.Cascade,
            [(typeof(BankLine), nameof(BankLine.RuleId))] = DeleteBehavior.SetNull,
            [(typeof(StockItem), nameof(StockItem.DefaultSupplierId))] = DeleteBehavior.SetNull,
            [(typeof(Partner), nameof(Partner.PriceLevelId))] = DeleteBehavior.SetNull,
            [(typeof(Company), nameof(Company.DefaultPriceLevelId))] = DeleteBehavior.SetNull,
            [(typeof(RegistryRecord), nameof(RegistryRecord.PartnerId))] = DeleteBehavior.SetNull,
            [(typeof(RegistryRecord), nameof(RegistryRecord.DocumentId))] = DeleteBehavior.SetNull,
            [(typeof(Complaint), nameof(Complaint.PartnerId))] = DeleteBehavior.SetNull,
            [(typeof(Complaint), nameof(Complaint.SourceDocumentId))] = DeleteBehavior.SetNull,
            [(typeof(Complaint), nameof(Complaint.CreditNoteId))] = DeleteBehavior.SetNull,
            [(typeof(Complaint), nameof(Complaint.StockItemId))] = DeleteBehavior.SetNull,
            [(typeof(GoodsList), nameof(GoodsList.InvoiceId))] = DeleteBehavior.SetNull,
            [(typeof(GoodsListLine), nameof(GoodsListLine.DeliveryNoteId))] = DeleteBehavior.SetNull,
            [(typeof(GoodsListLine), nameof(GoodsListLine.ServiceId))] = DeleteBehavior.SetNull,
            [(typeof(JobOrder), nameof(JobOrder.InvoiceId))] = DeleteBehavior.SetNull,
            [(typeof(JobOrder), nameof(JobOrder.CashDocumentId))] = DeleteBehavior.SetNull,
            [(typeof(JobOrderLine), nameof(JobOrderLine.ServiceId))] = DeleteBehavior.SetNull,
            [(typeof(EkasaRegister), nameof(EkasaRegister.CashRegisterId))] = DeleteBehavior.SetNull,
            [(typeof(StockSerial), nameof(StockSerial.ReceivedMovementId))] = DeleteBehavior.SetNull,
            [(typeof(StockSerial), nameof(StockSerial.IssuedMovementId))] = DeleteBehavior.SetNull,
            [(typeof(StockSerial), nameof(StockSerial.IssuedDocumentId))] = DeleteBehavior.SetNull,
            [(typeof(RetailSale), nameof(RetailSale.DocumentId))] = DeleteBehavior.SetNull,
            [(typeof(RetailSale), nameof(RetailSale.StockMovementId))] = DeleteBehavior.SetNull,
            [(typeof(RetailSale), nameof(RetailSale.PartnerId))] = DeleteBehavior.SetNull,
            [(typeof(RetailSale), nameof(RetailSale.PriceLevelId))] = DeleteBehavior.SetNull,
            [(typeof(RetailSale), nameof(RetailSale.EkasaRegisterId))] = DeleteBehavior.SetNull,
        };
        // SQL Server refuses a second cascading path into a table (error 1785): there these set null in the program only.
        HashSet<(Type, string)> secondPaths = new() {
            (typeof(Complaint), nameof(Complaint.SourceDocumentId)),
            (typeof(Complaint), nameof(Complaint.StockItemId)),
            (typeof(GoodsListLine), nameof(GoodsListLine.DeliveryNoteId)),
            (typeof(JobOrder), nameof(JobOrder.InvoiceId)),
            (typeof(StockSerial), nameof(StockSerial.ReceivedMovementId)),
            (typeof(RetailSale), nameof(RetailSale.PriceLevelId)),
        };
        // Both loops copy their collections with ToList, because adding relationships inside the
        // loop changes the model while it is being enumerated.
        foreach (IMutableEntityType e in b.Model.GetEntityTypes().ToList())
        {
            foreach (IMutableProperty p in e.GetProperties().ToList())
            {
                // Both Guid and Guid? are checked. Non-nullable columns become required
                // relationships and nullable ones optional.
                if (p.ClrType != typeof(Guid) && p.ClrType != typeof(Guid?)) continue;
                // The suffix test is ordinal and case-sensitive, so a property named ParentID
                // would not match and would be skipped.
                if (p.Name is "Id" or "CompanyId" || !p.Name.EndsWith("Id", StringComparison.Ordinal)) continue;
                // Columns made into foreign keys by the explicit setup above, by configurations or
                // by conventions are already foreign keys here and are left alone.
                if (indexOnly.Contains((e.ClrType, p.Name)) || p.IsForeignKey()) continue;
                // An unknown name stops startup instead of leaving a column without a constraint.
                if (!references.TryGetValue(p.Name, out Type? target))
                    throw new InvalidOperationException($"{e.ClrType.Name}.{p.Name}: reference column without a foreign key – add it to {nameof(ConfigureReferenceForeignKeys)} (target table or polymorphic).");
                // Worked example: RetailSale.PriceLevelId is not index-only and not yet a foreign
                // key. references gives PriceLevel, deletes gives SetNull, and on SQL Server the
                // next line turns that into ClientSetNull.
                DeleteBehavior delete = deletes.GetValueOrDefault((e.ClrType, p.Name), DeleteBehavior.ClientNoAction);
                // ClientSetNull leaves the database constraint with no action, and EF nulls the
                // column only on dependents it is tracking.
                if (sqlServer && secondPaths.Contains((e.ClrType, p.Name))) delete = DeleteBehavior.ClientSetNull;
                // Creates the relationship without navigation properties on either side, using the
                // column by name as the foreign key.
                b.Entity(e.ClrType).HasOne(target, null).WithMany().HasForeignKey(p.Name).OnDelete(delete);
            }
        }
    }

    /// <summary>
    /// Property names in a fixed order. This array keeps the order in which it is written, unlike
    /// the sets below.
    /// </summary>
    private static readonly string[] LabelProperties = ["Number", "Name", "Code", "Plate", "Email", "InventoryNumber", "Description", "Title", "CounterpartyName", "AccountNumber", "Text"];
    /// <summary>
    /// These sets use the default string comparer, so membership is exact and case-sensitive:
    /// "auditentry" would not match AuditEntry.
    /// </summary>
    private static readonly HashSet<string> SkippedEntities = ["AuditEntry", "PayrollContractRevision", "DepreciationRow", "OfflineReceipt", "InboundMail", "TicketAttachment", "VpdsSelection", "VpdsPartnerEvent"];
    private static readonly HashSet<string> SkippedProperties = ["UpdatedAt", "ModifiedAt", "LastLoginAt", "RowVersion", "PreferencesJson"];
    /// <summary>
    /// Name fragments rather than whole names. Nothing shown here reads them.
    /// </summary>
    private static readonly string[] SensitiveParts = ["Password", "Hash", "Secret", "Token", "Protected", "Encrypted", "Cipher", "SecurityStamp"];
}
