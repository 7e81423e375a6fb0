using System.Linq.Expressions;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Briremex.Api.Domain;

namespace Briremex.Api.Data;

public partial class AppDbContext : DbContext, IDataProtectionKeyContext
{
    private void ApplyCompanyFilters(ModelBuilder b)
    {
        foreach (IMutableEntityType et in b.Model.GetEntityTypes()
                     .Where(e => typeof(CompanyEntity).IsAssignableFrom(e.ClrType) && !e.ClrType.IsAbstract && e.GetDeclaredQueryFilters().Count == 0))
        {
            ParameterExpression p = Expression.Parameter(et.ClrType, "x");
            BinaryExpression body = Expression.Equal(Expression.Property(p, nameof(CompanyEntity.CompanyId)),
                Expression.Property(Expression.Constant(this), nameof(CurrentCompanyId)));
            b.Entity(et.ClrType).HasQueryFilter(Expression.Lambda(body, p));
        }
    }

    private static void ConfigureReferenceForeignKeys(ModelBuilder b)
    {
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
            (typeof(ControlFix), nameof(ControlFix.JournalEntryId)),
        };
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
        foreach (IMutableEntityType e in b.Model.GetEntityTypes().ToList())
        {
            foreach (IMutableProperty p in e.GetProperties().ToList())
            {
                if (p.ClrType != typeof(Guid) && p.ClrType != typeof(Guid?)) continue;
                if (p.Name is "Id" or "CompanyId" || !p.Name.EndsWith("Id", StringComparison.Ordinal)) continue;
                if (indexOnly.Contains((e.ClrType, p.Name)) || p.IsForeignKey()) continue;
                if (!references.TryGetValue(p.Name, out Type? target))
                    throw new InvalidOperationException($"{e.ClrType.Name}.{p.Name}: reference column without a foreign key – add it to {nameof(ConfigureReferenceForeignKeys)} (target table or polymorphic).");
                DeleteBehavior delete = deletes.GetValueOrDefault((e.ClrType, p.Name), DeleteBehavior.ClientNoAction);
                b.Entity(e.ClrType).HasOne(target, null).WithMany().HasForeignKey(p.Name).OnDelete(delete);
            }
        }
    }

    private static readonly string[] LabelProperties = ["Number", "Name", "Code", "Plate", "Email", "InventoryNumber", "Description", "Title", "CounterpartyName", "AccountNumber", "Text"];
    private static readonly HashSet<string> SkippedEntities = ["AuditEntry", "PayrollContractRevision", "DepreciationRow", "OfflineReceipt", "InboundMail", "TicketAttachment", "VpdsSelection", "VpdsPartnerEvent"];
    private static readonly HashSet<string> SkippedProperties = ["UpdatedAt", "ModifiedAt", "LastLoginAt", "RowVersion", "PreferencesJson"];
    private static readonly string[] SensitiveParts = ["Password", "Hash", "Secret", "Token", "Protected", "Encrypted", "Cipher", "SecurityStamp"];
}
