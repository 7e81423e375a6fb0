using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    internal partial class AppDbContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// EF Core compares the current model against this snapshot when the next migration is
        /// added. A hand edit here changes what that migration will contain.
        /// </summary>
        public AppDbContextModelSnapshot() { }
                /// <summary>
                /// Entities are addressed by type-name strings. A domain class renamed without a
                /// new migration no longer matches its entry here. Each entity block appears first
                /// with columns, keys and indexes, then again with its relationships, then with its
                /// collection navigations.
                /// </summary>
                protected override void BuildModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    // ProductVersion records which EF Core version wrote this snapshot. SQL Server
                    // limits identifiers to 128 characters, so EF shortens generated constraint
                    // and index names that would exceed it.
                    modelBuilder
                        .HasAnnotation("ProductVersion", "10.0.15")
                        .HasAnnotation("Relational:MaxIdentifierLength", 128);

                    // Integer keys default to IDENTITY columns. In this model only the
                    // DataProtectionKey Id is an integer key; the others are Guid, string or
                    // composite.
                    SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

                    // Account numbers are unique per company through the (CompanyId, Number)
                    // index. The same number may exist in another company.
                    modelBuilder.Entity("Briremex.Api.Domain.Account", b =>
                        {
                            // Guid keys marked ValueGeneratedOnAdd are filled in by EF on insert
                            // with sequential GUIDs, and the column has no database default. Rows
                            // inserted outside EF must supply the Id themselves. The same holds
                            // for every Guid key below.
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("BalanceSheetRow")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CarryOverAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("FinancialAnalysisGroup")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ForeignName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("IncomeStatementRow")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("IncomeTaxLine")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsAnalytic")
                                .HasColumnType("bit");

                            b.Property<bool>("IsClosingAccount")
                                .HasColumnType("bit");

                            b.Property<bool>("IsCorrective")
                                .HasColumnType("bit");

                            b.Property<bool>("IsInternal")
                                .HasColumnType("bit");

                            b.Property<bool>("IsNonTax")
                                .HasColumnType("bit");

                            b.Property<bool>("IsSaldoOther")
                                .HasColumnType("bit");

                            b.Property<bool>("IsSaldoPayable")
                                .HasColumnType("bit");

                            b.Property<bool>("IsSaldoReceivable")
                                .HasColumnType("bit");

                            // IsRequired makes the column NOT NULL. An empty string is still
                            // accepted.
                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            // nvarchar(450) rather than nvarchar(max) because the column is an
                            // index key, and nvarchar(max) cannot be one. 450 characters × 2 bytes
                            // = 900 bytes.
                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            // Unique per company: a second account with the same Number in the
                            // same company fails on insert with a unique-key violation.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("Accounts");
                        });

                    // AccountingClosing has no index besides the primary key, so lookups by
                    // CompanyId or ClosedThrough read the whole table.
                    modelBuilder.Entity("Briremex.Api.Domain.AccountingClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // DateOnly maps to the SQL date type, which stores no time of day, so
                            // comparisons against it are whole-day comparisons.
                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("EntryCount")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("AccountingClosings");
                        });

                    // Every dimension reference here is optional and uses ClientNoAction. A
                    // referenced Activity, CostCenter, Employee, Partner, Project or JournalEntry
                    // cannot be deleted while a schedule still points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("AccrualAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uniqueidentifier");

                            // SourceEntryId is the foreign key to JournalEntry, not to a document,
                            // as the relationship block further down shows.
                            b.Property<Guid?>("SourceEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Text")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("SourceEntryId");

                            b.ToTable("AccrualSchedules");
                        });

                    // Month rows belong to a schedule and are deleted with it by cascade.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualScheduleMonth", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            // decimal(18,4) holds up to 14 digits before the point and 4 after it,
                            // e.g. 12345678901234.5678. Digits beyond the fourth decimal place are
                            // not kept. The same applies to every decimal(18,4) column below.
                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            // Month is stored as a full date. Which day of the month is used is up
                            // to the writer; the column does not enforce it.
                            b.Property<DateOnly>("Month")
                                .HasColumnType("date");

                            b.Property<Guid>("ScheduleId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("ScheduleId");

                            b.ToTable("AccrualScheduleMonths");
                        });

                    // Activity codes are unique per company. Code is nvarchar(450) because it is
                    // part of that index.
                    modelBuilder.Entity("Briremex.Api.Domain.Activity", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Activities");
                        });

                    // Mapped with an explicit table name and no schema. KeyHash is unique across
                    // all companies, not per company.
                    modelBuilder.Entity("Briremex.Api.Domain.ApiKey", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("CreatedByUserId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("ExpiresAt")
                                .HasColumnType("datetime2");

                            // 64 characters is exactly the length of a 32-byte digest written as
                            // hexadecimal. A longer value is rejected by SQL Server with a
                            // truncation error rather than cut.
                            b.Property<string>("KeyHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<DateTime?>("LastUsedAt")
                                .HasColumnType("datetime2");

                            // Max lengths here are enforced by the column type: SQL Server raises
                            // a truncation error on longer input. EF itself does not check the
                            // length before saving.
                            b.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(80)
                                .HasColumnType("nvarchar(80)");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("nvarchar(16)");

                            b.Property<DateTime?>("RevokedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Scope")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            // Separate index on CompanyId for per-company key listings, since the
                            // unique KeyHash index cannot serve them.
                            b.HasIndex("CompanyId");

                            b.HasIndex("CreatedByUserId");

                            // Two companies can never hold the same hash, so a lookup by hash
                            // returns at most one key.
                            b.HasIndex("KeyHash")
                                .IsUnique();

                            // A null schema means the default schema of the database user.
                            b.ToTable("ApiKeys", (string)null);
                        });

                    // Inventory numbers are unique per company. Asset rows own their movements and
                    // plan rows, which cascade on delete (see the relationship blocks).
                    modelBuilder.Entity("Briremex.Api.Domain.Asset", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            // AccountingYears and TaxYears are independent integer columns.
                            // Nothing in the schema ties one to the other.
                            b.Property<int>("AccountingYears")
                                .HasColumnType("int");

                            b.Property<DateOnly>("AcquisitionDate")
                                .HasColumnType("date");

                            b.Property<decimal>("AcquisitionPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("AssetAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("DepreciationAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // DisposalDate stays NULL until a disposal is recorded.
                            b.Property<DateOnly?>("DisposalDate")
                                .HasColumnType("date");

                            b.Property<string>("ExpenseAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Group")
                                .HasColumnType("int");

                            b.Property<DateOnly>("InServiceDate")
                                .HasColumnType("date");

                            b.Property<string>("InventoryNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<bool>("IsLeasedOut")
                                .HasColumnType("bit");

                            b.Property<bool>("IsPersonalUse")
                                .HasColumnType("bit");

                            b.Property<string>("Kp")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Location")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Manufacturer")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Method")
                                .HasColumnType("int");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("OpeningAccountingDepreciation")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // Nullable: only meaningful together with the opening depreciation
                            // amounts, which themselves are NOT NULL and default to 0 in the CLR
                            // type.
                            b.Property<int?>("OpeningDepreciationYear")
                                .HasColumnType("int");

                            b.Property<decimal>("OpeningTaxDepreciation")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int?>("ProductionYear")
                                .HasColumnType("int");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<string>("TaxClassItem")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("TaxYears")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("ProjectId");

                            // (CompanyId, InventoryNumber) is unique. InventoryNumber is
                            // nvarchar(450) for that reason.
                            b.HasIndex("CompanyId", "InventoryNumber")
                                .IsUnique();

                            b.ToTable("Assets");
                        });

                    // JournalEntryNumber is stored next to JournalEntryId, so the number stays
                    // readable even if the entry is later referenced differently. The FK to
                    // JournalEntry is ClientNoAction, so the entry cannot be deleted while this
                    // closing points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("AssetCount")
                                .HasColumnType("int");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            // Nullable int: NULL when no journal entry has been attached.
                            b.Property<int?>("JournalEntryNumber")
                                .HasColumnType("int");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("AssetClosings");
                        });

                    // Lines are deleted with their AssetClosing by cascade. Their Asset cannot be
                    // deleted while a line still refers to it (ClientNoAction).
                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosingLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("AssetClosingId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("AssetClosingId");

                            b.HasIndex("AssetId");

                            b.ToTable("AssetClosingLines");
                        });

                    // Movements cascade from their Asset, so deleting an asset removes its
                    // movement history. A linked JournalEntry blocks deletion of that entry
                    // (ClientNoAction).
                    modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            // Generated is a plain bit column. The schema does not distinguish
                            // generated rows in any other way.
                            b.Property<bool>("Generated")
                                .HasColumnType("bit");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Text")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("AssetId");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("AssetMovements");
                        });

                    // CompanyId is nullable, so entries not tied to a company can be stored. The
                    // (CompanyId, At) index lets company-scoped time-range queries seek; rows with
                    // NULL CompanyId group together at the start of that index.
                    modelBuilder.Entity("Briremex.Api.Domain.AuditEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Action")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("At")
                                .HasColumnType("datetime2");

                            // Changes is NOT NULL, so every audit row must carry a value even when
                            // nothing changed; an empty string satisfies the constraint.
                            b.Property<string>("Changes")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("CommandId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("DeviceSessionId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Entity")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("EntityId")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Label")
                                .HasColumnType("nvarchar(max)");

                            // OccurredAt is nullable and separate from At. At is always set, while
                            // OccurredAt may be absent.
                            b.Property<DateTime?>("OccurredAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Origin")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("User")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "At");

                            b.ToTable("AuditEntries");
                        });

                    // BankAccount has no unique index on Code, Iban or AccountNumber. The database
                    // accepts duplicates of any of them.
                    modelBuilder.Entity("Briremex.Api.Domain.BankAccount", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("AccountNumberLegacy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("BankCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("BankName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Bic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Branch")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Iban")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // OpeningBalance is NOT NULL. An account created without one is stored
                            // with 0.
                            b.Property<decimal>("OpeningBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<string>("StatementPrefix")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Swift")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.ToTable("BankAccounts");
                        });

                    // Lines cascade from their BankStatement. The (BankStatementId, ExternalId)
                    // unique index stops the same external line being stored twice in one
                    // statement.
                    modelBuilder.Entity("Briremex.Api.Domain.BankLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // AmountEur and ExchangeRate are nullable, unlike Amount. Lines
                            // without a conversion keep both NULL.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("BankStatementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CounterpartyIban")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CounterpartyName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<decimal?>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // ExternalId is capped at 64 characters. Because it sits in a unique
                            // index, it must stay well below the 900-byte index key limit.
                            b.Property<string>("ExternalId")
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            // MatchedBy is limited to 32 characters. Longer values fail with a
                            // truncation error.
                            b.Property<string>("MatchedBy")
                                .HasMaxLength(32)
                                .HasColumnType("nvarchar(32)");

                            b.Property<Guid?>("MatchedDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("MatchedDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Message")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("RuleId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("RuleName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<string>("Text")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("BankStatementId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("MatchedDocumentId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("RuleId");

                            // Filtered on ExternalId IS NOT NULL because a SQL Server unique index
                            // treats NULLs as equal. Without the filter, only one line per
                            // statement could lack an ExternalId. With it, any number of such
                            // lines are allowed while non-null IDs stay unique.
                            b.HasIndex("BankStatementId", "ExternalId")
                                .IsUnique()
                                .HasFilter("[ExternalId] IS NOT NULL");

                            b.ToTable("BankLines");
                        });

                    // (CompanyId, SequenceNo) is not unique, so two rules may share a sequence
                    // number. Anything that orders rules by it must break ties itself.
                    modelBuilder.Entity("Briremex.Api.Domain.BankRule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("BankAccountId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Direction")
                                .HasColumnType("int");

                            b.Property<int>("Field")
                                .HasColumnType("int");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Operator")
                                .HasColumnType("int");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            // SequenceNo is a plain int with no database default. New rules must
                            // be given a value by the caller.
                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<string>("Text")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Value")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "SequenceNo");

                            b.ToTable("BankRules");
                        });

                    // (CompanyId, BankAccountId, Number) is not unique, so the database will store
                    // two statements with the same number for one account.
                    modelBuilder.Entity("Briremex.Api.Domain.BankStatement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("BankAccountId")
                                .HasColumnType("uniqueidentifier");

                            // OpeningBalance and ClosingBalance are stored independently. The
                            // schema does not check them against the sum of the lines.
                            b.Property<decimal>("ClosingBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<decimal>("OpeningBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("SourceFileName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("StatementDate")
                                .HasColumnType("date");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.HasIndex("CompanyId", "BankAccountId", "Number");

                            b.ToTable("BankStatements");
                        });

                    // CalendarEvent has no index besides the key, so queries by company or date
                    // read the whole table.
                    modelBuilder.Entity("Briremex.Api.Domain.CalendarEvent", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("CreatedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<bool>("Done")
                                .HasColumnType("bit");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            // TimeOnly maps to the SQL time type. NULL means the event has a date
                            // but no time of day.
                            b.Property<TimeOnly?>("Time")
                                .HasColumnType("time");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.HasKey("Id");

                            b.ToTable("CalendarEvents");
                        });

                    // Revision is a plain column here. Unlike SingleEntryStatementInput.Revision,
                    // it is not a concurrency token, so EF does not add it to the WHERE clause of
                    // updates.
                    modelBuilder.Entity("Briremex.Api.Domain.CashJournalRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("AccountId")
                                .HasColumnType("uniqueidentifier");

                            // AllocationsJson is NOT NULL, so a record with no allocations still
                            // needs a stored value.
                            b.Property<string>("AllocationsJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("Revision")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("SourceId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.ToTable("CashJournalRecords");
                        });

                    // Register codes are unique per company. ClosedThrough was added as a nullable
                    // date, so registers that have never been closed hold NULL.
                    modelBuilder.Entity("Briremex.Api.Domain.CashRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // NULL here means no date has been recorded. Code that compares
                            // against it must handle NULL explicitly, since a SQL comparison with
                            // NULL is never true.
                            b.Property<DateOnly?>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("date");

                            // RevaluedRate keeps four decimals, e.g. a rate of 25.123456 is stored
                            // as 25.1235.
                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("Valuation")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            // A second register with the same Code in one company fails with a
                            // unique-key violation.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CashRegisters");
                        });

                    // A closing cannot outlive its register. The relationship is required and
                    // ClientNoAction, so the register must lose all its closings before it can be
                    // deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.CashRegisterClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            // Required FK: the value must match an existing CashRegisters.Id at
                            // insert time.
                            b.Property<Guid>("CashRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("ClosedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("ClosingEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("ExpenseEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // From and To are both required dates. The schema does not check that
                            // From <= To.
                            b.Property<DateOnly>("From")
                                .HasColumnType("date");

                            b.Property<string>("FxEvidenceJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("IncomeEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Number")
                                .HasColumnType("int");

                            b.Property<decimal>("OpeningEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // ReopenedAt and ReopenedBy are nullable and stay NULL unless set.
                            b.Property<DateTime?>("ReopenedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("ReopenedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("To")
                                .HasColumnType("date");

                            b.HasKey("Id");

                            // Created by convention for the foreign key. It serves per-register
                            // queries and the check run when a register is deleted.
                            b.HasIndex("CashRegisterId");

                            b.ToTable("CashRegisterClosings");
                        });

                    // Company owns its FiscalYears, which cascade on delete. DefaultPriceLevelId
                    // is set to NULL when that price level is deleted, and an Organization cannot
                    // be deleted while a company points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("AccountingSystem")
                                .HasColumnType("int");

                            b.Property<int>("AccountingUnitType")
                                .HasColumnType("int");

                            b.Property<int>("AnalyticDigits")
                                .HasColumnType("int");

                            b.Property<DateTime?>("ArchivedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("AssetDepreciationMonths")
                                .HasColumnType("int");

                            b.Property<int>("AutoPostOnIssue")
                                .HasColumnType("int");

                            b.Property<bool>("AutoStockIssueOnIssue")
                                .HasColumnType("bit");

                            b.Property<string>("City")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // Nullable FK with ON DELETE SET NULL: deleting the price level keeps
                            // the company and clears this column.
                            b.Property<Guid?>("DefaultPriceLevelId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("DeletedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("DeletedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Dic")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("EInvoiceInfo")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Email")
                                .HasColumnType("nvarchar(max)");

                            // FiscalYearStartMonth is an int with no check constraint. The schema
                            // accepts values outside 1–12.
                            b.Property<int>("FiscalYearStartMonth")
                                .HasColumnType("int");

                            b.Property<bool>("FxDiffInTaxBase")
                                .HasColumnType("bit");

                            b.Property<string>("Iban")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("IcDph")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Ico")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("ImportEnabled")
                                .HasColumnType("bit");

                            b.Property<int>("IncomeTaxAdvancePeriod")
                                .HasColumnType("int");

                            b.Property<decimal?>("IncomeTaxRatePercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // Four decimal places: a daily rate of 0.0250 fits exactly, while
                            // 0.02505 is stored as 0.0251 or 0.0250 depending on rounding.
                            b.Property<decimal>("InterestRatePerDay")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("IntrastatArrivalThreshold")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("IntrastatDispatchThreshold")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("IntrastatEnabled")
                                .HasColumnType("bit");

                            b.Property<string>("InvoiceTextAbove")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("InvoiceTextBelow")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsDemo")
                                .HasColumnType("bit");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("bit");

                            b.Property<int>("IssuedInvoiceDueDays")
                                .HasColumnType("int");

                            b.Property<string>("LegalForm")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // varbinary(max) holds up to 2 GB. The whole value is read whenever
                            // the entity is loaded unless the query projects the column away.
                            b.Property<byte[]>("Logo")
                                .HasColumnType("varbinary(max)");

                            b.Property<string>("LogoContentType")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("ManualDocumentNumbers")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("PayrollEnabled")
                                .HasColumnType("bit");

                            b.Property<string>("PeppolId")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Phone")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("ReceivedInvoiceDueDays")
                                .HasColumnType("int");

                            b.Property<string>("RegisterEntry")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Signature")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("SkNace")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Street")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("TaxOfficeCode")
                                .HasColumnType("nvarchar(max)");

                            // VatCoefficient keeps four decimals, e.g. a coefficient of 0.87654
                            // loses its last digit.
                            b.Property<decimal>("VatCoefficient")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("bit");

                            b.Property<int>("VatPeriod")
                                .HasColumnType("int");

                            b.Property<string>("VatRegistration")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("VehicleTaxAdvancePeriod")
                                .HasColumnType("int");

                            b.Property<string>("Web")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Zip")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("DefaultPriceLevelId");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Companies");
                        });

                    // Two independent unique indexes: (CompanyId, Number) and (CompanyId, Year,
                    // Sequence). A new complaint must be unique on both, so a number reused with a
                    // fresh sequence still fails.
                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CreditNoteId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CreditNoteNumber")
                                .HasColumnType("nvarchar(max)");

                            // DeadlineAt and ReceivedAt are required dates. ResolvedAt stays NULL
                            // until resolved.
                            b.Property<DateOnly>("DeadlineAt")
                                .HasColumnType("date");

                            b.Property<string>("ItemDescription")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            // Resolution is a nullable int. NULL is a distinct state from any
                            // numeric value.
                            b.Property<int?>("Resolution")
                                .HasColumnType("int");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("date");

                            b.Property<int>("Sequence")
                                .HasColumnType("int");

                            b.Property<Guid?>("SourceDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("SourceDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CreditNoteId");

                            b.HasIndex("PartnerId");

                            // SourceDocumentId and StockItemId have no explicit OnDelete below, so
                            // the optional-relationship default applies. The database uses NO
                            // ACTION, while EF nulls the FK on dependents it is tracking.
                            b.HasIndex("SourceDocumentId");

                            b.HasIndex("StockItemId");

                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("Complaints");
                        });

                    // Findings cascade from their ControlRun. The (RunId, SequenceNo) index is not
                    // unique, so sequence numbers are not enforced as distinct within a run.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Area")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Detail")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            // EntityId is nullable, so a finding can exist without pointing at a
                            // specific row.
                            b.Property<Guid?>("EntityId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("EntityType")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("FixId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("FixRoute")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("HowItShows")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("HowToFix")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("Ignored")
                                .HasColumnType("bit");

                            b.Property<Guid>("RunId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<int>("Severity")
                                .HasColumnType("int");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("RunId", "SequenceNo");

                            b.ToTable("ControlFindings");
                        });

                    // Rows are deleted together with their ControlRun by cascade. FindingId and
                    // JournalEntryId are plain columns with no foreign key, so they are not
                    // checked against the referenced tables.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlFix", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("After")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Before")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("EntityType")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("FindingId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("FixedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("FixedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("RunId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("RunId");

                            b.ToTable("ControlFixes");
                        });

                    // (CompanyId, Code, EntityId) is not unique, so the same combination can be
                    // stored more than once. EntityId may be NULL.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlIgnore", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code", "EntityId");

                            b.ToTable("ControlIgnores");
                        });

                    // From and To are nullable dates, so a run may be recorded with no period, an
                    // open start or an open end.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlRun", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Codes")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("FindingCount")
                                .HasColumnType("int");

                            b.Property<DateOnly?>("From")
                                .HasColumnType("date");

                            b.Property<DateTime>("RunAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("RunBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("To")
                                .HasColumnType("date");

                            b.HasKey("Id");

                            b.ToTable("ControlRuns");
                        });

                    // Cost center codes are unique per company.
                    modelBuilder.Entity("Briremex.Api.Domain.CostCenter", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CostCenters");
                        });

                    // Rows cascade from their Asset through the "Plan" collection. The linked
                    // JournalEntry cannot be deleted while a row references it.
                    modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AccountingAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            // Posted and PostedAmount are stored separately. The schema does not
                            // require PostedAmount to be 0 when Posted is false.
                            b.Property<bool>("Posted")
                                .HasColumnType("bit");

                            b.Property<decimal>("PostedAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("ResidualAfter")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TaxAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("TaxApplied")
                                .HasColumnType("bit");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("AssetId");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("DepreciationRows");
                        });

                    // TokenHash is unique, while PreviousTokenHash has a non-unique index. A
                    // lookup by previous hash can therefore match more than one session. Sessions
                    // are deleted with their User by cascade.
                    modelBuilder.Entity("Briremex.Api.Domain.DeviceSession", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("AddressMailSentAt")
                                .HasColumnType("datetime2");

                            b.Property<bool>("AuditReplication")
                                .HasColumnType("bit");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime?>("LastSeenAt")
                                .HasColumnType("datetime2");

                            // Capped at 2 characters. Longer input fails with a truncation error.
                            b.Property<string>("LastSeenCountry")
                                .HasMaxLength(2)
                                .HasColumnType("nvarchar(2)");

                            b.Property<string>("LastSeenIp")
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<DateTime?>("LastSequenceAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(80)
                                .HasColumnType("nvarchar(80)");

                            b.Property<string>("Platform")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("nvarchar(16)");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("nvarchar(16)");

                            b.Property<string>("PreviousTokenHash")
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            // PreviousValidUntil is nullable and independent of PreviousTokenHash.
                            // The schema allows one to be set without the other.
                            b.Property<DateTime?>("PreviousValidUntil")
                                .HasColumnType("datetime2");

                            b.Property<bool>("ReplicaEnabled")
                                .HasColumnType("bit");

                            b.Property<string>("RevokeReason")
                                .HasMaxLength(32)
                                .HasColumnType("nvarchar(32)");

                            b.Property<DateTime?>("RevokedAt")
                                .HasColumnType("datetime2");

                            // RevokedBy is capped at 320 characters.
                            b.Property<string>("RevokedBy")
                                .HasMaxLength(320)
                                .HasColumnType("nvarchar(320)");

                            b.Property<string>("ShellVersion")
                                .HasMaxLength(32)
                                .HasColumnType("nvarchar(32)");

                            // Required and unique: every session must carry a hash, and no two
                            // sessions can share one.
                            b.Property<string>("TokenHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("WipeRequested")
                                .HasColumnType("bit");

                            b.HasKey("Id");

                            // Non-unique so that the same previous hash can appear on several rows
                            // without an insert failing.
                            b.HasIndex("PreviousTokenHash");

                            b.HasIndex("TokenHash")
                                .IsUnique();

                            b.HasIndex("UserId");

                            // A null schema means the default schema of the database user.
                            b.ToTable("DeviceSessions", (string)null);
                        });

                    // Document holds four self-references: ConvertedToId, CreditedDocumentId,
                    // PaysDocumentId, and AdvanceDocumentId from DocumentItem. SQL Server rejects
                    // cascading or SET NULL actions on self-referencing keys, since they may cause
                    // cycles or multiple cascade paths, so those use ClientNoAction. A document
                    // that others point at cannot be deleted until they are re-pointed.
                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("AccountingDate")
                                .HasColumnType("date");

                            // Optional link to a cash register. A register with documents cannot
                            // be deleted (ClientNoAction).
                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("ConvertedToId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ConvertedToNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CounterAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("CreditedDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CreditedDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("CustomsConfirmed")
                                .HasColumnType("bit");

                            b.Property<DateOnly?>("DeliveryDate")
                                .HasColumnType("date");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<int?>("EkasaPaidBy")
                                .HasColumnType("int");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("EkasaSentAt")
                                .HasColumnType("datetime2");

                            // ExchangeRate is NOT NULL on documents, unlike on bank lines. A
                            // document without a conversion still stores a value.
                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("ExternalNumber")
                                .HasColumnType("nvarchar(max)");

                            // nvarchar(450) because it is part of the (CompanyId, ImportKey)
                            // index. That index is not unique, so the same key may be stored twice
                            // for one company.
                            b.Property<string>("ImportKey")
                                .HasColumnType("nvarchar(450)");

                            // Capped at 3 characters. IntrastatTransactionKind is capped at 2.
                            // Longer values fail with a truncation error.
                            b.Property<string>("IntrastatDeliveryTerms")
                                .HasMaxLength(3)
                                .HasColumnType("nvarchar(3)");

                            b.Property<bool>("IntrastatExcluded")
                                .HasColumnType("bit");

                            b.Property<string>("IntrastatTransactionKind")
                                .HasMaxLength(2)
                                .HasColumnType("nvarchar(2)");

                            b.Property<int?>("IntrastatTransportMode")
                                .HasColumnType("int");

                            b.Property<bool>("IsEkasaSummary")
                                .HasColumnType("bit");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("bit");

                            b.Property<bool>("IsOpeningItem")
                                .HasColumnType("bit");

                            // bool? maps to a nullable bit, so NULL is a third state distinct from
                            // false.
                            b.Property<bool?>("IsSimplifiedInvoice")
                                .HasColumnType("bit");

                            b.Property<DateOnly>("IssueDate")
                                .HasColumnType("date");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            // LegacyId is bigint and nullable, with no index, so lookups by it
                            // scan the table.
                            b.Property<long?>("LegacyId")
                                .HasColumnType("bigint");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid?>("OfflineLeaseId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("OrderNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("PaidAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("PartnerCity")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerCountry")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerDic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerIcDph")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerIco")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerStreet")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerZip")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("PaymentMethod")
                                .HasColumnType("int");

                            b.Property<Guid?>("PaysDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PaysDocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("PendingIssue")
                                .HasColumnType("bit");

                            b.Property<string>("ProvisionalRef")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("ReceivedDate")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("date");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // SearchKey is required and indexed on its own, without CompanyId. A
                            // search on it alone spans all companies.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<string>("SupplierIban")
                                .HasColumnType("nvarchar(max)");

                            // SvClosingNo and VatClosingNo are nullable ints with no foreign key,
                            // so they are not checked against the closing tables.
                            b.Property<int?>("SvClosingNo")
                                .HasColumnType("int");

                            b.Property<DateOnly>("TaxDate")
                                .HasColumnType("date");

                            b.Property<string>("TextAbove")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("TextBelow")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Transport")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("VatApplyDate")
                                .HasColumnType("date");

                            b.Property<int?>("VatClosingNo")
                                .HasColumnType("int");

                            b.Property<bool>("VatLocked")
                                .HasColumnType("bit");

                            b.Property<bool>("VatNotApplied")
                                .HasColumnType("bit");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("bit");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("ConvertedToId");

                            b.HasIndex("CreditedDocumentId");

                            b.HasIndex("EkasaRegisterId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PaysDocumentId");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "EkasaRegisterId");

                            b.HasIndex("CompanyId", "ImportKey");

                            // (CompanyId, Type, Number) is not unique, so duplicate document
                            // numbers within one type and company are not rejected by the
                            // database.
                            b.HasIndex("CompanyId", "Type", "Number");

                            b.ToTable("Documents");
                        });

                    // The (CompanyId, DocumentId) index is not unique, so one document can have
                    // any number of log rows. DocumentId has no foreign key here and is not
                    // checked.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentEmailLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AttachmentName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Cc")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Error")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<DateTime>("SentAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("To")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "DocumentId");

                            b.ToTable("DocumentEmailLogs");
                        });

                    // Items cascade from their Document through the "Items" collection. Every
                    // other reference (activity, advance document, cost center, employee, project,
                    // stock item) is ClientNoAction and blocks deletion of the referenced row.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("AdvanceDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // DiscountPercent keeps four decimals, e.g. 12.5 is stored as 12.5000.
                            b.Property<decimal>("DiscountPercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VatSumType")
                                .HasColumnType("nvarchar(max)");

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

                    // Payments cascade from the Document they pay through the "Payments"
                    // collection. The same table also references a paying Document, a BankLine and
                    // two JournalEntry rows, all with ClientNoAction, so none of those can be
                    // deleted while a payment points at them.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentPayment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("BankLineId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("BankStatementNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            // FxDifference is NOT NULL. Payments with no difference store 0.
                            b.Property<decimal>("FxDifference")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Method")
                                .HasColumnType("int");

                            b.Property<Guid?>("PayingDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("VatAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("VatEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("BankLineId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PayingDocumentId");

                            b.HasIndex("VatEntryId");

                            b.ToTable("DocumentPayments");
                        });

                    // One payload per document per company, enforced by the unique (CompanyId,
                    // DocumentId) index. The separate DocumentId index exists for the foreign key.
                    // Payloads are deleted with their Document by cascade.
                    modelBuilder.Entity("Briremex.Api.Domain.EInvoicePayload", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<byte[]>("Content")
                                .IsRequired()
                                .HasColumnType("varbinary(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            // FileName is capped at 260 characters and RootElement at 20. Longer
                            // values fail with a truncation error.
                            b.Property<string>("FileName")
                                .IsRequired()
                                .HasMaxLength(260)
                                .HasColumnType("nvarchar(260)");

                            b.Property<string>("RootElement")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("nvarchar(20)");

                            // 64 characters matches a SHA-256 digest in hex. The (CompanyId,
                            // Sha256) index is not unique, so identical content can be stored
                            // twice for one company.
                            b.Property<string>("Sha256")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<string>("SupplierDocumentNumber")
                                .HasMaxLength(100)
                                .HasColumnType("nvarchar(100)");

                            b.Property<string>("SupplierPeppolId")
                                .HasMaxLength(60)
                                .HasColumnType("nvarchar(60)");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("CompanyId", "DocumentId")
                                .IsUnique();

                            b.HasIndex("CompanyId", "Sha256");

                            b.ToTable("EInvoicePayloads", (string)null);
                        });

                    // Codes are unique per company. CashRegisterId is set to NULL when the
                    // register is deleted, so the eKasa register survives without it.
                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<string>("Location")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("EkasaRegisters");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Employee", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Email")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Position")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Employees");
                        });

                    // One rate per company, date and currency: a second row for the same day and
                    // currency fails on insert.
                    modelBuilder.Entity("Briremex.Api.Domain.ExchangeRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            // Currency is nvarchar(450) because it is part of the unique index.
                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            // Four decimals, e.g. 1.08345 is stored with only four places.
                            b.Property<decimal>("Rate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Date", "Currency")
                                .IsUnique();

                            b.ToTable("ExchangeRates");
                        });

                    // Fiscal years cascade from their Company through the "FiscalYears"
                    // collection. Deleting a company removes them.
                    modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("CarriedOverAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("CarryOverProtocol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            // From and To are required dates. The schema does not check that they
                            // do not overlap other years of the same company.
                            b.Property<DateOnly>("From")
                                .HasColumnType("date");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("bit");

                            b.Property<DateOnly>("To")
                                .HasColumnType("date");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.Property<DateTime?>("YearEndClosedAt")
                                .HasColumnType("datetime2");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId");

                            b.ToTable("FiscalYears");
                        });

                    // (CompanyId, Year, Sequence) is unique, so the sequence restarts per year.
                    // The displayed Number is nvarchar(max) and not constrained. The linked
                    // invoice is set to NULL when it is deleted, while the Partner cannot be
                    // deleted while lists point at it.
                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<Guid?>("InvoiceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("PeriodFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("PeriodTo")
                                .HasColumnType("date");

                            b.Property<int>("Sequence")
                                .HasColumnType("int");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Transport")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("InvoiceId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("GoodsLists");
                        });

                    // Lines cascade from their GoodsList. ServiceId is set to NULL when the
                    // service is deleted. StockItemId blocks deletion of the item. DeliveryNoteId
                    // uses the optional default: NO ACTION in the database, with EF nulling
                    // tracked rows.
                    modelBuilder.Entity("Briremex.Api.Domain.GoodsListLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("DeliveryNoteId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("GoodsListId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("ServiceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("DeliveryNoteId");

                            b.HasIndex("GoodsListId");

                            b.HasIndex("ServiceId");

                            b.HasIndex("StockItemId");

                            b.ToTable("GoodsListLines");
                        });

                    // Unique (CompanyId, Key): a second insert with the same key for the same
                    // company fails with a unique-key violation rather than storing a duplicate.
                    // Two concurrent requests with one key cannot both succeed.
                    modelBuilder.Entity("Briremex.Api.Domain.IdempotencyRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("datetime2");

                            // Max lengths here (200, 128, 400, 64) are enforced by the column
                            // types. Longer values fail with a truncation error.
                            b.Property<string>("Fingerprint")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("nvarchar(200)");

                            b.Property<string>("Key")
                                .IsRequired()
                                .HasMaxLength(128)
                                .HasColumnType("nvarchar(128)");

                            b.Property<string>("Location")
                                .HasMaxLength(400)
                                .HasColumnType("nvarchar(400)");

                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            // ResponseBody is NOT NULL, so an empty response must be stored as an
                            // empty string.
                            b.Property<string>("ResponseBody")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("StatusCode")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Key")
                                .IsUnique();

                            b.ToTable("IdempotencyRecords", (string)null);
                        });

                    // DeliveryKey is unique across the whole table, so the same delivery can be
                    // stored only once. The row is deleted with its SupportMessage by cascade but
                    // blocks deletion of its SupportTicket.
                    modelBuilder.Entity("Briremex.Api.Domain.InboundMail", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("Automated")
                                .HasColumnType("bit");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("DeliveryKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("MessageId")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Recipient")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Sender")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("SenderVerified")
                                .HasColumnType("bit");

                            b.Property<Guid>("SupportMessageId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("TicketId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("DeliveryKey")
                                .IsUnique();

                            b.HasIndex("SupportMessageId");

                            b.HasIndex("TicketId");

                            b.ToTable("InboundMails");
                        });

                    // IncomeTaxLoss has no index on (CompanyId, Year), so several rows may exist
                    // for the same company and year.
                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxLoss", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.ToTable("IncomeTaxLosses");
                        });

                    // One return per company and year: a second row for the same year fails on
                    // insert.
                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxReturn", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            // The three JSON columns are NOT NULL, so an empty structure still has
                            // to be stored as some value.
                            b.Property<string>("AdjustmentsJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("DisabledEmployeesShare")
                                .HasColumnType("bit");

                            b.Property<decimal>("LossDeduction")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("LossDeductionsJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("MinimumTaxCreditsJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("MinimumTaxDifference")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("MinimumTaxExemption")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("NonDeductibleAccounts")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("PaidAdvances")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("IncomeTaxReturns");
                        });

                    // Instalments cascade from their plan through "Instalments". JournalEntryId
                    // and PaymentEntryId point at JournalEntry with ClientNoAction, so those
                    // entries cannot be deleted while an instalment references them.
                    modelBuilder.Entity("Briremex.Api.Domain.Instalment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("IsPaid")
                                .HasColumnType("bit");

                            b.Property<bool>("IsPosted")
                                .HasColumnType("bit");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("PaidDate")
                                .HasColumnType("date");

                            b.Property<Guid?>("PaymentEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("PlanId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Principal")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // SequenceNo has no index or unique constraint within a plan.
                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PaymentEntryId");

                            b.HasIndex("PlanId");

                            b.ToTable("Instalments");
                        });

                    // Plan numbers are unique per company.
                    modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Account")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Count")
                                .HasColumnType("int");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Frequency")
                                .HasColumnType("int");

                            b.Property<decimal>("InterestTotal")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("StartDate")
                                .HasColumnType("date");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<decimal>("TotalPrincipal")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("VatTotal")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("InstalmentPlans");
                        });

                    // ApiKeyProtected is NOT NULL, so a connection row cannot exist without a
                    // stored value. There are no indexes besides the key.
                    modelBuilder.Entity("Briremex.Api.Domain.IntegrationConnection", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ApiKeyPrefix")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ApiKeyProtected")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("AutoPost")
                                .HasColumnType("bit");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CreatedByUserId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ExternalCompanyId")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ExternalCompanyName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("LastError")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("LastStatus")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("LastSyncAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("SyncFrom")
                                .HasColumnType("date");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.HasKey("Id");

                            b.ToTable("IntegrationConnections");
                        });

                    // Counters are NOT NULL ints with no defaults in the database. FinishedAt
                    // stays NULL while a run has not finished.
                    modelBuilder.Entity("Briremex.Api.Domain.IntegrationSyncRun", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("BankLines")
                                .HasColumnType("int");

                            b.Property<int>("BankMatched")
                                .HasColumnType("int");

                            b.Property<int>("BankPosted")
                                .HasColumnType("int");

                            b.Property<int>("BankStatements")
                                .HasColumnType("int");

                            b.Property<int>("BankUnmatched")
                                .HasColumnType("int");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Created")
                                .HasColumnType("int");

                            b.Property<int>("Errors")
                                .HasColumnType("int");

                            b.Property<DateTime?>("FinishedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Message")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("Ok")
                                .HasColumnType("bit");

                            b.Property<int>("Partners")
                                .HasColumnType("int");

                            b.Property<int>("Posted")
                                .HasColumnType("int");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Skipped")
                                .HasColumnType("int");

                            b.Property<DateTime>("StartedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Trigger")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Updated")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.ToTable("IntegrationSyncRuns");
                        });

                    // The (CompanyId, AsOf) index is not unique, so several inventories may share
                    // a date. Items cascade from their Inventory.
                    modelBuilder.Entity("Briremex.Api.Domain.Inventory", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("AsOf")
                                .HasColumnType("date");

                            b.Property<string>("Commission")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Conclusion")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly?>("FinishedAt")
                                .HasColumnType("date");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("bit");

                            b.Property<string>("OrderText")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("StartedAt")
                                .HasColumnType("date");

                            b.Property<string>("Statement")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("SumBySynthetic")
                                .HasColumnType("bit");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "AsOf");

                            b.ToTable("Inventories");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InventoryItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // ActualBalance is nullable while BookBalance is not. NULL marks a
                            // line with no actual figure entered.
                            b.Property<decimal?>("ActualBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("BookBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("DetailsJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("InventoryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("State")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("InventoryId");

                            b.ToTable("InventoryItems");
                        });

                    // (CompanyId, Year, Sequence) is unique. CashDocumentId is set to NULL when
                    // that document is deleted. InvoiceId uses the optional default, so the
                    // database blocks deleting the invoice while the order references it. The
                    // Partner cannot be deleted while orders point at it.
                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CashDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("CompletedAt")
                                .HasColumnType("date");

                            b.Property<string>("ContactName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ContactPhone")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Defect")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // EstimatedPrice is nullable, so "no estimate" is stored as NULL
                            // rather than 0.
                            b.Property<decimal?>("EstimatedPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("InvoiceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("IssuedAt")
                                .HasColumnType("date");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("PromisedAt")
                                .HasColumnType("date");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            b.Property<string>("Resolution")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Sequence")
                                .HasColumnType("int");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<string>("SubjectDescription")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CashDocumentId");

                            b.HasIndex("InvoiceId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("JobOrders");
                        });

                    // Lines cascade from their JobOrder. ServiceId is set to NULL when the service
                    // is deleted, and StockItemId blocks deletion of the item.
                    modelBuilder.Entity("Briremex.Api.Domain.JobOrderLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("JobOrderId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("ServiceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("JobOrderId");

                            b.HasIndex("ServiceId");

                            b.HasIndex("StockItemId");

                            b.ToTable("JobOrderLines");
                        });

                    // Entry numbers are unique per company and fiscal year, so numbering can start
                    // again each year. Lines cascade from the entry. CancelledByEntryId is a
                    // self-reference and uses ClientNoAction, since SQL Server does not allow
                    // cascading actions on it.
                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ApprovedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CancelReason")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("CancelledByEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("CorrectedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("CorrectedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CorrectionReason")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("CreatedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            // ExchangeRate is NOT NULL and keeps four decimals.
                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("ExcludeFromSaldo")
                                .HasColumnType("bit");

                            b.Property<int>("FiscalYear")
                                .HasColumnType("int");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("bit");

                            b.Property<bool>("IsSystem")
                                .HasColumnType("bit");

                            // Number is an int. The unique index below is the only thing that
                            // stops two entries in one company and year from sharing it.
                            b.Property<int>("Number")
                                .HasColumnType("int");

                            b.Property<string>("Origin")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Period")
                                .HasColumnType("int");

                            b.Property<string>("PostedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("RecordedBy")
                                .HasColumnType("nvarchar(max)");

                            // SearchKey here is nvarchar(max) and not indexed, unlike
                            // Document.SearchKey.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CancelledByEntryId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            // The database name is pinned explicitly, so renaming properties or
                            // the entity does not rename the index in a later migration.
                            b.HasIndex("CompanyId", "FiscalYear", "Number")
                                .IsUnique()
                                .HasDatabaseName("IX_JournalEntries_CompanyId_FiscalYear_Number");

                            b.ToTable("JournalEntries");
                        });

                    // Lines cascade from their JournalEntry through "Lines". The dimension and
                    // partner references use ClientNoAction and block deletion of the referenced
                    // rows.
                    modelBuilder.Entity("Briremex.Api.Domain.JournalLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            // nvarchar(450) because AccountNumber is indexed. The value is not a
                            // foreign key to Account, so the database does not check that the
                            // account exists.
                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uniqueidentifier");

                            // Credit and Debit are both NOT NULL. A one-sided line stores 0 on the
                            // other side.
                            b.Property<decimal>("Credit")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Debit")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("KvSection")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Text")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VatRateCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VatSumType")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("AccountNumber");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("ProjectId");

                            b.ToTable("JournalLines");
                        });

                    // Tokens are deleted with their User by cascade. TokenHash is nvarchar(max)
                    // with no index, so a lookup by hash scans the table.
                    modelBuilder.Entity("Briremex.Api.Domain.LoginToken", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Purpose")
                                .HasColumnType("int");

                            b.Property<string>("TokenHash")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("UsedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("UserId");

                            b.ToTable("LoginTokens");
                        });

                    // MailLog has no index besides the key, so queries by date or recipient read
                    // the whole table.
                    modelBuilder.Entity("Briremex.Api.Domain.MailLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("At")
                                .HasColumnType("datetime2");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Error")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("HasAttachment")
                                .HasColumnType("bit");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("To")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("MailLogs");
                        });

                    // One notes document per company and year: a second row for the same year
                    // fails on insert. Items cascade from it.
                    modelBuilder.Entity("Briremex.Api.Domain.NotesDocument", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("LastItemKey")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("PrintEmptyItems")
                                .HasColumnType("bit");

                            b.Property<int>("UnitType")
                                .HasColumnType("int");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("NotesDocuments");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NotesItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Key")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("NotesDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("OptionsJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("RowsJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("State")
                                .HasColumnType("int");

                            b.Property<string>("Text")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("NotesDocumentId");

                            b.ToTable("NotesItems");
                        });

                    // Version is the concurrency token. The (CompanyId, DocumentType, Year, Code)
                    // unique index allows one series per code, type and year per company.
                    modelBuilder.Entity("Briremex.Api.Domain.NumberSeries", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CounterPeriod")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DocumentType")
                                .HasColumnType("int");

                            b.Property<string>("Format")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("NextNumber")
                                .HasColumnType("int");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("ResetMonthly")
                                .HasColumnType("bit");

                            // EF puts the loaded Version into the WHERE clause of every UPDATE. If
                            // another writer changed it in between, no row matches and SaveChanges
                            // throws DbUpdateConcurrencyException. The caller must change Version
                            // itself on each update, because nothing in the database increments
                            // it.
                            b.Property<int>("Version")
                                .IsConcurrencyToken()
                                .HasColumnType("int");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            // Code is nvarchar(450) because it is part of this unique index.
                            b.HasIndex("CompanyId", "DocumentType", "Year", "Code")
                                .IsUnique();

                            b.ToTable("NumberSeries");
                        });

                    // LeaseId is unique on its own, separate from the primary key Id, so a lease
                    // can be looked up by either. The (CompanyId, ExpiresAt) index lets
                    // per-company expiry queries seek.
                    modelBuilder.Entity("Briremex.Api.Domain.OfflineLease", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("AcquiredAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("datetime2");

                            // bigint allows sequence values beyond int's 2,147,483,647.
                            b.Property<long>("LastSeq")
                                .HasColumnType("bigint");

                            b.Property<Guid>("LeaseId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("ReleasedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("LeaseId")
                                .IsUnique();

                            b.HasIndex("CompanyId", "ExpiresAt");

                            b.ToTable("OfflineLeases", (string)null);
                        });

                    // (CompanyId, LeaseId, Seq) is unique, so each sequence number can be stored
                    // only once per lease. A resent receipt with an already-stored Seq fails on
                    // insert.
                    modelBuilder.Entity("Briremex.Api.Domain.OfflineReceipt", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("ClientAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("DiscardedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime?>("EffectiveDate")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("LeaseId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Location")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Path")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("datetime2");

                            // 64 characters matches a hex-encoded 32-byte digest. Longer values
                            // fail with a truncation error.
                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("nvarchar(64)");

                            b.Property<string>("Response")
                                .HasColumnType("nvarchar(max)");

                            b.Property<long>("Seq")
                                .HasColumnType("bigint");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "LeaseId", "Seq")
                                .IsUnique();

                            b.ToTable("OfflineReceipts", (string)null);
                        });

                    // Agreement numbers are unique per company. Lines cascade from the agreement.
                    // The Partner and an attached JournalEntry cannot be deleted while the
                    // agreement points at them.
                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("OffsetAgreements");
                        });

                    // Lines cascade from their OffsetAgreement. The Document each line settles
                    // cannot be deleted while the line exists (ClientNoAction).
                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("AgreementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DocumentNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DocumentType")
                                .HasColumnType("int");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Outstanding")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("Side")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("AgreementId");

                            b.HasIndex("DocumentId");

                            b.ToTable("OffsetAgreementLines");
                        });

                    // Companies, users and support tickets reference Organization with
                    // ClientNoAction, so an organization cannot be deleted while any of them still
                    // points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.Organization", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("Organizations");
                        });

                    // Partner codes are unique per company. SearchKey is indexed without
                    // CompanyId. PriceLevelId is set to NULL when its price level is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("AcceptsEInvoices")
                                .HasColumnType("bit");

                            b.Property<string>("Bic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("City")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ContactFirstName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ContactLastName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DefaultDueDays")
                                .HasColumnType("int");

                            b.Property<string>("Dic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Email")
                                .HasColumnType("nvarchar(max)");

                            // nvarchar(450) because it is part of the (CompanyId, ExternalId)
                            // index. That index is not unique, and NULL values are allowed.
                            b.Property<string>("ExternalId")
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("Iban")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Iban2")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("IcDph")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Ico")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsNaturalPerson")
                                .HasColumnType("bit");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("bit");

                            b.Property<long?>("LegacyId")
                                .HasColumnType("bigint");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PeppolId")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Phone")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("uniqueidentifier");

                            // Indexed on its own, so searches on it alone span every company.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("ShortName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Street")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Web")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Zip")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("PriceLevelId");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.HasIndex("CompanyId", "ExternalId");

                            b.ToTable("Partners");
                        });

                    // The BankAccount cannot be deleted while payment orders reference it. Lines
                    // cascade from the order.
                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("BankAccountId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("date");

                            b.Property<DateTime?>("ExportedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.ToTable("PaymentOrders");
                        });

                    // Lines cascade from their PaymentOrder through "Lines". A referenced Document
                    // cannot be deleted while a line points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrderLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Bic")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Iban")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<string>("Message")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("PaymentOrderId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PaymentOrderId");

                            b.ToTable("PaymentOrderLines");
                        });

                    // Version here is a plain int, not a concurrency token, so EF does not check
                    // it on update. The Employee cannot be deleted while revisions exist
                    // (ClientNoAction).
                    modelBuilder.Entity("Briremex.Api.Domain.PayrollContractRevision", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("ContractKey")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("EffectiveFrom")
                                .HasColumnType("date");

                            b.Property<Guid>("EmployeeId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("EndedOn")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("FixedUntil")
                                .HasColumnType("date");

                            b.Property<decimal>("MonthlyGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Position")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // RecordedAtUtc is datetime2, which stores no offset. Only the name
                            // says the value is UTC.
                            b.Property<DateTime>("RecordedAtUtc")
                                .HasColumnType("datetime2");

                            b.Property<string>("RecordedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("StartsOn")
                                .HasColumnType("date");

                            b.Property<int>("Version")
                                .HasColumnType("int");

                            b.Property<decimal>("WeeklyHours")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("EmployeeId");

                            b.ToTable("PayrollContractRevisions");
                        });

                    // One posting rule per company and document type: a second row for the same
                    // type fails on insert.
                    modelBuilder.Entity("Briremex.Api.Domain.PostingRule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("BankAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("CashAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DefaultExpenseAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("DefaultRevenueAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DocumentType")
                                .HasColumnType("int");

                            b.Property<string>("PayableAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ReceivableAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VatInputAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("VatOutputAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "DocumentType")
                                .IsUnique();

                            b.ToTable("PostingRules");
                        });

                    // PriceLevel has no unique index on Code, so codes may repeat within a
                    // company. Companies, partners and retail sales referencing a price level keep
                    // their rows when it is deleted; companies and partners have the FK set to
                    // NULL.
                    modelBuilder.Entity("Briremex.Api.Domain.PriceLevel", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("bit");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Percent")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.ToTable("PriceLevels");
                        });

                    // Project codes are unique per company. The Partner cannot be deleted while
                    // projects point at it.
                    modelBuilder.Entity("Briremex.Api.Domain.Project", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("DateFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("DateTo")
                                .HasColumnType("date");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Projects");
                        });

                    // Assignments cascade from their PropertyDefinition. TargetId has no foreign
                    // key, so it is not checked against any table. The (CompanyId, Scope,
                    // TargetId) index is not unique.
                    modelBuilder.Entity("Briremex.Api.Domain.PropertyAssignment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("PropertyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Scope")
                                .HasColumnType("int");

                            b.Property<Guid>("TargetId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("PropertyId");

                            b.HasIndex("CompanyId", "Scope", "TargetId");

                            b.ToTable("PropertyAssignments");
                        });

                    // Codes are unique per company and scope, so the same code may exist once in
                    // each scope.
                    modelBuilder.Entity("Briremex.Api.Domain.PropertyDefinition", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Scope")
                                .HasColumnType("int");

                            b.Property<int>("SortOrder")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Scope", "Code")
                                .IsUnique();

                            b.ToTable("PropertyDefinitions");
                        });

                    // (CompanyId, Year, Sequence) is unique. Both the Document and Partner
                    // references are set to NULL when the referenced row is deleted, so records
                    // survive them.
                    modelBuilder.Entity("Briremex.Api.Domain.RegistryRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AssignedTo")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CounterpartyName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DeliveryMethod")
                                .HasColumnType("int");

                            b.Property<int>("Direction")
                                .HasColumnType("int");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ForeignNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("RegisteredAt")
                                .HasColumnType("date");

                            b.Property<string>("RegistryMark")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("date");

                            b.Property<int?>("RetentionYears")
                                .HasColumnType("int");

                            b.Property<int>("Sequence")
                                .HasColumnType("int");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ValueMark")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("RegistryRecords");
                        });

                    // The Partner cannot be deleted while reminders exist. A penalty invoice
                    // Document cannot be deleted while a reminder references it. Reminder
                    // documents cascade from the reminder.
                    modelBuilder.Entity("Briremex.Api.Domain.Reminder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("Level")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PenaltyInvoiceId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("SentAt")
                                .HasColumnType("datetime2");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PenaltyInvoiceId");

                            b.ToTable("Reminders");
                        });

                    // Rows cascade from their Reminder. The reminded Document cannot be deleted
                    // while a row points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.ReminderDocument", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("DaysOverdue")
                                .HasColumnType("int");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DocumentNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Outstanding")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("ReminderId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("ReminderId");

                            b.ToTable("ReminderDocuments");
                        });

                    // ReminderSetting has no index or uniqueness on CompanyId, so several settings
                    // rows may exist for one company.
                    modelBuilder.Entity("Briremex.Api.Domain.ReminderSetting", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("Commercial")
                                .HasColumnType("bit");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("DueDays")
                                .HasColumnType("int");

                            b.Property<int>("InterestMode")
                                .HasColumnType("int");

                            b.Property<int>("IntervalDays")
                                .HasColumnType("int");

                            b.Property<int>("MaxLevel")
                                .HasColumnType("int");

                            b.Property<decimal>("MinAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("MinDays")
                                .HasColumnType("int");

                            b.Property<int>("PenaltyDueDays")
                                .HasColumnType("int");

                            b.Property<string>("TextLevel1")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("TextLevel2")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("TextLevel3")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("ReminderSettings");
                        });

                    // The CashRegister is required and cannot be deleted while sales reference it.
                    // Document, eKasa register, partner and stock movement are set to NULL when
                    // deleted. PriceLevelId uses the optional default (NO ACTION in the database).
                    // Warehouse uses ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.RetailSale", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CashRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Change")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<decimal>("DiscountPercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("LineCount")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("PaymentKind")
                                .HasColumnType("int");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("uniqueidentifier");

                            // Received, Change and Rounding are independent NOT NULL columns. The
                            // schema does not check them against TotalGross.
                            b.Property<decimal>("Received")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateTime>("SoldAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("SoldBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("StockMovementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("StockMovementNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("WarehouseId")
                                .HasColumnType("uniqueidentifier");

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

                    // Service codes are unique per company. Goods-list and job-order lines that
                    // use a service have the FK set to NULL when the service is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.ServiceItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("ServiceItems");
                        });

                    // Revision is a concurrency token, so an UPDATE only succeeds if the stored
                    // Revision still equals the loaded one. The caller must assign a new Guid on
                    // each save for the check to catch the next concurrent write.
                    modelBuilder.Entity("Briremex.Api.Domain.SingleEntryStatementInput", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DataJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // Being a Guid, a fresh Guid.NewGuid() per save is enough to make
                            // every write detectable. Reusing the old value disables the check.
                            b.Property<Guid>("Revision")
                                .IsConcurrencyToken()
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Year")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.ToTable("SingleEntryStatementInputs");
                        });

                    // Inventory numbers are unique per company. There are no foreign keys from
                    // this table.
                    modelBuilder.Entity("Briremex.Api.Domain.SmallAsset", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("AcquisitionDate")
                                .HasColumnType("date");

                            b.Property<string>("AcquisitionDocument")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("DisposalDate")
                                .HasColumnType("date");

                            b.Property<string>("DisposalReason")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("InventoryNumber")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<bool>("IsIntangible")
                                .HasColumnType("bit");

                            b.Property<string>("Location")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            // Price and Quantity are independent. The schema stores no total for
                            // them.
                            b.Property<decimal>("Price")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "InventoryNumber")
                                .IsUnique();

                            b.ToTable("SmallAssets");
                        });

                    // The (CompanyId, ClosedThrough) index is not unique, so several closings may
                    // share a date. CancelledAt stays NULL for closings that are not cancelled.
                    modelBuilder.Entity("Briremex.Api.Domain.StockClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<decimal>("IssuesValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("LedgerValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("MovementCount")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("ReceiptsValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("StockValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "ClosedThrough");

                            b.ToTable("StockClosings");
                        });

                    // AdjustmentMovementId and WarehouseId use ClientNoAction, so the movement and
                    // the warehouse cannot be deleted while an inventory references them. Lines
                    // cascade from the inventory.
                    modelBuilder.Entity("Briremex.Api.Domain.StockInventory", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("AdjustmentMovementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("AdjustmentMovementNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("AsOf")
                                .HasColumnType("date");

                            b.Property<DateTime?>("ClosedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Commission")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("bit");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("WarehouseId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("AdjustmentMovementId");

                            b.HasIndex("WarehouseId");

                            b.HasIndex("CompanyId", "AsOf");

                            b.ToTable("StockInventories");
                        });

                    // Lines cascade from their StockInventory. The StockItem is required and
                    // cannot be deleted while a line references it.
                    modelBuilder.Entity("Briremex.Api.Domain.StockInventoryLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            // ActualQuantity is nullable, unlike BookQuantity. NULL marks a line
                            // with no counted quantity yet.
                            b.Property<decimal?>("ActualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("BookQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("StockInventoryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("StockInventoryId");

                            b.HasIndex("StockItemId");

                            b.ToTable("StockInventoryLines");
                        });

                    // Item codes are unique per company. SearchKey is indexed without CompanyId.
                    // DefaultSupplierId is set to NULL when that partner is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.StockItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            // Capped at 8 characters. OriginCountry at 2 and SupplementaryUnit at
                            // 10. Longer values fail with a truncation error.
                            b.Property<string>("CnCode")
                                .HasMaxLength(8)
                                .HasColumnType("nvarchar(8)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            // CreatedAt here is a nullable date, not datetime2 as on most other
                            // entities, so it carries no time of day.
                            b.Property<DateOnly?>("CreatedAt")
                                .HasColumnType("date");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("DefaultSupplierId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Ean")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ForeignName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            // MaxQuantity is nullable while MinQuantity is not, so an unset
                            // minimum is stored as 0.
                            b.Property<decimal?>("MaxQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("MinQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal?>("NetWeightKg")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("OriginCountry")
                                .HasMaxLength(2)
                                .HasColumnType("nvarchar(2)");

                            b.Property<decimal>("PurchasePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("ReverseCharge")
                                .HasColumnType("bit");

                            b.Property<decimal>("SalePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("SalePrice2")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("SalePrice3")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("SupplementaryUnit")
                                .HasMaxLength(10)
                                .HasColumnType("nvarchar(10)");

                            b.Property<decimal?>("SupplementaryUnitFactor")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("TracksBatches")
                                .HasColumnType("bit");

                            b.Property<bool>("TracksSerialNumbers")
                                .HasColumnType("bit");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal?>("UsualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int?>("WarrantyMonths")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("DefaultSupplierId");

                            b.HasIndex("SearchKey");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("StockItems");
                        });

                    // The Warehouse is required and cannot be deleted while movements reference
                    // it. Lines cascade from the movement. The (CompanyId, Number) index is not
                    // unique.
                    modelBuilder.Entity("Briremex.Api.Domain.StockMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AncillaryCosts")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("DeliveryNote")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("IssuedBy")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            // Kind here is a nullable string, not an int as on the other entities
                            // with a Kind column.
                            b.Property<string>("Kind")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PartnerName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<decimal>("TotalValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.Property<Guid>("WarehouseId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("WarehouseId");

                            b.HasIndex("CompanyId", "Number");

                            b.ToTable("StockMovements");
                        });

                    // Lines cascade from their StockMovement through "Lines". The StockItem is
                    // required and cannot be deleted while a line references it.
                    modelBuilder.Entity("Briremex.Api.Domain.StockMovementLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AncillaryCost")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("LineNo")
                                .HasColumnType("int");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("StockMovementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("Value")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("StockItemId");

                            b.HasIndex("StockMovementId");

                            b.ToTable("StockMovementLines");
                        });

                    // Three optional references to movements and documents. IssuedDocumentId and
                    // IssuedMovementId are set to NULL when the referenced row is deleted, but
                    // ReceivedMovementId uses the optional default, so the database blocks
                    // deleting a receiving movement while a serial points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.StockSerial", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("BatchCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly?>("ExpiresAt")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("IssuedAt")
                                .HasColumnType("date");

                            b.Property<Guid?>("IssuedDocumentId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("IssuedMovementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            // Quantity is NOT NULL and keeps four decimals.
                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            b.Property<Guid?>("ReceivedMovementId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("IssuedDocumentId");

                            b.HasIndex("IssuedMovementId");

                            b.HasIndex("ReceivedMovementId");

                            b.HasIndex("StockItemId");

                            b.ToTable("StockSerials");
                        });

                    // Messages cannot outlive their ticket: the SupportTicket cannot be deleted
                    // while messages exist (ClientNoAction). Attachments and inbound mails cascade
                    // from the message.
                    modelBuilder.Entity("Briremex.Api.Domain.SupportMessage", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Author")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("AuthorEmail")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Body")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime?>("EmailedAt")
                                .HasColumnType("datetime2");

                            b.Property<bool>("Internal")
                                .HasColumnType("bit");

                            b.Property<Guid>("TicketId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Via")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("TicketId");

                            b.ToTable("SupportMessages");
                        });

                    // Organization and User are optional with ClientNoAction, so neither can be
                    // deleted while a ticket references it. CompanyId has no foreign key.
                    modelBuilder.Entity("Briremex.Api.Domain.SupportTicket", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("ClosedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<bool>("DoNotContact")
                                .HasColumnType("bit");

                            b.Property<string>("DraftAuthor")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("DraftBody")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("DraftUpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("EmailReplyToken")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("FromName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("LastMessageAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Ref")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ScheduledAuthor")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ScheduledBody")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("ScheduledCreatedAt")
                                .HasColumnType("datetime2");

                            // ScheduledDispatchToken is a nullable Guid with no index.
                            b.Property<Guid?>("ScheduledDispatchToken")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("ScheduledSendAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("OrganizationId");

                            b.HasIndex("UserId");

                            b.ToTable("SupportTickets");
                        });

                    // Template codes are unique per company. Items cascade from the template.
                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("SzcpTemplates");
                        });

                    // Items cascade from their SzcpTemplate through "Items". The four dimension
                    // references use ClientNoAction and block deletion of the referenced rows.
                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplateItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<Guid>("SzcpTemplateId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Type")
                                .HasColumnType("int");

                            b.Property<decimal>("Value")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("SzcpTemplateId");

                            b.ToTable("SzcpTemplateItems");
                        });

                    // ByteCount is an int, so it cannot represent sizes above 2,147,483,647 bytes.
                    // Content is NOT NULL, so an empty file is stored as a zero-length array.
                    // Attachments cascade from their SupportMessage.
                    modelBuilder.Entity("Briremex.Api.Domain.TicketAttachment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("ByteCount")
                                .HasColumnType("int");

                            b.Property<byte[]>("Content")
                                .IsRequired()
                                .HasColumnType("varbinary(max)");

                            b.Property<string>("ContentType")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("FileName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("MessageId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("MessageId");

                            b.ToTable("TicketAttachments");
                        });

                    // Expenses cascade from their TravelOrder through "Expenses".
                    modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("IsComputed")
                                .HasColumnType("bit");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("TravelOrderId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("TravelOrderId");

                            b.ToTable("TravelExpenses");
                        });

                    // Order numbers are unique per company. AdvanceJournalEntryId and
                    // SettlementJournalEntryId both point at JournalEntry with ClientNoAction, and
                    // VehicleId points at Vehicle the same way, so none of those rows can be
                    // deleted while an order references them.
                    modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AdvanceAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("AdvanceJournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly?>("ApprovedOn")
                                .HasColumnType("date");

                            // ArrivalAt and DepartureAt are datetime2. The schema does not check
                            // that departure comes before arrival.
                            b.Property<DateTime>("ArrivalAt")
                                .HasColumnType("datetime2");

                            b.Property<int>("BreakfastsProvided")
                                .HasColumnType("int");

                            b.Property<DateTime?>("CalculatedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("ConsumptionPer100Km")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime>("DepartureAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Destination")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DinnersProvided")
                                .HasColumnType("int");

                            b.Property<decimal>("DistanceKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("EmployeeName")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("FuelPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("LunchesProvided")
                                .HasColumnType("int");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("Purpose")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("SettledCalculationJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("SettledOn")
                                .HasColumnType("date");

                            b.Property<Guid?>("SettlementJournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Status")
                                .HasColumnType("int");

                            b.Property<int>("Transport")
                                .HasColumnType("int");

                            b.Property<Guid?>("VehicleId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("AdvanceJournalEntryId");

                            b.HasIndex("SettlementJournalEntryId");

                            b.HasIndex("VehicleId");

                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("TravelOrders");
                        });

                    // TravelRatePeriod has no index on (CompanyId, ValidFrom), so several periods
                    // may start on the same date for one company.
                    modelBuilder.Entity("Briremex.Api.Domain.TravelRatePeriod", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("MealAllowance12To18")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("MealAllowance5To12")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("MealAllowanceOver18")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("ValidFrom")
                                .HasColumnType("date");

                            b.Property<decimal>("VehicleRatePerKmCar")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("VehicleRatePerKmMotorcycle")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.ToTable("TravelRatePeriods");
                        });

                    // VehicleId is optional with ClientNoAction. A vehicle with closings cannot be
                    // deleted, while a closing with NULL VehicleId is not tied to any vehicle.
                    modelBuilder.Entity("Briremex.Api.Domain.TripClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("BusinessKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("PrivateKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("SummaryJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("TotalKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("TripCount")
                                .HasColumnType("int");

                            b.Property<DateOnly?>("ValidFrom")
                                .HasColumnType("date");

                            b.Property<Guid?>("VehicleId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("VehicleId");

                            b.ToTable("TripClosings");
                        });

                    // The Vehicle is required and cannot be deleted while trip logs reference it.
                    // The (CompanyId, VehicleId, Date) index lets queries that fix company and
                    // vehicle seek on a date range.
                    modelBuilder.Entity("Briremex.Api.Domain.TripLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<decimal>("DistanceKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("DriverName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("FromPlace")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsPrivate")
                                .HasColumnType("bit");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            // OdometerStart and OdometerEnd are stored independently of
                            // DistanceKm. The schema does not check that they agree.
                            b.Property<decimal>("OdometerEnd")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<decimal>("OdometerStart")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Purpose")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("ToPlace")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("VehicleId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("Id");

                            b.HasIndex("VehicleId");

                            b.HasIndex("CompanyId", "VehicleId", "Date");

                            b.ToTable("TripLogs");
                        });

                    // Email is unique across the whole table, not per organization or company.
                    // GroupId is set to NULL when the group is deleted. An Organization cannot be
                    // deleted while users reference it.
                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateTime?>("DeactivatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<DateTime?>("EmailConfirmedAt")
                                .HasColumnType("datetime2");

                            b.Property<Guid?>("GroupId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("LastLoginAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("PasswordHash")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            // 4000 is the largest fixed length for nvarchar. Preferences longer
                            // than that fail with a truncation error instead of being cut.
                            b.Property<string>("PreferencesJson")
                                .HasMaxLength(4000)
                                .HasColumnType("nvarchar(4000)");

                            b.Property<int>("Role")
                                .HasColumnType("int");

                            b.Property<string>("SecurityStamp")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            // A second user with the same Email fails on insert. Whether two
                            // spellings count as equal depends on the column collation.
                            b.HasIndex("Email")
                                .IsUnique();

                            b.HasIndex("GroupId");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Users");
                        });

                    // Composite primary key (UserId, CompanyId): a user can be linked to a company
                    // only once. Rows are deleted with their User by cascade. CompanyId has no
                    // foreign key here, so it is not checked against Companies.
                    modelBuilder.Entity("Briremex.Api.Domain.UserCompany", b =>
                        {
                            b.Property<Guid>("UserId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.HasKey("UserId", "CompanyId");

                            b.ToTable("UserCompanies");
                        });

                    // PermissionsJson is NOT NULL, so a group always stores some value. Users in a
                    // deleted group keep their row with GroupId set to NULL.
                    modelBuilder.Entity("Briremex.Api.Domain.UserGroup", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Description")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("PermissionsJson")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("UserGroups");
                        });

                    // The ValuableType is required and cannot be deleted while movements reference
                    // it. JournalEntry and Partner use ClientNoAction. The (CompanyId, Date) index
                    // is not unique.
                    modelBuilder.Entity("Briremex.Api.Domain.ValuableMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("CounterAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<int>("Direction")
                                .HasColumnType("int");

                            b.Property<string>("EmployeeName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uniqueidentifier");

                            // Number is an int with no unique index, so duplicate numbers are not
                            // rejected by the database.
                            b.Property<int>("Number")
                                .HasColumnType("int");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Text")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid>("TypeId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("UnitValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("TypeId");

                            b.HasIndex("CompanyId", "Date");

                            b.ToTable("ValuableMovements");
                        });

                    // Type codes are unique per company.
                    modelBuilder.Entity("Briremex.Api.Domain.ValuableType", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Account")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ExpenseAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("NominalValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("ValuableTypes");
                        });

                    // SequenceNo is unique per company, so a second closing with the same sequence
                    // fails on insert even if the first is cancelled. TransferEntryId blocks
                    // deletion of its JournalEntry.
                    modelBuilder.Entity("Briremex.Api.Domain.VatClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("datetime2");

                            // ClosedAt is a date here, not a timestamp as on most other closing
                            // entities.
                            b.Property<DateOnly>("ClosedAt")
                                .HasColumnType("date");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("ControlJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("DocumentCount")
                                .HasColumnType("int");

                            b.Property<decimal>("InputVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("IsCancelled")
                                .HasColumnType("bit");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("bit");

                            b.Property<decimal>("Liability")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("OutputVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<DateOnly>("PeriodFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly>("PeriodTo")
                                .HasColumnType("date");

                            b.Property<string>("ReturnJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<string>("TransferAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("TransferAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<Guid?>("TransferEntryId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int?>("TransferEntryNumber")
                                .HasColumnType("int");

                            b.HasKey("Id");

                            b.HasIndex("TransferEntryId");

                            b.HasIndex("CompanyId", "SequenceNo")
                                .IsUnique();

                            b.ToTable("VatClosings");
                        });

                    // (CompanyId, Code, ValidFrom) is not unique, so two rates with the same code
                    // and start date may coexist. ValidTo is nullable for open-ended rates.
                    modelBuilder.Entity("Briremex.Api.Domain.VatRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("InputAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("OutputAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Rate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("UnclaimedAccount")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("ValidFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("ValidTo")
                                .HasColumnType("date");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code", "ValidFrom");

                            b.ToTable("VatRates");
                        });

                    // Unlike VatClosing, (CompanyId, SequenceNo) is not unique here, so sequence
                    // numbers may repeat.
                    modelBuilder.Entity("Briremex.Api.Domain.VatSummaryClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("datetime2");

                            b.Property<DateOnly>("ClosedAt")
                                .HasColumnType("date");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("DocumentCount")
                                .HasColumnType("int");

                            b.Property<bool>("IsCancelled")
                                .HasColumnType("bit");

                            b.Property<string>("Kind")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly>("PeriodFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly>("PeriodTo")
                                .HasColumnType("date");

                            b.Property<int>("RowCount")
                                .HasColumnType("int");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("int");

                            b.Property<string>("StatementJson")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "SequenceNo");

                            b.ToTable("VatSummaryClosings");
                        });

                    // Plates are unique per company. Plate is nvarchar(450) because it is part of
                    // that index.
                    modelBuilder.Entity("Briremex.Api.Domain.Vehicle", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("AirSuspension")
                                .HasColumnType("bit");

                            b.Property<bool>("AlternativeFuel")
                                .HasColumnType("bit");

                            b.Property<int?>("Axles")
                                .HasColumnType("int");

                            b.Property<string>("BodyCode")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Brand")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateOnly?>("BusinessFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("BusinessTo")
                                .HasColumnType("date");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("ConsumptionPer100Km")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("DriverName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<int?>("EngineCm3")
                                .HasColumnType("int");

                            b.Property<DateOnly?>("FirstRegistration")
                                .HasColumnType("date");

                            b.Property<int>("FuelType")
                                .HasColumnType("int");

                            b.Property<bool>("IsActive")
                                .HasColumnType("bit");

                            b.Property<bool>("IsCompanyCar")
                                .HasColumnType("bit");

                            b.Property<decimal?>("MaxWeightTons")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Model")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Note")
                                .HasColumnType("nvarchar(max)");

                            b.Property<decimal>("OdometerStart")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<string>("Plate")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<decimal?>("PowerKw")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<bool>("TaxExempt")
                                .HasColumnType("bit");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Plate")
                                .IsUnique();

                            b.ToTable("Vehicles");
                        });

                    // VehicleTaxRate has no index besides the key. UpTo and Axles are plain values
                    // with no uniqueness.
                    modelBuilder.Entity("Briremex.Api.Domain.VehicleTaxRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<decimal>("AnnualRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.Property<int>("Axles")
                                .HasColumnType("int");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<int>("Kind")
                                .HasColumnType("int");

                            b.Property<int>("SortOrder")
                                .HasColumnType("int");

                            b.Property<decimal>("UpTo")
                                .HasPrecision(18, 4)
                                .HasColumnType("decimal(18,4)");

                            b.HasKey("Id");

                            b.ToTable("VehicleTaxRates");
                        });

                    // The key is a caller-supplied string (nvarchar(450)) with no value
                    // generation, so inserts must provide it, and a repeated Id fails with a
                    // primary-key violation.
                    modelBuilder.Entity("Briremex.Api.Domain.VpdsPartnerEvent", b =>
                        {
                            b.Property<string>("Id")
                                .HasColumnType("nvarchar(450)");

                            b.Property<string>("EventType")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<bool>("IsTest")
                                .HasColumnType("bit");

                            b.Property<Guid?>("ProviderCompany")
                                .HasColumnType("uniqueidentifier");

                            b.Property<byte[]>("RawBody")
                                .IsRequired()
                                .HasColumnType("varbinary(max)");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("datetime2");

                            b.HasKey("Id");

                            b.ToTable("VpdsPartnerEvents");
                        });

                    // Same keying as VpdsPartnerEvent: the Id comes from the caller, and a second
                    // insert with the same Id fails.
                    modelBuilder.Entity("Briremex.Api.Domain.VpdsSelection", b =>
                        {
                            b.Property<string>("Id")
                                .HasColumnType("nvarchar(450)");

                            b.Property<int>("Attempts")
                                .HasColumnType("int");

                            b.Property<string>("ContentType")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<DateTime?>("ForwardedAt")
                                .HasColumnType("datetime2");

                            // LastHttpStatus and NextAttemptAt are nullable and stay NULL until
                            // set.
                            b.Property<int?>("LastHttpStatus")
                                .HasColumnType("int");

                            b.Property<DateTime?>("NextAttemptAt")
                                .HasColumnType("datetime2");

                            b.Property<byte[]>("RawBody")
                                .IsRequired()
                                .HasColumnType("varbinary(max)");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("datetime2");

                            b.Property<string>("Signature")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("VpdsSelections");
                        });

                    // Warehouse codes are unique per company. Retail sales, stock inventories and
                    // stock movements reference warehouses with ClientNoAction, so a warehouse in
                    // use cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Warehouse", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uniqueidentifier");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(450)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uniqueidentifier");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("bit");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("StockAccount")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Warehouses");
                        });

                    // Storage table for ASP.NET Core Data Protection keys. This is the only entity
                    // with an int IDENTITY key.
                    modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                        {
                            b.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("int");

                            // Marks Id as an IDENTITY column, so SQL Server assigns it on insert
                            // and explicit values are rejected unless IDENTITY_INSERT is on.
                            SqlServerPropertyBuilderExtensions.UseIdentityColumn(b.Property<int>("Id"));

                            b.Property<string>("FriendlyName")
                                .HasColumnType("nvarchar(max)");

                            b.Property<string>("Xml")
                                .HasColumnType("nvarchar(max)");

                            b.HasKey("Id");

                            b.ToTable("DataProtectionKeys");
                        });

                    // Relationship blocks follow. ClientNoAction creates the FK with NO ACTION,
                    // and EF does not touch tracked dependents, so deleting a referenced row fails
                    // while dependents exist. Cascade deletes dependents in the database and in
                    // EF. SetNull clears the FK in both. An optional relationship with no OnDelete
                    // gets NO ACTION in the database, with EF nulling tracked dependents.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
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

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Project", null)
                                .WithMany()
                                .HasForeignKey("ProjectId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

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

                            // Required and cascading: deleting a schedule deletes all its months
                            // in the same statement.
                            b.HasOne("Briremex.Api.Domain.AccrualSchedule", null)
                                .WithMany("Months")
                                .HasForeignKey("ScheduleId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ApiKey", b =>
                        {
                            // SetNull keeps API keys when their creating user is deleted.
                            // CreatedByUserId becomes NULL.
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
                            // Lines go with their closing, but the Asset side is ClientNoAction,
                            // so an asset that appears in any closing line cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.AssetClosing", null)
                                .WithMany("Lines")
                                .HasForeignKey("AssetClosingId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.Asset", null)
                                .WithMany()
                                .HasForeignKey("AssetId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", b =>
                        {
                            // Deleting an Asset deletes its movements in the database, and its
                            // DepreciationRow plan rows as well (see its block below).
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
                            // Deleting a statement deletes all its lines. Because
                            // DocumentPayment.BankLineId is ClientNoAction, the delete fails while
                            // any payment still references one of those lines.
                            b.HasOne("Briremex.Api.Domain.BankStatement", null)
                                .WithMany("Lines")
                                .HasForeignKey("BankStatementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("MatchedDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // SetNull lets a BankRule be deleted without touching lines it
                            // matched. Their RuleId becomes NULL while RuleName stays as stored.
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
                            // A BankAccount with statements cannot be deleted until the statements
                            // are removed.
                            b.HasOne("Briremex.Api.Domain.BankAccount", null)
                                .WithMany()
                                .HasForeignKey("BankAccountId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.CashRegisterClosing", b =>
                        {
                            // Required with ClientNoAction, matching the NO ACTION constraint
                            // created by the migration. Deleting a register fails while closings
                            // exist.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            // SetNull keeps the company when its default price level is deleted.
                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("DefaultPriceLevelId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Organization", null)
                                .WithMany()
                                .HasForeignKey("OrganizationId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            // CreditNoteId and PartnerId are SetNull, while SourceDocumentId and
                            // StockItemId below use the optional default. Deleting a source
                            // document is blocked by the database while a complaint references it,
                            // but deleting a credit note is not.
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
                                .HasForeignKey("SourceDocumentId");

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", b =>
                        {
                            // Findings are deleted with their run. ControlFix rows cascade from
                            // the same run.
                            b.HasOne("Briremex.Api.Domain.ControlRun", null)
                                .WithMany()
                                .HasForeignKey("RunId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ControlFix", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.ControlRun", null)
                                .WithMany()
                                .HasForeignKey("RunId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", b =>
                        {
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
                            // Deleting a User removes its device sessions and login tokens by
                            // cascade.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            // All of Document's own references are ClientNoAction except
                            // PartnerId, which uses the optional default. In every case the
                            // database blocks deleting a referenced row while documents point at
                            // it.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Self-reference: SQL Server does not accept cascade or SET NULL here,
                            // so a document that others were converted to cannot be deleted until
                            // they are re-pointed.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("ConvertedToId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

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

                            // The only relationship here with a reference navigation ("Partner").
                            // No OnDelete means the optional default: NO ACTION in the database,
                            // with EF nulling PartnerId on tracked documents when the partner is
                            // deleted.
                            b.HasOne("Briremex.Api.Domain.Partner", "Partner")
                                .WithMany()
                                .HasForeignKey("PartnerId");

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PaysDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.Navigation("Partner");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Activity", null)
                                .WithMany()
                                .HasForeignKey("ActivityId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("AdvanceDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.CostCenter", null)
                                .WithMany()
                                .HasForeignKey("CostCenterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Items are deleted with their document in the database.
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

                            // Payments are deleted with the document they belong to.
                            // PayingDocumentId below is ClientNoAction, so a document that pays
                            // others cannot be deleted while those payments exist.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany("Payments")
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("JournalEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PayingDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // A second JournalEntry reference on the same row. Both use
                            // ClientNoAction, which avoids two cascade paths from JournalEntries
                            // into this table.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("VatEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EInvoicePayload", b =>
                        {
                            // Payloads are deleted with their document.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            // Deleting a register clears CashRegisterId on its eKasa registers
                            // rather than deleting them.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", b =>
                        {
                            // Deleting a Company deletes its fiscal years. Other company-owned
                            // tables have no FK to Company and are not removed by this.
                            b.HasOne("Briremex.Api.Domain.Company", null)
                                .WithMany("FiscalYears")
                                .HasForeignKey("CompanyId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            // SetNull lets the invoice be deleted while the goods list stays, with
                            // InvoiceId set to NULL.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("InvoiceId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsListLine", b =>
                        {
                            // No OnDelete: the optional default applies, so the database blocks
                            // deleting a delivery-note document referenced by a line.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DeliveryNoteId");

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
                            // Cascade from the message, ClientNoAction to the ticket. Deleting a
                            // message removes its inbound mail, but a ticket with inbound mail
                            // cannot be deleted directly.
                            b.HasOne("Briremex.Api.Domain.SupportMessage", null)
                                .WithMany()
                                .HasForeignKey("SupportMessageId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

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

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("PaymentEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Deleting a plan deletes its instalments. The two JournalEntry
                            // references are ClientNoAction and block deletion of those entries.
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
                            // Items are deleted with their inventory.
                            b.HasOne("Briremex.Api.Domain.Inventory", null)
                                .WithMany("Items")
                                .HasForeignKey("InventoryId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            // CashDocumentId is SetNull while InvoiceId uses the optional default,
                            // so deleting a cash document clears the link but deleting an invoice
                            // is blocked by the database.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CashDocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("InvoiceId");

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrderLine", b =>
                        {
                            // Lines are deleted with their job order.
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
                            // Self-reference on JournalEntry. SQL Server does not accept cascade
                            // or SET NULL here, so the cancelling entry cannot be deleted while
                            // the cancelled one points at it.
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

                            // Lines are deleted with their entry. Deleting a JournalEntry also
                            // fails while any of the many ClientNoAction references from other
                            // tables point at it.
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
                            // Login tokens are deleted with their user.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NotesItem", b =>
                        {
                            // Items are deleted with their notes document.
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

                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", b =>
                        {
                            // Lines are deleted with their agreement. The Document side is
                            // required and ClientNoAction.
                            b.HasOne("Briremex.Api.Domain.OffsetAgreement", null)
                                .WithMany("Lines")
                                .HasForeignKey("AgreementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            // SetNull keeps the partner when its price level is deleted.
                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("PriceLevelId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", b =>
                        {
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

                            // Lines are deleted with their payment order.
                            b.HasOne("Briremex.Api.Domain.PaymentOrder", null)
                                .WithMany("Lines")
                                .HasForeignKey("PaymentOrderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PayrollContractRevision", b =>
                        {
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
                            // Deleting a definition deletes all its assignments.
                            b.HasOne("Briremex.Api.Domain.PropertyDefinition", null)
                                .WithMany()
                                .HasForeignKey("PropertyId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RegistryRecord", b =>
                        {
                            // Both references are SetNull, so registry records outlive the
                            // document and partner they mention.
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
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

                            // Reminder documents are deleted with their reminder. The reminded
                            // Document is ClientNoAction.
                            b.HasOne("Briremex.Api.Domain.Reminder", null)
                                .WithMany("Documents")
                                .HasForeignKey("ReminderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RetailSale", b =>
                        {
                            // The register link is required and ClientNoAction. The optional links
                            // below differ: SetNull for document, eKasa register, partner and
                            // stock movement; the optional default for price level; ClientNoAction
                            // for warehouse.
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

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

                            // No OnDelete: the database blocks deleting a price level that retail
                            // sales still reference.
                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("PriceLevelId");

                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("StockMovementId")
                                .OnDelete(DeleteBehavior.SetNull);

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
                            // Lines are deleted with their inventory.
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
                            // SetNull clears the default supplier when that partner is deleted.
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

                            // Lines are deleted with their movement.
                            // StockInventory.AdjustmentMovementId and RetailSale.StockMovementId
                            // are handled separately (ClientNoAction and SetNull).
                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany("Lines")
                                .HasForeignKey("StockMovementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockSerial", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("IssuedDocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("IssuedMovementId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // No OnDelete, unlike IssuedMovementId just above. The database blocks
                            // deleting a receiving movement while serials reference it.
                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany()
                                .HasForeignKey("ReceivedMovementId");

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportMessage", b =>
                        {
                            // Messages block deletion of their ticket, so a ticket must lose its
                            // messages first. Their attachments and inbound mails then cascade
                            // from each message.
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

                            // Items are deleted with their template.
                            b.HasOne("Briremex.Api.Domain.SzcpTemplate", null)
                                .WithMany("Items")
                                .HasForeignKey("SzcpTemplateId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TicketAttachment", b =>
                        {
                            // Attachments are deleted with their message.
                            b.HasOne("Briremex.Api.Domain.SupportMessage", null)
                                .WithMany()
                                .HasForeignKey("MessageId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", b =>
                        {
                            // Expenses are deleted with their travel order.
                            b.HasOne("Briremex.Api.Domain.TravelOrder", null)
                                .WithMany("Expenses")
                                .HasForeignKey("TravelOrderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", b =>
                        {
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
                            b.HasOne("Briremex.Api.Domain.Vehicle", null)
                                .WithMany()
                                .HasForeignKey("VehicleId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TripLog", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Vehicle", null)
                                .WithMany()
                                .HasForeignKey("VehicleId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            // SetNull keeps the user when its group is deleted.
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
                            // Deleting a user removes its company links. There is no matching FK
                            // to Company, so deleting a company leaves links in place.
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

                            // A ValuableType with movements cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.ValuableType", null)
                                .WithMany()
                                .HasForeignKey("TypeId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VatClosing", b =>
                        {
                            // A JournalEntry used as a VAT transfer entry cannot be deleted while
                            // the closing references it.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("TransferEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    // Registers the collection navigations named in the WithMany calls above, so
                    // EF can load and fix up children through them. The dependent-side FKs are
                    // defined in the relationship blocks.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            b.Navigation("Months");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Asset", b =>
                        {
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
                            b.Navigation("FiscalYears");
                        });

                    // Document exposes both Items and Payments as collections, and both cascade on
                    // delete.
                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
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

                    // JournalEntry exposes its Lines. Deleting an entry removes them in the
                    // database.
                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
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
                            b.Navigation("Expenses");
                        });
        #pragma warning restore 612, 618
                }
    }
}
