using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    partial class AppDbContextModelSnapshot : ModelSnapshot
    {
                /// <summary>
                /// EF compares this model with the one built from AppDbContext when the next
                /// migration is added, and the difference becomes that migration. A hand edit here
                /// changes what the next migration contains, not the database.
                /// </summary>
                protected override void BuildModel(ModelBuilder modelBuilder)
                {
        #pragma warning disable 612, 618
                    // MaxIdentifierLength 63 is PostgreSQL's limit on names; the server would
                    // truncate longer index and constraint names, so EF shortens the names it
                    // builds to fit.
                    modelBuilder
                        .HasAnnotation("ProductVersion", "10.0.15")
                        .HasAnnotation("Relational:MaxIdentifierLength", 63);

                    // Integer keys that EF generates become identity columns declared BY DEFAULT.
                    // An explicit Id may still be inserted, but the sequence does not advance for
                    // it, so a later generated value can collide with it.
                    NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

                    // Chart of accounts per company. The flag and text columns carry no checks, so
                    // any combination of them is accepted by the database.
                    modelBuilder.Entity("Briremex.Api.Domain.Account", b =>
                        {
                            // EF assigns the uuid on insert when the entity has none. The column
                            // has no database default, so raw SQL inserts must supply Id; the same
                            // holds for every Guid key in this model.
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("BalanceSheetRow")
                                .HasColumnType("text");

                            b.Property<string>("CarryOverAccount")
                                .HasColumnType("text");

                            // CompanyId has no foreign key to Companies, as in most tables below;
                            // deleting a company neither cascades to these rows nor is blocked by
                            // them.
                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("FinancialAnalysisGroup")
                                .HasColumnType("text");

                            b.Property<string>("ForeignName")
                                .HasColumnType("text");

                            b.Property<string>("IncomeStatementRow")
                                .HasColumnType("text");

                            b.Property<string>("IncomeTaxLine")
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsAnalytic")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsClosingAccount")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsCorrective")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsInternal")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsNonTax")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsSaldoOther")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsSaldoPayable")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsSaldoReceivable")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            // Stored as an integer. If the CLR property is an enum, its numeric
                            // values are what is persisted, so renumbering members changes the
                            // meaning of rows already saved. This applies to every integer Type,
                            // Kind, Status and Scope below.
                            b.Property<int>("Type")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // Unique per company, not globally: two companies may use the same
                            // Number, but a repeated CompanyId and Number pair fails with a unique
                            // violation. Text comparison here is case-sensitive.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("Accounts");
                        });

                    // No index exists beyond the key, so filtering closings by company or by
                    // ClosedThrough reads every row.
                    modelBuilder.Entity("Briremex.Api.Domain.AccountingClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // timestamp without time zone stores no offset; the DateTime read back
                            // carries no zone information, so every writer has to use the same
                            // zone. This applies to every such column below.
                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("EntryCount")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("AccountingClosings");
                        });

                    // Every dimension link on a schedule is optional and ClientNoAction, so none
                    // of the referenced activities, cost centers, employees, partners, projects or
                    // entries can be deleted while a schedule points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // AccountNumber and AccrualAccount are text, not foreign keys:
                            // changing an account's Number in Accounts does not update them, and
                            // an unknown number is accepted.
                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("AccrualAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uuid");

                            // SourceEntryId points at a JournalEntry; that entry cannot be deleted
                            // while this schedule references it.
                            b.Property<Guid?>("SourceEntryId")
                                .HasColumnType("uuid");

                            b.Property<string>("Text")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // EF adds one index per foreign key by convention, so deletes on the
                            // referenced table can find referencing rows without a full scan.
                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("SourceEntryId");

                            b.ToTable("AccrualSchedules");
                        });

                    // Rows are deleted together with their AccrualSchedule through the cascade
                    // configured below.
                    modelBuilder.Entity("Briremex.Api.Domain.AccrualScheduleMonth", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // numeric(18,4) keeps 14 digits before the point and 4 after:
                            // 1234.56789 is stored as 1234.5679, and anything from 10^14 upward
                            // fails with a numeric field overflow. The same limits apply to every
                            // numeric(18,4) column here.
                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Optional; a JournalEntry referenced here cannot be deleted until
                            // this column is cleared.
                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            // Stored as a full date. Nothing restricts it to the first day of a
                            // month, and no unique index stops two rows of one schedule from
                            // sharing a Month.
                            b.Property<DateOnly>("Month")
                                .HasColumnType("date");

                            b.Property<Guid>("ScheduleId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("ScheduleId");

                            b.ToTable("AccrualScheduleMonths");
                        });

                    // Activities are referenced with ClientNoAction by schedules, document items,
                    // journal lines and template items, so an activity in use cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Activity", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // The same code may exist in several companies; within one company a
                            // repeated Code is rejected.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Activities");
                        });

                    // The schema stores a hash and a short prefix for each key; there is no column
                    // for the plain key value.
                    modelBuilder.Entity("Briremex.Api.Domain.ApiKey", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid?>("CreatedByUserId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("ExpiresAt")
                                .HasColumnType("timestamp without time zone");

                            // 64 characters fits a SHA-256 digest written as hex (32 bytes, two
                            // characters each); a longer value is rejected by PostgreSQL.
                            b.Property<string>("KeyHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<DateTime?>("LastUsedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(80)
                                .HasColumnType("character varying(80)");

                            // At most 16 characters; nothing makes Prefix unique, so two keys may
                            // share one.
                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("character varying(16)");

                            b.Property<DateTime?>("RevokedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Scope")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId");

                            // CreatedByUserId is nullable and SetNull on user deletion, so a key
                            // stays after the user who created it is removed.
                            b.HasIndex("CreatedByUserId");

                            // Unique across all companies, not per company, so a lookup by hash
                            // alone returns at most one row.
                            b.HasIndex("KeyHash")
                                .IsUnique();

                            // A null schema leaves the table unqualified, so it resolves through
                            // the connection's search path like the tables mapped without one.
                            b.ToTable("ApiKeys", (string)null);
                        });

                    // Deleting an asset cascades to its movements and depreciation rows, but fails
                    // while any AssetClosingLine still refers to it, because that link is
                    // ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.Asset", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // AccountingYears and TaxYears are plain integers with no range check;
                            // zero or negative values are accepted by the database.
                            b.Property<int>("AccountingYears")
                                .HasColumnType("integer");

                            b.Property<DateOnly>("AcquisitionDate")
                                .HasColumnType("date");

                            // Prices round to four decimals: 999.99995 is stored as 1000.0000,
                            // since PostgreSQL rounds halves away from zero.
                            b.Property<decimal>("AcquisitionPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("AssetAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("DepreciationAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly?>("DisposalDate")
                                .HasColumnType("date");

                            b.Property<string>("ExpenseAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("Group")
                                .HasColumnType("integer");

                            // InServiceDate is required while DisposalDate is nullable; no check
                            // keeps them in order.
                            b.Property<DateOnly>("InServiceDate")
                                .HasColumnType("date");

                            b.Property<string>("InventoryNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsLeasedOut")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsPersonalUse")
                                .HasColumnType("boolean");

                            b.Property<string>("Kp")
                                .HasColumnType("text");

                            b.Property<string>("Location")
                                .HasColumnType("text");

                            b.Property<string>("Manufacturer")
                                .HasColumnType("text");

                            b.Property<int>("Method")
                                .HasColumnType("integer");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // Both opening figures are required decimals; an unset property is
                            // written as 0, not NULL.
                            b.Property<decimal>("OpeningAccountingDepreciation")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Nullable, unlike the two opening amounts beside it, so a year may be
                            // absent even when those amounts are non-zero.
                            b.Property<int?>("OpeningDepreciationYear")
                                .HasColumnType("integer");

                            b.Property<decimal>("OpeningTaxDepreciation")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int?>("ProductionYear")
                                .HasColumnType("integer");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uuid");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("text");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<string>("TaxClassItem")
                                .HasColumnType("text");

                            b.Property<int>("TaxYears")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("ProjectId");

                            // Inventory numbers are unique per company within Assets only;
                            // SmallAssets has its own separate unique index, so the same number
                            // may exist in both tables.
                            b.HasIndex("CompanyId", "InventoryNumber")
                                .IsUnique();

                            b.ToTable("Assets");
                        });

                    // Closings refer to a JournalEntry with ClientNoAction; the entry cannot be
                    // deleted while a closing names it.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("AssetCount")
                                .HasColumnType("integer");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            // JournalEntryId and JournalEntryNumber are separate columns; the
                            // schema does not keep the number in step with the entry.
                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<int?>("JournalEntryNumber")
                                .HasColumnType("integer");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("AssetClosings");
                        });

                    // Lines go with their AssetClosing through a cascade, while their AssetId link
                    // blocks deleting the asset.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetClosingLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("AssetClosingId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("uuid");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("AssetClosingId");

                            b.HasIndex("AssetId");

                            b.ToTable("AssetClosingLines");
                        });

                    // Movements are deleted with their Asset; a linked JournalEntry cannot be
                    // deleted while a movement points at it.
                    modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("text");

                            b.Property<bool>("Generated")
                                .HasColumnType("boolean");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<string>("Text")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("Type")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("AssetId");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("AssetMovements");
                        });

                    // No foreign keys at all, so audit rows survive deletion of the company,
                    // entity or device session they mention and never block those deletes.
                    modelBuilder.Entity("Briremex.Api.Domain.AuditEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Action")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime>("At")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Changes")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("CommandId")
                                .HasColumnType("uuid");

                            // Nullable: entries without a company are stored, and the (CompanyId,
                            // At) index still includes them, since PostgreSQL B-tree indexes store
                            // NULL keys.
                            b.Property<Guid?>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("DeviceSessionId")
                                .HasColumnType("uuid");

                            b.Property<string>("Entity")
                                .IsRequired()
                                .HasColumnType("text");

                            // EntityId is text rather than uuid, so keys of any type fit,
                            // including the text keys of the Vpds tables.
                            b.Property<string>("EntityId")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Label")
                                .HasColumnType("text");

                            b.Property<DateTime?>("OccurredAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Origin")
                                .HasColumnType("text");

                            b.Property<string>("User")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // CompanyId first, then At, so per-company queries bounded or ordered
                            // by time use the index directly.
                            b.HasIndex("CompanyId", "At");

                            b.ToTable("AuditEntries");
                        });

                    // There is no index on CompanyId and no unique rule on Iban, Code or
                    // IsDefault; the schema does not limit a company to one default account.
                    modelBuilder.Entity("Briremex.Api.Domain.BankAccount", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("AccountNumberLegacy")
                                .HasColumnType("text");

                            b.Property<string>("BankCode")
                                .HasColumnType("text");

                            b.Property<string>("BankName")
                                .HasColumnType("text");

                            b.Property<string>("Bic")
                                .HasColumnType("text");

                            b.Property<string>("Branch")
                                .HasColumnType("text");

                            b.Property<string>("Code")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Iban")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            // OpeningBalance is required; an unset decimal is stored as 0.
                            b.Property<decimal>("OpeningBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<string>("StatementPrefix")
                                .HasColumnType("text");

                            b.Property<string>("Swift")
                                .HasColumnType("text");

                            b.Property<int>("Type")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.ToTable("BankAccounts");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("text");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // AmountEur and ExchangeRate are nullable while Amount is not, so a
                            // line can be stored before any conversion is known.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("BankStatementId")
                                .HasColumnType("uuid");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("text");

                            b.Property<string>("CounterpartyIban")
                                .HasColumnType("text");

                            b.Property<string>("CounterpartyName")
                                .HasColumnType("text");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            // A rate keeps four decimals: 25.12345 is stored as 25.1235, and that
                            // rounded rate is what later reads return.
                            b.Property<decimal?>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // At most 64 characters; the filtered unique index below governs
                            // repeats.
                            b.Property<string>("ExternalId")
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            // MatchedBy holds at most 32 characters; longer text is rejected, not
                            // truncated.
                            b.Property<string>("MatchedBy")
                                .HasMaxLength(32)
                                .HasColumnType("character varying(32)");

                            b.Property<Guid?>("MatchedDocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("MatchedDocumentNumber")
                                .HasColumnType("text");

                            b.Property<string>("Message")
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("RuleId")
                                .HasColumnType("uuid");

                            // RuleName is a separate text copy: when the BankRule is deleted
                            // RuleId becomes NULL but RuleName stays.
                            b.Property<string>("RuleName")
                                .HasColumnType("text");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<string>("Text")
                                .HasColumnType("text");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Separate single-column indexes serve the foreign keys. The composite
                            // index below cannot stand in for BankStatementId, because its filter
                            // leaves out rows whose ExternalId is NULL.
                            b.HasIndex("BankStatementId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("MatchedDocumentId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("RuleId");

                            // Within one statement an ExternalId may occur once; importing the
                            // same external line into that statement again fails with a unique
                            // violation. The filter leaves rows with NULL ExternalId out of the
                            // index, so any number of them is allowed.
                            b.HasIndex("BankStatementId", "ExternalId")
                                .IsUnique()
                                .HasFilter("\"ExternalId\" IS NOT NULL");

                            b.ToTable("BankLines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankRule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            // Optional; when set, the referenced BankAccount cannot be deleted
                            // while this rule exists.
                            b.Property<Guid?>("BankAccountId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<int>("Direction")
                                .HasColumnType("integer");

                            b.Property<int>("Field")
                                .HasColumnType("integer");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<int>("Operator")
                                .HasColumnType("integer");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<string>("Text")
                                .HasColumnType("text");

                            // Value is required text; Field, Operator and Direction are bare
                            // integers with no check on their range.
                            b.Property<string>("Value")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.HasIndex("PartnerId");

                            // Not unique: two rules of a company may share a SequenceNo, and
                            // ordering by it alone leaves their relative order undefined.
                            b.HasIndex("CompanyId", "SequenceNo");

                            b.ToTable("BankRules");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.BankStatement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("BankAccountId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("ClosingBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            // Opening and closing balances are stored independently; the schema
                            // does not check them against the sum of the lines.
                            b.Property<decimal>("OpeningBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("SourceFileName")
                                .HasColumnType("text");

                            b.Property<DateOnly>("StatementDate")
                                .HasColumnType("date");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            // Not unique, so a statement number for the same account can be stored
                            // twice; only the BankLine ExternalId index rejects repeated lines.
                            b.HasIndex("CompanyId", "BankAccountId", "Number");

                            b.ToTable("BankStatements");
                        });

                    // No index besides the key and no foreign keys; CompanyId alone scopes the
                    // rows.
                    modelBuilder.Entity("Briremex.Api.Domain.CalendarEvent", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("CreatedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<bool>("Done")
                                .HasColumnType("boolean");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // TimeOnly maps to time without time zone; NULL means the event has
                            // only a date.
                            b.Property<TimeOnly?>("Time")
                                .HasColumnType("time without time zone");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime?>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.HasKey("Id");

                            b.ToTable("CalendarEvents");
                        });

                    // No foreign keys or secondary indexes; AccountId and SourceId link to other
                    // rows by value only, so deleting those rows leaves these untouched.
                    modelBuilder.Entity("Briremex.Api.Domain.CashJournalRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid?>("AccountId")
                                .HasColumnType("uuid");

                            b.Property<string>("AllocationsJson")
                                .IsRequired()
                                .HasColumnType("text");

                            // Nullable, so a record can exist without a euro amount; when present
                            // it keeps four decimals.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            // A plain column: unlike SingleEntryStatementInput.Revision it is not
                            // a concurrency token, so EF does not compare it when saving.
                            b.Property<Guid>("Revision")
                                .HasColumnType("uuid");

                            // Nothing makes the Source and SourceId pair unique, so the same
                            // source row can appear more than once.
                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("SourceId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.ToTable("CashJournalRecords");
                        });

                    // A register is referenced by closings and retail sales with required
                    // ClientNoAction links, by documents with ClientNoAction and by EkasaRegisters
                    // with SetNull.
                    modelBuilder.Entity("Briremex.Api.Domain.CashRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly?>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("date");

                            // RevaluedRate keeps four decimals; RevaluedAt and RevaluedRate are
                            // separate nullable columns with no rule tying them together.
                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("Valuation")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // Register codes are unique per company.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CashRegisters");
                        });

                    // Closings block deletion of their CashRegister, since that link is required
                    // and ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.CashRegisterClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CashRegisterId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("ClosedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            // The four euro totals are stored independently; the schema does not
                            // check that they add up.
                            b.Property<decimal>("ClosingEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("ExpenseEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateOnly>("From")
                                .HasColumnType("date");

                            // FxEvidenceJson is free text; PostgreSQL does not validate JSON held
                            // in a text column.
                            b.Property<string>("FxEvidenceJson")
                                .HasColumnType("text");

                            b.Property<decimal>("IncomeEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // Number is an integer with no unique index, so two closings of a
                            // register may share one.
                            b.Property<int>("Number")
                                .HasColumnType("integer");

                            b.Property<decimal>("OpeningEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // ReopenedAt and ReopenedBy are nullable and set independently of
                            // ClosedAt, which stays required.
                            b.Property<DateTime?>("ReopenedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("ReopenedBy")
                                .HasColumnType("text");

                            b.Property<DateOnly>("To")
                                .HasColumnType("date");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.ToTable("CashRegisterClosings");
                        });

                    // Deleting a company cascades only to FiscalYears; every other table with a
                    // CompanyId lacks a foreign key and keeps its rows.
                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<int>("AccountingSystem")
                                .HasColumnType("integer");

                            b.Property<int>("AccountingUnitType")
                                .HasColumnType("integer");

                            b.Property<int>("AnalyticDigits")
                                .HasColumnType("integer");

                            b.Property<DateTime?>("ArchivedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("AssetDepreciationMonths")
                                .HasColumnType("integer");

                            b.Property<int>("AutoPostOnIssue")
                                .HasColumnType("integer");

                            b.Property<bool>("AutoStockIssueOnIssue")
                                .HasColumnType("boolean");

                            b.Property<string>("City")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("DefaultPriceLevelId")
                                .HasColumnType("uuid");

                            // DeletedAt and DeletedBy are ordinary columns; setting them removes
                            // neither the row nor any dependent data.
                            b.Property<DateTime?>("DeletedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("DeletedBy")
                                .HasColumnType("text");

                            b.Property<string>("Dic")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("EInvoiceInfo")
                                .HasColumnType("text");

                            b.Property<string>("Email")
                                .HasColumnType("text");

                            // An integer with no range check; values outside 1 to 12 are accepted
                            // by the database.
                            b.Property<int>("FiscalYearStartMonth")
                                .HasColumnType("integer");

                            b.Property<bool>("FxDiffInTaxBase")
                                .HasColumnType("boolean");

                            b.Property<string>("Iban")
                                .HasColumnType("text");

                            b.Property<string>("IcDph")
                                .HasColumnType("text");

                            b.Property<string>("Ico")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("ImportEnabled")
                                .HasColumnType("boolean");

                            b.Property<int>("IncomeTaxAdvancePeriod")
                                .HasColumnType("integer");

                            b.Property<decimal?>("IncomeTaxRatePercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Four decimals only: a daily rate of 0.00025 would be stored as
                            // 0.0003, so a rate kept as a fraction loses precision, while as a
                            // percent, 0.025, it keeps every digit.
                            b.Property<decimal>("InterestRatePerDay")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Thresholds are required decimals; an unset one is stored as 0.
                            b.Property<decimal>("IntrastatArrivalThreshold")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("IntrastatDispatchThreshold")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("IntrastatEnabled")
                                .HasColumnType("boolean");

                            b.Property<string>("InvoiceTextAbove")
                                .HasColumnType("text");

                            b.Property<string>("InvoiceTextBelow")
                                .HasColumnType("text");

                            b.Property<bool>("IsDemo")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("boolean");

                            b.Property<int>("IssuedInvoiceDueDays")
                                .HasColumnType("integer");

                            b.Property<string>("LegalForm")
                                .IsRequired()
                                .HasColumnType("text");

                            // Logo is bytea with its content type in a separate text column;
                            // PostgreSQL caps a single bytea value at 1 GB.
                            b.Property<byte[]>("Logo")
                                .HasColumnType("bytea");

                            b.Property<string>("LogoContentType")
                                .HasColumnType("text");

                            b.Property<bool>("ManualDocumentNumbers")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("uuid");

                            b.Property<bool>("PayrollEnabled")
                                .HasColumnType("boolean");

                            // Unbounded text, unlike the 60-character SupplierPeppolId in
                            // EInvoicePayloads.
                            b.Property<string>("PeppolId")
                                .HasColumnType("text");

                            b.Property<string>("Phone")
                                .HasColumnType("text");

                            b.Property<int>("ReceivedInvoiceDueDays")
                                .HasColumnType("integer");

                            b.Property<string>("RegisterEntry")
                                .HasColumnType("text");

                            b.Property<string>("Signature")
                                .HasColumnType("text");

                            b.Property<string>("SkNace")
                                .HasColumnType("text");

                            b.Property<string>("Street")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("TaxOfficeCode")
                                .HasColumnType("text");

                            // VatCoefficient keeps four decimals: 0.87654 is stored as 0.8765.
                            b.Property<decimal>("VatCoefficient")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("boolean");

                            b.Property<int>("VatPeriod")
                                .HasColumnType("integer");

                            b.Property<string>("VatRegistration")
                                .HasColumnType("text");

                            b.Property<int>("VehicleTaxAdvancePeriod")
                                .HasColumnType("integer");

                            b.Property<string>("Web")
                                .HasColumnType("text");

                            b.Property<string>("Zip")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Index for the optional DefaultPriceLevelId; deleting that price
                            // level sets the column to NULL.
                            b.HasIndex("DefaultPriceLevelId");

                            // OrganizationId is ClientNoAction, so an organization cannot be
                            // deleted while any company refers to it.
                            b.HasIndex("OrganizationId");

                            b.ToTable("Companies");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Complaint", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CreditNoteId")
                                .HasColumnType("uuid");

                            // CreditNoteNumber, PartnerName and SourceDocumentNumber are text
                            // copies; the SetNull links below clear only the ids, so these copies
                            // remain after the referenced rows are deleted.
                            b.Property<string>("CreditNoteNumber")
                                .HasColumnType("text");

                            b.Property<DateOnly>("DeadlineAt")
                                .HasColumnType("date");

                            b.Property<string>("ItemDescription")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            b.Property<int?>("Resolution")
                                .HasColumnType("integer");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("date");

                            // Sequence has no default; if it is left 0 on several rows of one
                            // company and year, every insert after the first fails on the unique
                            // index below.
                            b.Property<int>("Sequence")
                                .HasColumnType("integer");

                            b.Property<Guid?>("SourceDocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("SourceDocumentNumber")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uuid");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("CreditNoteId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("SourceDocumentId");

                            b.HasIndex("StockItemId");

                            // Two separate unique rules: Number per company, and Year with
                            // Sequence per company. A new row must satisfy both, so a fresh Number
                            // with a Sequence already used in that Year is still rejected.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("Complaints");
                        });

                    // Findings are deleted with their ControlRun through the cascade below.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Area")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Detail")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("text");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("uuid");

                            b.Property<string>("EntityType")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("FixId")
                                .HasColumnType("uuid");

                            b.Property<string>("FixRoute")
                                .HasColumnType("text");

                            b.Property<string>("HowItShows")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("HowToFix")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("Ignored")
                                .HasColumnType("boolean");

                            b.Property<Guid>("RunId")
                                .HasColumnType("uuid");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<int>("Severity")
                                .HasColumnType("integer");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Not unique, so findings of one run may share a SequenceNo.
                            b.HasIndex("RunId", "SequenceNo");

                            b.ToTable("ControlFindings");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ControlFix", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("After")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Before")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("text");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("uuid");

                            b.Property<string>("EntityType")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("FindingId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("FixedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("FixedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("RunId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            // Rows are removed with their ControlRun by the cascade below.
                            b.HasIndex("RunId");

                            b.ToTable("ControlFixes");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ControlIgnore", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid?>("EntityId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            // Not unique, so the same Code and EntityId may be recorded twice for
                            // a company. EntityId is nullable, and NULL keys are still stored in
                            // the index.
                            b.HasIndex("CompanyId", "Code", "EntityId");

                            b.ToTable("ControlIgnores");
                        });

                    // Deleting a run cascades to every table below that references it through
                    // RunId.
                    modelBuilder.Entity("Briremex.Api.Domain.ControlRun", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Codes")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // FindingCount is stored, not derived; the schema does not keep it
                            // equal to the number of finding rows.
                            b.Property<int>("FindingCount")
                                .HasColumnType("integer");

                            // From and To are both nullable dates with no order check.
                            b.Property<DateOnly?>("From")
                                .HasColumnType("date");

                            b.Property<DateTime>("RunAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("RunBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly?>("To")
                                .HasColumnType("date");

                            b.HasKey("Id");

                            b.ToTable("ControlRuns");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.CostCenter", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Unique per company; several tables refer here with ClientNoAction,
                            // so a cost center in use cannot be deleted.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("CostCenters");
                        });

                    // Rows form an Asset's Plan and are deleted with it.
                    modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Accounting, tax and posted amounts are separate numeric(18,4)
                            // values; the database derives none of them.
                            b.Property<decimal>("AccountingAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("AssetId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            // Posted and JournalEntryId are separate columns; the schema does not
                            // require one to agree with the other.
                            b.Property<bool>("Posted")
                                .HasColumnType("boolean");

                            b.Property<decimal>("PostedAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("ResidualAfter")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TaxAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("TaxApplied")
                                .HasColumnType("boolean");

                            // No unique index on AssetId and Year, so two rows for the same asset
                            // and year can coexist.
                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("AssetId");

                            b.HasIndex("JournalEntryId");

                            b.ToTable("DepreciationRows");
                        });

                    // Sessions are deleted with their User through the cascade below.
                    modelBuilder.Entity("Briremex.Api.Domain.DeviceSession", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("AddressMailSentAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<bool>("AuditReplication")
                                .HasColumnType("boolean");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime?>("LastSeenAt")
                                .HasColumnType("timestamp without time zone");

                            // At most two characters; a longer value is rejected.
                            b.Property<string>("LastSeenCountry")
                                .HasMaxLength(2)
                                .HasColumnType("character varying(2)");

                            // 64 characters is above the 45 needed for the longest IPv6 address in
                            // text form.
                            b.Property<string>("LastSeenIp")
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<DateTime?>("LastSequenceAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasMaxLength(80)
                                .HasColumnType("character varying(80)");

                            b.Property<string>("Platform")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("character varying(16)");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasMaxLength(16)
                                .HasColumnType("character varying(16)");

                            // Indexed but neither unique nor required; many sessions may hold NULL
                            // here.
                            b.Property<string>("PreviousTokenHash")
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<DateTime?>("PreviousValidUntil")
                                .HasColumnType("timestamp without time zone");

                            b.Property<bool>("ReplicaEnabled")
                                .HasColumnType("boolean");

                            b.Property<string>("RevokeReason")
                                .HasMaxLength(32)
                                .HasColumnType("character varying(32)");

                            b.Property<DateTime?>("RevokedAt")
                                .HasColumnType("timestamp without time zone");

                            // Up to 320 characters; longer values fail on insert or update.
                            b.Property<string>("RevokedBy")
                                .HasMaxLength(320)
                                .HasColumnType("character varying(320)");

                            b.Property<string>("ShellVersion")
                                .HasMaxLength(32)
                                .HasColumnType("character varying(32)");

                            // Unique across all users; 64 characters fits a hex SHA-256 digest.
                            b.Property<string>("TokenHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uuid");

                            b.Property<bool>("WipeRequested")
                                .HasColumnType("boolean");

                            b.HasKey("Id");

                            b.HasIndex("PreviousTokenHash");

                            // The unique index also makes lookup by TokenHash an index search.
                            b.HasIndex("TokenHash")
                                .IsUnique();

                            b.HasIndex("UserId");

                            // Null schema: the table resolves through the search path, as for
                            // ApiKeys.
                            b.ToTable("DeviceSessions", (string)null);
                        });

                    // Deleting a document cascades to its items, payments and e-invoice payload,
                    // sets several optional links elsewhere to NULL, and fails while any
                    // ClientNoAction reference remains, such as another document, a journal entry,
                    // a reminder or a stock movement.
                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateOnly?>("AccountingDate")
                                .HasColumnType("date");

                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("text");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("text");

                            // ConvertedToId, CreditedDocumentId and PaysDocumentId point back into
                            // Documents; each has a Number text copy beside it that the schema
                            // does not keep in step.
                            b.Property<Guid?>("ConvertedToId")
                                .HasColumnType("uuid");

                            b.Property<string>("ConvertedToNumber")
                                .HasColumnType("text");

                            b.Property<string>("CounterAccount")
                                .HasColumnType("text");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid?>("CreditedDocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("CreditedDocumentNumber")
                                .HasColumnType("text");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("CustomsConfirmed")
                                .HasColumnType("boolean");

                            b.Property<DateOnly?>("DeliveryDate")
                                .HasColumnType("date");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<int?>("EkasaPaidBy")
                                .HasColumnType("integer");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("text");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("EkasaSentAt")
                                .HasColumnType("timestamp without time zone");

                            // A required rate with four decimals: 1.23456 is stored as 1.2346, and
                            // every conversion read from the row uses the rounded figure.
                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("ExternalNumber")
                                .HasColumnType("text");

                            b.Property<string>("ImportKey")
                                .HasColumnType("text");

                            // Three characters at most; IntrastatTransactionKind allows two.
                            b.Property<string>("IntrastatDeliveryTerms")
                                .HasMaxLength(3)
                                .HasColumnType("character varying(3)");

                            b.Property<bool>("IntrastatExcluded")
                                .HasColumnType("boolean");

                            b.Property<string>("IntrastatTransactionKind")
                                .HasMaxLength(2)
                                .HasColumnType("character varying(2)");

                            b.Property<int?>("IntrastatTransportMode")
                                .HasColumnType("integer");

                            b.Property<bool>("IsEkasaSummary")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsOpeningItem")
                                .HasColumnType("boolean");

                            // Nullable boolean, so three states are stored: true, false and not
                            // set.
                            b.Property<bool?>("IsSimplifiedInvoice")
                                .HasColumnType("boolean");

                            b.Property<DateOnly>("IssueDate")
                                .HasColumnType("date");

                            // Document.JournalEntryId and JournalEntry.DocumentId both exist and
                            // both are ClientNoAction; while each row points at the other, neither
                            // can be deleted until one link is cleared.
                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            // Nullable bigint with no index on Documents.
                            b.Property<long?>("LegacyId")
                                .HasColumnType("bigint");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("OfflineLeaseId")
                                .HasColumnType("uuid");

                            b.Property<string>("OrderNumber")
                                .HasColumnType("text");

                            // PaidAmount is a stored figure; the schema does not recompute it from
                            // DocumentPayments.
                            b.Property<decimal>("PaidAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("PartnerCity")
                                .HasColumnType("text");

                            b.Property<string>("PartnerCode")
                                .HasColumnType("text");

                            // PartnerCountry is required even though PartnerId is optional, so a
                            // document with no linked partner still needs a country.
                            b.Property<string>("PartnerCountry")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("PartnerDic")
                                .HasColumnType("text");

                            b.Property<string>("PartnerIcDph")
                                .HasColumnType("text");

                            b.Property<string>("PartnerIco")
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .HasColumnType("text");

                            b.Property<string>("PartnerStreet")
                                .HasColumnType("text");

                            b.Property<string>("PartnerZip")
                                .HasColumnType("text");

                            b.Property<int>("PaymentMethod")
                                .HasColumnType("integer");

                            b.Property<Guid?>("PaysDocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("PaysDocumentNumber")
                                .HasColumnType("text");

                            b.Property<bool>("PendingIssue")
                                .HasColumnType("boolean");

                            b.Property<string>("ProvisionalRef")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("ReceivedDate")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("RevaluedAt")
                                .HasColumnType("date");

                            b.Property<decimal?>("RevaluedRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Required and indexed with a plain B-tree, which serves equality and
                            // range comparisons.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<string>("SupplierIban")
                                .HasColumnType("text");

                            b.Property<int?>("SvClosingNo")
                                .HasColumnType("integer");

                            b.Property<DateOnly>("TaxDate")
                                .HasColumnType("date");

                            b.Property<string>("TextAbove")
                                .HasColumnType("text");

                            b.Property<string>("TextBelow")
                                .HasColumnType("text");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // TotalNet, TotalVat and TotalGross are stored separately; the
                            // database does not check that net plus VAT equals gross.
                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Transport")
                                .HasColumnType("text");

                            b.Property<int>("Type")
                                .HasColumnType("integer");

                            // UpdatedAt is required but has no database default or trigger; the
                            // saving code must set it.
                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("VatApplyDate")
                                .HasColumnType("date");

                            b.Property<int?>("VatClosingNo")
                                .HasColumnType("integer");

                            b.Property<bool>("VatLocked")
                                .HasColumnType("boolean");

                            b.Property<bool>("VatNotApplied")
                                .HasColumnType("boolean");

                            b.Property<bool>("VatOnPayment")
                                .HasColumnType("boolean");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            b.HasIndex("ConvertedToId");

                            b.HasIndex("CreditedDocumentId");

                            b.HasIndex("EkasaRegisterId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PaysDocumentId");

                            b.HasIndex("SearchKey");

                            // The composite index starts with CompanyId, so the single-column
                            // EkasaRegisterId index above is kept for the foreign key.
                            b.HasIndex("CompanyId", "EkasaRegisterId");

                            // ImportKey lookups within a company use this index; it is not unique,
                            // so a repeated import key is not rejected here.
                            b.HasIndex("CompanyId", "ImportKey");

                            // Not unique: the schema allows two documents of the same type and
                            // number in one company.
                            b.HasIndex("CompanyId", "Type", "Number");

                            b.ToTable("Documents");
                        });

                    // No foreign key to Documents, so log rows stay after their document is
                    // deleted and never block that delete.
                    modelBuilder.Entity("Briremex.Api.Domain.DocumentEmailLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AttachmentName")
                                .HasColumnType("text");

                            b.Property<string>("Cc")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("Error")
                                .HasColumnType("text");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<DateTime>("SentAt")
                                .HasColumnType("timestamp without time zone");

                            // Status is free text here, unlike the integer statuses elsewhere.
                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("To")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId", "DocumentId");

                            b.ToTable("DocumentEmailLogs");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("text");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uuid");

                            // AdvanceDocumentId refers to another Document; that document cannot
                            // be deleted while an item points at it.
                            b.Property<Guid?>("AdvanceDocumentId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uuid");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("text");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("text");

                            // DiscountPercent keeps four decimals: 12.34567 is stored as 12.3457.
                            b.Property<decimal>("DiscountPercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uuid");

                            // Quantity keeps four decimals, so one third is stored as 0.3333.
                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uuid");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // VatRate stores a number and VatRateCode stores text; the schema
                            // links neither to VatRates.
                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("VatSumType")
                                .HasColumnType("text");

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

                    modelBuilder.Entity("Briremex.Api.Domain.DocumentPayment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // AmountEur is nullable while Amount is required.
                            b.Property<decimal?>("AmountEur")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid?>("BankLineId")
                                .HasColumnType("uuid");

                            b.Property<string>("BankStatementNumber")
                                .HasColumnType("text");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uuid");

                            // FxDifference is required and written as 0 when unset.
                            b.Property<decimal>("FxDifference")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<int>("Method")
                                .HasColumnType("integer");

                            // PayingDocumentId and DocumentId both point into Documents; only the
                            // DocumentId link cascades.
                            b.Property<Guid?>("PayingDocumentId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("VatAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // VatEntryId and JournalEntryId both reference JournalEntries; either
                            // entry cannot be deleted while linked here.
                            b.Property<Guid?>("VatEntryId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("BankLineId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PayingDocumentId");

                            b.HasIndex("VatEntryId");

                            b.ToTable("DocumentPayments");
                        });

                    // Matches the AddEInvoiceCore migration: one payload per company and document,
                    // removed when the document is deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.EInvoicePayload", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Content is required bytea, capped by PostgreSQL at 1 GB per value.
                            b.Property<byte[]>("Content")
                                .IsRequired()
                                .HasColumnType("bytea");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("FileName")
                                .IsRequired()
                                .HasMaxLength(260)
                                .HasColumnType("character varying(260)");

                            b.Property<string>("RootElement")
                                .IsRequired()
                                .HasMaxLength(20)
                                .HasColumnType("character varying(20)");

                            // At most 64 characters, the length of a hex SHA-256 digest.
                            b.Property<string>("Sha256")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<string>("SupplierDocumentNumber")
                                .HasMaxLength(100)
                                .HasColumnType("character varying(100)");

                            // SupplierPeppolId allows 60 characters while the PeppolId columns on
                            // Partners and Companies are unbounded text; a longer value copied
                            // here is rejected.
                            b.Property<string>("SupplierPeppolId")
                                .HasMaxLength(60)
                                .HasColumnType("character varying(60)");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("CompanyId", "DocumentId")
                                .IsUnique();

                            b.HasIndex("CompanyId", "Sha256");

                            // Null schema: resolved through the search path.
                            b.ToTable("EInvoicePayloads", (string)null);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Optional link to a CashRegister; deleting that register sets it to
                            // NULL.
                            b.Property<Guid?>("CashRegisterId")
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<string>("Location")
                                .HasColumnType("text");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("CashRegisterId");

                            // Codes are unique per company; Documents refer here with
                            // ClientNoAction and RetailSales with SetNull.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("EkasaRegisters");
                        });

                    // Employees are referenced by journal lines, document items, schedules,
                    // template items and contract revisions, all ClientNoAction, so an employee in
                    // use cannot be deleted.
                    modelBuilder.Entity("Briremex.Api.Domain.Employee", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Email")
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Position")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Employee codes are unique per company.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Employees");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ExchangeRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            // Four decimals: 25.12345 becomes 25.1235.
                            b.Property<decimal>("Rate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // One rate per company, date and currency; a second rate for the same
                            // day fails, so a change has to update the existing row. Currency
                            // comparison is case-sensitive, so differently cased codes count as
                            // different currencies.
                            b.HasIndex("CompanyId", "Date", "Currency")
                                .IsUnique();

                            b.ToTable("ExchangeRates");
                        });

                    // The only table with a real foreign key to Companies; its rows are deleted
                    // with their company.
                    modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("CarriedOverAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("CarryOverProtocol")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // From and To are required dates with no order check between them.
                            b.Property<DateOnly>("From")
                                .HasColumnType("date");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("boolean");

                            b.Property<DateOnly>("To")
                                .HasColumnType("date");

                            // Year is not unique per company; nothing in the schema stops two
                            // fiscal years with the same number or overlapping dates.
                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.Property<DateTime?>("YearEndClosedAt")
                                .HasColumnType("timestamp without time zone");

                            b.HasKey("Id");

                            b.HasIndex("CompanyId");

                            b.ToTable("FiscalYears");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            // InvoiceId is SetNull: deleting the invoice keeps the list and clears
                            // the link, while InvoiceNumber keeps its text.
                            b.Property<Guid?>("InvoiceId")
                                .HasColumnType("uuid");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            // PartnerId is required and ClientNoAction, so the partner cannot be
                            // deleted while the list exists.
                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly?>("PeriodFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("PeriodTo")
                                .HasColumnType("date");

                            b.Property<int>("Sequence")
                                .HasColumnType("integer");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Transport")
                                .HasColumnType("text");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("InvoiceId");

                            b.HasIndex("PartnerId");

                            // Year and Sequence are unique per company; Number has no index of its
                            // own.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("GoodsLists");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsListLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // DeliveryNoteId is SetNull; DeliveryNoteNumber keeps the text after
                            // the note is deleted.
                            b.Property<Guid?>("DeliveryNoteId")
                                .HasColumnType("uuid");

                            b.Property<string>("DeliveryNoteNumber")
                                .HasColumnType("text");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("GoodsListId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // ServiceId is SetNull while StockItemId is ClientNoAction: a service
                            // item can be deleted under a line, a stock item cannot.
                            b.Property<Guid?>("ServiceId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uuid");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("DeliveryNoteId");

                            b.HasIndex("GoodsListId");

                            b.HasIndex("ServiceId");

                            b.HasIndex("StockItemId");

                            b.ToTable("GoodsListLines");
                        });

                    // The unique (CompanyId, Key) index means two concurrent inserts of the same
                    // key end in one stored row and one unique violation.
                    modelBuilder.Entity("Briremex.Api.Domain.IdempotencyRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            // ExpiresAt has no index, so removing expired rows by it reads the
                            // whole table.
                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("timestamp without time zone");

                            // At most 200 characters; a longer value fails on insert.
                            b.Property<string>("Fingerprint")
                                .IsRequired()
                                .HasMaxLength(200)
                                .HasColumnType("character varying(200)");

                            // Keys up to 128 characters; longer keys are rejected by PostgreSQL,
                            // not shortened.
                            b.Property<string>("Key")
                                .IsRequired()
                                .HasMaxLength(128)
                                .HasColumnType("character varying(128)");

                            b.Property<string>("Location")
                                .HasMaxLength(400)
                                .HasColumnType("character varying(400)");

                            // 64 characters, the size of a hex SHA-256 digest.
                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            // ResponseBody is required text with no length limit.
                            b.Property<string>("ResponseBody")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("StatusCode")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // Unique per company: two companies may use the same key without
                            // conflict.
                            b.HasIndex("CompanyId", "Key")
                                .IsUnique();

                            // Null schema: resolved through the search path.
                            b.ToTable("IdempotencyRecords", (string)null);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InboundMail", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<bool>("Automated")
                                .HasColumnType("boolean");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            // DeliveryKey is unique across the table, so a second row with the
                            // same key fails with a unique violation.
                            b.Property<string>("DeliveryKey")
                                .IsRequired()
                                .HasColumnType("text");

                            // MessageId is nullable and unindexed; only DeliveryKey rejects
                            // repeats.
                            b.Property<string>("MessageId")
                                .HasColumnType("text");

                            b.Property<string>("Recipient")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Sender")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("SenderVerified")
                                .HasColumnType("boolean");

                            // SupportMessageId cascades, so deleting the message deletes this row.
                            // TicketId does not; the ticket cannot be deleted while this row
                            // exists.
                            b.Property<Guid>("SupportMessageId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("TicketId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("DeliveryKey")
                                .IsUnique();

                            b.HasIndex("SupportMessageId");

                            b.HasIndex("TicketId");

                            b.ToTable("InboundMails");
                        });

                    // No unique index on company and year, so several losses may be recorded for
                    // one year.
                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxLoss", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.ToTable("IncomeTaxLosses");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxReturn", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // The Json columns are required text; PostgreSQL does not check that
                            // they hold valid JSON.
                            b.Property<string>("AdjustmentsJson")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("DisabledEmployeesShare")
                                .HasColumnType("boolean");

                            b.Property<decimal>("LossDeduction")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("LossDeductionsJson")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("MinimumTaxCreditsJson")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("MinimumTaxDifference")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("MinimumTaxExemption")
                                .HasColumnType("text");

                            b.Property<string>("NonDeductibleAccounts")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("PaidAdvances")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // One return per company and year; a second insert for the same year
                            // fails.
                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("IncomeTaxReturns");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Instalment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("date");

                            // Principal, Interest, Vat and Total are separate stored amounts;
                            // nothing here checks that the parts add up to Total.
                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("IsPaid")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsPosted")
                                .HasColumnType("boolean");

                            // JournalEntryId and PaymentEntryId both reference JournalEntries with
                            // ClientNoAction.
                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly?>("PaidDate")
                                .HasColumnType("date");

                            b.Property<Guid?>("PaymentEntryId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("PlanId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("Principal")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // SequenceNo is not unique within a plan.
                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PaymentEntryId");

                            b.HasIndex("PlanId");

                            b.ToTable("Instalments");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Account")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("ContractNumber")
                                .HasColumnType("text");

                            // Count is stored separately from the number of Instalments rows; the
                            // schema does not keep them equal.
                            b.Property<int>("Count")
                                .HasColumnType("integer");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Frequency")
                                .HasColumnType("integer");

                            b.Property<decimal>("InterestTotal")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .HasColumnType("text");

                            b.Property<DateOnly>("StartDate")
                                .HasColumnType("date");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<decimal>("TotalPrincipal")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("VatRateCode")
                                .HasColumnType("text");

                            b.Property<decimal>("VatTotal")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            // Plan numbers are unique per company.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("InstalmentPlans");
                        });

                    // No indexes beyond the key; Provider and ExternalCompanyId are not unique, so
                    // one company can hold several connections to the same external company.
                    modelBuilder.Entity("Briremex.Api.Domain.IntegrationConnection", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("ApiKeyPrefix")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ApiKeyProtected")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("AutoPost")
                                .HasColumnType("boolean");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CreatedByUserId")
                                .HasColumnType("uuid");

                            b.Property<string>("ExternalCompanyId")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ExternalCompanyName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("LastError")
                                .HasColumnType("text");

                            b.Property<string>("LastStatus")
                                .HasColumnType("text");

                            b.Property<DateTime?>("LastSyncAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("SyncFrom")
                                .HasColumnType("date");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.HasKey("Id");

                            b.ToTable("IntegrationConnections");
                        });

                    // Counters are required integers written as 0 when unset; StartedAt is
                    // required and FinishedAt nullable.
                    modelBuilder.Entity("Briremex.Api.Domain.IntegrationSyncRun", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<int>("BankLines")
                                .HasColumnType("integer");

                            b.Property<int>("BankMatched")
                                .HasColumnType("integer");

                            b.Property<int>("BankPosted")
                                .HasColumnType("integer");

                            b.Property<int>("BankStatements")
                                .HasColumnType("integer");

                            b.Property<int>("BankUnmatched")
                                .HasColumnType("integer");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<int>("Created")
                                .HasColumnType("integer");

                            b.Property<int>("Errors")
                                .HasColumnType("integer");

                            b.Property<DateTime?>("FinishedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Message")
                                .HasColumnType("text");

                            b.Property<bool>("Ok")
                                .HasColumnType("boolean");

                            b.Property<int>("Partners")
                                .HasColumnType("integer");

                            b.Property<int>("Posted")
                                .HasColumnType("integer");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("Skipped")
                                .HasColumnType("integer");

                            b.Property<DateTime>("StartedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Trigger")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("Updated")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.ToTable("IntegrationSyncRuns");
                        });

                    // Items are deleted with their inventory through the cascade below.
                    modelBuilder.Entity("Briremex.Api.Domain.Inventory", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("AsOf")
                                .HasColumnType("date");

                            b.Property<string>("Commission")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("Conclusion")
                                .HasColumnType("text");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly?>("FinishedAt")
                                .HasColumnType("date");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("boolean");

                            b.Property<string>("OrderText")
                                .HasColumnType("text");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("StartedAt")
                                .HasColumnType("date");

                            b.Property<string>("Statement")
                                .HasColumnType("text");

                            b.Property<bool>("SumBySynthetic")
                                .HasColumnType("boolean");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Not unique: a company can have several inventories as of the same
                            // date.
                            b.HasIndex("CompanyId", "AsOf");

                            b.ToTable("Inventories");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.InventoryItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            // ActualBalance is nullable while BookBalance is required, so an item
                            // can be stored before an actual figure is entered.
                            b.Property<decimal?>("ActualBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("BookBalance")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // DetailsJson is unchecked text.
                            b.Property<string>("DetailsJson")
                                .HasColumnType("text");

                            b.Property<Guid>("InventoryId")
                                .HasColumnType("uuid");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<int>("State")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("InventoryId");

                            b.ToTable("InventoryItems");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // CashDocumentId and InvoiceId are SetNull links into Documents;
                            // InvoiceNumber keeps its text after the invoice is deleted.
                            b.Property<Guid?>("CashDocumentId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly?>("CompletedAt")
                                .HasColumnType("date");

                            b.Property<string>("ContactName")
                                .HasColumnType("text");

                            b.Property<string>("ContactPhone")
                                .HasColumnType("text");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Defect")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal?>("EstimatedPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid?>("InvoiceId")
                                .HasColumnType("uuid");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("IssuedAt")
                                .HasColumnType("date");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            // PartnerId is required and blocks deleting the partner.
                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly?>("PromisedAt")
                                .HasColumnType("date");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            b.Property<string>("Resolution")
                                .HasColumnType("text");

                            b.Property<int>("Sequence")
                                .HasColumnType("integer");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<string>("SubjectDescription")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("CashDocumentId");

                            b.HasIndex("InvoiceId");

                            b.HasIndex("PartnerId");

                            // Year and Sequence are unique per company; Number has no index.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("JobOrders");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrderLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("Gross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("JobOrderId")
                                .HasColumnType("uuid");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<decimal>("Net")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // ServiceId is SetNull and StockItemId ClientNoAction, as on
                            // GoodsListLine.
                            b.Property<Guid?>("ServiceId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("StockItemId")
                                .HasColumnType("uuid");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Vat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("VatRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("JobOrderId");

                            b.HasIndex("ServiceId");

                            b.HasIndex("StockItemId");

                            b.ToTable("JobOrderLines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("ApprovedBy")
                                .HasColumnType("text");

                            b.Property<string>("CancelReason")
                                .HasColumnType("text");

                            // Self-reference; an entry named in another entry's CancelledByEntryId
                            // cannot be deleted until that link is cleared.
                            b.Property<Guid?>("CancelledByEntryId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("CorrectedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("CorrectedBy")
                                .HasColumnType("text");

                            b.Property<string>("CorrectionReason")
                                .HasColumnType("text");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("CreatedBy")
                                .HasColumnType("text");

                            b.Property<string>("Currency")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("Description")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("text");

                            b.Property<decimal>("ExchangeRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("ExcludeFromSaldo")
                                .HasColumnType("boolean");

                            // FiscalYear is an integer, not a foreign key to FiscalYears.
                            b.Property<int>("FiscalYear")
                                .HasColumnType("integer");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsSystem")
                                .HasColumnType("boolean");

                            // Number is unique within company and fiscal year, so the same number
                            // may recur in another year, while a repeat within one year fails on
                            // insert.
                            b.Property<int>("Number")
                                .HasColumnType("integer");

                            b.Property<string>("Origin")
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .HasColumnType("text");

                            // Period is an integer with no range check.
                            b.Property<int>("Period")
                                .HasColumnType("integer");

                            b.Property<string>("PostedBy")
                                .HasColumnType("text");

                            b.Property<string>("RecordedBy")
                                .HasColumnType("text");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("text");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("CancelledByEntryId");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            // Pinned index name: renaming the entity or its properties leaves this
                            // name unchanged, so migrations and SQL that name the index keep
                            // matching it.
                            b.HasIndex("CompanyId", "FiscalYear", "Number")
                                .IsUnique()
                                .HasDatabaseName("IX_JournalEntries_CompanyId_FiscalYear_Number");

                            b.ToTable("JournalEntries");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JournalLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Text with its own index but no foreign key to Accounts: lines keep
                            // the old number if an account's Number changes, and an unknown number
                            // is accepted.
                            b.Property<string>("AccountNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uuid");

                            // Debit and Credit are separate required amounts; nothing here checks
                            // that an entry's lines balance or that a line carries only one side.
                            b.Property<decimal>("Credit")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Debit")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<string>("KvSection")
                                .HasColumnType("text");

                            // LineNo is not unique within an entry.
                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uuid");

                            b.Property<string>("Text")
                                .HasColumnType("text");

                            b.Property<string>("VatRateCode")
                                .HasColumnType("text");

                            b.Property<string>("VatSumType")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("AccountNumber");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            // Lines are deleted with their JournalEntry through the cascade below.
                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("ProjectId");

                            b.ToTable("JournalLines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.LoginToken", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Purpose")
                                .HasColumnType("integer");

                            // TokenHash is required text with no index; only UserId is indexed.
                            b.Property<string>("TokenHash")
                                .IsRequired()
                                .HasColumnType("text");

                            // UsedAt is nullable; the schema does not stop it being overwritten.
                            b.Property<DateTime?>("UsedAt")
                                .HasColumnType("timestamp without time zone");

                            // Tokens are deleted with their user.
                            b.Property<Guid>("UserId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("UserId");

                            b.ToTable("LoginTokens");
                        });

                    // No foreign keys and no index besides the key; mail rows are kept apart from
                    // any company.
                    modelBuilder.Entity("Briremex.Api.Domain.MailLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("At")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Error")
                                .HasColumnType("text");

                            b.Property<bool>("HasAttachment")
                                .HasColumnType("boolean");

                            b.Property<string>("Provider")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("To")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("MailLogs");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NotesDocument", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("LastItemKey")
                                .HasColumnType("text");

                            b.Property<bool>("PrintEmptyItems")
                                .HasColumnType("boolean");

                            b.Property<int>("UnitType")
                                .HasColumnType("integer");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // One notes document per company and year.
                            b.HasIndex("CompanyId", "Year")
                                .IsUnique();

                            b.ToTable("NotesDocuments");
                        });

                    // Items are deleted with their NotesDocument.
                    modelBuilder.Entity("Briremex.Api.Domain.NotesItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Key is required but not unique within a document.
                            b.Property<string>("Key")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<Guid>("NotesDocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("OptionsJson")
                                .HasColumnType("text");

                            b.Property<string>("RowsJson")
                                .HasColumnType("text");

                            b.Property<int>("State")
                                .HasColumnType("integer");

                            b.Property<string>("Text")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("NotesDocumentId");

                            b.ToTable("NotesItems");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NumberSeries", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AccountNumber")
                                .HasColumnType("text");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("CounterPeriod")
                                .HasColumnType("text");

                            b.Property<int>("DocumentType")
                                .HasColumnType("integer");

                            b.Property<string>("Format")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            // NextNumber is a plain integer the database never increments; each
                            // allocation is a read followed by an UPDATE guarded by Version.
                            b.Property<int>("NextNumber")
                                .HasColumnType("integer");

                            b.Property<string>("Prefix")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("ResetMonthly")
                                .HasColumnType("boolean");

                            // Concurrency token: EF adds the loaded Version to each UPDATE's WHERE
                            // clause, so if another save changed it first, zero rows match and
                            // DbUpdateConcurrencyException is thrown. The check only catches that
                            // save if every save also changes Version; the column has no database
                            // default or trigger.
                            b.Property<int>("Version")
                                .IsConcurrencyToken()
                                .HasColumnType("integer");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // One series per company, document type, year and code.
                            b.HasIndex("CompanyId", "DocumentType", "Year", "Code")
                                .IsUnique();

                            b.ToTable("NumberSeries");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OfflineLease", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("AcquiredAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("ExpiresAt")
                                .HasColumnType("timestamp without time zone");

                            // bigint, so sequence values past 2,147,483,647 fit.
                            b.Property<long>("LastSeq")
                                .HasColumnType("bigint");

                            // LeaseId is separate from the primary key and has its own unique
                            // index, so each lease value occurs once across all companies.
                            b.Property<Guid>("LeaseId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("ReleasedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("LeaseId")
                                .IsUnique();

                            // Company first, then ExpiresAt, so per-company queries bounded by
                            // expiry use the index.
                            b.HasIndex("CompanyId", "ExpiresAt");

                            // Null schema: resolved through the search path.
                            b.ToTable("OfflineLeases", (string)null);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OfflineReceipt", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("ClientAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("DeviceId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("DiscardedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime?>("EffectiveDate")
                                .HasColumnType("timestamp without time zone");

                            // LeaseId has no foreign key, so receipts are neither deleted nor
                            // blocked when a lease row goes.
                            b.Property<Guid>("LeaseId")
                                .HasColumnType("uuid");

                            b.Property<string>("Location")
                                .HasColumnType("text");

                            b.Property<string>("Path")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("timestamp without time zone");

                            // 64 characters, the length of a hex SHA-256 digest.
                            b.Property<string>("RequestHash")
                                .IsRequired()
                                .HasMaxLength(64)
                                .HasColumnType("character varying(64)");

                            b.Property<string>("Response")
                                .HasColumnType("text");

                            // Seq is bigint, matching OfflineLease.LastSeq.
                            b.Property<long>("Seq")
                                .HasColumnType("bigint");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<Guid>("UserId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            // Within a company and lease each Seq may be stored once; resending
                            // the same Seq fails with a unique violation instead of adding a row.
                            b.HasIndex("CompanyId", "LeaseId", "Seq")
                                .IsUnique();

                            b.ToTable("OfflineReceipts", (string)null);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            // Total is stored; the schema does not derive it from the lines.
                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            // Agreement numbers are unique per company.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("OffsetAgreements");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("AgreementId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Required and ClientNoAction, so a document in any agreement line
                            // cannot be deleted.
                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uuid");

                            // A required text copy of the document's number, kept after changes to
                            // the document.
                            b.Property<string>("DocumentNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("DocumentType")
                                .HasColumnType("integer");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Outstanding")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("Side")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("AgreementId");

                            b.HasIndex("DocumentId");

                            b.ToTable("OffsetAgreementLines");
                        });

                    // Companies, users and support tickets refer to an organization with
                    // ClientNoAction, so it cannot be deleted while any of them do.
                    modelBuilder.Entity("Briremex.Api.Domain.Organization", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("Organizations");
                        });

                    // Deleting a partner sets several references to NULL (complaints, registry
                    // records, retail sales, default supplier), fails while ClientNoAction
                    // references remain, and for documents relies on EF nulling tracked rows,
                    // since that link uses the convention default.
                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Required boolean; the AddEInvoiceCore migration gave the column a
                            // database default of false.
                            b.Property<bool>("AcceptsEInvoices")
                                .HasColumnType("boolean");

                            b.Property<string>("Bic")
                                .HasColumnType("text");

                            b.Property<string>("City")
                                .HasColumnType("text");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("ContactFirstName")
                                .HasColumnType("text");

                            b.Property<string>("ContactLastName")
                                .HasColumnType("text");

                            b.Property<string>("Country")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("DefaultDueDays")
                                .HasColumnType("integer");

                            b.Property<string>("Dic")
                                .HasColumnType("text");

                            b.Property<string>("Email")
                                .HasColumnType("text");

                            // ExternalId is not unique; the (CompanyId, ExternalId) index only
                            // speeds lookups, so one external id can map to several partners.
                            b.Property<string>("ExternalId")
                                .HasColumnType("text");

                            b.Property<string>("Iban")
                                .HasColumnType("text");

                            b.Property<string>("Iban2")
                                .HasColumnType("text");

                            b.Property<string>("IcDph")
                                .HasColumnType("text");

                            b.Property<string>("Ico")
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsNaturalPerson")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsVatPayer")
                                .HasColumnType("boolean");

                            // LegacyId has no index on Partners.
                            b.Property<long?>("LegacyId")
                                .HasColumnType("bigint");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("PeppolId")
                                .HasColumnType("text");

                            b.Property<string>("Phone")
                                .HasColumnType("text");

                            // PriceLevelId is SetNull: deleting the price level clears it.
                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("uuid");

                            // Required and indexed, as on Documents and StockItems.
                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ShortName")
                                .HasColumnType("text");

                            b.Property<string>("Street")
                                .HasColumnType("text");

                            b.Property<string>("Web")
                                .HasColumnType("text");

                            b.Property<string>("Zip")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("PriceLevelId");

                            b.HasIndex("SearchKey");

                            // Partner codes are unique per company.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.HasIndex("CompanyId", "ExternalId");

                            b.ToTable("Partners");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Required and ClientNoAction: a bank account with payment orders
                            // cannot be deleted.
                            b.Property<Guid>("BankAccountId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("date");

                            b.Property<DateTime?>("ExportedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // Number has no index and is not unique.
                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("BankAccountId");

                            b.ToTable("PaymentOrders");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PaymentOrderLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Bic")
                                .HasColumnType("text");

                            b.Property<string>("ConstantSymbol")
                                .HasColumnType("text");

                            // Optional and ClientNoAction; DocumentNumber is a separate text copy.
                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("text");

                            // Iban is required text with no format check.
                            b.Property<string>("Iban")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<string>("Message")
                                .HasColumnType("text");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("text");

                            // Lines are deleted with their PaymentOrder.
                            b.Property<Guid>("PaymentOrderId")
                                .HasColumnType("uuid");

                            b.Property<string>("SpecificSymbol")
                                .HasColumnType("text");

                            b.Property<string>("VariableSymbol")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PaymentOrderId");

                            b.ToTable("PaymentOrderLines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PayrollContractRevision", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("ContractKey")
                                .HasColumnType("uuid");

                            // StartsOn, EffectiveFrom, FixedUntil and EndedOn are stored without
                            // any order check between them.
                            b.Property<DateOnly>("EffectiveFrom")
                                .HasColumnType("date");

                            b.Property<Guid>("EmployeeId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly?>("EndedOn")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("FixedUntil")
                                .HasColumnType("date");

                            // MonthlyGross and WeeklyHours keep four decimals: 37.5 hours is
                            // stored as 37.5000.
                            b.Property<decimal>("MonthlyGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Position")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Reason")
                                .IsRequired()
                                .HasColumnType("text");

                            // Stored without a time zone; only the property name marks the value
                            // as UTC.
                            b.Property<DateTime>("RecordedAtUtc")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("RecordedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("StartsOn")
                                .HasColumnType("date");

                            // Version is an ordinary integer here, neither a concurrency token nor
                            // unique per ContractKey.
                            b.Property<int>("Version")
                                .HasColumnType("integer");

                            b.Property<decimal>("WeeklyHours")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            // Only EmployeeId is indexed; the employee cannot be deleted while
                            // revisions exist.
                            b.HasIndex("EmployeeId");

                            b.ToTable("PayrollContractRevisions");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PostingRule", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Account columns are required text, not foreign keys to Accounts.
                            b.Property<string>("BankAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("CashAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("DefaultExpenseAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("DefaultRevenueAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("DocumentType")
                                .HasColumnType("integer");

                            b.Property<string>("PayableAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ReceivableAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("VatInputAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("VatOutputAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // One posting rule per company and document type; a second insert for
                            // the same type fails.
                            b.HasIndex("CompanyId", "DocumentType")
                                .IsUnique();

                            b.ToTable("PostingRules");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PriceLevel", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Code is required but, unlike most code columns in this model, has no
                            // unique index.
                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("boolean");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            // Percent keeps four decimals: 12.34567 is stored as 12.3457.
                            b.Property<decimal>("Percent")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.ToTable("PriceLevels");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Project", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // DateFrom and DateTo are nullable with no order check.
                            b.Property<DateOnly?>("DateFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("DateTo")
                                .HasColumnType("date");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // Optional partner link, ClientNoAction.
                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            // Project codes are unique per company.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Projects");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PropertyAssignment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("PropertyId")
                                .HasColumnType("uuid");

                            b.Property<int>("Scope")
                                .HasColumnType("integer");

                            // TargetId has no foreign key and the schema does not record which
                            // table it refers to, so deleting the target leaves the assignment in
                            // place.
                            b.Property<Guid>("TargetId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            // Assignments are deleted with their PropertyDefinition.
                            b.HasIndex("PropertyId");

                            // Not unique; it serves lookups of all assignments for one target
                            // within a company.
                            b.HasIndex("CompanyId", "Scope", "TargetId");

                            b.ToTable("PropertyAssignments");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PropertyDefinition", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<int>("Scope")
                                .HasColumnType("integer");

                            b.Property<int>("SortOrder")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // Code is unique per company and Scope, so the same code may exist
                            // under two scopes.
                            b.HasIndex("CompanyId", "Scope", "Code")
                                .IsUnique();

                            b.ToTable("PropertyDefinitions");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RegistryRecord", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("AssignedTo")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("CounterpartyName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("DeliveryMethod")
                                .HasColumnType("integer");

                            b.Property<int>("Direction")
                                .HasColumnType("integer");

                            // DocumentId and PartnerId are SetNull; CounterpartyName is required
                            // text that stays after the partner is gone.
                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("ForeignNumber")
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("RegisteredAt")
                                .HasColumnType("date");

                            b.Property<string>("RegistryMark")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("ResolvedAt")
                                .HasColumnType("date");

                            // Nullable, so a record can have no retention period stored.
                            b.Property<int?>("RetentionYears")
                                .HasColumnType("integer");

                            b.Property<int>("Sequence")
                                .HasColumnType("integer");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ValueMark")
                                .HasColumnType("text");

                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("PartnerId");

                            // Year and Sequence are unique per company; Number has no index.
                            b.HasIndex("CompanyId", "Year", "Sequence")
                                .IsUnique();

                            b.ToTable("RegistryRecords");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Reminder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("Level")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            // Required partner link with ClientNoAction.
                            b.Property<Guid>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .IsRequired()
                                .HasColumnType("text");

                            // Refers to a Document; that document cannot be deleted while a
                            // reminder names it.
                            b.Property<Guid?>("PenaltyInvoiceId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("SentAt")
                                .HasColumnType("timestamp without time zone");

                            // Total and Interest are stored, not derived from ReminderDocuments.
                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("PartnerId");

                            b.HasIndex("PenaltyInvoiceId");

                            b.ToTable("Reminders");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ReminderDocument", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // DaysOverdue is stored when the row is written and does not change as
                            // days pass.
                            b.Property<int>("DaysOverdue")
                                .HasColumnType("integer");

                            // Required and ClientNoAction: a document listed in any reminder
                            // cannot be deleted.
                            b.Property<Guid>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("DocumentNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateOnly>("DueDate")
                                .HasColumnType("date");

                            b.Property<decimal>("Interest")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Outstanding")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Rows are deleted with their Reminder.
                            b.Property<Guid>("ReminderId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("ReminderId");

                            b.ToTable("ReminderDocuments");
                        });

                    // No index on CompanyId and no unique rule, so nothing here limits a company
                    // to one settings row.
                    modelBuilder.Entity("Briremex.Api.Domain.ReminderSetting", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<bool>("Commercial")
                                .HasColumnType("boolean");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<int>("DueDays")
                                .HasColumnType("integer");

                            b.Property<int>("InterestMode")
                                .HasColumnType("integer");

                            b.Property<int>("IntervalDays")
                                .HasColumnType("integer");

                            b.Property<int>("MaxLevel")
                                .HasColumnType("integer");

                            b.Property<decimal>("MinAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("MinDays")
                                .HasColumnType("integer");

                            b.Property<int>("PenaltyDueDays")
                                .HasColumnType("integer");

                            b.Property<string>("TextLevel1")
                                .HasColumnType("text");

                            b.Property<string>("TextLevel2")
                                .HasColumnType("text");

                            b.Property<string>("TextLevel3")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("ReminderSettings");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RetailSale", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Required and ClientNoAction: a register with sales cannot be
                            // deleted.
                            b.Property<Guid>("CashRegisterId")
                                .HasColumnType("uuid");

                            // Received, Change and Rounding are stored amounts; the schema does
                            // not check them against TotalGross.
                            b.Property<decimal>("Change")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<decimal>("DiscountPercent")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // The links to Document, EkasaRegister, Partner, PriceLevel and
                            // StockMovement are SetNull; text copies such as PartnerName and
                            // StockMovementNumber remain.
                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("EkasaReceiptId")
                                .HasColumnType("text");

                            b.Property<Guid?>("EkasaRegisterId")
                                .HasColumnType("uuid");

                            b.Property<int>("LineCount")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .HasColumnType("text");

                            b.Property<int>("PaymentKind")
                                .HasColumnType("integer");

                            b.Property<Guid?>("PriceLevelId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("Received")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("Rounding")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // SoldAt is a timestamp and Date a separate date column; the database
                            // does not keep them consistent.
                            b.Property<DateTime>("SoldAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("SoldBy")
                                .HasColumnType("text");

                            b.Property<Guid?>("StockMovementId")
                                .HasColumnType("uuid");

                            b.Property<string>("StockMovementNumber")
                                .HasColumnType("text");

                            b.Property<decimal>("TotalGross")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalNet")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("TotalVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Optional but ClientNoAction, so a warehouse named by a sale cannot
                            // be deleted.
                            b.Property<Guid?>("WarehouseId")
                                .HasColumnType("uuid");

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

                    modelBuilder.Entity("Briremex.Api.Domain.ServiceItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("text");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Service codes are unique per company; GoodsListLines and
                            // JobOrderLines refer here with SetNull.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("ServiceItems");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SingleEntryStatementInput", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // DataJson is required text that the database does not parse.
                            b.Property<string>("DataJson")
                                .IsRequired()
                                .HasColumnType("text");

                            // Concurrency token: a save whose loaded Revision no longer matches
                            // updates zero rows and throws. The model shows no generation for it,
                            // so each save must write a new Guid for the next concurrent save to
                            // be caught.
                            b.Property<Guid>("Revision")
                                .IsConcurrencyToken()
                                .HasColumnType("uuid");

                            // No unique index on company and year, so two inputs for the same year
                            // can exist.
                            b.Property<int>("Year")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.ToTable("SingleEntryStatementInputs");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SmallAsset", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("AcquisitionDate")
                                .HasColumnType("date");

                            b.Property<string>("AcquisitionDocument")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly?>("DisposalDate")
                                .HasColumnType("date");

                            b.Property<string>("DisposalReason")
                                .HasColumnType("text");

                            b.Property<string>("InventoryNumber")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsIntangible")
                                .HasColumnType("boolean");

                            b.Property<string>("Location")
                                .HasColumnType("text");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("Price")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Quantity and Price keep four decimals each.
                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("text");

                            b.Property<string>("SerialNumber")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            // Unique per company, independently of Assets.InventoryNumber.
                            b.HasIndex("CompanyId", "InventoryNumber")
                                .IsUnique();

                            b.ToTable("SmallAssets");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            // IssuesValue, LedgerValue, ReceiptsValue and StockValue are stored
                            // separately; the database computes none of them.
                            b.Property<decimal>("IssuesValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("LedgerValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("MovementCount")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("ReceiptsValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("StockValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            // Not unique, so two closings through the same date can be stored.
                            b.HasIndex("CompanyId", "ClosedThrough");

                            b.ToTable("StockClosings");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockInventory", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Refers to a StockMovement with ClientNoAction;
                            // AdjustmentMovementNumber is a text copy.
                            b.Property<Guid?>("AdjustmentMovementId")
                                .HasColumnType("uuid");

                            b.Property<string>("AdjustmentMovementNumber")
                                .HasColumnType("text");

                            b.Property<DateOnly>("AsOf")
                                .HasColumnType("date");

                            b.Property<DateTime?>("ClosedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Commission")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<bool>("IsClosed")
                                .HasColumnType("boolean");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("ResponsiblePerson")
                                .HasColumnType("text");

                            b.Property<string>("Title")
                                .IsRequired()
                                .HasColumnType("text");

                            // Nullable; when set, the warehouse cannot be deleted.
                            b.Property<Guid?>("WarehouseId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("AdjustmentMovementId");

                            b.HasIndex("WarehouseId");

                            // Not unique per company and AsOf.
                            b.HasIndex("CompanyId", "AsOf");

                            b.ToTable("StockInventories");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockInventoryLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // ActualQuantity is nullable while BookQuantity is required.
                            b.Property<decimal?>("ActualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("BookQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Code, Name and Unit are text copies kept on the line, apart from the
                            // StockItem.
                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<Guid>("StockInventoryId")
                                .HasColumnType("uuid");

                            // Required and ClientNoAction: a stock item in any inventory line
                            // cannot be deleted.
                            b.Property<Guid>("StockItemId")
                                .HasColumnType("uuid");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("StockInventoryId");

                            b.HasIndex("StockItemId");

                            b.ToTable("StockInventoryLines");
                        });

                    // Stock items are referenced with ClientNoAction by document items, movement
                    // lines, inventory lines, serials, goods list lines and job order lines, and
                    // with SetNull by complaints; any of the former blocks deletion.
                    modelBuilder.Entity("Briremex.Api.Domain.StockItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // AvgPrice keeps four decimals: 10.33335 is stored as 10.3334.
                            b.Property<decimal>("AvgPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // CnCode allows eight characters; a longer value is rejected.
                            b.Property<string>("CnCode")
                                .HasMaxLength(8)
                                .HasColumnType("character varying(8)");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Unlike most CreatedAt columns, this one is a nullable date with no
                            // time part.
                            b.Property<DateOnly?>("CreatedAt")
                                .HasColumnType("date");

                            b.Property<string>("CustomsCode")
                                .HasColumnType("text");

                            // Points at a Partner and is SetNull when that partner is deleted.
                            b.Property<Guid?>("DefaultSupplierId")
                                .HasColumnType("uuid");

                            b.Property<string>("Ean")
                                .HasColumnType("text");

                            b.Property<string>("ExpenseAccount")
                                .HasColumnType("text");

                            b.Property<string>("ForeignName")
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            // MaxQuantity is nullable and MinQuantity required; no check keeps the
                            // minimum below the maximum.
                            b.Property<decimal?>("MaxQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("MinQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal?>("NetWeightKg")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("OriginCountry")
                                .HasMaxLength(2)
                                .HasColumnType("character varying(2)");

                            b.Property<decimal>("PurchasePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Quantity is a stored figure; the database does not derive it from
                            // StockMovementLines.
                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("RevenueAccount")
                                .HasColumnType("text");

                            b.Property<bool>("ReverseCharge")
                                .HasColumnType("boolean");

                            b.Property<decimal>("SalePrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("SalePrice2")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("SalePrice3")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("SearchKey")
                                .IsRequired()
                                .HasColumnType("text");

                            // At most ten characters.
                            b.Property<string>("SupplementaryUnit")
                                .HasMaxLength(10)
                                .HasColumnType("character varying(10)");

                            // Nullable factor with four decimals: 0.00125 would be stored as
                            // 0.0013.
                            b.Property<decimal?>("SupplementaryUnitFactor")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("TracksBatches")
                                .HasColumnType("boolean");

                            b.Property<bool>("TracksSerialNumbers")
                                .HasColumnType("boolean");

                            b.Property<string>("Unit")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal?>("UsualQuantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("VatRateCode")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int?>("WarrantyMonths")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("DefaultSupplierId");

                            b.HasIndex("SearchKey");

                            // Item codes are unique per company.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("StockItems");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // AncillaryCosts on the movement and AncillaryCost on each line are
                            // stored separately; the schema does not check that the lines add up
                            // to it.
                            b.Property<decimal>("AncillaryCosts")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<string>("DeliveryNote")
                                .HasColumnType("text");

                            b.Property<Guid?>("DocumentId")
                                .HasColumnType("uuid");

                            b.Property<string>("DocumentNumber")
                                .HasColumnType("text");

                            b.Property<string>("InvoiceNumber")
                                .HasColumnType("text");

                            b.Property<string>("IssuedBy")
                                .HasColumnType("text");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            // Kind is text here while Type and Status are integers.
                            b.Property<string>("Kind")
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<string>("PartnerName")
                                .HasColumnType("text");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<decimal>("TotalValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("Type")
                                .HasColumnType("integer");

                            // Required and ClientNoAction; a warehouse with movements cannot be
                            // deleted.
                            b.Property<Guid>("WarehouseId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("DocumentId");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("WarehouseId");

                            // Not unique: movement numbers may repeat within a company.
                            b.HasIndex("CompanyId", "Number");

                            b.ToTable("StockMovements");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockMovementLine", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("AncillaryCost")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("LineNo")
                                .HasColumnType("integer");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Required and ClientNoAction.
                            b.Property<Guid>("StockItemId")
                                .HasColumnType("uuid");

                            b.Property<Guid>("StockMovementId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("UnitPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Quantity, UnitPrice and Value are each rounded to four decimals on
                            // their own, so results differ by source: 3 × 12.34567 rounds to
                            // 37.0370, while 3 × the stored price 12.3457 is 37.0371.
                            b.Property<decimal>("Value")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("StockItemId");

                            // Lines are deleted with their movement.
                            b.HasIndex("StockMovementId");

                            b.ToTable("StockMovementLines");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockSerial", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("BatchCode")
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly?>("ExpiresAt")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("IssuedAt")
                                .HasColumnType("date");

                            // IssuedDocumentId, IssuedMovementId and ReceivedMovementId are
                            // SetNull, so deleting a movement or document clears these links and
                            // keeps the serial.
                            b.Property<Guid?>("IssuedDocumentId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("IssuedMovementId")
                                .HasColumnType("uuid");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateOnly>("ReceivedAt")
                                .HasColumnType("date");

                            b.Property<Guid?>("ReceivedMovementId")
                                .HasColumnType("uuid");

                            // SerialNumber and BatchCode are nullable and neither indexed nor
                            // unique.
                            b.Property<string>("SerialNumber")
                                .HasColumnType("text");

                            b.Property<Guid>("StockItemId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("IssuedDocumentId");

                            b.HasIndex("IssuedMovementId");

                            b.HasIndex("ReceivedMovementId");

                            b.HasIndex("StockItemId");

                            b.ToTable("StockSerials");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportMessage", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Author")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("AuthorEmail")
                                .HasColumnType("text");

                            b.Property<string>("Body")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime?>("EmailedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<bool>("Internal")
                                .HasColumnType("boolean");

                            // ClientNoAction: a ticket with messages cannot be deleted. Deleting a
                            // message cascades to its attachments and inbound mail rows.
                            b.Property<Guid>("TicketId")
                                .HasColumnType("uuid");

                            b.Property<string>("Via")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("TicketId");

                            b.ToTable("SupportMessages");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportTicket", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime?>("ClosedAt")
                                .HasColumnType("timestamp without time zone");

                            // Nullable, so tickets without a company are stored.
                            b.Property<Guid?>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<bool>("DoNotContact")
                                .HasColumnType("boolean");

                            b.Property<string>("DraftAuthor")
                                .HasColumnType("text");

                            b.Property<string>("DraftBody")
                                .HasColumnType("text");

                            b.Property<DateTime?>("DraftUpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("text");

                            // No index or unique rule on EmailReplyToken.
                            b.Property<string>("EmailReplyToken")
                                .HasColumnType("text");

                            b.Property<string>("FromName")
                                .HasColumnType("text");

                            b.Property<DateTime>("LastMessageAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("uuid");

                            b.Property<string>("Ref")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ScheduledAuthor")
                                .HasColumnType("text");

                            b.Property<string>("ScheduledBody")
                                .HasColumnType("text");

                            b.Property<DateTime?>("ScheduledCreatedAt")
                                .HasColumnType("timestamp without time zone");

                            // Nullable uuid with no index.
                            b.Property<Guid?>("ScheduledDispatchToken")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("ScheduledSendAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Status")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Subject")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime>("UpdatedAt")
                                .HasColumnType("timestamp without time zone");

                            // UserId and OrganizationId are optional and ClientNoAction.
                            b.Property<Guid?>("UserId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("OrganizationId");

                            b.HasIndex("UserId");

                            b.ToTable("SupportTickets");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Codes are unique per company; items are deleted with their template.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("SzcpTemplates");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplateItem", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid?>("ActivityId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("CostCenterId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("EmployeeId")
                                .HasColumnType("uuid");

                            b.Property<Guid?>("ProjectId")
                                .HasColumnType("uuid");

                            // SequenceNo is not unique within a template.
                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<Guid>("SzcpTemplateId")
                                .HasColumnType("uuid");

                            b.Property<int>("Type")
                                .HasColumnType("integer");

                            // Value keeps four decimals; Type is an unchecked integer.
                            b.Property<decimal>("Value")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("ActivityId");

                            b.HasIndex("CostCenterId");

                            b.HasIndex("EmployeeId");

                            b.HasIndex("ProjectId");

                            b.HasIndex("SzcpTemplateId");

                            b.ToTable("SzcpTemplateItems");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TicketAttachment", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // ByteCount is int, so it can describe at most 2,147,483,647 bytes,
                            // while bytea caps a value at 1 GB. The schema does not check
                            // ByteCount against the length of Content.
                            b.Property<int>("ByteCount")
                                .HasColumnType("integer");

                            b.Property<byte[]>("Content")
                                .IsRequired()
                                .HasColumnType("bytea");

                            b.Property<string>("ContentType")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("FileName")
                                .IsRequired()
                                .HasColumnType("text");

                            // Attachments are deleted with their SupportMessage.
                            b.Property<Guid>("MessageId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("MessageId");

                            b.ToTable("TicketAttachments");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("Amount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("IsComputed")
                                .HasColumnType("boolean");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // Expenses are deleted with their TravelOrder.
                            b.Property<Guid>("TravelOrderId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("TravelOrderId");

                            b.ToTable("TravelExpenses");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("AdvanceAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // AdvanceJournalEntryId and SettlementJournalEntryId both reference
                            // JournalEntries with ClientNoAction, so neither entry can be deleted
                            // while the order points at it.
                            b.Property<Guid?>("AdvanceJournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly?>("ApprovedOn")
                                .HasColumnType("date");

                            // DepartureAt and ArrivalAt keep no offset; a trip across zones is
                            // stored in whatever zone the writer used for each value.
                            b.Property<DateTime>("ArrivalAt")
                                .HasColumnType("timestamp without time zone");

                            // BreakfastsProvided, LunchesProvided and DinnersProvided are
                            // unchecked integers.
                            b.Property<int>("BreakfastsProvided")
                                .HasColumnType("integer");

                            b.Property<DateTime?>("CalculatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Kept on the order with four decimals, apart from
                            // Vehicle.ConsumptionPer100Km.
                            b.Property<decimal>("ConsumptionPer100Km")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime>("DepartureAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Destination")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<int>("DinnersProvided")
                                .HasColumnType("integer");

                            b.Property<decimal>("DistanceKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("EmployeeName")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("FuelPrice")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("LunchesProvided")
                                .HasColumnType("integer");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<string>("Number")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Purpose")
                                .IsRequired()
                                .HasColumnType("text");

                            // SettledCalculationJson is unchecked text.
                            b.Property<string>("SettledCalculationJson")
                                .HasColumnType("text");

                            b.Property<DateOnly?>("SettledOn")
                                .HasColumnType("date");

                            b.Property<Guid?>("SettlementJournalEntryId")
                                .HasColumnType("uuid");

                            b.Property<int>("Status")
                                .HasColumnType("integer");

                            b.Property<int>("Transport")
                                .HasColumnType("integer");

                            b.Property<Guid?>("VehicleId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("AdvanceJournalEntryId");

                            b.HasIndex("SettlementJournalEntryId");

                            b.HasIndex("VehicleId");

                            // Order numbers are unique per company.
                            b.HasIndex("CompanyId", "Number")
                                .IsUnique();

                            b.ToTable("TravelOrders");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelRatePeriod", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Meal allowance bands and vehicle rates keep four decimals each.
                            b.Property<decimal>("MealAllowance12To18")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("MealAllowance5To12")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("MealAllowanceOver18")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Source")
                                .IsRequired()
                                .HasColumnType("text");

                            // No index and no unique rule, so two periods of a company may start
                            // on the same date.
                            b.Property<DateOnly>("ValidFrom")
                                .HasColumnType("date");

                            b.Property<decimal>("VehicleRatePerKmCar")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("VehicleRatePerKmMotorcycle")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.ToTable("TravelRatePeriods");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TripClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // BusinessKm, PrivateKm and TotalKm are stored separately; the
                            // database does not check that the parts add up.
                            b.Property<decimal>("BusinessKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("ClosedThrough")
                                .HasColumnType("date");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("PrivateKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("SummaryJson")
                                .HasColumnType("text");

                            b.Property<decimal>("TotalKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("TripCount")
                                .HasColumnType("integer");

                            b.Property<DateOnly?>("ValidFrom")
                                .HasColumnType("date");

                            // Optional and ClientNoAction.
                            b.Property<Guid?>("VehicleId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            b.HasIndex("VehicleId");

                            b.ToTable("TripClosings");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TripLog", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<decimal>("DistanceKm")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("DriverName")
                                .HasColumnType("text");

                            b.Property<string>("FromPlace")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsPrivate")
                                .HasColumnType("boolean");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            // OdometerStart and OdometerEnd keep four decimals and are not checked
                            // against each other or against DistanceKm.
                            b.Property<decimal>("OdometerEnd")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<decimal>("OdometerStart")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Purpose")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("ToPlace")
                                .IsRequired()
                                .HasColumnType("text");

                            // Required and ClientNoAction: a vehicle with trip logs cannot be
                            // deleted.
                            b.Property<Guid>("VehicleId")
                                .HasColumnType("uuid");

                            b.HasKey("Id");

                            // The composite index leads with CompanyId, so this separate VehicleId
                            // index is kept for the foreign key.
                            b.HasIndex("VehicleId");

                            b.HasIndex("CompanyId", "VehicleId", "Date");

                            b.ToTable("TripLogs");
                        });

                    // Deleting a user cascades to device sessions, login tokens and company
                    // memberships, clears ApiKeys.CreatedByUserId, and fails while a support
                    // ticket still names the user.
                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateTime?>("DeactivatedAt")
                                .HasColumnType("timestamp without time zone");

                            // Unique across all users, and PostgreSQL compares text
                            // case-sensitively, so two addresses differing only in letter case are
                            // both accepted.
                            b.Property<string>("Email")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime?>("EmailConfirmedAt")
                                .HasColumnType("timestamp without time zone");

                            // SetNull: deleting a UserGroup leaves its users with no group.
                            b.Property<Guid?>("GroupId")
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("LastLoginAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            // ClientNoAction: an organization with users cannot be deleted.
                            b.Property<Guid?>("OrganizationId")
                                .HasColumnType("uuid");

                            b.Property<string>("PasswordHash")
                                .IsRequired()
                                .HasColumnType("text");

                            // At most 4000 characters; a longer PreferencesJson is rejected.
                            b.Property<string>("PreferencesJson")
                                .HasMaxLength(4000)
                                .HasColumnType("character varying(4000)");

                            b.Property<int>("Role")
                                .HasColumnType("integer");

                            b.Property<string>("SecurityStamp")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.HasIndex("Email")
                                .IsUnique();

                            b.HasIndex("GroupId");

                            b.HasIndex("OrganizationId");

                            b.ToTable("Users");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.UserCompany", b =>
                        {
                            b.Property<Guid>("UserId")
                                .HasColumnType("uuid");

                            // No foreign key to Companies; memberships remain if a company row is
                            // deleted.
                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Composite key with UserId first: it also serves the User foreign
                            // key, but finding the users of one company has no leading-column
                            // index.
                            b.HasKey("UserId", "CompanyId");

                            b.ToTable("UserCompanies");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.UserGroup", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<string>("Description")
                                .HasColumnType("text");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            // PermissionsJson is required text that the database does not parse.
                            b.Property<string>("PermissionsJson")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("UserGroups");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ValuableMovement", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("CounterAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime>("CreatedAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("Date")
                                .HasColumnType("date");

                            b.Property<int>("Direction")
                                .HasColumnType("integer");

                            b.Property<string>("EmployeeName")
                                .HasColumnType("text");

                            b.Property<Guid?>("JournalEntryId")
                                .HasColumnType("uuid");

                            // Number is an integer with no unique index.
                            b.Property<int>("Number")
                                .HasColumnType("integer");

                            b.Property<Guid?>("PartnerId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("Quantity")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Text")
                                .IsRequired()
                                .HasColumnType("text");

                            // Total, UnitValue and Quantity are each stored with four decimals;
                            // the database does not compute Total.
                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // Required and ClientNoAction: a ValuableType in use cannot be
                            // deleted.
                            b.Property<Guid>("TypeId")
                                .HasColumnType("uuid");

                            b.Property<decimal>("UnitValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.HasIndex("JournalEntryId");

                            b.HasIndex("PartnerId");

                            b.HasIndex("TypeId");

                            // Company first, then Date, for per-company date-range reads.
                            b.HasIndex("CompanyId", "Date");

                            b.ToTable("ValuableMovements");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ValuableType", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            // Account and ExpenseAccount are required text, not foreign keys.
                            b.Property<string>("Account")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("ExpenseAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal>("NominalValue")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            // Type codes are unique per company.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("ValuableTypes");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VatClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("ClosedAt")
                                .HasColumnType("date");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("ControlJson")
                                .HasColumnType("text");

                            b.Property<int>("DocumentCount")
                                .HasColumnType("integer");

                            b.Property<decimal>("InputVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // IsCancelled and CancelledAt are separate columns; the schema does
                            // not require them to agree.
                            b.Property<bool>("IsCancelled")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsLocked")
                                .HasColumnType("boolean");

                            b.Property<decimal>("Liability")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("OutputVat")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<DateOnly>("PeriodFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly>("PeriodTo")
                                .HasColumnType("date");

                            // ReturnJson and ControlJson are unchecked text.
                            b.Property<string>("ReturnJson")
                                .HasColumnType("text");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<string>("TransferAccount")
                                .HasColumnType("text");

                            b.Property<decimal>("TransferAmount")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            // References a JournalEntry with ClientNoAction; TransferEntryNumber
                            // is a separate copy.
                            b.Property<Guid?>("TransferEntryId")
                                .HasColumnType("uuid");

                            b.Property<int?>("TransferEntryNumber")
                                .HasColumnType("integer");

                            b.HasKey("Id");

                            b.HasIndex("TransferEntryId");

                            // SequenceNo is unique per company, so closings cannot share one;
                            // VatSummaryClosings has a non-unique index on the same pair.
                            b.HasIndex("CompanyId", "SequenceNo")
                                .IsUnique();

                            b.ToTable("VatClosings");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VatRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<string>("InputAccount")
                                .HasColumnType("text");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("OutputAccount")
                                .HasColumnType("text");

                            // Rate keeps four decimals: 20 is stored as 20.0000 and 0.12345 as
                            // 0.1235.
                            b.Property<decimal>("Rate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("UnclaimedAccount")
                                .HasColumnType("text");

                            b.Property<DateOnly>("ValidFrom")
                                .HasColumnType("date");

                            // ValidTo is nullable and unchecked against ValidFrom.
                            b.Property<DateOnly?>("ValidTo")
                                .HasColumnType("date");

                            b.HasKey("Id");

                            // Not unique, so the same code may have two rows starting on the same
                            // date, and periods may overlap.
                            b.HasIndex("CompanyId", "Code", "ValidFrom");

                            b.ToTable("VatRates");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VatSummaryClosing", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<DateTime?>("CancelledAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<DateOnly>("ClosedAt")
                                .HasColumnType("date");

                            b.Property<string>("ClosedBy")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<int>("DocumentCount")
                                .HasColumnType("integer");

                            b.Property<bool>("IsCancelled")
                                .HasColumnType("boolean");

                            // Kind is required text.
                            b.Property<string>("Kind")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<DateOnly>("PeriodFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly>("PeriodTo")
                                .HasColumnType("date");

                            b.Property<int>("RowCount")
                                .HasColumnType("integer");

                            b.Property<int>("SequenceNo")
                                .HasColumnType("integer");

                            b.Property<string>("StatementJson")
                                .HasColumnType("text");

                            b.Property<decimal>("Total")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            // Not unique, unlike VatClosings, so two summaries of a company may
                            // share a SequenceNo.
                            b.HasIndex("CompanyId", "SequenceNo");

                            b.ToTable("VatSummaryClosings");
                        });

                    // A vehicle referenced by a travel order, trip closing or trip log cannot be
                    // deleted; all three links are ClientNoAction.
                    modelBuilder.Entity("Briremex.Api.Domain.Vehicle", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<bool>("AirSuspension")
                                .HasColumnType("boolean");

                            b.Property<bool>("AlternativeFuel")
                                .HasColumnType("boolean");

                            b.Property<int?>("Axles")
                                .HasColumnType("integer");

                            b.Property<string>("BodyCode")
                                .HasColumnType("text");

                            b.Property<string>("Brand")
                                .IsRequired()
                                .HasColumnType("text");

                            // BusinessFrom and BusinessTo are nullable dates without an order
                            // check.
                            b.Property<DateOnly?>("BusinessFrom")
                                .HasColumnType("date");

                            b.Property<DateOnly?>("BusinessTo")
                                .HasColumnType("date");

                            b.Property<string>("Category")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            // Consumption keeps four decimals.
                            b.Property<decimal>("ConsumptionPer100Km")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("DriverName")
                                .HasColumnType("text");

                            b.Property<int?>("EngineCm3")
                                .HasColumnType("integer");

                            b.Property<DateOnly?>("FirstRegistration")
                                .HasColumnType("date");

                            b.Property<int>("FuelType")
                                .HasColumnType("integer");

                            b.Property<bool>("IsActive")
                                .HasColumnType("boolean");

                            b.Property<bool>("IsCompanyCar")
                                .HasColumnType("boolean");

                            b.Property<decimal?>("MaxWeightTons")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Model")
                                .HasColumnType("text");

                            b.Property<string>("Note")
                                .HasColumnType("text");

                            b.Property<decimal>("OdometerStart")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<string>("Plate")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<decimal?>("PowerKw")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<bool>("TaxExempt")
                                .HasColumnType("boolean");

                            b.HasKey("Id");

                            // Plates are unique per company, compared case-sensitively and with
                            // spaces exactly as written.
                            b.HasIndex("CompanyId", "Plate")
                                .IsUnique();

                            b.ToTable("Vehicles");
                        });

                    // No index beyond the key; Kind, Axles, UpTo and SortOrder distinguish rows,
                    // and none of them is unique.
                    modelBuilder.Entity("Briremex.Api.Domain.VehicleTaxRate", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<decimal>("AnnualRate")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.Property<int>("Axles")
                                .HasColumnType("integer");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<int>("Kind")
                                .HasColumnType("integer");

                            b.Property<int>("SortOrder")
                                .HasColumnType("integer");

                            // UpTo keeps four decimals: 3.5 is stored as 3.5000.
                            b.Property<decimal>("UpTo")
                                .HasPrecision(18, 4)
                                .HasColumnType("numeric(18,4)");

                            b.HasKey("Id");

                            b.ToTable("VehicleTaxRates");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VpdsPartnerEvent", b =>
                        {
                            // Text key without value generation: the writer supplies Id, and
                            // inserting an Id that exists fails on the primary key.
                            b.Property<string>("Id")
                                .HasColumnType("text");

                            b.Property<string>("EventType")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<bool>("IsTest")
                                .HasColumnType("boolean");

                            // Nullable uuid without a foreign key.
                            b.Property<Guid?>("ProviderCompany")
                                .HasColumnType("uuid");

                            // Required bytea, so the body is kept as raw bytes with no text
                            // decoding.
                            b.Property<byte[]>("RawBody")
                                .IsRequired()
                                .HasColumnType("bytea");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("timestamp without time zone");

                            b.HasKey("Id");

                            b.ToTable("VpdsPartnerEvents");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VpdsSelection", b =>
                        {
                            // Caller-supplied text key, as on VpdsPartnerEvent.
                            b.Property<string>("Id")
                                .HasColumnType("text");

                            // Required integer with no database default; EF writes 0 when unset.
                            b.Property<int>("Attempts")
                                .HasColumnType("integer");

                            b.Property<string>("ContentType")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<DateTime?>("ForwardedAt")
                                .HasColumnType("timestamp without time zone");

                            // Nullable, so a row with no recorded HTTP response keeps NULL rather
                            // than a status code.
                            b.Property<int?>("LastHttpStatus")
                                .HasColumnType("integer");

                            // No index, so selecting rows by NextAttemptAt reads the whole table.
                            b.Property<DateTime?>("NextAttemptAt")
                                .HasColumnType("timestamp without time zone");

                            b.Property<byte[]>("RawBody")
                                .IsRequired()
                                .HasColumnType("bytea");

                            b.Property<DateTime>("ReceivedAt")
                                .HasColumnType("timestamp without time zone");

                            // Required text stored beside the raw body.
                            b.Property<string>("Signature")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("VpdsSelections");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Warehouse", b =>
                        {
                            b.Property<Guid>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("uuid");

                            b.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("text");

                            b.Property<Guid>("CompanyId")
                                .HasColumnType("uuid");

                            b.Property<bool>("IsDefault")
                                .HasColumnType("boolean");

                            b.Property<string>("Name")
                                .IsRequired()
                                .HasColumnType("text");

                            // StockAccount is required text, not a foreign key.
                            b.Property<string>("StockAccount")
                                .IsRequired()
                                .HasColumnType("text");

                            b.HasKey("Id");

                            // Warehouse codes are unique per company; stock movements, retail
                            // sales and stock inventories refer here with ClientNoAction.
                            b.HasIndex("CompanyId", "Code")
                                .IsUnique();

                            b.ToTable("Warehouses");
                        });

                    // ASP.NET Core Data Protection keeps its key ring in this table; deleting rows
                    // makes data protected with those keys unreadable.
                    modelBuilder.Entity("Microsoft.AspNetCore.DataProtection.EntityFrameworkCore.DataProtectionKey", b =>
                        {
                            b.Property<int>("Id")
                                .ValueGeneratedOnAdd()
                                .HasColumnType("integer");

                            // The only identity column in the model: PostgreSQL assigns the int
                            // Id.
                            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                            b.Property<string>("FriendlyName")
                                .HasColumnType("text");

                            // Xml holds the key element and is nullable at the schema level.
                            b.Property<string>("Xml")
                                .HasColumnType("text");

                            b.HasKey("Id");

                            b.ToTable("DataProtectionKeys");
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AccrualSchedule", b =>
                        {
                            // ClientNoAction: EF leaves tracked dependents untouched and the
                            // constraint is NO ACTION, so deleting an Activity still named by a
                            // schedule fails with a foreign-key violation; clear ActivityId first.
                            // Every ClientNoAction link below behaves the same.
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

                            // Cascade: deleting a schedule deletes its months in the database, and
                            // EF deletes tracked ones too. The journal entries the months point at
                            // are not touched.
                            b.HasOne("Briremex.Api.Domain.AccrualSchedule", null)
                                .WithMany("Months")
                                .HasForeignKey("ScheduleId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.ApiKey", b =>
                        {
                            // SetNull: the database sets CreatedByUserId to NULL when the user is
                            // deleted.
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
                            b.HasOne("Briremex.Api.Domain.AssetClosing", null)
                                .WithMany("Lines")
                                .HasForeignKey("AssetClosingId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            // ClientNoAction while the asset's movements and plan cascade: an
                            // asset named in a closing line cannot be deleted even though its
                            // other children would go with it.
                            b.HasOne("Briremex.Api.Domain.Asset", null)
                                .WithMany()
                                .HasForeignKey("AssetId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", b =>
                        {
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
                            // Deleting a statement cascades to its lines, but DocumentPayments
                            // refer to BankLines with ClientNoAction, so the delete fails while
                            // any line has a payment.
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

                            // SetNull: deleting a BankRule clears RuleId on the lines that name
                            // it.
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
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Company", b =>
                        {
                            // SetNull: deleting the default price level clears
                            // DefaultPriceLevelId.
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
                            // Every link from Complaint is SetNull, so complaints never block
                            // deletes of documents, partners or stock items.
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
                            // Findings go with their run.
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
                            // Plan is the navigation name for an Asset's depreciation rows.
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
                            // Sessions are removed with their user.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Document", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // ConvertedToId, CreditedDocumentId and PaysDocumentId are
                            // self-references with ClientNoAction; deleting a document named by
                            // another fails until that column is cleared.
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

                            // No OnDelete is given, so the convention for an optional key applies:
                            // ClientSetNull. EF nulls PartnerId on tracked documents, but the
                            // database constraint takes no action, so deleting a partner still
                            // referenced by untracked documents fails.
                            b.HasOne("Briremex.Api.Domain.Partner", "Partner")
                                .WithMany()
                                .HasForeignKey("PartnerId");

                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("PaysDocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // Partner is the only reference navigation on Document; the other
                            // links are foreign-key values only.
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

                            // Items cascade with their document; the AdvanceDocumentId link above
                            // does not.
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

                            // Payments cascade with their document.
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

                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("VatEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EInvoicePayload", b =>
                        {
                            // Same cascade as in the migration: the payload goes with its
                            // document.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.EkasaRegister", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.CashRegister", null)
                                .WithMany()
                                .HasForeignKey("CashRegisterId")
                                .OnDelete(DeleteBehavior.SetNull);
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", b =>
                        {
                            // Deleting a company deletes its fiscal years; no other table's
                            // CompanyId has a constraint.
                            b.HasOne("Briremex.Api.Domain.Company", null)
                                .WithMany("FiscalYears")
                                .HasForeignKey("CompanyId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsList", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("InvoiceId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // Required ClientNoAction partner link.
                            b.HasOne("Briremex.Api.Domain.Partner", null)
                                .WithMany()
                                .HasForeignKey("PartnerId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.GoodsListLine", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DeliveryNoteId")
                                .OnDelete(DeleteBehavior.SetNull);

                            // Lines cascade with their goods list.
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
                            // Inbound mail goes with its support message but blocks deleting its
                            // ticket.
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

                            // Instalments cascade with their plan; the journal entry links do not.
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
                            b.HasOne("Briremex.Api.Domain.Inventory", null)
                                .WithMany("Items")
                                .HasForeignKey("InventoryId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrder", b =>
                        {
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("CashDocumentId")
                                .OnDelete(DeleteBehavior.SetNull);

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

                    modelBuilder.Entity("Briremex.Api.Domain.JobOrderLine", b =>
                        {
                            // Lines cascade with their job order.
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
                            // Self-reference: an entry cannot be deleted while another names it in
                            // CancelledByEntryId.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("CancelledByEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);

                            // JournalEntry.DocumentId and Document.JournalEntryId are separate
                            // ClientNoAction links; deleting either row fails while the other
                            // still points at it.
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

                            // Lines cascade with their entry; every dimension link on a line is
                            // ClientNoAction.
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
                            // Login tokens are removed with their user.
                            b.HasOne("Briremex.Api.Domain.User", null)
                                .WithMany()
                                .HasForeignKey("UserId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.NotesItem", b =>
                        {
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
                            b.HasOne("Briremex.Api.Domain.OffsetAgreement", null)
                                .WithMany("Lines")
                                .HasForeignKey("AgreementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();

                            // A document in any offset line cannot be deleted.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.Partner", b =>
                        {
                            // SetNull: deleting a price level clears it from partners.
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

                            // Lines cascade with their payment order.
                            b.HasOne("Briremex.Api.Domain.PaymentOrder", null)
                                .WithMany("Lines")
                                .HasForeignKey("PaymentOrderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.PayrollContractRevision", b =>
                        {
                            // Matches the NO ACTION constraint created by the
                            // PayrollContractHistory migration.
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
                            // Assignments cascade with their definition.
                            b.HasOne("Briremex.Api.Domain.PropertyDefinition", null)
                                .WithMany()
                                .HasForeignKey("PropertyId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RegistryRecord", b =>
                        {
                            // Both registry links are SetNull.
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
                            // ClientNoAction on the document, cascade on the reminder: deleting a
                            // reminder removes these rows, deleting the document is blocked.
                            b.HasOne("Briremex.Api.Domain.Document", null)
                                .WithMany()
                                .HasForeignKey("DocumentId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();

                            b.HasOne("Briremex.Api.Domain.Reminder", null)
                                .WithMany("Documents")
                                .HasForeignKey("ReminderId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.RetailSale", b =>
                        {
                            // The register link is the required, blocking link on a retail sale;
                            // WarehouseId is optional but also blocking.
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

                            b.HasOne("Briremex.Api.Domain.PriceLevel", null)
                                .WithMany()
                                .HasForeignKey("PriceLevelId")
                                .OnDelete(DeleteBehavior.SetNull);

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
                            // The adjustment movement cannot be deleted while an inventory names
                            // it.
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
                            // Lines cascade with their stock inventory.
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
                            // SetNull: deleting the default supplier clears it.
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

                            // Required warehouse link; a warehouse with movements cannot be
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

                            // Lines cascade with their movement; the StockItem link above blocks
                            // deleting the item.
                            b.HasOne("Briremex.Api.Domain.StockMovement", null)
                                .WithMany("Lines")
                                .HasForeignKey("StockMovementId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.StockSerial", b =>
                        {
                            // All three document and movement links on a serial are SetNull.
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

                            b.HasOne("Briremex.Api.Domain.StockItem", null)
                                .WithMany()
                                .HasForeignKey("StockItemId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportMessage", b =>
                        {
                            // Messages block deleting their ticket.
                            b.HasOne("Briremex.Api.Domain.SupportTicket", null)
                                .WithMany()
                                .HasForeignKey("TicketId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.SupportTicket", b =>
                        {
                            // Both ticket links are optional and ClientNoAction.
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

                            // Items cascade with their template.
                            b.HasOne("Briremex.Api.Domain.SzcpTemplate", null)
                                .WithMany("Items")
                                .HasForeignKey("SzcpTemplateId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TicketAttachment", b =>
                        {
                            // Attachments cascade with their message.
                            b.HasOne("Briremex.Api.Domain.SupportMessage", null)
                                .WithMany()
                                .HasForeignKey("MessageId")
                                .OnDelete(DeleteBehavior.Cascade)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", b =>
                        {
                            // Expenses cascade with their travel order.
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
                            // Required ClientNoAction vehicle link.
                            b.HasOne("Briremex.Api.Domain.Vehicle", null)
                                .WithMany()
                                .HasForeignKey("VehicleId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.User", b =>
                        {
                            // SetNull: deleting a group clears GroupId on its users.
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
                            // Memberships cascade with their user; there is no constraint to
                            // Companies.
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

                            // Required ClientNoAction link to the type.
                            b.HasOne("Briremex.Api.Domain.ValuableType", null)
                                .WithMany()
                                .HasForeignKey("TypeId")
                                .OnDelete(DeleteBehavior.ClientNoAction)
                                .IsRequired();
                        });

                    modelBuilder.Entity("Briremex.Api.Domain.VatClosing", b =>
                        {
                            // The transfer entry cannot be deleted while a closing names it.
                            b.HasOne("Briremex.Api.Domain.JournalEntry", null)
                                .WithMany()
                                .HasForeignKey("TransferEntryId")
                                .OnDelete(DeleteBehavior.ClientNoAction);
                        });

                    // These blocks name the collection navigations on the principal types. Each
                    // name must match a property on the CLR class; EF uses them to load dependents
                    // and to apply the cascades above to tracked rows.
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
