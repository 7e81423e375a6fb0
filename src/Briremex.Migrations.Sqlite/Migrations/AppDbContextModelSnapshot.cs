using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    partial class AppDbContextModelSnapshot : ModelSnapshot
    {
                /// <summary>
                /// EF Core compares this model with the current entity configuration when the next
                /// migration is added. A hand edit here changes what that migration contains.
                /// Entities are declared first, then relationships, then navigations.
                /// </summary>
                protected override void BuildModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    // Records which EF Core build produced this model.
                    modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

                    // Account rows are scoped by CompanyId. The same Number may appear under
                    // different companies.
                    modelBuilder.Entity("Briremex.Api.Domain.Account", b =>
                        {
                            // EF Core assigns a new Guid to Id when the entity is added without
                            // one. Guids are stored as TEXT on SQLite.
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("BalanceSheetRow")
                                .HasColumnType("TEXT");

                            b.Property<string>("CarryOverAccount")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("FinancialAnalysisGroup")
                                .HasColumnType("TEXT");

                            b.Property<string>("ForeignName")
                                .HasColumnType("TEXT");

                            b.Property<string>("IncomeStatementRow")
                                .HasColumnType("TEXT");

                            b.Property<string>("IncomeTaxLine")
                                .HasColumnType("TEXT");

                            // Booleans map to INTEGER and are stored as 0 or 1.
                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsAnalytic")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsClosingAccount")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsCorrective")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsInternal")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsNonTax")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsSaldoOther")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsSaldoPayable")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsSaldoReceivable")
                                .HasColumnType("INTEGER");

                            // IsRequired makes the column NOT NULL. Properties without it accept
                            // NULL.
                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // Stored as an integer. Any change to the numbering of its values
                            // changes how existing rows read.
                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // Unique per company: a second account with the same CompanyId and
                            // Number fails to insert.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("Accounts");
                        });

                    // The only index is the key, and nothing ties CompanyId to Companies at the
                    // database level. CancelledAt is nullable. ClosedThrough and CreatedAt are
                    // required.
                    modelBuilder.Entity("Briremex.Api.Domain.AccountingClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // DateOnly values are stored as TEXT.
                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("EntryCount")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("AccountingClosings");
                        });

                    // All six references are optional and use ClientNoAction. Deleting a
                    // referenced activity, cost center, employee, partner, project or journal
                    // entry fails while a schedule still points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccrualAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("TEXT");

                            // SourceEntryId points at a journal entry. It is nullable, so a
                            // schedule may have no source entry.
                            b.Property<Guid?>("SourceEntryId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Text")
                                .HasColumnType("TEXT");

                            // Each optional foreign key below gets its own index.
                            b.HasKey("Id");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("SourceEntryId");

                            b.ToTable("AccrualSchedules");
                        });

                    // Each month row belongs to one schedule through ScheduleId and is deleted
                    // with it. JournalEntryId stays NULL until a journal entry is linked.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualScheduleMonth", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            // Precision 18,4 is part of the model only. The column is plain TEXT,
                            // so SQLite stores the decimal string as written without checking
                            // digits or scale.
                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Month")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("ScheduleId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            // Backs the cascade from AccrualSchedule to its Months.
                            b.HasIndex("ScheduleId");

                            b.ToTable("AccrualScheduleMonths");
                        });

                    // Code is unique per company. Name is required. Note is optional.
                    modelBuilder.Entity("Briremex.Api.Domain.Activity", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second activity with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Activities");
                        });

                    // API keys belong to a company. CreatedByUserId is optional and is cleared
                    // when that user is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.ApiKey", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CreatedByUserId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ExpiresAt")
                                .HasColumnType("TEXT");

                            // HasMaxLength is recorded in the model, but the column type is plain
                            // TEXT. SQLite stores longer strings without error, so the 64 limit
                            // holds only where the application checks it.
                            b.Property<string>("KeyHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("LastUsedAt")
                                .HasColumnType("TEXT");

                            // Name is limited to 80 characters in the model only, as above.
                            b.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(80)
                                .HasColumnType("TEXT");

                            // Prefix is limited to 16 characters in the model only.
                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("TEXT");

                            // RevokedAt and ExpiresAt are nullable. A key with neither set has no
                            // end date recorded.
                            b.Property<DateTime?>("RevokedAt")
                                .HasColumnType("TEXT");

                            // Scope is stored as an integer. Renumbering its values changes how
                            // stored keys read.
                            b.Property<int>("Scope")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId");

                            b.HasIndex("CreatedByUserId");

                            // Unique across the whole table, not per company. Two keys with the
                            // same hash cannot both be stored.
                            b.HasIndex("KeyHash")
                                .IsUnique();

                            // The null schema means no schema, which SQLite does not have anyway.
                            b.ToTable("ApiKeys", (string)null);
                        });

                    // Assets are unique per company by InventoryNumber. CostCenterId and ProjectId
                    // are optional and use ClientNoAction. Movements and the depreciation Plan are
                    // deleted with the asset.
                    modelBuilder.Entity("Briremex.Api.Domain.Asset", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            // AccountingYears and TaxYears are separate required integers.
                            b.Property<int>("AccountingYears")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("AcquisitionDate")
                                .HasColumnType("TEXT");

                            // Amounts use precision 18,4 in the model and are stored as TEXT.
                            b.Property<decimal>("AcquisitionPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("AssetAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("DepreciationAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // DisposalDate is nullable, so an asset still in use has no disposal
                            // date.
                            b.Property<DateOnly?>("DisposalDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("ExpenseAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // Group, Method and Status are stored as integers.
                            b.Property<int>("Group")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("InServiceDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("InventoryNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsLeasedOut")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsPersonalUse")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Kp")
                                .HasColumnType("TEXT");

                            b.Property<string>("Location")
                                .HasColumnType("TEXT");

                            b.Property<string>("Manufacturer")
                                .HasColumnType("TEXT");

                            b.Property<int>("Method")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("OpeningAccountingDepreciation")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // OpeningDepreciationYear and ProductionYear are nullable integers.
                            // The opening depreciation amounts beside them are required.
                            b.Property<int?>("OpeningDepreciationYear")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("OpeningTaxDepreciation")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int?>("ProductionYear")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("TEXT");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<string>("TaxClassItem")
                                .HasColumnType("TEXT");

                            b.Property<int>("TaxYears")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("ProjectId");

                            // A second asset with the same CompanyId and InventoryNumber fails to
                            // insert.
                            b.HasIndex("CompanyId", "InventoryNumber")
                                .IsUnique();

                            b.ToTable("Assets");
                        });

                    // JournalEntryId and JournalEntryNumber are both nullable and are not tied
                    // together by the schema. The journal entry reference uses ClientNoAction.
                    // Lines are deleted with the closing.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("AssetCount")
                                .HasColumnType("INTEGER");

                            // CancelledAt is nullable. ClosedThrough and CreatedAt are required.
                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<int?>("JournalEntryNumber")
                                .HasColumnType("INTEGER");

                            // Kind is stored as an integer.
                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("AssetClosings");
                        });

                    // Each line belongs to one closing and is deleted with it. AssetId uses
                    // ClientNoAction, so an asset referenced by a closing line cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosingLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("AssetClosingId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("TEXT");

                            // Year is a required integer. No unique index covers AssetId and Year.
                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("AssetClosingId");

                            b.HasIndex("AssetId");

                            b.ToTable("AssetClosingLines");
                        });

                    // Movements belong to an asset and are deleted with it. JournalEntryId is
                    // optional and uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            // Generated is a required boolean stored as 0 or 1.
                            b.Property<bool>("Generated")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Text")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // Type is stored as an integer.
                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("AssetId");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("AssetMovements");
                        });

                    // CompanyId is nullable, so audit entries can exist without a company. No
                    // foreign keys are declared, and EntityId is a string, so it can hold any kind
                    // of key.
                    modelBuilder.Entity("Briremex.Api.Domain.AuditEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Action")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("At")
                                .HasColumnType("TEXT");

                            b.Property<string>("Changes")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // CommandId, DeviceSessionId and OccurredAt are optional.
                            b.Property<Guid?>("CommandId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DeviceSessionId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Entity")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("EntityId")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Label")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("OccurredAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Origin")
                                .HasColumnType("TEXT");

                            b.Property<string>("User")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Composite index on CompanyId then At, used for per-company reads
                            // ordered or filtered by time.
                            b.HasIndex("CompanyId", "At");

                            b.ToTable("AuditEntries");
                        });

                    // No index besides the key. Nothing in the schema limits IsDefault to one
                    // account per company.
                    modelBuilder.Entity("Briremex.Api.Domain.BankAccount", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumberLegacy")
                                .HasColumnType("TEXT");

                            b.Property<string>("BankCode")
                                .HasColumnType("TEXT");

                            b.Property<string>("BankName")
                                .HasColumnType("TEXT");

                            b.Property<string>("Bic")
                                .HasColumnType("TEXT");

                            b.Property<string>("Branch")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Iban")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // OpeningBalance uses precision 18,4 in the model and is stored as
                            // TEXT.
                            b.Property<decimal>("OpeningBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // SequenceNo is a required integer with no uniqueness.
                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("StatementPrefix")
                                .HasColumnType("TEXT");

                            b.Property<string>("Swift")
                                .HasColumnType("TEXT");

                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.ToTable("BankAccounts");
                        });

                    // Lines belong to a bank statement and are deleted with it. Journal entry,
                    // matched document and partner references use ClientNoAction. RuleId is
                    // cleared when the rule is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.BankLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // AmountEur and ExchangeRate are nullable, unlike Amount.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("BankStatementId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterpartyIban")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterpartyName")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // ExternalId is limited to 64 characters in the model only.
                            b.Property<string>("ExternalId")
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            // MatchedBy is limited to 32 characters in the model only.
                            b.Property<string>("MatchedBy")
                                .HasMaxLength(32)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("MatchedDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("MatchedDocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Message")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("RuleId")
                                .HasColumnType("TEXT");

                            b.Property<string>("RuleName")
                                .HasColumnType("TEXT");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("TEXT");

                            // Status is stored as an integer.
                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Text")
                                .HasColumnType("TEXT");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("BankStatementId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("MatchedDocumentId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("RuleId");

                            // Unique only among rows whose ExternalId is not NULL. Lines without
                            // an ExternalId may repeat within a statement. A second line with the
                            // same statement and ExternalId fails to insert.
                            b.HasIndex("BankStatementId", "ExternalId")
                                .IsUnique()
                                .HasFilter("\"ExternalId\" IS NOT NULL");

                            b.ToTable("BankLines");
                        });

                    // BankAccountId and PartnerId are optional and use ClientNoAction. Direction,
                    // Field and Operator are stored as integers.
                    modelBuilder.Entity("Briremex.Api.Domain.BankRule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("BankAccountId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Direction")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Field")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<int>("Operator")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Text")
                                .HasColumnType("TEXT");

                            b.Property<string>("Value")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.HasIndex("PartnerId");

                            // Not unique, so two rules of a company may share a SequenceNo.
                            b.HasIndex("CompanyId", "SequenceNo");

                            b.ToTable("BankRules");
                        });

                    // BankAccountId is required and uses ClientNoAction, so a bank account with
                    // statements cannot be deleted. Lines are deleted with their statement.
                    modelBuilder.Entity("Briremex.Api.Domain.BankStatement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("BankAccountId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ClosingBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("OpeningBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("SourceFileName")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("StatementDate")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            // Not unique: the same Number may repeat for one company and bank
                            // account.
                            b.HasIndex("CompanyId", "BankAccountId", "Number");

                            b.ToTable("BankStatements");
                        });

                    // No foreign keys or secondary indexes. Time is an optional TimeOnly stored as
                    // TEXT, so an event can have a date without a time.
                    modelBuilder.Entity("Briremex.Api.Domain.CalendarEvent", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CreatedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<bool>("Done")
                                .HasColumnType("INTEGER");

                            // Kind is stored as an integer.
                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<TimeOnly?>("Time")
                                .HasColumnType("TEXT");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("CalendarEvents");
                        });

                    // Revision is a plain column here, not a concurrency token, so EF Core does
                    // not compare it on update. No foreign keys or indexes are declared.
                    modelBuilder.Entity("Briremex.Api.Domain.CashJournalRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("AccountId")
                                .HasColumnType("TEXT");

                            b.Property<string>("AllocationsJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // AmountEur is nullable.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("Revision")
                                .HasColumnType("TEXT");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("SourceId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("CashJournalRecords");
                        });

                    // Code is unique per company. ClosedThrough, RevaluedAt and RevaluedRate are
                    // nullable.
                    modelBuilder.Entity("Briremex.Api.Domain.CashRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // ClosedThrough is NULL for a register with no closing date recorded.
                            b.Property<DateOnly?>("ClosedThrough")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // Valuation is stored as an integer.
                            b.Property<int>("Valuation")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second register with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CashRegisters");
                        });

                    // CashRegisterId is required and uses ClientNoAction. FxEvidenceJson is
                    // nullable, so rows written without it hold NULL.
                    modelBuilder.Entity("Briremex.Api.Domain.CashRegisterClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CashRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ClosedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // The four EUR amounts use precision 18,4 in the model and are stored
                            // as TEXT.
                            b.Property<decimal>("ClosingEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ExpenseEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("From")
                                .HasColumnType("TEXT");

                            b.Property<string>("FxEvidenceJson")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("IncomeEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<int>("Number")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("OpeningEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // ReopenedAt and ReopenedBy are nullable. ClosedAt and ClosedBy are
                            // required.
                            b.Property<DateTime?>("ReopenedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ReopenedBy")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("To")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.ToTable("CashRegisterClosings");
                        });

                    // Company holds per-company settings. DefaultPriceLevelId is cleared when that
                    // price level is deleted. OrganizationId uses ClientNoAction. FiscalYears are
                    // deleted with the company.
                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            // AccountingSystem, AccountingUnitType and the other int settings are
                            // stored as integers. Renumbering their values changes how stored
                            // companies read.
                            b.Property<int>("AccountingSystem")
                                .HasColumnType("INTEGER");

                            b.Property<int>("AccountingUnitType")
                                .HasColumnType("INTEGER");

                            b.Property<int>("AnalyticDigits")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime?>("ArchivedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("AssetDepreciationMonths")
                                .HasColumnType("INTEGER");

                            b.Property<int>("AutoPostOnIssue")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("AutoStockIssueOnIssue")
                                .HasColumnType("INTEGER");

                            b.Property<string>("City")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DefaultPriceLevelId")
                                .HasColumnType("TEXT");

                            // DeletedAt, DeletedBy and ArchivedAt are nullable and do not remove
                            // the row.
                            b.Property<DateTime?>("DeletedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("DeletedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("Dic")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("EInvoiceInfo")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .HasColumnType("TEXT");

                            b.Property<int>("FiscalYearStartMonth")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("FxDiffInTaxBase")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Iban")
                                .HasColumnType("TEXT");

                            b.Property<string>("IcDph")
                                .HasColumnType("TEXT");

                            b.Property<string>("Ico")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("ImportEnabled")
                                .HasColumnType("INTEGER");

                            b.Property<int>("IncomeTaxAdvancePeriod")
                                .HasColumnType("INTEGER");

                            // IncomeTaxRatePercent is nullable. The other decimal settings are
                            // required.
                            b.Property<decimal?>("IncomeTaxRatePercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("InterestRatePerDay")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("IntrastatArrivalThreshold")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("IntrastatDispatchThreshold")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("IntrastatEnabled")
                                .HasColumnType("INTEGER");

                            b.Property<string>("InvoiceTextAbove")
                                .HasColumnType("TEXT");

                            b.Property<string>("InvoiceTextBelow")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsDemo")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("INTEGER");

                            b.Property<int>("IssuedInvoiceDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("LegalForm")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // Logo is an optional BLOB, with LogoContentType stored as separate
                            // text.
                            b.Property<byte[]>("Logo")
                                .HasColumnType("BLOB");

                            b.Property<string>("LogoContentType")
                                .HasColumnType("TEXT");

                            b.Property<bool>("ManualDocumentNumbers")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("PayrollEnabled")
                                .HasColumnType("INTEGER");

                            b.Property<string>("PeppolId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Phone")
                                .HasColumnType("TEXT");

                            b.Property<int>("ReceivedInvoiceDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("RegisterEntry")
                                .HasColumnType("TEXT");

                            b.Property<string>("Signature")
                                .HasColumnType("TEXT");

                            b.Property<string>("SkNace")
                                .HasColumnType("TEXT");

                            b.Property<string>("Street")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("TaxOfficeCode")
                                .HasColumnType("TEXT");

                            // VatCoefficient uses precision 18,4 in the model and is stored as
                            // TEXT.
                            b.Property<decimal>("VatCoefficient")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("INTEGER");

                            b.Property<int>("VatPeriod")
                                .HasColumnType("INTEGER");

                            b.Property<string>("VatRegistration")
                                .HasColumnType("TEXT");

                            b.Property<int>("VehicleTaxAdvancePeriod")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Web")
                                .HasColumnType("TEXT");

                            b.Property<string>("Zip")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Backs the SetNull on DefaultPriceLevelId.
                            b.HasIndex("DefaultPriceLevelId");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Companies");
                        });

                    // Complaints carry two unique keys per company: Number, and Year with
                    // Sequence. All four optional references are cleared when their target is
                    // deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CreditNoteId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CreditNoteNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("DeadlineAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ItemDescription")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("TEXT");

                            // Resolution is a nullable integer. Status is required.
                            b.Property<int?>("Resolution")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("Sequence")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("SourceDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("SourceDocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CreditNoteId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("SourceDocumentId");

                            b.HasIndex("StockItemId");

                            // A second complaint with the same CompanyId and Number fails to
                            // insert.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            // Separately, CompanyId, Year and Sequence must be unique. Both
                            // indexes have to hold for an insert to succeed.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("Complaints");
                        });

                    // Findings belong to a control run and are deleted with it. FixId and EntityId
                    // are plain nullable columns with no foreign key.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Area")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Detail")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("TEXT");

                            b.Property<string>("EntityType")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("FixId")
                                .HasColumnType("TEXT");

                            b.Property<string>("FixRoute")
                                .HasColumnType("TEXT");

                            b.Property<string>("HowItShows")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("HowToFix")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("Ignored")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("RunId")
                                .HasColumnType("TEXT");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            // Severity is stored as an integer.
                            b.Property<int>("Severity")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Not unique: two findings of one run may share a SequenceNo.
                            b.HasIndex("RunId", "SequenceNo");

                            b.ToTable("ControlFindings");
                        });

                    // Fixes belong to a control run and are deleted with it. FindingId and
                    // JournalEntryId are plain columns with no foreign key.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlFix", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("After")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Before")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("TEXT");

                            b.Property<string>("EntityType")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("FindingId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("FixedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("FixedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("RunId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("RunId");

                            b.ToTable("ControlFixes");
                        });

                    // EntityId is nullable. The index is not unique, so the same company, code and
                    // entity may be stored more than once.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlIgnore", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code", "EntityId");

                            b.ToTable("ControlIgnores");
                        });

                    // From and To are nullable dates. Findings and fixes of a run are deleted with
                    // it.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlRun", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Codes")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("FindingCount")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("From")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("RunAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("RunBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("To")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("ControlRuns");
                        });

                    // Code is unique per company.
                    modelBuilder.Entity("Briremex.Api.Domain.CostCenter", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second cost center with the same CompanyId and Code fails to
                            // insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CostCenters");
                        });

                    // Rows belong to an asset through its Plan collection and are deleted with it.
                    // JournalEntryId is optional and uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AccountingAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("Posted")
                                .HasColumnType("INTEGER");

                            // The decimal amounts use precision 18,4 in the model and are stored
                            // as TEXT.
                            b.Property<decimal>("PostedAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ResidualAfter")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TaxAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("TaxApplied")
                                .HasColumnType("INTEGER");

                            // Year is required. No unique index covers AssetId and Year.
                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("AssetId");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("DepreciationRows");
                        });

                    // Sessions belong to a user and are deleted with that user. TokenHash is
                    // unique. PreviousTokenHash is indexed but not unique.
                    modelBuilder.Entity("Briremex.Api.Domain.DeviceSession", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("AddressMailSentAt")
                                .HasColumnType("TEXT");

                            b.Property<bool>("AuditReplication")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("LastSeenAt")
                                .HasColumnType("TEXT");

                            // The max lengths here (2, 64, 80, 16, 32, 320) are recorded in the
                            // model only. SQLite stores longer TEXT without error.
                            b.Property<string>("LastSeenCountry")
                                .HasMaxLength(2)
                                .HasColumnType("TEXT");

                            b.Property<string>("LastSeenIp")
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("LastSequenceAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(80)
                                .HasColumnType("TEXT");

                            b.Property<string>("Platform")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("TEXT");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("TEXT");

                            // PreviousTokenHash and PreviousValidUntil are nullable.
                            b.Property<string>("PreviousTokenHash")
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("PreviousValidUntil")
                                .HasColumnType("TEXT");

                            b.Property<bool>("ReplicaEnabled")
                                .HasColumnType("INTEGER");

                            b.Property<string>("RevokeReason")
                                .HasMaxLength(32)
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("RevokedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("RevokedBy")
                                .HasMaxLength(320)
                                .HasColumnType("TEXT");

                            b.Property<string>("ShellVersion")
                                .HasMaxLength(32)
                                .HasColumnType("TEXT");

                            // TokenHash is required.
                            b.Property<string>("TokenHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("UserId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("WipeRequested")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // Not unique, so more than one session may carry the same previous
                            // hash.
                            b.HasIndex("PreviousTokenHash");

                            // A second session with the same TokenHash fails to insert.
                            b.HasIndex("TokenHash")
                                .IsUnique();

                            b.HasIndex("UserId");

                            // The null schema means no schema.
                            b.ToTable("DeviceSessions", (string)null);
                        });

                    // The widest entity. Most references use ClientNoAction, including the three
                    // self-references ConvertedToId, CreditedDocumentId and PaysDocumentId. Items
                    // and Payments are deleted with the document.
                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("AccountingDate")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ConvertedToId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ConvertedToNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterAccount")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CreditedDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CreditedDocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("CustomsConfirmed")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("DeliveryDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("TEXT");

                            // EkasaPaidBy is a nullable integer.
                            b.Property<int?>("EkasaPaidBy")
                                .HasColumnType("INTEGER");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("EkasaSentAt")
                                .HasColumnType("TEXT");

                            // ExchangeRate is required. The Rounding, PaidAmount and total amounts
                            // likewise use precision 18,4 and are stored as TEXT.
                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("ExternalNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("ImportKey")
                                .HasColumnType("TEXT");

                            // IntrastatDeliveryTerms is limited to 3 characters, and
                            // IntrastatTransactionKind below to 2, in the model only.
                            b.Property<string>("IntrastatDeliveryTerms")
                                .HasMaxLength(3)
                                .HasColumnType("TEXT");

                            b.Property<bool>("IntrastatExcluded")
                                .HasColumnType("INTEGER");

                            b.Property<string>("IntrastatTransactionKind")
                                .HasMaxLength(2)
                                .HasColumnType("TEXT");

                            b.Property<int?>("IntrastatTransportMode")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsEkasaSummary")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsOpeningItem")
                                .HasColumnType("INTEGER");

                            // IsSimplifiedInvoice is a nullable boolean, so it has three states:
                            // NULL, 0 and 1.
                            b.Property<bool?>("IsSimplifiedInvoice")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("IssueDate")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            // LegacyId is a nullable 64-bit integer stored as INTEGER.
                            b.Property<long?>("LegacyId")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // OfflineLeaseId is a plain nullable column with no foreign key.
                            b.Property<Guid?>("OfflineLeaseId")
                                .HasColumnType("TEXT");

                            b.Property<string>("OrderNumber")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("PaidAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerCity")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerCode")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerCountry")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerDic")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerIcDph")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerIco")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerStreet")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerZip")
                                .HasColumnType("TEXT");

                            b.Property<int>("PaymentMethod")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PaysDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PaysDocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<bool>("PendingIssue")
                                .HasColumnType("INTEGER");

                            b.Property<string>("ProvisionalRef")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("ReceivedDate")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // SearchKey is required and indexed on its own below.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<string>("SupplierIban")
                                .HasColumnType("TEXT");

                            // SvClosingNo and VatClosingNo are nullable integers with no foreign
                            // key.
                            b.Property<int?>("SvClosingNo")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("TaxDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("TextAbove")
                                .HasColumnType("TEXT");

                            b.Property<string>("TextBelow")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Transport")
                                .HasColumnType("TEXT");

                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("VatApplyDate")
                                .HasColumnType("TEXT");

                            b.Property<int?>("VatClosingNo")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("VatLocked")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("VatNotApplied")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("ConvertedToId");

                            b.HasIndex("CreditedDocumentId");

                            b.HasIndex("EkasaRegisterId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PaysDocumentId");

                            // Non-unique index on SearchKey.
                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "EkasaRegisterId");

                            b.HasIndex("CompanyId", "ImportKey");

                            // Not unique: the same company, type and number may appear more than
                            // once.
                            b.HasIndex("CompanyId", "Type", "Number");

                            b.ToTable("Documents");
                        });

                    // DocumentId is required but has no foreign key, so log rows survive deletion
                    // of the document.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentEmailLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AttachmentName")
                                .HasColumnType("TEXT");

                            b.Property<string>("Cc")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Error")
                                .HasColumnType("TEXT");

                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("SentAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("To")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Composite index for per-company lookup by document.
                            b.HasIndex("CompanyId", "DocumentId");

                            b.ToTable("DocumentEmailLogs");
                        });

                    // Items belong to a document and are deleted with it. AdvanceDocumentId is a
                    // second, optional document reference using ClientNoAction, as do all the
                    // other references.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("AdvanceDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("DiscountPercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // LineNo has no uniqueness within a document.
                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // Vat and VatRate are separate decimals. VatRateCode is required text.
                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("VatSumType")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("ActivityId");

                            b.HasIndex("AdvanceDocumentId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("StockItemId");

                            b.ToTable("DocumentItems");
                        });

                    // Payments belong to a document and are deleted with it. BankLineId,
                    // JournalEntryId, PayingDocumentId and VatEntryId are optional and use
                    // ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentPayment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // AmountEur is nullable. FxDifference and VatAmount are required.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("BankLineId")
                                .HasColumnType("TEXT");

                            b.Property<string>("BankStatementNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("FxDifference")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            // Method is stored as an integer.
                            b.Property<int>("Method")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PayingDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VatAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("VatEntryId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("BankLineId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PayingDocumentId");

                            b.HasIndex("VatEntryId");

                            b.ToTable("DocumentPayments");
                        });

                    // At most one payload per document within a company. The payload is deleted
                    // with its document. Content is a required BLOB.
                    modelBuilder.Entity("Briremex.Api.Domain.EInvoicePayload", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<byte[]>("Content")
                                .IsRequired()
                                .HasColumnType("BLOB");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("TEXT");

                            // FileName (260), RootElement (20), Sha256 (64),
                            // SupplierDocumentNumber (100) and SupplierPeppolId (60) are limits in
                            // the model only.
                            b.Property<string>("FileName")
                                .IsRequired()
                                .HasMaxLength(260)
                                .HasColumnType("TEXT");

                            b.Property<string>("RootElement")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("TEXT");

                            b.Property<string>("Sha256")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<string>("SupplierDocumentNumber")
                                .HasMaxLength(100)
                                .HasColumnType("TEXT");

                            b.Property<string>("SupplierPeppolId")
                                .HasMaxLength(60)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            // A second payload for the same CompanyId and DocumentId fails to
                            // insert.
                            b.HasIndex("CompanyId", "DocumentId")
                                .IsUnique();

                            // Not unique: the same hash may be stored under several documents of
                            // one company.
                            b.HasIndex("CompanyId", "Sha256");

                            // The null schema means no schema.
                            b.ToTable("EInvoicePayloads", (string)null);
                        });

                    // Code is unique per company. CashRegisterId is cleared when that cash
                    // register is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            // Kind is stored as an integer.
                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Location")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            // A second register with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("EkasaRegisters");
                        });

                    // Code is unique per company. Payroll revisions, journal lines and other
                    // references use ClientNoAction, so an employee they point at cannot be
                    // deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Employee", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Position")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second employee with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Employees");
                        });

                    // At most one rate per company, date and currency.
                    modelBuilder.Entity("Briremex.Api.Domain.ExchangeRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            // Rate keeps four decimal places in the model, for example 25.1234.
                            // The column is TEXT.
                            b.Property<decimal>("Rate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Inserting a second rate for the same CompanyId, Date and Currency
                            // fails.
                            b.HasIndex("CompanyId", "Date", "Currency")
                                .IsUnique();

                            b.ToTable("ExchangeRates");
                        });

                    // Fiscal years belong to a company and are deleted with it.
                    modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CarriedOverAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CarryOverProtocol")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("From")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly>("To")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            // YearEndClosedAt and CarriedOverAt are nullable. IsClosed is a
                            // separate flag.
                            b.Property<DateTime?>("YearEndClosedAt")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Backs the cascade from Company.
                            b.HasIndex("CompanyId");

                            b.ToTable("FiscalYears");
                        });

                    // Year and Sequence are unique per company. Number is not indexed. PartnerId
                    // is required and uses ClientNoAction. InvoiceId is cleared when that document
                    // is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("InvoiceId")
                                .HasColumnType("TEXT");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // PeriodFrom and PeriodTo are nullable.
                            b.Property<DateOnly?>("PeriodFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("PeriodTo")
                                .HasColumnType("TEXT");

                            b.Property<int>("Sequence")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Transport")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("InvoiceId");

                            b.HasIndex("PartnerId");

                            // A second list with the same CompanyId, Year and Sequence fails to
                            // insert.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("GoodsLists");
                        });

                    // Lines are deleted with their goods list. DeliveryNoteId and ServiceId are
                    // cleared when their targets are deleted. StockItemId uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.GoodsListLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DeliveryNoteId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("GoodsListId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ServiceId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("DeliveryNoteId");

                            b.HasIndex("GoodsListId");

                            b.HasIndex("ServiceId");

                            b.HasIndex("StockItemId");

                            b.ToTable("GoodsListLines");
                        });

                    // Key is unique per company. ResponseBody and StatusCode are required, and
                    // Location is optional.
                    modelBuilder.Entity("Briremex.Api.Domain.IdempotencyRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            // ExpiresAt is required.
                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("TEXT");

                            // Fingerprint (200), Key (128), Location (400) and RequestHash (64)
                            // are limits in the model only.
                            b.Property<string>("Fingerprint")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("TEXT");

                            b.Property<string>("Key")
                                .IsRequired()
                                .HasMaxLength(128)
                                .HasColumnType("TEXT");

                            b.Property<string>("Location")
                                .HasMaxLength(400)
                                .HasColumnType("TEXT");

                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<string>("ResponseBody")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("StatusCode")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second record with the same CompanyId and Key fails to insert.
                            b.HasIndex("CompanyId", "Key")
                                .IsUnique();

                            // The null schema means no schema.
                            b.ToTable("IdempotencyRecords", (string)null);
                        });

                    // Same shape as the table created by the SupportInboundMail migration.
                    modelBuilder.Entity("Briremex.Api.Domain.InboundMail", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<bool>("Automated")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("DeliveryKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("MessageId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Recipient")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Sender")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("SenderVerified")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("SupportMessageId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("TicketId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second mail with the same DeliveryKey fails to insert.
                            b.HasIndex("DeliveryKey")
                                .IsUnique();

                            b.HasIndex("SupportMessageId");

                            b.HasIndex("TicketId");

                            b.ToTable("InboundMails");
                        });

                    // No index on CompanyId or Year, so several loss rows may exist for one
                    // company and year.
                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxLoss", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.ToTable("IncomeTaxLosses");
                        });

                    // At most one return per company and year. The three JSON columns are required
                    // text.
                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxReturn", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AdjustmentsJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("DisabledEmployeesShare")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("LossDeduction")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("LossDeductionsJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("MinimumTaxCreditsJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("MinimumTaxDifference")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("MinimumTaxExemption")
                                .HasColumnType("TEXT");

                            b.Property<string>("NonDeductibleAccounts")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("PaidAdvances")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second return for the same CompanyId and Year fails to insert.
                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("IncomeTaxReturns");
                        });

                    // Instalments belong to a plan and are deleted with it. JournalEntryId and
                    // PaymentEntryId both point at JournalEntries and use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.Instalment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsPaid")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsPosted")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("PaidDate")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PaymentEntryId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PlanId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Principal")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // SequenceNo has no uniqueness within a plan.
                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PaymentEntryId");

                            b.HasIndex("PlanId");

                            b.ToTable("Instalments");
                        });

                    // Number is unique per company. PartnerId is optional and uses ClientNoAction.
                    // Instalments are deleted with the plan.
                    modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Account")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("TEXT");

                            b.Property<int>("Count")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            // Frequency, Kind and Status are stored as integers.
                            b.Property<int>("Frequency")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("InterestTotal")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("StartDate")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("TotalPrincipal")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VatTotal")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            // A second plan with the same CompanyId and Number fails to insert.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("InstalmentPlans");
                        });

                    // No indexes besides the key. ApiKeyProtected and ApiKeyPrefix are required.
                    modelBuilder.Entity("Briremex.Api.Domain.IntegrationConnection", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("ApiKeyPrefix")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ApiKeyProtected")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("AutoPost")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CreatedByUserId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ExternalCompanyId")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ExternalCompanyName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("LastError")
                                .HasColumnType("TEXT");

                            b.Property<string>("LastStatus")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("LastSyncAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // SyncFrom is a required date. LastSyncAt is nullable.
                            b.Property<DateOnly>("SyncFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("IntegrationConnections");
                        });

                    // The counters are required integers with no database default, so every insert
                    // must supply them.
                    modelBuilder.Entity("Briremex.Api.Domain.IntegrationSyncRun", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<int>("BankLines")
                                .HasColumnType("INTEGER");

                            b.Property<int>("BankMatched")
                                .HasColumnType("INTEGER");

                            b.Property<int>("BankPosted")
                                .HasColumnType("INTEGER");

                            b.Property<int>("BankStatements")
                                .HasColumnType("INTEGER");

                            b.Property<int>("BankUnmatched")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Created")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Errors")
                                .HasColumnType("INTEGER");

                            // FinishedAt is nullable, so a run can be stored before it finishes.
                            b.Property<DateTime?>("FinishedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Message")
                                .HasColumnType("TEXT");

                            b.Property<bool>("Ok")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Partners")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Posted")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("Skipped")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("StartedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Trigger")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("Updated")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.ToTable("IntegrationSyncRuns");
                        });

                    // The index on CompanyId and AsOf is not unique. Items are deleted with the
                    // inventory.
                    modelBuilder.Entity("Briremex.Api.Domain.Inventory", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("AsOf")
                                .HasColumnType("TEXT");

                            b.Property<string>("Commission")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Conclusion")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("FinishedAt")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("INTEGER");

                            b.Property<string>("OrderText")
                                .HasColumnType("TEXT");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("StartedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Statement")
                                .HasColumnType("TEXT");

                            b.Property<bool>("SumBySynthetic")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "AsOf");

                            b.ToTable("Inventories");
                        });

                    // Items are deleted with their inventory. ActualBalance is nullable, and
                    // BookBalance is required.
                    modelBuilder.Entity("Briremex.Api.Domain.InventoryItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("ActualBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("BookBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("DetailsJson")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("InventoryId")
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            // State is stored as an integer.
                            b.Property<int>("State")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("InventoryId");

                            b.ToTable("InventoryItems");
                        });

                    // Year and Sequence are unique per company. Number is not indexed. PartnerId
                    // is required and uses ClientNoAction. CashDocumentId and InvoiceId are
                    // cleared when those documents are deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CashDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("CompletedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContactName")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContactPhone")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Defect")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // EstimatedPrice is nullable.
                            b.Property<decimal?>("EstimatedPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("InvoiceId")
                                .HasColumnType("TEXT");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("IssuedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("PromisedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Resolution")
                                .HasColumnType("TEXT");

                            b.Property<int>("Sequence")
                                .HasColumnType("INTEGER");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<string>("SubjectDescription")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("CashDocumentId");

                            b.HasIndex("InvoiceId");

                            b.HasIndex("PartnerId");

                            // A second job order with the same CompanyId, Year and Sequence fails
                            // to insert.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("JobOrders");
                        });

                    // Lines are deleted with their job order. ServiceId is cleared when the
                    // service is deleted. StockItemId uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.JobOrderLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("JobOrderId")
                                .HasColumnType("TEXT");

                            // Kind is stored as an integer.
                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ServiceId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("JobOrderId");

                            b.HasIndex("ServiceId");

                            b.HasIndex("StockItemId");

                            b.ToTable("JobOrderLines");
                        });

                    // Number is unique per company and fiscal year, so numbering can restart each
                    // year. CancelledByEntryId points back at another journal entry. Lines are
                    // deleted with the entry.
                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("ApprovedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("CancelReason")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CancelledByEntryId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CorrectedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CorrectedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("CorrectionReason")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CreatedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            // ExchangeRate is required.
                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("ExcludeFromSaldo")
                                .HasColumnType("INTEGER");

                            // FiscalYear and Period are plain integers with no foreign key to
                            // FiscalYears.
                            b.Property<int>("FiscalYear")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsSystem")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Number")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Origin")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            b.Property<int>("Period")
                                .HasColumnType("INTEGER");

                            b.Property<string>("PostedBy")
                                .HasColumnType("TEXT");

                            b.Property<string>("RecordedBy")
                                .HasColumnType("TEXT");

                            // SearchKey is required. Unlike on Documents, it is not indexed here.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("TEXT");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CancelledByEntryId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            // A second entry with the same CompanyId, FiscalYear and Number fails
                            // to insert. The index name is fixed explicitly, so renaming the
                            // entity or the table does not rename it.
                            b.HasIndex("CompanyId", "FiscalYear", "Number")
                                .IsUnique()
                                .HasDatabaseName("IX_JournalEntries_CompanyId_FiscalYear_Number");

                            b.ToTable("JournalEntries");
                        });

                    // Lines are deleted with their journal entry. AccountNumber is indexed text
                    // with no foreign key to Accounts. The other references use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.JournalLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("TEXT");

                            // Debit and Credit are both required decimals.
                            b.Property<decimal>("Credit")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Debit")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<string>("KvSection")
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Text")
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .HasColumnType("TEXT");

                            b.Property<string>("VatSumType")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // Non-unique index on AccountNumber.
                            b.HasIndex("AccountNumber");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("ProjectId");

                            b.ToTable("JournalLines");
                        });

                    // Tokens belong to a user and are deleted with that user. TokenHash is
                    // required but not indexed.
                    modelBuilder.Entity("Briremex.Api.Domain.LoginToken", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("TEXT");

                            // Purpose is stored as an integer.
                            b.Property<int>("Purpose")
                                .HasColumnType("INTEGER");

                            b.Property<string>("TokenHash")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // UsedAt is nullable. ExpiresAt is required.
                            b.Property<DateTime?>("UsedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("UserId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("UserId");

                            b.ToTable("LoginTokens");
                        });

                    // No CompanyId and no foreign keys. Rows stand alone.
                    modelBuilder.Entity("Briremex.Api.Domain.MailLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("At")
                                .HasColumnType("TEXT");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Error")
                                .HasColumnType("TEXT");

                            b.Property<bool>("HasAttachment")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("To")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("MailLogs");
                        });

                    // At most one notes document per company and year.
                    modelBuilder.Entity("Briremex.Api.Domain.NotesDocument", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("LastItemKey")
                                .HasColumnType("TEXT");

                            b.Property<bool>("PrintEmptyItems")
                                .HasColumnType("INTEGER");

                            b.Property<int>("UnitType")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second document with the same CompanyId and Year fails to insert.
                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("NotesDocuments");
                        });

                    // Items are deleted with their notes document. OptionsJson, RowsJson and Text
                    // are nullable.
                    modelBuilder.Entity("Briremex.Api.Domain.NotesItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Key")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("NotesDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("OptionsJson")
                                .HasColumnType("TEXT");

                            b.Property<string>("RowsJson")
                                .HasColumnType("TEXT");

                            b.Property<int>("State")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Text")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("NotesDocumentId");

                            b.ToTable("NotesItems");
                        });

                    // Code is unique per company, document type and year. Version is a concurrency
                    // token.
                    modelBuilder.Entity("Briremex.Api.Domain.NumberSeries", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterPeriod")
                                .HasColumnType("TEXT");

                            b.Property<int>("DocumentType")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Format")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // NextNumber is a plain integer. Whatever read-then-write happens on
                            // it is guarded only by the Version token.
                            b.Property<int>("NextNumber")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("ResetMonthly")
                                .HasColumnType("INTEGER");

                            // EF Core puts the original Version into the WHERE clause of UPDATE
                            // and DELETE. If another writer changed it first, SaveChanges throws
                            // DbUpdateConcurrencyException. Version is not generated, so the
                            // caller must change it on every update for the check to catch
                            // anything.
                            b.Property<int>("Version")
                                .IsConcurrencyToken()
                                .HasColumnType("INTEGER");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second series with the same CompanyId, DocumentType, Year and Code
                            // fails to insert.
                            b.HasIndex("CompanyId", "DocumentType", "Year", "Code")
                                .IsUnique();

                            b.ToTable("NumberSeries");
                        });

                    // LeaseId is unique and separate from the primary key Id. DeviceId and UserId
                    // have no foreign keys.
                    modelBuilder.Entity("Briremex.Api.Domain.OfflineLease", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("AcquiredAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("TEXT");

                            // LastSeq is a 64-bit integer stored as INTEGER.
                            b.Property<long>("LastSeq")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("LeaseId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ReleasedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("UserId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second lease with the same LeaseId fails to insert.
                            b.HasIndex("LeaseId")
                                .IsUnique();

                            // Non-unique index on CompanyId then ExpiresAt, for per-company expiry
                            // lookups.
                            b.HasIndex("CompanyId", "ExpiresAt");

                            // The null schema means no schema.
                            b.ToTable("OfflineLeases", (string)null);
                        });

                    // Seq is unique per company and lease, so a replay with an already stored
                    // sequence number fails to insert.
                    modelBuilder.Entity("Briremex.Api.Domain.OfflineReceipt", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ClientAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("DiscardedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("EffectiveDate")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("LeaseId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Location")
                                .HasColumnType("TEXT");

                            b.Property<string>("Path")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("TEXT");

                            // RequestHash is required and limited to 64 characters in the model
                            // only.
                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("TEXT");

                            b.Property<string>("Response")
                                .HasColumnType("TEXT");

                            // Seq is a 64-bit integer.
                            b.Property<long>("Seq")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("UserId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second receipt with the same CompanyId, LeaseId and Seq fails to
                            // insert.
                            b.HasIndex("CompanyId", "LeaseId", "Seq")
                                .IsUnique();

                            // The null schema means no schema.
                            b.ToTable("OfflineReceipts", (string)null);
                        });

                    // Number is unique per company. PartnerId is required and uses ClientNoAction.
                    // Lines are deleted with the agreement.
                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            // A second agreement with the same CompanyId and Number fails to
                            // insert.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("OffsetAgreements");
                        });

                    // Lines are deleted with their agreement. DocumentId is required and uses
                    // ClientNoAction, so a document in an agreement cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("AgreementId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("DocumentType")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Outstanding")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // Side is stored as an integer.
                            b.Property<int>("Side")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("AgreementId");

                            b.HasIndex("DocumentId");

                            b.ToTable("OffsetAgreementLines");
                        });

                    // Only Name and CreatedAt. Companies, users and tickets referencing an
                    // organization use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.Organization", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("Organizations");
                        });

                    // Code is unique per company. ExternalId is indexed per company but not
                    // unique. PriceLevelId is cleared when the price level is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<bool>("AcceptsEInvoices")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Bic")
                                .HasColumnType("TEXT");

                            b.Property<string>("City")
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContactFirstName")
                                .HasColumnType("TEXT");

                            b.Property<string>("ContactLastName")
                                .HasColumnType("TEXT");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("DefaultDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Dic")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .HasColumnType("TEXT");

                            b.Property<string>("ExternalId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Iban")
                                .HasColumnType("TEXT");

                            b.Property<string>("Iban2")
                                .HasColumnType("TEXT");

                            b.Property<string>("IcDph")
                                .HasColumnType("TEXT");

                            b.Property<string>("Ico")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsNaturalPerson")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("INTEGER");

                            // LegacyId is a nullable 64-bit integer.
                            b.Property<long?>("LegacyId")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("PeppolId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Phone")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("TEXT");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ShortName")
                                .HasColumnType("TEXT");

                            b.Property<string>("Street")
                                .HasColumnType("TEXT");

                            b.Property<string>("Web")
                                .HasColumnType("TEXT");

                            b.Property<string>("Zip")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("PriceLevelId");

                            // Non-unique index on SearchKey.
                            b.HasIndex("SearchKey");

                            // A second partner with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            // Not unique: the same ExternalId may repeat within a company.
                            b.HasIndex("CompanyId", "ExternalId");

                            b.ToTable("Partners");
                        });

                    // BankAccountId is required and uses ClientNoAction. Lines are deleted with
                    // the order. Number is not indexed.
                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("BankAccountId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ExportedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // Status is stored as an integer.
                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.ToTable("PaymentOrders");
                        });

                    // Lines are deleted with their payment order. DocumentId is optional and uses
                    // ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrderLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Bic")
                                .HasColumnType("TEXT");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Iban")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Message")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PaymentOrderId")
                                .HasColumnType("TEXT");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("TEXT");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PaymentOrderId");

                            b.ToTable("PaymentOrderLines");
                        });

                    // Matches the table created by the PayrollContractHistory migration.
                    // EmployeeId is required and uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.PayrollContractRevision", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("ContractKey")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("EffectiveFrom")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("EmployeeId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("EndedOn")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("FixedUntil")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("MonthlyGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Position")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("RecordedAtUtc")
                                .HasColumnType("TEXT");

                            b.Property<string>("RecordedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("StartsOn")
                                .HasColumnType("TEXT");

                            // Version is a plain integer here, not a concurrency token.
                            b.Property<int>("Version")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("WeeklyHours")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("EmployeeId");

                            b.ToTable("PayrollContractRevisions");
                        });

                    // At most one posting rule per company and document type. All the account
                    // columns are required.
                    modelBuilder.Entity("Briremex.Api.Domain.PostingRule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("BankAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("CashAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DefaultExpenseAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("DefaultRevenueAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("DocumentType")
                                .HasColumnType("INTEGER");

                            b.Property<string>("PayableAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ReceivableAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("VatInputAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("VatOutputAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second rule with the same CompanyId and DocumentType fails to
                            // insert.
                            b.HasIndex("CompanyId", "DocumentType")
                                .IsUnique();

                            b.ToTable("PostingRules");
                        });

                    // No index besides the key, so Code may repeat within a company and IsDefault
                    // may be set on several rows.
                    modelBuilder.Entity("Briremex.Api.Domain.PriceLevel", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // Percent keeps four decimal places in the model, for example 12.5000.
                            // The column is TEXT.
                            b.Property<decimal>("Percent")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("PriceLevels");
                        });

                    // Code is unique per company. PartnerId is optional and uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.Project", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("DateFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("DateTo")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            // A second project with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Projects");
                        });

                    // Assignments are deleted with their property definition. TargetId has no
                    // foreign key, since Scope decides what kind of row it names.
                    modelBuilder.Entity("Briremex.Api.Domain.PropertyAssignment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PropertyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Scope")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("TargetId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("PropertyId");

                            // Not unique: one target may receive several assignments.
                            b.HasIndex("CompanyId", "Scope", "TargetId");

                            b.ToTable("PropertyAssignments");
                        });

                    // Code is unique per company within each Scope, so the same code may be used
                    // under different scopes.
                    modelBuilder.Entity("Briremex.Api.Domain.PropertyDefinition", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<int>("Scope")
                                .HasColumnType("INTEGER");

                            b.Property<int>("SortOrder")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second definition with the same CompanyId, Scope and Code fails to
                            // insert.
                            b.HasIndex("CompanyId", "Scope", "Code")
                                .IsUnique();

                            b.ToTable("PropertyDefinitions");
                        });

                    // Year and Sequence are unique per company. DocumentId and PartnerId are
                    // cleared when their targets are deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.RegistryRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("AssignedTo")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterpartyName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("DeliveryMethod")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Direction")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ForeignNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("RegisteredAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("RegistryMark")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("TEXT");

                            // RetentionYears is nullable.
                            b.Property<int?>("RetentionYears")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Sequence")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ValueMark")
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            // A second record with the same CompanyId, Year and Sequence fails to
                            // insert.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("RegistryRecords");
                        });

                    // PartnerId is required and uses ClientNoAction. PenaltyInvoiceId is optional
                    // and uses ClientNoAction. Documents are deleted with the reminder.
                    modelBuilder.Entity("Briremex.Api.Domain.Reminder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // Level is a plain integer.
                            b.Property<int>("Level")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PenaltyInvoiceId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("SentAt")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PenaltyInvoiceId");

                            b.ToTable("Reminders");
                        });

                    // Rows are deleted with their reminder. DocumentId is required and uses
                    // ClientNoAction, so a reminded document cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.ReminderDocument", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<int>("DaysOverdue")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Outstanding")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("ReminderId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("ReminderId");

                            b.ToTable("ReminderDocuments");
                        });

                    // No index on CompanyId, so several settings rows may exist for one company.
                    modelBuilder.Entity("Briremex.Api.Domain.ReminderSetting", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<bool>("Commercial")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("DueDays")
                                .HasColumnType("INTEGER");

                            // InterestMode is stored as an integer.
                            b.Property<int>("InterestMode")
                                .HasColumnType("INTEGER");

                            b.Property<int>("IntervalDays")
                                .HasColumnType("INTEGER");

                            b.Property<int>("MaxLevel")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("MinAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("MinDays")
                                .HasColumnType("INTEGER");

                            b.Property<int>("PenaltyDueDays")
                                .HasColumnType("INTEGER");

                            b.Property<string>("TextLevel1")
                                .HasColumnType("TEXT");

                            b.Property<string>("TextLevel2")
                                .HasColumnType("TEXT");

                            b.Property<string>("TextLevel3")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("ReminderSettings");
                        });

                    // CashRegisterId is required and uses ClientNoAction, as does WarehouseId.
                    // DocumentId, EkasaRegisterId, PartnerId, PriceLevelId and StockMovementId are
                    // cleared when their targets are deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.RetailSale", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CashRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Change")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("DiscountPercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("TEXT");

                            b.Property<int>("LineCount")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            // PaymentKind is stored as an integer.
                            b.Property<int>("PaymentKind")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("TEXT");

                            // Received, Change and Rounding are required amounts stored as TEXT.
                            b.Property<decimal>("Received")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("SoldAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("SoldBy")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("StockMovementId")
                                .HasColumnType("TEXT");

                            b.Property<string>("StockMovementNumber")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("WarehouseId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("EkasaRegisterId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PriceLevelId");

                            b.HasIndex("StockMovementId");

                            b.HasIndex("WarehouseId");

                            b.ToTable("RetailSales");
                        });

                    // Code is unique per company. Goods list and job order lines that point at a
                    // service lose the reference when it is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.ServiceItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("TEXT");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second service with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("ServiceItems");
                        });

                    // Revision is a concurrency token.
                    modelBuilder.Entity("Briremex.Api.Domain.SingleEntryStatementInput", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DataJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // The original Revision is checked on UPDATE and DELETE, and a
                            // mismatch throws DbUpdateConcurrencyException. It is not generated,
                            // so each save must write a new Guid for the check to detect a
                            // conflicting writer.
                            b.Property<Guid>("Revision")
                                .IsConcurrencyToken()
                                .HasColumnType("TEXT");

                            b.Property<int>("Year")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.ToTable("SingleEntryStatementInputs");
                        });

                    // InventoryNumber is unique per company.
                    modelBuilder.Entity("Briremex.Api.Domain.SmallAsset", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("AcquisitionDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("AcquisitionDocument")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("DisposalDate")
                                .HasColumnType("TEXT");

                            b.Property<string>("DisposalReason")
                                .HasColumnType("TEXT");

                            b.Property<string>("InventoryNumber")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsIntangible")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Location")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Price")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("TEXT");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second small asset with the same CompanyId and InventoryNumber
                            // fails to insert.
                            b.HasIndex("CompanyId", "InventoryNumber")
                                .IsUnique();

                            b.ToTable("SmallAssets");
                        });

                    // The index on CompanyId and ClosedThrough is not unique.
                    modelBuilder.Entity("Briremex.Api.Domain.StockClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            // The four value columns use precision 18,4 in the model and are
                            // stored as TEXT.
                            b.Property<decimal>("IssuesValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("LedgerValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("MovementCount")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ReceiptsValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("StockValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "ClosedThrough");

                            b.ToTable("StockClosings");
                        });

                    // AdjustmentMovementId and WarehouseId are optional and use ClientNoAction.
                    // Lines are deleted with the inventory.
                    modelBuilder.Entity("Briremex.Api.Domain.StockInventory", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("AdjustmentMovementId")
                                .HasColumnType("TEXT");

                            b.Property<string>("AdjustmentMovementNumber")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("AsOf")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ClosedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Commission")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("TEXT");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("WarehouseId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("AdjustmentMovementId");

                            b.HasIndex("WarehouseId");

                            b.HasIndex("CompanyId", "AsOf");

                            b.ToTable("StockInventories");
                        });

                    // Lines are deleted with their inventory. StockItemId is required and uses
                    // ClientNoAction. ActualQuantity is nullable and BookQuantity is required.
                    modelBuilder.Entity("Briremex.Api.Domain.StockInventoryLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("ActualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("BookQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("StockInventoryId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("StockInventoryId");

                            b.HasIndex("StockItemId");

                            b.ToTable("StockInventoryLines");
                        });

                    // Code is unique per company. DefaultSupplierId is cleared when that partner
                    // is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.StockItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            // CnCode (8), OriginCountry (2) and SupplementaryUnit (10) are limits
                            // in the model only.
                            b.Property<string>("CnCode")
                                .HasMaxLength(8)
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            // CreatedAt is a nullable DateOnly here, unlike the required DateTime
                            // CreatedAt on most entities.
                            b.Property<DateOnly?>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DefaultSupplierId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Ean")
                                .HasColumnType("TEXT");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("TEXT");

                            b.Property<string>("ForeignName")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            // Kind is stored as an integer.
                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<decimal?>("MaxQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("MinQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("NetWeightKg")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("OriginCountry")
                                .HasMaxLength(2)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("PurchasePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("TEXT");

                            b.Property<bool>("ReverseCharge")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("SalePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("SalePrice2")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("SalePrice3")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("SupplementaryUnit")
                                .HasMaxLength(10)
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("SupplementaryUnitFactor")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("TracksBatches")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("TracksSerialNumbers")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("UsualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int?>("WarrantyMonths")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("DefaultSupplierId");

                            b.HasIndex("SearchKey");

                            // A second item with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("StockItems");
                        });

                    // WarehouseId is required and uses ClientNoAction. Lines are deleted with the
                    // movement. Kind is text, while Type and Status are integers.
                    modelBuilder.Entity("Briremex.Api.Domain.StockMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AncillaryCosts")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<string>("DeliveryNote")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("TEXT");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("TEXT");

                            b.Property<string>("IssuedBy")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Kind")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PartnerName")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("TotalValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("WarehouseId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("WarehouseId");

                            // Not unique: Number may repeat within a company.
                            b.HasIndex("CompanyId", "Number");

                            b.ToTable("StockMovements");
                        });

                    // Lines are deleted with their movement. StockItemId is required and uses
                    // ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.StockMovementLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AncillaryCost")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("LineNo")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("StockMovementId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Value")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("StockItemId");

                            b.HasIndex("StockMovementId");

                            b.ToTable("StockMovementLines");
                        });

                    // StockItemId is required and uses ClientNoAction. IssuedDocumentId,
                    // IssuedMovementId and ReceivedMovementId are cleared when their targets are
                    // deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.StockSerial", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("BatchCode")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("ExpiresAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("IssuedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("IssuedDocumentId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("IssuedMovementId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ReceivedMovementId")
                                .HasColumnType("TEXT");

                            // SerialNumber and BatchCode are both nullable, and nothing makes
                            // either unique.
                            b.Property<string>("SerialNumber")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("IssuedDocumentId");

                            b.HasIndex("IssuedMovementId");

                            b.HasIndex("ReceivedMovementId");

                            b.HasIndex("StockItemId");

                            b.ToTable("StockSerials");
                        });

                    // TicketId is required and uses ClientNoAction, so a ticket with messages
                    // cannot be deleted. InboundMails and TicketAttachments are deleted with their
                    // message.
                    modelBuilder.Entity("Briremex.Api.Domain.SupportMessage", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Author")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("AuthorEmail")
                                .HasColumnType("TEXT");

                            b.Property<string>("Body")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            // EmailedAt is nullable.
                            b.Property<DateTime?>("EmailedAt")
                                .HasColumnType("TEXT");

                            b.Property<bool>("Internal")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("TicketId")
                                .HasColumnType("TEXT");

                            b.Property<string>("Via")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("TicketId");

                            b.ToTable("SupportMessages");
                        });

                    // CompanyId is nullable, so a ticket can exist without a company.
                    // OrganizationId and UserId are optional and use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.SupportTicket", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ClosedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<bool>("DoNotContact")
                                .HasColumnType("INTEGER");

                            b.Property<string>("DraftAuthor")
                                .HasColumnType("TEXT");

                            b.Property<string>("DraftBody")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("DraftUpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("EmailReplyToken")
                                .HasColumnType("TEXT");

                            b.Property<string>("FromName")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("LastMessageAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("TEXT");

                            // Ref is required but not indexed or unique.
                            b.Property<string>("Ref")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ScheduledAuthor")
                                .HasColumnType("TEXT");

                            b.Property<string>("ScheduledBody")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ScheduledCreatedAt")
                                .HasColumnType("TEXT");

                            // ScheduledDispatchToken is a nullable Guid added by the
                            // SupportInboundMail migration.
                            b.Property<Guid?>("ScheduledDispatchToken")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ScheduledSendAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("UserId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("OrganizationId");

                            b.HasIndex("UserId");

                            b.ToTable("SupportTickets");
                        });

                    // Code is unique per company. Items are deleted with the template.
                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second template with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("SzcpTemplates");
                        });

                    // Items are deleted with their template. The four analytic references are
                    // optional and use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplateItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("TEXT");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("SzcpTemplateId")
                                .HasColumnType("TEXT");

                            // Type is stored as an integer. Value uses precision 18,4 in the
                            // model.
                            b.Property<int>("Type")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Value")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("SzcpTemplateId");

                            b.ToTable("SzcpTemplateItems");
                        });

                    // Same shape as the table created by the SupportInboundMail migration.
                    modelBuilder.Entity("Briremex.Api.Domain.TicketAttachment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<int>("ByteCount")
                                .HasColumnType("INTEGER");

                            b.Property<byte[]>("Content")
                                .IsRequired()
                                .HasColumnType("BLOB");

                            b.Property<string>("ContentType")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("FileName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("MessageId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("MessageId");

                            b.ToTable("TicketAttachments");
                        });

                    // Expenses are deleted with their travel order.
                    modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsComputed")
                                .HasColumnType("INTEGER");

                            // Kind is stored as an integer.
                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("TravelOrderId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("TravelOrderId");

                            b.ToTable("TravelExpenses");
                        });

                    // Number is unique per company. The two journal entry references and VehicleId
                    // are optional and use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AdvanceAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("AdvanceJournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("ApprovedOn")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("ArrivalAt")
                                .HasColumnType("TEXT");

                            // The provided-meal counts are required integers.
                            b.Property<int>("BreakfastsProvided")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime?>("CalculatedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ConsumptionPer100Km")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("DepartureAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Destination")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<int>("DinnersProvided")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("DistanceKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("EmployeeName")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("FuelPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("LunchesProvided")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Purpose")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("SettledCalculationJson")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("SettledOn")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("SettlementJournalEntryId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Status")
                                .HasColumnType("INTEGER");

                            b.Property<int>("Transport")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("VehicleId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("AdvanceJournalEntryId");

                            b.HasIndex("SettlementJournalEntryId");

                            b.HasIndex("VehicleId");

                            // A second order with the same CompanyId and Number fails to insert.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("TravelOrders");
                        });

                    // No index besides the key, so several periods may share a ValidFrom for one
                    // company.
                    modelBuilder.Entity("Briremex.Api.Domain.TravelRatePeriod", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            // The allowance and per-km rates use precision 18,4 in the model and
                            // are stored as TEXT.
                            b.Property<decimal>("MealAllowance12To18")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("MealAllowance5To12")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("MealAllowanceOver18")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ValidFrom")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VehicleRatePerKmCar")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("VehicleRatePerKmMotorcycle")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("TravelRatePeriods");
                        });

                    // VehicleId is optional and uses ClientNoAction. The kilometre totals use
                    // precision 18,4 in the model.
                    modelBuilder.Entity("Briremex.Api.Domain.TripClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("BusinessKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("PrivateKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("SummaryJson")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TotalKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("TripCount")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("ValidFrom")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("VehicleId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("VehicleId");

                            b.ToTable("TripClosings");
                        });

                    // VehicleId is required and uses ClientNoAction, so a vehicle with trip logs
                    // cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.TripLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("DistanceKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("DriverName")
                                .HasColumnType("TEXT");

                            b.Property<string>("FromPlace")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsPrivate")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("OdometerEnd")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<decimal>("OdometerStart")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Purpose")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("ToPlace")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("VehicleId")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("VehicleId");

                            // Non-unique index on CompanyId, VehicleId and Date.
                            b.HasIndex("CompanyId", "VehicleId", "Date");

                            b.ToTable("TripLogs");
                        });

                    // Email is unique across all users, not per organization. GroupId is cleared
                    // when the group is deleted. OrganizationId uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("DeactivatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("EmailConfirmedAt")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("GroupId")
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("LastLoginAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("TEXT");

                            b.Property<string>("PasswordHash")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            // PreferencesJson is limited to 4000 characters in the model only.
                            b.Property<string>("PreferencesJson")
                                .HasMaxLength(4000)
                                .HasColumnType("TEXT");

                            // Role is stored as an integer.
                            b.Property<int>("Role")
                                .HasColumnType("INTEGER");

                            b.Property<string>("SecurityStamp")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second user with the same Email fails to insert. Case sensitivity
                            // follows the TEXT collation of the column.
                            b.HasIndex("Email")
                                .IsUnique();

                            b.HasIndex("GroupId");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Users");
                        });

                    // The composite key allows each user-company pair only once. Rows are deleted
                    // with their user.
                    modelBuilder.Entity("Briremex.Api.Domain.UserCompany", b =>
                        {
                            b.Property<Guid>("UserId")
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            // Key order is UserId then CompanyId, so the key index serves lookups
                            // by UserId first.
                            b.HasKey("UserId", "CompanyId");

                            b.ToTable("UserCompanies");
                        });

                    // PermissionsJson is required text. Deleting a group clears GroupId on its
                    // users.
                    modelBuilder.Entity("Briremex.Api.Domain.UserGroup", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Description")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("PermissionsJson")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("UserGroups");
                        });

                    // TypeId is required and uses ClientNoAction. JournalEntryId and PartnerId are
                    // optional and use ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.ValuableMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("CounterAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("TEXT");

                            b.Property<int>("Direction")
                                .HasColumnType("INTEGER");

                            b.Property<string>("EmployeeName")
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("TEXT");

                            // Number is a plain integer with no uniqueness.
                            b.Property<int>("Number")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Text")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid>("TypeId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("UnitValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("TypeId");

                            // Non-unique index on CompanyId then Date.
                            b.HasIndex("CompanyId", "Date");

                            b.ToTable("ValuableMovements");
                        });

                    // Code is unique per company.
                    modelBuilder.Entity("Briremex.Api.Domain.ValuableType", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Account")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ExpenseAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("NominalValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second type with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("ValuableTypes");
                        });

                    // SequenceNo is unique per company. TransferEntryId is optional and uses
                    // ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.VatClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("TEXT");

                            // ClosedAt is a DateOnly here, while CancelledAt is a nullable
                            // DateTime.
                            b.Property<DateOnly>("ClosedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("ControlJson")
                                .HasColumnType("TEXT");

                            b.Property<int>("DocumentCount")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("InputVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsCancelled")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("Liability")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("OutputVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("PeriodFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("PeriodTo")
                                .HasColumnType("TEXT");

                            b.Property<string>("ReturnJson")
                                .HasColumnType("TEXT");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("TransferAccount")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("TransferAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<Guid?>("TransferEntryId")
                                .HasColumnType("TEXT");

                            b.Property<int?>("TransferEntryNumber")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            b.HasIndex("TransferEntryId");

                            // A second closing with the same CompanyId and SequenceNo fails to
                            // insert.
                            b.HasIndex("CompanyId", "SequenceNo")
                                .IsUnique();

                            b.ToTable("VatClosings");
                        });

                    // Not unique: several rates may share CompanyId, Code and ValidFrom. ValidTo
                    // is nullable.
                    modelBuilder.Entity("Briremex.Api.Domain.VatRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<string>("InputAccount")
                                .HasColumnType("TEXT");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("OutputAccount")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Rate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("UnclaimedAccount")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ValidFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("ValidTo")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code", "ValidFrom");

                            b.ToTable("VatRates");
                        });

                    // Unlike VatClosing, the index on CompanyId and SequenceNo is not unique here.
                    modelBuilder.Entity("Briremex.Api.Domain.VatSummaryClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("ClosedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("DocumentCount")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsCancelled")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Kind")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("PeriodFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly>("PeriodTo")
                                .HasColumnType("TEXT");

                            b.Property<int>("RowCount")
                                .HasColumnType("INTEGER");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("INTEGER");

                            b.Property<string>("StatementJson")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "SequenceNo");

                            b.ToTable("VatSummaryClosings");
                        });

                    // Plate is unique per company. Trip logs, trip closings and travel orders use
                    // ClientNoAction toward it.
                    modelBuilder.Entity("Briremex.Api.Domain.Vehicle", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<bool>("AirSuspension")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("AlternativeFuel")
                                .HasColumnType("INTEGER");

                            b.Property<int?>("Axles")
                                .HasColumnType("INTEGER");

                            b.Property<string>("BodyCode")
                                .HasColumnType("TEXT");

                            b.Property<string>("Brand")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("BusinessFrom")
                                .HasColumnType("TEXT");

                            b.Property<DateOnly?>("BusinessTo")
                                .HasColumnType("TEXT");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("ConsumptionPer100Km")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("DriverName")
                                .HasColumnType("TEXT");

                            b.Property<int?>("EngineCm3")
                                .HasColumnType("INTEGER");

                            b.Property<DateOnly?>("FirstRegistration")
                                .HasColumnType("TEXT");

                            // FuelType is stored as an integer.
                            b.Property<int>("FuelType")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsActive")
                                .HasColumnType("INTEGER");

                            b.Property<bool>("IsCompanyCar")
                                .HasColumnType("INTEGER");

                            b.Property<decimal?>("MaxWeightTons")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Model")
                                .HasColumnType("TEXT");

                            b.Property<string>("Note")
                                .HasColumnType("TEXT");

                            b.Property<decimal>("OdometerStart")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<string>("Plate")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<decimal?>("PowerKw")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<bool>("TaxExempt")
                                .HasColumnType("INTEGER");

                            b.HasKey("Id");

                            // A second vehicle with the same CompanyId and Plate fails to insert.
                            b.HasIndex("CompanyId", "Plate")
                                .IsUnique();

                            b.ToTable("Vehicles");
                        });

                    // No index besides the key.
                    modelBuilder.Entity("Briremex.Api.Domain.VehicleTaxRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<decimal>("AnnualRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.Property<int>("Axles")
                                .HasColumnType("INTEGER");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<int>("Kind")
                                .HasColumnType("INTEGER");

                            b.Property<int>("SortOrder")
                                .HasColumnType("INTEGER");

                            b.Property<decimal>("UpTo")
                                .HasPrecision(18, 4)
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("VehicleTaxRates");
                        });

                    // The string Id has no ValueGeneratedOnAdd, so the caller must set it. A
                    // duplicate Id fails on the primary key.
                    modelBuilder.Entity("Briremex.Api.Domain.VpdsPartnerEvent", b =>
                        {
                            b.Property<string>("Id")
                                .HasColumnType("TEXT");

                            b.Property<string>("EventType")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsTest")
                                .HasColumnType("INTEGER");

                            b.Property<Guid?>("ProviderCompany")
                                .HasColumnType("TEXT");

                            b.Property<byte[]>("RawBody")
                                .IsRequired()
                                .HasColumnType("BLOB");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("VpdsPartnerEvents");
                        });

                    // Also keyed by a caller-supplied string. Attempts is required. ForwardedAt,
                    // NextAttemptAt and LastHttpStatus are nullable.
                    modelBuilder.Entity("Briremex.Api.Domain.VpdsSelection", b =>
                        {
                            b.Property<string>("Id")
                                .HasColumnType("TEXT");

                            b.Property<int>("Attempts")
                                .HasColumnType("INTEGER");

                            b.Property<string>("ContentType")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<DateTime?>("ForwardedAt")
                                .HasColumnType("TEXT");

                            b.Property<int?>("LastHttpStatus")
                                .HasColumnType("INTEGER");

                            b.Property<DateTime?>("NextAttemptAt")
                                .HasColumnType("TEXT");

                            b.Property<byte[]>("RawBody")
                                .IsRequired()
                                .HasColumnType("BLOB");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("TEXT");

                            b.Property<string>("Signature")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("VpdsSelections");
                        });

                    // Code is unique per company. StockAccount is required.
                    modelBuilder.Entity("Briremex.Api.Domain.Warehouse", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("TEXT");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("TEXT");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("INTEGER");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.Property<string>("StockAccount")
                                .IsRequired()
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            // A second warehouse with the same CompanyId and Code fails to insert.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Warehouses");
                        });

                    // Maps the data protection key entity from ASP.NET Core. Its integer Id is
                    // assigned by the database on insert.
                    modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                        {
                            b.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("INTEGER");

                            b.Property<string>("FriendlyName")
                                .HasColumnType("TEXT");

                            // Xml and FriendlyName are both nullable in this mapping.
                            b.Property<string>("Xml")
                                .HasColumnType("TEXT");

                            b.HasKey("Id");

                            b.ToTable("DataProtectionKeys");
                        });

                    // Relationships follow. ClientNoAction means EF Core neither deletes nor nulls
                    // dependents and the foreign key has no action, so with foreign key
                    // enforcement on, the database refuses to delete a principal that still has
                    // dependents. Cascade deletes dependents, and SetNull clears the key.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            // Deleting an activity fails while a schedule references it.
                            b.HasOne("Briremex.Api.Domain.Activity", null)
                                .WithMany()
                                .HasForeignKey("ActivityId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.CostCenter", null)
                                .WithMany()
                                .HasForeignKey("CostCenterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Employee", null)
                                .WithMany()
                                .HasForeignKey("EmployeeId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Project", null)
                                .WithMany()
                                .HasForeignKey("ProjectId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // SourceEntryId is the foreign key name, but the target is
                            // JournalEntry.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("SourceEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AccrualScheduleMonth", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Required cascade: deleting a schedule deletes its Months.
                            b.HasOne("Briremex.Api.Domain.AccrualSchedule", null)
                                .WithMany("Months")
                                .HasForeignKey("ScheduleId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ApiKey", b =>
                        {
                            // SetNull: deleting the user keeps the key and clears CreatedByUserId.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("CreatedByUserId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Asset", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.CostCenter", null)
                                .WithMany()
                                .HasForeignKey("CostCenterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Project", null)
                                .WithMany()
                                .HasForeignKey("ProjectId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosingLine", b =>
                        {
                            // Deleting a closing deletes its lines.
                            b.HasOne("Briremex.Api.Domain.AssetClosing", null)
                                .WithMany("Lines")
                                .HasForeignKey("AssetClosingId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            // Required and ClientNoAction: an asset with closing lines cannot be
                            // deleted until the lines are gone.
                            b.HasOne("Briremex.Api.Domain.Asset", null)
                                .WithMany()
                                .HasForeignKey("AssetId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", b =>
                        {
                            // Deleting an asset deletes its movements.
                            b.HasOne("Briremex.Api.Domain.Asset", null)
                                .WithMany("Movements")
                                .HasForeignKey("AssetId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankLine", b =>
                        {
                            // Deleting a statement deletes its lines.
                            b.HasOne("Briremex.Api.Domain.BankStatement", null)
                                .WithMany("Lines")
                                .HasForeignKey("BankStatementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // MatchedDocumentId uses ClientNoAction, so a matched document cannot
                            // be deleted.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("MatchedDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // SetNull: deleting a rule keeps the lines and clears RuleId. RuleName
                            // stays as stored text.
                            b.HasOne("Briremex.Api.Domain.BankRule", null)
                                .WithMany()
                                .HasForeignKey("RuleId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankRule", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.BankAccount", null)
                                .WithMany()
                                .HasForeignKey("BankAccountId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankStatement", b =>
                        {
                            // Required and ClientNoAction: a bank account with statements cannot
                            // be deleted.
                            b.HasOne("Briremex.Api.Domain.BankAccount", null)
                                .WithMany()
                                .HasForeignKey("BankAccountId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.CashRegisterClosing", b =>
                        {
                            // Required and ClientNoAction: a cash register with closings cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            // Deleting a price level clears it as the company default.
                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("DefaultPriceLevelId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // An organization with companies cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.Organization", null)
                                .WithMany()
                                .HasForeignKey("OrganizationId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            // Both document references on a complaint are cleared when their
                            // document is deleted. CreditNoteNumber and SourceDocumentNumber keep
                            // their text.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CreditNoteId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("SourceDocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", b =>
                        {
                            // Deleting a run deletes its findings.
                            b.HasOne("Briremex.Api.Domain.ControlRun", null)
                                .WithMany()
                                .HasForeignKey("RunId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ControlFix", b =>
                        {
                            // Deleting a run deletes its fixes.
                            b.HasOne("Briremex.Api.Domain.ControlRun", null)
                                .WithMany()
                                .HasForeignKey("RunId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", b =>
                        {
                            // Deleting an asset deletes its depreciation Plan rows.
                            b.HasOne("Briremex.Api.Domain.Asset", null)
                                .WithMany("Plan")
                                .HasForeignKey("AssetId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DeviceSession", b =>
                        {
                            // Deleting a user deletes the user's device sessions.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            // A cash register that documents point at cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Self-reference: a document that another document was converted to
                            // cannot be deleted while that link stands.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("ConvertedToId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Self-reference: a credited document cannot be deleted while a credit
                            // note points at it.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CreditedDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.EkasaRegister", null)
                                .WithMany()
                                .HasForeignKey("EkasaRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // No OnDelete is given, so the optional default applies. EF Core nulls
                            // PartnerId on tracked documents, but the database takes no action.
                            // This is the only relationship here with a named navigation, Partner.
                            b.HasOne("Briremex.Api.Domain.Partner", "Partner")
                                .WithMany()
                                .HasForeignKey("PartnerId");

                            // Self-reference: a paid document cannot be deleted while a document
                            // paying it points at it.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PaysDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Registers the Partner reference navigation declared above.
                            b.Navigation("Partner");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Activity", null)
                                .WithMany()
                                .HasForeignKey("ActivityId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // AdvanceDocumentId is a second document reference on items and does
                            // not cascade.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("AdvanceDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.CostCenter", null)
                                .WithMany()
                                .HasForeignKey("CostCenterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a document deletes its Items.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany("Items")
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.Employee", null)
                                .WithMany()
                                .HasForeignKey("EmployeeId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Project", null)
                                .WithMany()
                                .HasForeignKey("ProjectId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DocumentPayment", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.BankLine", null)
                                .WithMany()
                                .HasForeignKey("BankLineId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a document deletes its Payments.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany("Payments")
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // PayingDocumentId does not cascade, so a paying document cannot be
                            // deleted while payments point at it.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PayingDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // VatEntryId is a second journal entry reference on payments.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("VatEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EInvoicePayload", b =>
                        {
                            // Deleting a document deletes its e-invoice payload.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            // Deleting a cash register clears it on eKasa registers instead of
                            // blocking.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", b =>
                        {
                            // Deleting a company deletes its fiscal years.
                            b.HasOne("Briremex.Api.Domain.Company", null)
                                .WithMany("FiscalYears")
                                .HasForeignKey("CompanyId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            // Deleting the invoice clears InvoiceId. InvoiceNumber keeps its text.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("InvoiceId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // Required and ClientNoAction: a partner with goods lists cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsListLine", b =>
                        {
                            // Deleting a delivery note document clears DeliveryNoteId on lines.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DeliveryNoteId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // Deleting a goods list deletes its lines.
                            b.HasOne("Briremex.Api.Domain.GoodsList", null)
                                .WithMany("Lines")
                                .HasForeignKey("GoodsListId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.ServiceItem", null)
                                .WithMany()
                                .HasForeignKey("ServiceId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InboundMail", b =>
                        {
                            // Deleting a support message deletes its inbound mail rows.
                            b.HasOne("Briremex.Api.Domain.SupportMessage", null)
                                .WithMany()
                                .HasForeignKey("SupportMessageId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            // Required and ClientNoAction. A ticket can be deleted only after its
                            // InboundMails rows and its messages are gone, and deleting the
                            // messages removes those rows by cascade.
                            b.HasOne("Briremex.Api.Domain.SupportTicket", null)
                                .WithMany()
                                .HasForeignKey("TicketId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Instalment", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // PaymentEntryId is a second journal entry reference on instalments.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("PaymentEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a plan deletes its instalments.
                            b.HasOne("Briremex.Api.Domain.InstalmentPlan", null)
                                .WithMany("Instalments")
                                .HasForeignKey("PlanId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InventoryItem", b =>
                        {
                            // Deleting an inventory deletes its items.
                            b.HasOne("Briremex.Api.Domain.Inventory", null)
                                .WithMany("Items")
                                .HasForeignKey("InventoryId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            // Both document references on a job order are cleared when their
                            // document is deleted.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CashDocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("InvoiceId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // Required and ClientNoAction: a partner with job orders cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrderLine", b =>
                        {
                            // Deleting a job order deletes its lines.
                            b.HasOne("Briremex.Api.Domain.JobOrder", null)
                                .WithMany("Lines")
                                .HasForeignKey("JobOrderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.ServiceItem", null)
                                .WithMany()
                                .HasForeignKey("ServiceId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            // Self-reference: an entry that cancels another cannot be deleted
                            // while the cancelled entry points at it.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("CancelledByEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalLine", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Activity", null)
                                .WithMany()
                                .HasForeignKey("ActivityId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.CostCenter", null)
                                .WithMany()
                                .HasForeignKey("CostCenterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Employee", null)
                                .WithMany()
                                .HasForeignKey("EmployeeId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a journal entry deletes its lines.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany("Lines")
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Project", null)
                                .WithMany()
                                .HasForeignKey("ProjectId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.LoginToken", b =>
                        {
                            // Deleting a user deletes the user's login tokens.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NotesItem", b =>
                        {
                            // Deleting a notes document deletes its items.
                            b.HasOne("Briremex.Api.Domain.NotesDocument", null)
                                .WithMany("Items")
                                .HasForeignKey("NotesDocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Required and ClientNoAction: a partner with offset agreements cannot
                            // be deleted.
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", b =>
                        {
                            // Deleting an agreement deletes its lines.
                            b.HasOne("Briremex.Api.Domain.OffsetAgreement", null)
                                .WithMany("Lines")
                                .HasForeignKey("AgreementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            // Required and ClientNoAction: a document listed in an agreement
                            // cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            // Deleting a price level clears it on partners.
                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("PriceLevelId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", b =>
                        {
                            // Required and ClientNoAction: a bank account with payment orders
                            // cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.BankAccount", null)
                                .WithMany()
                                .HasForeignKey("BankAccountId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrderLine", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a payment order deletes its lines.
                            b.HasOne("Briremex.Api.Domain.PaymentOrder", null)
                                .WithMany("Lines")
                                .HasForeignKey("PaymentOrderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PayrollContractRevision", b =>
                        {
                            // Required and ClientNoAction: an employee with contract revisions
                            // cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.Employee", null)
                                .WithMany()
                                .HasForeignKey("EmployeeId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Project", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PropertyAssignment", b =>
                        {
                            // Deleting a property definition deletes its assignments.
                            b.HasOne("Briremex.Api.Domain.PropertyDefinition", null)
                                .WithMany()
                                .HasForeignKey("PropertyId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RegistryRecord", b =>
                        {
                            // Both references on a registry record are cleared when their target
                            // is deleted.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Reminder", b =>
                        {
                            // Required and ClientNoAction: a partner with reminders cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PenaltyInvoiceId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ReminderDocument", b =>
                        {
                            // Required and ClientNoAction: a document listed on a reminder cannot
                            // be deleted.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

                            // Deleting a reminder deletes its document rows.
                            b.HasOne("Briremex.Api.Domain.Reminder", null)
                                .WithMany("Documents")
                                .HasForeignKey("ReminderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RetailSale", b =>
                        {
                            // Required and ClientNoAction: a cash register with retail sales
                            // cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

                            // These five optional references on a sale are cleared when their
                            // target is deleted. The number and name columns keep their text.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.EkasaRegister", null)
                                .WithMany()
                                .HasForeignKey("EkasaRegisterId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("PriceLevelId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("StockMovementId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // WarehouseId uses ClientNoAction, unlike the references above it.
                            b.HasOne("Briremex.Api.Domain.Warehouse", null)
                                .WithMany()
                                .HasForeignKey("WarehouseId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockInventory", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("AdjustmentMovementId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Warehouse", null)
                                .WithMany()
                                .HasForeignKey("WarehouseId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockInventoryLine", b =>
                        {
                            // Deleting a stock inventory deletes its lines.
                            b.HasOne("Briremex.Api.Domain.StockInventory", null)
                                .WithMany("Lines")
                                .HasForeignKey("StockInventoryId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockItem", b =>
                        {
                            // Deleting a partner clears DefaultSupplierId on stock items.
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("DefaultSupplierId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockMovement", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Required and ClientNoAction: a warehouse with movements cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.Warehouse", null)
                                .WithMany()
                                .HasForeignKey("WarehouseId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockMovementLine", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

                            // Deleting a movement deletes its lines.
                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany("Lines")
                                .HasForeignKey("StockMovementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockSerial", b =>
                        {
                            // The three link references on a serial are cleared when their target
                            // is deleted. The serial row itself stays.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("IssuedDocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("IssuedMovementId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("ReceivedMovementId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // Required and ClientNoAction: a stock item with serials cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportMessage", b =>
                        {
                            // Required and ClientNoAction: a ticket with messages cannot be
                            // deleted until the messages are removed.
                            b.HasOne("Briremex.Api.Domain.SupportTicket", null)
                                .WithMany()
                                .HasForeignKey("TicketId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportTicket", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Organization", null)
                                .WithMany()
                                .HasForeignKey("OrganizationId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Users referenced by tickets cannot be deleted while the tickets
                            // point at them.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplateItem", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Activity", null)
                                .WithMany()
                                .HasForeignKey("ActivityId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.CostCenter", null)
                                .WithMany()
                                .HasForeignKey("CostCenterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Employee", null)
                                .WithMany()
                                .HasForeignKey("EmployeeId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Project", null)
                                .WithMany()
                                .HasForeignKey("ProjectId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a template deletes its items.
                            b.HasOne("Briremex.Api.Domain.SzcpTemplate", null)
                                .WithMany("Items")
                                .HasForeignKey("SzcpTemplateId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TicketAttachment", b =>
                        {
                            // Deleting a message deletes its attachments.
                            b.HasOne("Briremex.Api.Domain.SupportMessage", null)
                                .WithMany()
                                .HasForeignKey("MessageId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", b =>
                        {
                            // Deleting a travel order deletes its expenses.
                            b.HasOne("Briremex.Api.Domain.TravelOrder", null)
                                .WithMany("Expenses")
                                .HasForeignKey("TravelOrderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", b =>
                        {
                            // AdvanceJournalEntryId and SettlementJournalEntryId are two separate
                            // journal entry references, neither cascading.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("AdvanceJournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("SettlementJournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Vehicle", null)
                                .WithMany()
                                .HasForeignKey("VehicleId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TripClosing", b =>
                        {
                            // Optional and ClientNoAction: a vehicle referenced by trip closings
                            // cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.Vehicle", null)
                                .WithMany()
                                .HasForeignKey("VehicleId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TripLog", b =>
                        {
                            // Required and ClientNoAction: a vehicle with trip logs cannot be
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.Vehicle", null)
                                .WithMany()
                                .HasForeignKey("VehicleId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            // Deleting a group clears GroupId on its users.
                            b.HasOne("Briremex.Api.Domain.UserGroup", null)
                                .WithMany()
                                .HasForeignKey("GroupId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Organization", null)
                                .WithMany()
                                .HasForeignKey("OrganizationId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.UserCompany", b =>
                        {
                            // Deleting a user deletes the user's company links.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ValuableMovement", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Required and ClientNoAction: a valuable type with movements cannot
                            // be deleted.
                            b.HasOne("Briremex.Api.Domain.ValuableType", null)
                                .WithMany()
                                .HasForeignKey("TypeId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VatClosing", b =>
                        {
                            // A journal entry used as a VAT transfer cannot be deleted while a
                            // closing points at it.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("TransferEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    // Navigations follow. They register the collection properties named in
                    // WithMany above so EF Core can load and fix up children through them.
                    // Renaming one here without renaming the property breaks the mapping.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            b.Navigation("Months");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Asset", b =>
                        {
                            // Movements and Plan are both cascade collections on Asset.
                            b.Navigation("Movements");

                            b.Navigation("Plan");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankStatement", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            // FiscalYears is the only collection declared on Company.
                            b.Navigation("FiscalYears");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            // Items and Payments both cascade from Document.
                            b.Navigation("Items");

                            b.Navigation("Payments");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", b =>
                        {
                            b.Navigation("Instalments");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Inventory", b =>
                        {
                            b.Navigation("Items");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            // Lines cascade from JournalEntry.
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NotesDocument", b =>
                        {
                            b.Navigation("Items");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Reminder", b =>
                        {
                            b.Navigation("Documents");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockInventory", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockMovement", b =>
                        {
                            b.Navigation("Lines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplate", b =>
                        {
                            b.Navigation("Items");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", b =>
                        {
                            // Expenses cascade from TravelOrder.
                            b.Navigation("Expenses");
                        });
        #pragma warning restore 612, 618
                }
    }
}
