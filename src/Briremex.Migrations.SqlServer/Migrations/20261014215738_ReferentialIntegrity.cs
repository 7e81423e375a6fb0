/*
 * Turns a set of existing SQL Server columns into enforced foreign keys through an Entity
 * Framework Core migration. Up drops the Documents-to-Partners key and creates single-column,
 * non-unique indexes on most of the columns it is about to constrain. It then adds the keys and
 * re-adds the Documents-to-Partners key with no delete action in place of SET NULL. Down drops the
 * keys Up added, then the indexes it created, and restores the SET NULL key. Each new key
 * references its principal table's Id column, and deleting a principal row that is still
 * referenced is rejected unless the key names a delete action.
 */
using Briremex.Api.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014215738_ReferentialIntegrity")]
    public partial class ReferentialIntegrity : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Up has to drop this key before it adds a key of the same name further down. SQL
            // Server requires constraint names to be unique within a schema, so adding first would
            // fail with a duplicate-name error. Documents.PartnerId has no constraint between this
            // drop and that re-add. No statement in this method changes Documents data, so the
            // re-add checks the same rows that were present here.
            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Partners_PartnerId",
                table: "Documents");

            // Each CreateIndex builds a plain, non-unique index on one column, because no unique
            // flag is passed. SQL Server does not index referencing columns by itself and does not
            // need such an index to enforce a key. Without one, every delete of a principal row
            // scans the dependent table to look for references; with one, that check and joins on
            // the column become seeks. All indexes are built before the first key is added,
            // although SQL Server does not require that order.
            migrationBuilder.CreateIndex(
                name: "IX_VatClosings_TransferEntryId",
                table: "VatClosings",
                column: "TransferEntryId");

            // ValuableMovements gets three separate single-column indexes rather than one
            // composite index, because each of its three keys is checked on its own column.
            // Deleting a journal entry, a partner or a valuable type each needs a seek on just
            // that one column.
            migrationBuilder.CreateIndex(
                name: "IX_ValuableMovements_JournalEntryId",
                table: "ValuableMovements",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_ValuableMovements_PartnerId",
                table: "ValuableMovements",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_ValuableMovements_TypeId",
                table: "ValuableMovements",
                column: "TypeId");

            // This index matters most for the key on Users.GroupId, which uses SET NULL. When a
            // user group is deleted, SQL Server must find every user row holding that group id and
            // write NULL into it, and this index lets it find those rows without scanning Users.
            migrationBuilder.CreateIndex(
                name: "IX_Users_GroupId",
                table: "Users",
                column: "GroupId");

            // TripLogs and TravelOrders both reference Vehicles, so a vehicle delete is checked
            // against two tables. Each of them needs its own VehicleId index for that check to
            // stay a seek.
            migrationBuilder.CreateIndex(
                name: "IX_TripLogs_VehicleId",
                table: "TripLogs",
                column: "VehicleId");

            // TravelOrders has two separate columns that point at JournalEntries, and each gets
            // its own index. A delete of one journal-entry id has to be checked in both columns,
            // and a single composite index over both would only help lookups led by its first
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_TravelOrders_AdvanceJournalEntryId",
                table: "TravelOrders",
                column: "AdvanceJournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_TravelOrders_SettlementJournalEntryId",
                table: "TravelOrders",
                column: "SettlementJournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_TravelOrders_VehicleId",
                table: "TravelOrders",
                column: "VehicleId");

            // SzcpTemplateItems is indexed on four columns, each matched by one key below to
            // Activities, CostCenters, Employees or Projects in turn. Deleting a row in any of
            // those four tables probes the matching index here.
            migrationBuilder.CreateIndex(
                name: "IX_SzcpTemplateItems_ActivityId",
                table: "SzcpTemplateItems",
                column: "ActivityId");

            migrationBuilder.CreateIndex(
                name: "IX_SzcpTemplateItems_CostCenterId",
                table: "SzcpTemplateItems",
                column: "CostCenterId");

            migrationBuilder.CreateIndex(
                name: "IX_SzcpTemplateItems_EmployeeId",
                table: "SzcpTemplateItems",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_SzcpTemplateItems_ProjectId",
                table: "SzcpTemplateItems",
                column: "ProjectId");

            // StockMovements is indexed on all four columns that get keys later: DocumentId,
            // JournalEntryId, PartnerId and WarehouseId. StockInventories also points at
            // StockMovements, so a stock movement is a principal as well as a dependent.
            migrationBuilder.CreateIndex(
                name: "IX_StockMovements_DocumentId",
                table: "StockMovements",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_StockMovements_JournalEntryId",
                table: "StockMovements",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_StockMovements_PartnerId",
                table: "StockMovements",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_StockMovements_WarehouseId",
                table: "StockMovements",
                column: "WarehouseId");

            // StockMovementLines, StockInventoryLines and DocumentItems all reference StockItems.
            // Deleting a stock item is therefore checked against three indexed columns and is
            // rejected if any of them still holds its id.
            migrationBuilder.CreateIndex(
                name: "IX_StockMovementLines_StockItemId",
                table: "StockMovementLines",
                column: "StockItemId");

            // DefaultSupplierId is the column whose key below uses SET NULL. When a partner is
            // deleted, SQL Server uses this index to find the stock items that name that partner
            // as default supplier and to null that column in them.
            migrationBuilder.CreateIndex(
                name: "IX_StockItems_DefaultSupplierId",
                table: "StockItems",
                column: "DefaultSupplierId");

            migrationBuilder.CreateIndex(
                name: "IX_StockInventoryLines_StockItemId",
                table: "StockInventoryLines",
                column: "StockItemId");

            // AdjustmentMovementId points from an inventory to a row in StockMovements, not to a
            // document or a journal entry. The index serves the check that runs whenever a stock
            // movement is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_StockInventories_AdjustmentMovementId",
                table: "StockInventories",
                column: "AdjustmentMovementId");

            migrationBuilder.CreateIndex(
                name: "IX_StockInventories_WarehouseId",
                table: "StockInventories",
                column: "WarehouseId");

            migrationBuilder.CreateIndex(
                name: "IX_Reminders_PartnerId",
                table: "Reminders",
                column: "PartnerId");

            // PenaltyInvoiceId references Documents, so Reminders ends up with two keys: one to
            // Partners and one to Documents. Together with ReminderDocuments.DocumentId, this
            // means two different reminder tables can each block a document from being deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Reminders_PenaltyInvoiceId",
                table: "Reminders",
                column: "PenaltyInvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_ReminderDocuments_DocumentId",
                table: "ReminderDocuments",
                column: "DocumentId");

            // The key on Projects.PartnerId makes Projects a dependent of Partners. Projects is
            // also the principal for AccrualSchedules, Assets, DocumentItems, JournalLines and
            // SzcpTemplateItems, so deletes here are blocked through several levels.
            migrationBuilder.CreateIndex(
                name: "IX_Projects_PartnerId",
                table: "Projects",
                column: "PartnerId");

            // PaymentOrders and PaymentOrderLines are indexed on different principals: the orders
            // on BankAccountId and the lines on DocumentId.
            migrationBuilder.CreateIndex(
                name: "IX_PaymentOrders_BankAccountId",
                table: "PaymentOrders",
                column: "BankAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_PaymentOrderLines_DocumentId",
                table: "PaymentOrderLines",
                column: "DocumentId");

            // OffsetAgreements references both JournalEntries and Partners, and its lines
            // reference Documents. Each of these three columns gets its own index for the delete
            // checks on those principals.
            migrationBuilder.CreateIndex(
                name: "IX_OffsetAgreements_JournalEntryId",
                table: "OffsetAgreements",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_OffsetAgreements_PartnerId",
                table: "OffsetAgreements",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_OffsetAgreementLines_DocumentId",
                table: "OffsetAgreementLines",
                column: "DocumentId");

            // The JournalLines keys on CostCenterId and ProjectId get no index in this migration.
            // As a result, Down drops three JournalLines indexes but five JournalLines keys.
            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_ActivityId",
                table: "JournalLines",
                column: "ActivityId");

            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_EmployeeId",
                table: "JournalLines",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_PartnerId",
                table: "JournalLines",
                column: "PartnerId");

            // JournalEntries.DocumentId points at Documents, while Documents.JournalEntryId points
            // back at JournalEntries. Both sides of that loop are indexed so that a delete on
            // either table can check the other quickly.
            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_DocumentId",
                table: "JournalEntries",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_PartnerId",
                table: "JournalEntries",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_Instalments_JournalEntryId",
                table: "Instalments",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_Instalments_PaymentEntryId",
                table: "Instalments",
                column: "PaymentEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_InstalmentPlans_PartnerId",
                table: "InstalmentPlans",
                column: "PartnerId");

            // Documents gets five indexes here: CashRegisterId, JournalEntryId, and three columns
            // that point back into Documents itself, namely ConvertedToId, CreditedDocumentId and
            // PaysDocumentId. PartnerId is not among them; its key is the one this migration drops
            // and re-adds.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_CashRegisterId",
                table: "Documents",
                column: "CashRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_Documents_ConvertedToId",
                table: "Documents",
                column: "ConvertedToId");

            migrationBuilder.CreateIndex(
                name: "IX_Documents_CreditedDocumentId",
                table: "Documents",
                column: "CreditedDocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_Documents_JournalEntryId",
                table: "Documents",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_Documents_PaysDocumentId",
                table: "Documents",
                column: "PaysDocumentId");

            // DocumentPayments has four indexed columns, and two of them, JournalEntryId and
            // VatEntryId, both reference JournalEntries. A journal-entry delete therefore probes
            // both of these indexes.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentPayments_BankLineId",
                table: "DocumentPayments",
                column: "BankLineId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentPayments_JournalEntryId",
                table: "DocumentPayments",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentPayments_PayingDocumentId",
                table: "DocumentPayments",
                column: "PayingDocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentPayments_VatEntryId",
                table: "DocumentPayments",
                column: "VatEntryId");

            // DocumentItems carries six keys. On every insert or update, each of its six columns
            // that holds a non-null value must match an existing row in the table it references,
            // or the statement fails.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_ActivityId",
                table: "DocumentItems",
                column: "ActivityId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_AdvanceDocumentId",
                table: "DocumentItems",
                column: "AdvanceDocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_CostCenterId",
                table: "DocumentItems",
                column: "CostCenterId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_EmployeeId",
                table: "DocumentItems",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_ProjectId",
                table: "DocumentItems",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_StockItemId",
                table: "DocumentItems",
                column: "StockItemId");

            // DepreciationRows, AssetMovements and AssetClosings each link to JournalEntries
            // through a JournalEntryId column. With these indexes, deleting a journal entry costs
            // one seek per table.
            migrationBuilder.CreateIndex(
                name: "IX_DepreciationRows_JournalEntryId",
                table: "DepreciationRows",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_BankStatements_BankAccountId",
                table: "BankStatements",
                column: "BankAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_BankRules_BankAccountId",
                table: "BankRules",
                column: "BankAccountId");

            migrationBuilder.CreateIndex(
                name: "IX_BankRules_PartnerId",
                table: "BankRules",
                column: "PartnerId");

            // BankLines is indexed on four columns. RuleId is the one whose key uses SET NULL, so
            // deleting a bank rule updates the matching lines, which it finds through this index.
            migrationBuilder.CreateIndex(
                name: "IX_BankLines_JournalEntryId",
                table: "BankLines",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_BankLines_MatchedDocumentId",
                table: "BankLines",
                column: "MatchedDocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_BankLines_PartnerId",
                table: "BankLines",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_BankLines_RuleId",
                table: "BankLines",
                column: "RuleId");

            // Assets is indexed on CostCenterId and ProjectId. AssetClosingLines.AssetId below
            // makes Assets a principal as well.
            migrationBuilder.CreateIndex(
                name: "IX_Assets_CostCenterId",
                table: "Assets",
                column: "CostCenterId");

            migrationBuilder.CreateIndex(
                name: "IX_Assets_ProjectId",
                table: "Assets",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_AssetMovements_JournalEntryId",
                table: "AssetMovements",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_AssetClosings_JournalEntryId",
                table: "AssetClosings",
                column: "JournalEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_AssetClosingLines_AssetId",
                table: "AssetClosingLines",
                column: "AssetId");

            // AccrualSchedules gets six indexes, one for each of its six keys. SourceEntryId and
            // AccrualScheduleMonths.JournalEntryId both lead to JournalEntries.
            migrationBuilder.CreateIndex(
                name: "IX_AccrualSchedules_ActivityId",
                table: "AccrualSchedules",
                column: "ActivityId");

            migrationBuilder.CreateIndex(
                name: "IX_AccrualSchedules_CostCenterId",
                table: "AccrualSchedules",
                column: "CostCenterId");

            migrationBuilder.CreateIndex(
                name: "IX_AccrualSchedules_EmployeeId",
                table: "AccrualSchedules",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_AccrualSchedules_PartnerId",
                table: "AccrualSchedules",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_AccrualSchedules_ProjectId",
                table: "AccrualSchedules",
                column: "ProjectId");

            migrationBuilder.CreateIndex(
                name: "IX_AccrualSchedules_SourceEntryId",
                table: "AccrualSchedules",
                column: "SourceEntryId");

            // This is the last index Up creates. Down drops the same set in the same sequence, but
            // only after it has dropped the keys.
            migrationBuilder.CreateIndex(
                name: "IX_AccrualScheduleMonths_JournalEntryId",
                table: "AccrualScheduleMonths",
                column: "JournalEntryId");

            // Each AddForeignKey from here on issues an ALTER TABLE that adds a constraint, and by
            // default SQL Server checks every existing row while doing so. A row whose
            // JournalEntryId is non-null and matches no JournalEntries.Id makes this statement
            // fail, and the migration with it; null values are not checked. A key given no
            // onDelete argument gets NO ACTION, so deleting a journal entry that is still
            // referenced here is rejected.
            migrationBuilder.AddForeignKey(
                name: "FK_AccrualScheduleMonths_JournalEntries_JournalEntryId",
                table: "AccrualScheduleMonths",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // AccrualSchedules gets six keys in a row. Deleting an activity, cost center,
            // employee, journal entry, partner or project fails while any schedule still holds its
            // id.
            migrationBuilder.AddForeignKey(
                name: "FK_AccrualSchedules_Activities_ActivityId",
                table: "AccrualSchedules",
                column: "ActivityId",
                principalTable: "Activities",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AccrualSchedules_CostCenters_CostCenterId",
                table: "AccrualSchedules",
                column: "CostCenterId",
                principalTable: "CostCenters",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AccrualSchedules_Employees_EmployeeId",
                table: "AccrualSchedules",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id");

            // SourceEntryId shares its principal with AccrualScheduleMonths.JournalEntryId. For
            // example, if journal entry 42 is the source of one schedule and the posting of one
            // month, deleting 42 fails until both references are cleared or both rows are removed.
            migrationBuilder.AddForeignKey(
                name: "FK_AccrualSchedules_JournalEntries_SourceEntryId",
                table: "AccrualSchedules",
                column: "SourceEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AccrualSchedules_Partners_PartnerId",
                table: "AccrualSchedules",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AccrualSchedules_Projects_ProjectId",
                table: "AccrualSchedules",
                column: "ProjectId",
                principalTable: "Projects",
                principalColumn: "Id");

            // AssetClosingLines references Assets, and Assets references CostCenters and Projects.
            // A cost center used by an asset that appears on a closing line can only be deleted
            // after the closing line and then the asset are gone, or after their references are
            // cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_AssetClosingLines_Assets_AssetId",
                table: "AssetClosingLines",
                column: "AssetId",
                principalTable: "Assets",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AssetClosings_JournalEntries_JournalEntryId",
                table: "AssetClosings",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AssetMovements_JournalEntries_JournalEntryId",
                table: "AssetMovements",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // Assets gets no delete action toward CostCenters or Projects. Removing a cost center
            // or a project that an asset still names is rejected, and the asset row is left
            // unchanged.
            migrationBuilder.AddForeignKey(
                name: "FK_Assets_CostCenters_CostCenterId",
                table: "Assets",
                column: "CostCenterId",
                principalTable: "CostCenters",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Assets_Projects_ProjectId",
                table: "Assets",
                column: "ProjectId",
                principalTable: "Projects",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_BankLines_BankRules_RuleId",
                table: "BankLines",
                column: "RuleId",
                principalTable: "BankRules",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // MatchedDocumentId ties a bank line to a document with no delete action. A document
            // matched by any bank line cannot be deleted until that match is cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_BankLines_Documents_MatchedDocumentId",
                table: "BankLines",
                column: "MatchedDocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // BankLines gets four keys here. Only the one to BankRules carries SET NULL; the keys
            // to Documents, JournalEntries and Partners block deletes.
            migrationBuilder.AddForeignKey(
                name: "FK_BankLines_JournalEntries_JournalEntryId",
                table: "BankLines",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_BankLines_Partners_PartnerId",
                table: "BankLines",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // The link from bank lines to rules can be set to null, but rules themselves block the
            // deletion of their bank account. For example, deleting a bank account that rule 5
            // still names fails, and no bank line is touched, because the whole statement is
            // rolled back.
            migrationBuilder.AddForeignKey(
                name: "FK_BankRules_BankAccounts_BankAccountId",
                table: "BankRules",
                column: "BankAccountId",
                principalTable: "BankAccounts",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_BankRules_Partners_PartnerId",
                table: "BankRules",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // BankAccounts is referenced by BankRules, BankStatements and PaymentOrders. A bank
            // account can only be deleted once none of those three tables holds its id.
            migrationBuilder.AddForeignKey(
                name: "FK_BankStatements_BankAccounts_BankAccountId",
                table: "BankStatements",
                column: "BankAccountId",
                principalTable: "BankAccounts",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DepreciationRows_JournalEntries_JournalEntryId",
                table: "DepreciationRows",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // DocumentItems gets no delete action toward Activities. Each of the six keys on this
            // table blocks deleting its principal while an item still names it.
            migrationBuilder.AddForeignKey(
                name: "FK_DocumentItems_Activities_ActivityId",
                table: "DocumentItems",
                column: "ActivityId",
                principalTable: "Activities",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DocumentItems_CostCenters_CostCenterId",
                table: "DocumentItems",
                column: "CostCenterId",
                principalTable: "CostCenters",
                principalColumn: "Id");

            // AdvanceDocumentId points from an item into Documents. Any document named as an
            // advance document by some item cannot be deleted while that item keeps the reference.
            migrationBuilder.AddForeignKey(
                name: "FK_DocumentItems_Documents_AdvanceDocumentId",
                table: "DocumentItems",
                column: "AdvanceDocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DocumentItems_Employees_EmployeeId",
                table: "DocumentItems",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DocumentItems_Projects_ProjectId",
                table: "DocumentItems",
                column: "ProjectId",
                principalTable: "Projects",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DocumentItems_StockItems_StockItemId",
                table: "DocumentItems",
                column: "StockItemId",
                principalTable: "StockItems",
                principalColumn: "Id");

            // DocumentPayments references BankLines, which reference Documents and JournalEntries.
            // A bank line used by a payment row cannot be deleted until the payment row is removed
            // or its BankLineId is cleared.
            migrationBuilder.AddForeignKey(
                name: "FK_DocumentPayments_BankLines_BankLineId",
                table: "DocumentPayments",
                column: "BankLineId",
                principalTable: "BankLines",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DocumentPayments_Documents_PayingDocumentId",
                table: "DocumentPayments",
                column: "PayingDocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // JournalEntryId and VatEntryId both point at JournalEntries. Deleting a journal entry
            // fails if either column of any payment row still holds its id.
            migrationBuilder.AddForeignKey(
                name: "FK_DocumentPayments_JournalEntries_JournalEntryId",
                table: "DocumentPayments",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_DocumentPayments_JournalEntries_VatEntryId",
                table: "DocumentPayments",
                column: "VatEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // Documents.CashRegisterId gets no delete action. A cash register named by any
            // document cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_CashRegisters_CashRegisterId",
                table: "Documents",
                column: "CashRegisterId",
                principalTable: "CashRegisters",
                principalColumn: "Id");

            // This key is a self-reference: Documents is both the dependent and the principal.
            // With NO ACTION, a document named in another document's ConvertedToId cannot be
            // deleted until that column is cleared. For a chain where A is converted to B and B to
            // C, deletion has to start at A, the document nothing points to, then B, then C.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_Documents_ConvertedToId",
                table: "Documents",
                column: "ConvertedToId",
                principalTable: "Documents",
                principalColumn: "Id");

            // CreditedDocumentId is a second self-reference on Documents. A document that another
            // document credits stays undeletable while that reference exists.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_Documents_CreditedDocumentId",
                table: "Documents",
                column: "CreditedDocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // PaysDocumentId is the third self-reference on Documents. Together with ConvertedToId
            // and CreditedDocumentId, it means a document referenced through any of these three
            // columns blocks its own deletion.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_Documents_PaysDocumentId",
                table: "Documents",
                column: "PaysDocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // Documents.JournalEntryId and JournalEntries.DocumentId both use NO ACTION. A
            // document and a journal entry that point at each other cannot be deleted in either
            // order until one of the two references is set to null.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_JournalEntries_JournalEntryId",
                table: "Documents",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // This key reuses the name dropped at the start of Up but passes no onDelete argument,
            // so it gets NO ACTION instead of SET NULL. Deleting a partner that documents still
            // reference used to null their PartnerId; now the delete is rejected. For example, if
            // partner 7 is named by one document, deleting partner 7 fails. Down restores the old
            // behaviour.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_Partners_PartnerId",
                table: "Documents",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // InstalmentPlans references Partners with no delete action. That adds one more table
            // that blocks a partner from being deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_InstalmentPlans_Partners_PartnerId",
                table: "InstalmentPlans",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // Instalments has two columns pointing at JournalEntries, JournalEntryId and
            // PaymentEntryId. A journal entry named in either column by any instalment cannot be
            // deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Instalments_JournalEntries_JournalEntryId",
                table: "Instalments",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_Instalments_JournalEntries_PaymentEntryId",
                table: "Instalments",
                column: "PaymentEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // This key closes the loop with Documents.JournalEntryId. An insert that sets both
            // references at once needs the other row to exist already, so one of the two rows has
            // to be inserted first with its reference null and then updated.
            migrationBuilder.AddForeignKey(
                name: "FK_JournalEntries_Documents_DocumentId",
                table: "JournalEntries",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // JournalEntries.PartnerId gets no delete action. A partner named on a journal entry
            // blocks its own deletion, just as it does through Documents and JournalLines.
            migrationBuilder.AddForeignKey(
                name: "FK_JournalEntries_Partners_PartnerId",
                table: "JournalEntries",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // JournalLines gets five keys: Activities, CostCenters, Employees, Partners and
            // Projects. Each one makes an insert or update fail if a non-null value in that column
            // has no matching Id in its principal table.
            migrationBuilder.AddForeignKey(
                name: "FK_JournalLines_Activities_ActivityId",
                table: "JournalLines",
                column: "ActivityId",
                principalTable: "Activities",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_JournalLines_CostCenters_CostCenterId",
                table: "JournalLines",
                column: "CostCenterId",
                principalTable: "CostCenters",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_JournalLines_Employees_EmployeeId",
                table: "JournalLines",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_JournalLines_Partners_PartnerId",
                table: "JournalLines",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_JournalLines_Projects_ProjectId",
                table: "JournalLines",
                column: "ProjectId",
                principalTable: "Projects",
                principalColumn: "Id");

            // OffsetAgreementLines.DocumentId gets no delete action. A document included in any
            // offset agreement line cannot be deleted while that line exists.
            migrationBuilder.AddForeignKey(
                name: "FK_OffsetAgreementLines_Documents_DocumentId",
                table: "OffsetAgreementLines",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_OffsetAgreements_JournalEntries_JournalEntryId",
                table: "OffsetAgreements",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_OffsetAgreements_Partners_PartnerId",
                table: "OffsetAgreements",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_PaymentOrderLines_Documents_DocumentId",
                table: "PaymentOrderLines",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // PaymentOrders references BankAccounts, while PaymentOrderLines, above, references
            // Documents. Both follow the default NO ACTION behaviour.
            migrationBuilder.AddForeignKey(
                name: "FK_PaymentOrders_BankAccounts_BankAccountId",
                table: "PaymentOrders",
                column: "BankAccountId",
                principalTable: "BankAccounts",
                principalColumn: "Id");

            // Projects.PartnerId gets no delete action, so a partner with a project cannot be
            // deleted. The project itself cannot be deleted while schedules, assets, document
            // items, journal lines or template items still name it.
            migrationBuilder.AddForeignKey(
                name: "FK_Projects_Partners_PartnerId",
                table: "Projects",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // CASCADE means deleting a property definition also deletes, in the same statement,
            // every PropertyAssignments row whose PropertyId holds its id. For example, if
            // definition 3 has ten assignments, deleting it removes eleven rows.
            migrationBuilder.AddForeignKey(
                name: "FK_PropertyAssignments_PropertyDefinitions_PropertyId",
                table: "PropertyAssignments",
                column: "PropertyId",
                principalTable: "PropertyDefinitions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // ReminderDocuments.DocumentId gets no delete action. A document named by any reminder
            // document row cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_ReminderDocuments_Documents_DocumentId",
                table: "ReminderDocuments",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            // Reminders.PenaltyInvoiceId points at Documents with no delete action. A document
            // used as a reminder's penalty invoice stays undeletable while the reminder exists.
            migrationBuilder.AddForeignKey(
                name: "FK_Reminders_Documents_PenaltyInvoiceId",
                table: "Reminders",
                column: "PenaltyInvoiceId",
                principalTable: "Documents",
                principalColumn: "Id");

            // Reminders.PartnerId adds one more table that blocks a partner from being deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Reminders_Partners_PartnerId",
                table: "Reminders",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            // StockInventories.AdjustmentMovementId references StockMovements. A stock movement
            // recorded as an inventory's adjustment cannot be deleted while that inventory still
            // names it.
            migrationBuilder.AddForeignKey(
                name: "FK_StockInventories_StockMovements_AdjustmentMovementId",
                table: "StockInventories",
                column: "AdjustmentMovementId",
                principalTable: "StockMovements",
                principalColumn: "Id");

            // StockInventories and StockMovements both reference Warehouses with no delete action.
            // A warehouse can only be deleted when neither table holds its id.
            migrationBuilder.AddForeignKey(
                name: "FK_StockInventories_Warehouses_WarehouseId",
                table: "StockInventories",
                column: "WarehouseId",
                principalTable: "Warehouses",
                principalColumn: "Id");

            // StockInventoryLines.StockItemId is one of three keys pointing at StockItems, next to
            // StockMovementLines and DocumentItems.
            migrationBuilder.AddForeignKey(
                name: "FK_StockInventoryLines_StockItems_StockItemId",
                table: "StockInventoryLines",
                column: "StockItemId",
                principalTable: "StockItems",
                principalColumn: "Id");

            // SET NULL here only takes effect if the whole partner delete succeeds. For example,
            // if partner 7 is only a default supplier on two stock items, deleting it succeeds and
            // both items get a NULL DefaultSupplierId. If partner 7 is also named on a document, a
            // NO ACTION key rejects the delete and the stock items keep the value 7.
            migrationBuilder.AddForeignKey(
                name: "FK_StockItems_Partners_DefaultSupplierId",
                table: "StockItems",
                column: "DefaultSupplierId",
                principalTable: "Partners",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // StockMovementLines.StockItemId gets no delete action. A stock item that appears on
            // any movement line cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_StockMovementLines_StockItems_StockItemId",
                table: "StockMovementLines",
                column: "StockItemId",
                principalTable: "StockItems",
                principalColumn: "Id");

            // StockMovements references Documents, JournalEntries, Partners and Warehouses, all
            // with NO ACTION. A movement can only be inserted if each of its non-null references
            // matches an existing row.
            migrationBuilder.AddForeignKey(
                name: "FK_StockMovements_Documents_DocumentId",
                table: "StockMovements",
                column: "DocumentId",
                principalTable: "Documents",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_StockMovements_JournalEntries_JournalEntryId",
                table: "StockMovements",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_StockMovements_Partners_PartnerId",
                table: "StockMovements",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_StockMovements_Warehouses_WarehouseId",
                table: "StockMovements",
                column: "WarehouseId",
                principalTable: "Warehouses",
                principalColumn: "Id");

            // SzcpTemplateItems gets four keys with no delete action. They match the four indexes
            // created for this table earlier.
            migrationBuilder.AddForeignKey(
                name: "FK_SzcpTemplateItems_Activities_ActivityId",
                table: "SzcpTemplateItems",
                column: "ActivityId",
                principalTable: "Activities",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_SzcpTemplateItems_CostCenters_CostCenterId",
                table: "SzcpTemplateItems",
                column: "CostCenterId",
                principalTable: "CostCenters",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_SzcpTemplateItems_Employees_EmployeeId",
                table: "SzcpTemplateItems",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_SzcpTemplateItems_Projects_ProjectId",
                table: "SzcpTemplateItems",
                column: "ProjectId",
                principalTable: "Projects",
                principalColumn: "Id");

            // TravelOrders has two columns that reference JournalEntries, AdvanceJournalEntryId
            // and SettlementJournalEntryId. Deleting a journal entry fails if either column of any
            // travel order holds its id.
            migrationBuilder.AddForeignKey(
                name: "FK_TravelOrders_JournalEntries_AdvanceJournalEntryId",
                table: "TravelOrders",
                column: "AdvanceJournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_TravelOrders_JournalEntries_SettlementJournalEntryId",
                table: "TravelOrders",
                column: "SettlementJournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            // TravelOrders.VehicleId and TripLogs.VehicleId both block a vehicle from being
            // deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_TravelOrders_Vehicles_VehicleId",
                table: "TravelOrders",
                column: "VehicleId",
                principalTable: "Vehicles",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_TripLogs_Vehicles_VehicleId",
                table: "TripLogs",
                column: "VehicleId",
                principalTable: "Vehicles",
                principalColumn: "Id");

            // CASCADE removes a user's UserCompanies rows when that user is deleted. For example,
            // deleting a user linked to three companies deletes four rows in one statement.
            migrationBuilder.AddForeignKey(
                name: "FK_UserCompanies_Users_UserId",
                table: "UserCompanies",
                column: "UserId",
                principalTable: "Users",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // SET NULL here means deleting a user group leaves its users in place with GroupId
            // NULL, so GroupId must be nullable. A user row is removed only by its own delete,
            // which in turn cascades to UserCompanies through the key above.
            migrationBuilder.AddForeignKey(
                name: "FK_Users_UserGroups_GroupId",
                table: "Users",
                column: "GroupId",
                principalTable: "UserGroups",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // ValuableMovements gets three keys with no delete action: to JournalEntries, Partners
            // and ValuableTypes. A valuable type used by any movement cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_ValuableMovements_JournalEntries_JournalEntryId",
                table: "ValuableMovements",
                column: "JournalEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_ValuableMovements_Partners_PartnerId",
                table: "ValuableMovements",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_ValuableMovements_ValuableTypes_TypeId",
                table: "ValuableMovements",
                column: "TypeId",
                principalTable: "ValuableTypes",
                principalColumn: "Id");

            // This is the last key Up adds. VatClosings.TransferEntryId links a VAT closing to a
            // journal entry and blocks that entry from being deleted while the link exists.
            migrationBuilder.AddForeignKey(
                name: "FK_VatClosings_JournalEntries_TransferEntryId",
                table: "VatClosings",
                column: "TransferEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down runs in three phases: it drops the keys Up added, then the indexes Up created,
            // and finally restores the SET NULL key on Documents.PartnerId. Keys go first, the
            // reverse of Up. Dropping a key or an index changes no data, so the final re-add is
            // the only step that checks existing rows.
            migrationBuilder.DropForeignKey(
                name: "FK_AccrualScheduleMonths_JournalEntries_JournalEntryId",
                table: "AccrualScheduleMonths");

            migrationBuilder.DropForeignKey(
                name: "FK_AccrualSchedules_Activities_ActivityId",
                table: "AccrualSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_AccrualSchedules_CostCenters_CostCenterId",
                table: "AccrualSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_AccrualSchedules_Employees_EmployeeId",
                table: "AccrualSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_AccrualSchedules_JournalEntries_SourceEntryId",
                table: "AccrualSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_AccrualSchedules_Partners_PartnerId",
                table: "AccrualSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_AccrualSchedules_Projects_ProjectId",
                table: "AccrualSchedules");

            migrationBuilder.DropForeignKey(
                name: "FK_AssetClosingLines_Assets_AssetId",
                table: "AssetClosingLines");

            migrationBuilder.DropForeignKey(
                name: "FK_AssetClosings_JournalEntries_JournalEntryId",
                table: "AssetClosings");

            migrationBuilder.DropForeignKey(
                name: "FK_AssetMovements_JournalEntries_JournalEntryId",
                table: "AssetMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_Assets_CostCenters_CostCenterId",
                table: "Assets");

            migrationBuilder.DropForeignKey(
                name: "FK_Assets_Projects_ProjectId",
                table: "Assets");

            // After this drop, deleting a bank rule no longer nulls RuleId on its bank lines. The
            // lines keep whatever id they held, even if it no longer exists.
            migrationBuilder.DropForeignKey(
                name: "FK_BankLines_BankRules_RuleId",
                table: "BankLines");

            migrationBuilder.DropForeignKey(
                name: "FK_BankLines_Documents_MatchedDocumentId",
                table: "BankLines");

            migrationBuilder.DropForeignKey(
                name: "FK_BankLines_JournalEntries_JournalEntryId",
                table: "BankLines");

            migrationBuilder.DropForeignKey(
                name: "FK_BankLines_Partners_PartnerId",
                table: "BankLines");

            migrationBuilder.DropForeignKey(
                name: "FK_BankRules_BankAccounts_BankAccountId",
                table: "BankRules");

            migrationBuilder.DropForeignKey(
                name: "FK_BankRules_Partners_PartnerId",
                table: "BankRules");

            migrationBuilder.DropForeignKey(
                name: "FK_BankStatements_BankAccounts_BankAccountId",
                table: "BankStatements");

            migrationBuilder.DropForeignKey(
                name: "FK_DepreciationRows_JournalEntries_JournalEntryId",
                table: "DepreciationRows");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentItems_Activities_ActivityId",
                table: "DocumentItems");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentItems_CostCenters_CostCenterId",
                table: "DocumentItems");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentItems_Documents_AdvanceDocumentId",
                table: "DocumentItems");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentItems_Employees_EmployeeId",
                table: "DocumentItems");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentItems_Projects_ProjectId",
                table: "DocumentItems");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentItems_StockItems_StockItemId",
                table: "DocumentItems");

            // Once this key is gone, DocumentPayments.BankLineId can hold ids that match no bank
            // line, because nothing checks them on insert or update.
            migrationBuilder.DropForeignKey(
                name: "FK_DocumentPayments_BankLines_BankLineId",
                table: "DocumentPayments");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentPayments_Documents_PayingDocumentId",
                table: "DocumentPayments");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentPayments_JournalEntries_JournalEntryId",
                table: "DocumentPayments");

            migrationBuilder.DropForeignKey(
                name: "FK_DocumentPayments_JournalEntries_VatEntryId",
                table: "DocumentPayments");

            migrationBuilder.DropForeignKey(
                name: "FK_Documents_CashRegisters_CashRegisterId",
                table: "Documents");

            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Documents_ConvertedToId",
                table: "Documents");

            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Documents_CreditedDocumentId",
                table: "Documents");

            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Documents_PaysDocumentId",
                table: "Documents");

            migrationBuilder.DropForeignKey(
                name: "FK_Documents_JournalEntries_JournalEntryId",
                table: "Documents");

            // This drops the NO ACTION key that Up re-added under this name. It has to be dropped
            // before the SET NULL version is added at the end of Down, because both use the same
            // constraint name.
            migrationBuilder.DropForeignKey(
                name: "FK_Documents_Partners_PartnerId",
                table: "Documents");

            migrationBuilder.DropForeignKey(
                name: "FK_InstalmentPlans_Partners_PartnerId",
                table: "InstalmentPlans");

            migrationBuilder.DropForeignKey(
                name: "FK_Instalments_JournalEntries_JournalEntryId",
                table: "Instalments");

            migrationBuilder.DropForeignKey(
                name: "FK_Instalments_JournalEntries_PaymentEntryId",
                table: "Instalments");

            // Dropping both halves of the Documents–JournalEntries loop removes the ordering rule
            // that Up introduced for inserts and deletes of linked pairs.
            migrationBuilder.DropForeignKey(
                name: "FK_JournalEntries_Documents_DocumentId",
                table: "JournalEntries");

            migrationBuilder.DropForeignKey(
                name: "FK_JournalEntries_Partners_PartnerId",
                table: "JournalEntries");

            migrationBuilder.DropForeignKey(
                name: "FK_JournalLines_Activities_ActivityId",
                table: "JournalLines");

            migrationBuilder.DropForeignKey(
                name: "FK_JournalLines_CostCenters_CostCenterId",
                table: "JournalLines");

            migrationBuilder.DropForeignKey(
                name: "FK_JournalLines_Employees_EmployeeId",
                table: "JournalLines");

            migrationBuilder.DropForeignKey(
                name: "FK_JournalLines_Partners_PartnerId",
                table: "JournalLines");

            migrationBuilder.DropForeignKey(
                name: "FK_JournalLines_Projects_ProjectId",
                table: "JournalLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OffsetAgreementLines_Documents_DocumentId",
                table: "OffsetAgreementLines");

            migrationBuilder.DropForeignKey(
                name: "FK_OffsetAgreements_JournalEntries_JournalEntryId",
                table: "OffsetAgreements");

            migrationBuilder.DropForeignKey(
                name: "FK_OffsetAgreements_Partners_PartnerId",
                table: "OffsetAgreements");

            migrationBuilder.DropForeignKey(
                name: "FK_PaymentOrderLines_Documents_DocumentId",
                table: "PaymentOrderLines");

            migrationBuilder.DropForeignKey(
                name: "FK_PaymentOrders_BankAccounts_BankAccountId",
                table: "PaymentOrders");

            migrationBuilder.DropForeignKey(
                name: "FK_Projects_Partners_PartnerId",
                table: "Projects");

            // After this drop, deleting a property definition no longer removes its
            // PropertyAssignments rows. They stay behind with a PropertyId that matches no
            // definition.
            migrationBuilder.DropForeignKey(
                name: "FK_PropertyAssignments_PropertyDefinitions_PropertyId",
                table: "PropertyAssignments");

            migrationBuilder.DropForeignKey(
                name: "FK_ReminderDocuments_Documents_DocumentId",
                table: "ReminderDocuments");

            migrationBuilder.DropForeignKey(
                name: "FK_Reminders_Documents_PenaltyInvoiceId",
                table: "Reminders");

            migrationBuilder.DropForeignKey(
                name: "FK_Reminders_Partners_PartnerId",
                table: "Reminders");

            migrationBuilder.DropForeignKey(
                name: "FK_StockInventories_StockMovements_AdjustmentMovementId",
                table: "StockInventories");

            migrationBuilder.DropForeignKey(
                name: "FK_StockInventories_Warehouses_WarehouseId",
                table: "StockInventories");

            migrationBuilder.DropForeignKey(
                name: "FK_StockInventoryLines_StockItems_StockItemId",
                table: "StockInventoryLines");

            // After this drop, deleting a partner no longer nulls DefaultSupplierId on stock
            // items, and the column can keep a deleted partner's id.
            migrationBuilder.DropForeignKey(
                name: "FK_StockItems_Partners_DefaultSupplierId",
                table: "StockItems");

            migrationBuilder.DropForeignKey(
                name: "FK_StockMovementLines_StockItems_StockItemId",
                table: "StockMovementLines");

            migrationBuilder.DropForeignKey(
                name: "FK_StockMovements_Documents_DocumentId",
                table: "StockMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_StockMovements_JournalEntries_JournalEntryId",
                table: "StockMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_StockMovements_Partners_PartnerId",
                table: "StockMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_StockMovements_Warehouses_WarehouseId",
                table: "StockMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_SzcpTemplateItems_Activities_ActivityId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropForeignKey(
                name: "FK_SzcpTemplateItems_CostCenters_CostCenterId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropForeignKey(
                name: "FK_SzcpTemplateItems_Employees_EmployeeId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropForeignKey(
                name: "FK_SzcpTemplateItems_Projects_ProjectId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropForeignKey(
                name: "FK_TravelOrders_JournalEntries_AdvanceJournalEntryId",
                table: "TravelOrders");

            migrationBuilder.DropForeignKey(
                name: "FK_TravelOrders_JournalEntries_SettlementJournalEntryId",
                table: "TravelOrders");

            migrationBuilder.DropForeignKey(
                name: "FK_TravelOrders_Vehicles_VehicleId",
                table: "TravelOrders");

            migrationBuilder.DropForeignKey(
                name: "FK_TripLogs_Vehicles_VehicleId",
                table: "TripLogs");

            // After this drop, deleting a user leaves its UserCompanies rows in place instead of
            // cascading to them.
            migrationBuilder.DropForeignKey(
                name: "FK_UserCompanies_Users_UserId",
                table: "UserCompanies");

            // After this drop, deleting a user group no longer sets GroupId to null on its users.
            migrationBuilder.DropForeignKey(
                name: "FK_Users_UserGroups_GroupId",
                table: "Users");

            migrationBuilder.DropForeignKey(
                name: "FK_ValuableMovements_JournalEntries_JournalEntryId",
                table: "ValuableMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_ValuableMovements_Partners_PartnerId",
                table: "ValuableMovements");

            migrationBuilder.DropForeignKey(
                name: "FK_ValuableMovements_ValuableTypes_TypeId",
                table: "ValuableMovements");

            // This is the last key Down drops. None of the keys Up added remain after it, so every
            // index below can be removed without affecting any constraint.
            migrationBuilder.DropForeignKey(
                name: "FK_VatClosings_JournalEntries_TransferEntryId",
                table: "VatClosings");

            // Index drops follow the same sequence as the creates in Up. Each drop names an index
            // Up created, so Down only succeeds against a database in the state Up leaves behind.
            migrationBuilder.DropIndex(
                name: "IX_VatClosings_TransferEntryId",
                table: "VatClosings");

            migrationBuilder.DropIndex(
                name: "IX_ValuableMovements_JournalEntryId",
                table: "ValuableMovements");

            migrationBuilder.DropIndex(
                name: "IX_ValuableMovements_PartnerId",
                table: "ValuableMovements");

            migrationBuilder.DropIndex(
                name: "IX_ValuableMovements_TypeId",
                table: "ValuableMovements");

            migrationBuilder.DropIndex(
                name: "IX_Users_GroupId",
                table: "Users");

            migrationBuilder.DropIndex(
                name: "IX_TripLogs_VehicleId",
                table: "TripLogs");

            migrationBuilder.DropIndex(
                name: "IX_TravelOrders_AdvanceJournalEntryId",
                table: "TravelOrders");

            migrationBuilder.DropIndex(
                name: "IX_TravelOrders_SettlementJournalEntryId",
                table: "TravelOrders");

            migrationBuilder.DropIndex(
                name: "IX_TravelOrders_VehicleId",
                table: "TravelOrders");

            migrationBuilder.DropIndex(
                name: "IX_SzcpTemplateItems_ActivityId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropIndex(
                name: "IX_SzcpTemplateItems_CostCenterId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropIndex(
                name: "IX_SzcpTemplateItems_EmployeeId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropIndex(
                name: "IX_SzcpTemplateItems_ProjectId",
                table: "SzcpTemplateItems");

            migrationBuilder.DropIndex(
                name: "IX_StockMovements_DocumentId",
                table: "StockMovements");

            migrationBuilder.DropIndex(
                name: "IX_StockMovements_JournalEntryId",
                table: "StockMovements");

            migrationBuilder.DropIndex(
                name: "IX_StockMovements_PartnerId",
                table: "StockMovements");

            migrationBuilder.DropIndex(
                name: "IX_StockMovements_WarehouseId",
                table: "StockMovements");

            migrationBuilder.DropIndex(
                name: "IX_StockMovementLines_StockItemId",
                table: "StockMovementLines");

            migrationBuilder.DropIndex(
                name: "IX_StockItems_DefaultSupplierId",
                table: "StockItems");

            migrationBuilder.DropIndex(
                name: "IX_StockInventoryLines_StockItemId",
                table: "StockInventoryLines");

            migrationBuilder.DropIndex(
                name: "IX_StockInventories_AdjustmentMovementId",
                table: "StockInventories");

            migrationBuilder.DropIndex(
                name: "IX_StockInventories_WarehouseId",
                table: "StockInventories");

            migrationBuilder.DropIndex(
                name: "IX_Reminders_PartnerId",
                table: "Reminders");

            migrationBuilder.DropIndex(
                name: "IX_Reminders_PenaltyInvoiceId",
                table: "Reminders");

            migrationBuilder.DropIndex(
                name: "IX_ReminderDocuments_DocumentId",
                table: "ReminderDocuments");

            migrationBuilder.DropIndex(
                name: "IX_Projects_PartnerId",
                table: "Projects");

            migrationBuilder.DropIndex(
                name: "IX_PaymentOrders_BankAccountId",
                table: "PaymentOrders");

            migrationBuilder.DropIndex(
                name: "IX_PaymentOrderLines_DocumentId",
                table: "PaymentOrderLines");

            migrationBuilder.DropIndex(
                name: "IX_OffsetAgreements_JournalEntryId",
                table: "OffsetAgreements");

            migrationBuilder.DropIndex(
                name: "IX_OffsetAgreements_PartnerId",
                table: "OffsetAgreements");

            migrationBuilder.DropIndex(
                name: "IX_OffsetAgreementLines_DocumentId",
                table: "OffsetAgreementLines");

            migrationBuilder.DropIndex(
                name: "IX_JournalLines_ActivityId",
                table: "JournalLines");

            migrationBuilder.DropIndex(
                name: "IX_JournalLines_EmployeeId",
                table: "JournalLines");

            migrationBuilder.DropIndex(
                name: "IX_JournalLines_PartnerId",
                table: "JournalLines");

            // JournalEntries.DocumentId loses its index here. From now on, deleting a document
            // would have to scan JournalEntries if a key on this column were ever added again.
            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_DocumentId",
                table: "JournalEntries");

            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_PartnerId",
                table: "JournalEntries");

            migrationBuilder.DropIndex(
                name: "IX_Instalments_JournalEntryId",
                table: "Instalments");

            migrationBuilder.DropIndex(
                name: "IX_Instalments_PaymentEntryId",
                table: "Instalments");

            migrationBuilder.DropIndex(
                name: "IX_InstalmentPlans_PartnerId",
                table: "InstalmentPlans");

            // Down drops the five Documents indexes that Up created. The index behind
            // Documents.PartnerId is not touched here, because Up did not create it.
            migrationBuilder.DropIndex(
                name: "IX_Documents_CashRegisterId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_Documents_ConvertedToId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_Documents_CreditedDocumentId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_Documents_JournalEntryId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_Documents_PaysDocumentId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_DocumentPayments_BankLineId",
                table: "DocumentPayments");

            migrationBuilder.DropIndex(
                name: "IX_DocumentPayments_JournalEntryId",
                table: "DocumentPayments");

            migrationBuilder.DropIndex(
                name: "IX_DocumentPayments_PayingDocumentId",
                table: "DocumentPayments");

            migrationBuilder.DropIndex(
                name: "IX_DocumentPayments_VatEntryId",
                table: "DocumentPayments");

            migrationBuilder.DropIndex(
                name: "IX_DocumentItems_ActivityId",
                table: "DocumentItems");

            migrationBuilder.DropIndex(
                name: "IX_DocumentItems_AdvanceDocumentId",
                table: "DocumentItems");

            migrationBuilder.DropIndex(
                name: "IX_DocumentItems_CostCenterId",
                table: "DocumentItems");

            migrationBuilder.DropIndex(
                name: "IX_DocumentItems_EmployeeId",
                table: "DocumentItems");

            migrationBuilder.DropIndex(
                name: "IX_DocumentItems_ProjectId",
                table: "DocumentItems");

            migrationBuilder.DropIndex(
                name: "IX_DocumentItems_StockItemId",
                table: "DocumentItems");

            migrationBuilder.DropIndex(
                name: "IX_DepreciationRows_JournalEntryId",
                table: "DepreciationRows");

            migrationBuilder.DropIndex(
                name: "IX_BankStatements_BankAccountId",
                table: "BankStatements");

            migrationBuilder.DropIndex(
                name: "IX_BankRules_BankAccountId",
                table: "BankRules");

            migrationBuilder.DropIndex(
                name: "IX_BankRules_PartnerId",
                table: "BankRules");

            migrationBuilder.DropIndex(
                name: "IX_BankLines_JournalEntryId",
                table: "BankLines");

            migrationBuilder.DropIndex(
                name: "IX_BankLines_MatchedDocumentId",
                table: "BankLines");

            migrationBuilder.DropIndex(
                name: "IX_BankLines_PartnerId",
                table: "BankLines");

            migrationBuilder.DropIndex(
                name: "IX_BankLines_RuleId",
                table: "BankLines");

            migrationBuilder.DropIndex(
                name: "IX_Assets_CostCenterId",
                table: "Assets");

            migrationBuilder.DropIndex(
                name: "IX_Assets_ProjectId",
                table: "Assets");

            migrationBuilder.DropIndex(
                name: "IX_AssetMovements_JournalEntryId",
                table: "AssetMovements");

            migrationBuilder.DropIndex(
                name: "IX_AssetClosings_JournalEntryId",
                table: "AssetClosings");

            migrationBuilder.DropIndex(
                name: "IX_AssetClosingLines_AssetId",
                table: "AssetClosingLines");

            migrationBuilder.DropIndex(
                name: "IX_AccrualSchedules_ActivityId",
                table: "AccrualSchedules");

            migrationBuilder.DropIndex(
                name: "IX_AccrualSchedules_CostCenterId",
                table: "AccrualSchedules");

            migrationBuilder.DropIndex(
                name: "IX_AccrualSchedules_EmployeeId",
                table: "AccrualSchedules");

            migrationBuilder.DropIndex(
                name: "IX_AccrualSchedules_PartnerId",
                table: "AccrualSchedules");

            migrationBuilder.DropIndex(
                name: "IX_AccrualSchedules_ProjectId",
                table: "AccrualSchedules");

            migrationBuilder.DropIndex(
                name: "IX_AccrualSchedules_SourceEntryId",
                table: "AccrualSchedules");

            // This is the last index Down drops. Only the restored key on Documents.PartnerId
            // follows.
            migrationBuilder.DropIndex(
                name: "IX_AccrualScheduleMonths_JournalEntryId",
                table: "AccrualScheduleMonths");

            // This re-adds the key dropped above with SET NULL, which Up had replaced by NO
            // ACTION. For example, deleting partner 7 once again writes NULL into PartnerId on the
            // documents that named it, as long as no other NO ACTION key blocks the delete. Until
            // the drop above, the NO ACTION key enforced this same column, so the row check run by
            // this statement covers rows that already matched Partners.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_Partners_PartnerId",
                table: "Documents",
                column: "PartnerId",
                principalTable: "Partners",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }
    }
}
