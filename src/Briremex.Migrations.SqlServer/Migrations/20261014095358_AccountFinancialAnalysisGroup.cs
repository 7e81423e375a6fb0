/*
 * Describes, for Entity Framework Core on SQL Server, the complete database model that the
 * AccountFinancialAnalysisGroup migration reaches: every entity's columns with their SQL types and
 * nullability, its primary key, its indexes and its table name. BuildTargetModel works in three
 * passes over one ModelBuilder. The first pass declares each entity's scalar properties, keys and
 * indexes. The second re-opens entities by name to add foreign keys and delete behaviour. The
 * third names the navigations those foreign keys expose. Entities are addressed only by name
 * strings, so the later passes attach to the types the first pass created, and every name must
 * match exactly.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using System;

namespace Briremex.Migrations.SqlServer.Migrations;

public partial class AccountFinancialAnalysisGroup : Migration
{
	/// <summary>
	/// Entity types are named by string and each property's CLR type is passed explicitly, so this
	/// model description does not depend on the domain classes compiling or still having these
	/// members. EF Core reads the result as the model state this migration leaves the database in.
	/// </summary>
	protected override void BuildTargetModel(ModelBuilder modelBuilder)
	{
		// ProductVersion records which EF Core release produced this model. MaxIdentifierLength
		// 128 is SQL Server's limit for identifier names, and EF Core shortens any key, index or
		// constraint name it generates so that none goes past 128 characters.
		modelBuilder.HasAnnotation("ProductVersion", "10.0.12").HasAnnotation("Relational:MaxIdentifierLength", 128);
		// Makes IDENTITY with seed 1 and increment 1 the default strategy for integer columns
		// generated on add, so such a column would start at 1 and count 2, 3 and so on. No integer
		// property below is marked ValueGeneratedOnAdd, and every generated key here is a Guid, so
		// this setting changes no column in this model.
		SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder, 1L, 1);
		// Chart of accounts per company. Number identifies the account within a company through
		// the unique index below. The statement-row, tax-line and carry-over links are optional
		// free text, and the bit flags are NOT NULL, so every insert must supply them.
		modelBuilder.Entity("Briremex.Api.Domain.Account", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Guid primary key marked as generated on add with no database default. EF Core for
			// SQL Server then creates sequential-style Guids on the client when the entity is
			// added to the context. That means the id already exists before any INSERT runs, and
			// children can reference it within the same SaveChanges. Every Id below that carries
			// ValueGeneratedOnAdd follows this rule.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Nullable nvarchar(max): the text may be any length, and a missing value is stored as
			// NULL. Because nvarchar(max) cannot be an index key column in SQL Server, none of
			// these descriptive strings appears in an index.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BalanceSheetRow"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CarryOverAccount"), "nvarchar(max)");
			// CompanyId is a required uniqueidentifier but has no foreign key to Companies in this
			// model. The database therefore accepts any Guid here, and deleting a company leaves
			// these rows in place.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// Optional free-length text like its neighbours. It is not part of any index, so
			// filtering accounts on it reads rows rather than seeking.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FinancialAnalysisGroup"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ForeignName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("IncomeStatementRow"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("IncomeTaxLine"), "nvarchar(max)");
			// A non-nullable bool maps to bit NOT NULL, which holds only 0 or 1. No default value
			// is declared in this model.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsAnalytic"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsClosingAccount"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsCorrective"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsInternal"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsNonTax"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsSaldoOther"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsSaldoPayable"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsSaldoReceivable"), "bit");
			// IsRequired turns the string into NOT NULL nvarchar(max). The database rejects an
			// INSERT or UPDATE that leaves Name null, while an empty string is still accepted.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// Capped at 450 characters because Number is a key column of the unique index below.
			// nvarchar uses 2 bytes per character, so 450 × 2 = 900 bytes, SQL Server's
			// long-standing index key size limit. An nvarchar(max) column could not be indexed at
			// all.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			// Stored as a plain int. What each number means is defined in application code, so
			// renumbering those values would silently reinterpret rows that are already saved.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
			// Id is the primary key. SQL Server creates a primary key as the clustered index
			// unless told otherwise.
			b.HasKey("Id");
			// Unique per company: two companies may both hold the same account Number, but a
			// second account with that Number in one company fails with a duplicate-key error.
			// CompanyId leads the index, so it also serves lookups of all accounts of one company.
			b.HasIndex("CompanyId", "Number").IsUnique();
			// The table name is fixed here, independent of the entity name string above.
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Accounts");
		});
		// Company-scoped code list. Code is required and limited to 450 characters so it can sit
		// in the unique (CompanyId, Code) index; Name is required and Note is optional.
		modelBuilder.Entity("Briremex.Api.Domain.Activity", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			b.HasKey("Id");
			// Rejects a second activity with the same Code in the same company. The same Code in
			// different companies is allowed.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Activities");
		});
		// Long-term asset register entry. It holds acquisition and in-service dates, a price,
		// three account numbers held as text, accounting and tax lives in years, and optional
		// cost-centre and project references. Its movements and depreciation rows live in separate
		// tables tied back by AssetId, with the cascade delete configured in the relationship
		// pass.
		modelBuilder.Entity("Briremex.Api.Domain.Asset", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AccountingYears and TaxYears are separate NOT NULL ints, so the two lives can
			// differ. The model places no range check on either.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AccountingYears"), "int");
			// DateOnly maps to SQL date, which stores a calendar day with no time of day and no
			// time zone.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("AcquisitionDate"), "date");
			// decimal(18,4) gives 18 digits in all, 4 of them after the point. The largest value
			// is therefore 99999999999999.9999, and a fifth decimal place is not kept: 1234.56789
			// cannot be stored exactly. HasPrecision and the column type state the same precision.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AcquisitionPrice").HasPrecision(18, 4), "decimal(18,4)");
			// Account numbers are stored as required text, not as a foreign key to Accounts. The
			// database does not check that the account exists, nor does it follow a change to an
			// account's Number.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AssetAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// Optional reference with no foreign key in this model. NULL means no cost centre, and
			// a Guid that matches no CostCenters row is still accepted.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CostCenterId"), "uniqueidentifier");
			// DateTime maps to datetime2. It keeps date and time to 100 ns but stores no offset
			// and no DateTimeKind, so whether the value is UTC or local depends entirely on the
			// code that writes it.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DepreciationAccount").IsRequired(), "nvarchar(max)");
			// Nullable date, so an asset row can exist with no disposal date at all.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DisposalDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ExpenseAccount").IsRequired(), "nvarchar(max)");
			// Group, Method and Status are stored as ints whose meanings are defined in
			// application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Group"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("InServiceDate"), "date");
			// Limited to 450 characters because it is a key column of the unique (CompanyId,
			// InventoryNumber) index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("InventoryNumber").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLeasedOut"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsPersonalUse"), "bit");
			// Kp is stored as optional nvarchar(max) text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Kp"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Location"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Manufacturer"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Method"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// Nullable int, so an unknown production year stays NULL instead of being recorded as
			// 0.
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("ProductionYear"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProjectId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ResponsiblePerson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SerialNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TaxClassItem"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("TaxYears"), "int");
			b.HasKey("Id");
			// Prevents two assets of one company from sharing an inventory number. Small assets
			// keep their numbers in a separate table with their own index, so the same number may
			// appear in both tables.
			b.HasIndex("CompanyId", "InventoryNumber").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Assets");
		});
		// Header row of an asset closing. ClosedThrough is the date it reaches, CancelledAt stays
		// NULL until cancellation, and the optional JournalEntryId and JournalEntryNumber keep
		// both the id and the number of a related journal entry. Only the primary key is indexed.
		modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Amount and AssetCount are stored values; the model does not derive them from the
			// closing's lines.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AssetCount"), "int");
			// Nullable datetime2: NULL marks a closing without a cancellation time.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CancelledAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("ClosedThrough"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			// Optional link with no foreign key. The entry's number is kept beside it in
			// JournalEntryNumber, so it can be shown without reading JournalEntries.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("JournalEntryNumber"), "int");
			// Kind is stored as an int whose meaning lives in application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "AssetClosings");
		});
		// One amount per asset and Year within a closing. AssetClosingId is the required parent
		// key configured in the relationship pass; AssetId has no foreign key in this model.
		modelBuilder.Entity("Briremex.Api.Domain.AssetClosingLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("AssetClosingId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("AssetId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
			b.HasKey("Id");
			// Index on the parent key. It lets the database find a closing's lines, and the rows
			// to remove when the closing is deleted, without scanning the whole table.
			b.HasIndex("AssetClosingId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "AssetClosingLines");
		});
		// A dated amount recorded against one asset. Generated is a bit flag, and the optional
		// JournalEntryId links to a journal entry without a database constraint.
		modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			// Required parent key. The relationship pass ties it to Asset.Movements with cascade
			// delete, so removing an asset removes these rows.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("AssetId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber"), "nvarchar(max)");
			// Generated is a NOT NULL bit flag.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("Generated"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Text is required, so a movement cannot be saved with a null description.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Text").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
			b.HasKey("Id");
			// Supports loading an asset's movements and the cascade delete from Assets.
			b.HasIndex("AssetId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "AssetMovements");
		});
		// Audit trail row: the action, the entity name and its id, the user, the time, and the
		// recorded changes as required text. It is the only entity here whose company link is
		// optional.
		modelBuilder.Entity("Briremex.Api.Domain.AuditEntry", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Action, Entity, EntityId, User and Changes are all NOT NULL nvarchar(max), so an
			// audit row must carry each of them, even if only as an empty string.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Action").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("At"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Changes").IsRequired(), "nvarchar(max)");
			// Guid? makes CompanyId nullable here, the only nullable CompanyId in this model, so
			// an audit entry can be stored without any company.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Entity").IsRequired(), "nvarchar(max)");
			// EntityId is text rather than uniqueidentifier, so ids of any type can be recorded.
			// Being nvarchar(max), it cannot be indexed.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EntityId").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Label"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("User").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Ordered by company and then time, this index serves listing one company's entries by
			// date or within a time range. Rows with a NULL CompanyId are indexed too and sort
			// together.
			b.HasIndex("CompanyId", "At");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "AuditEntries");
		});
		// Bank account settings per company: required AccountNumber, Iban, Currency and Name,
		// optional bank identifiers and a statement prefix, an opening balance and a SequenceNo.
		// Code is nvarchar(max) and nothing besides the primary key is indexed, so the database
		// does not enforce unique codes or numbers.
		modelBuilder.Entity("Briremex.Api.Domain.BankAccount", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumberLegacy"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankCode"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Bic"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Branch"), "nvarchar(max)");
			// Code here is optional and unlimited in length, unlike the 450-character indexed
			// codes of the code-list entities.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Currency").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Iban").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			// IsDefault is a bit per row; nothing in this model limits how many accounts of one
			// company have it set.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// Opening balance with four decimal places; see the decimal(18,4) range at the Asset
			// price.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("OpeningBalance").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("StatementPrefix"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Swift"), "nvarchar(max)");
			// Type is an int whose meaning is defined in application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "BankAccounts");
		});
		// One line of a bank statement. It holds the amount, date, payment symbols and
		// counterparty details, and optional links to a matched document, a partner, a rule and a
		// journal entry. Only the statement link has a foreign key; the other Guid links are
		// unchecked by the database.
		modelBuilder.Entity("Briremex.Api.Domain.BankLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber"), "nvarchar(max)");
			// Amount is a single signed decimal(18,4) value; the model has no separate debit and
			// credit columns.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			// Required parent key. The relationship pass binds it to BankStatement.Lines with
			// cascade delete.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("BankStatementId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ConstantSymbol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CounterpartyIban"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CounterpartyName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// LineNo is a plain int with no uniqueness within a statement at database level.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			// The matched document is kept both as an id and as its number in the next column. The
			// number remains readable even if the id points to no existing row.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("MatchedDocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("MatchedDocumentNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Message"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			// RuleId and RuleName are stored together, so a line keeps the name of the rule that
			// set it.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("RuleId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RuleName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SpecificSymbol"), "nvarchar(max)");
			// Status is an int whose meaning lives in application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Text"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VariableSymbol"), "nvarchar(max)");
			b.HasKey("Id");
			// Finds a statement's lines and supports the cascade delete from BankStatements.
			b.HasIndex("BankStatementId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "BankLines");
		});
		// A matching rule per company. Field, Operator and Direction are int codes, Value is the
		// required comparison text, and an optional bank account and partner narrow or target it.
		// SequenceNo orders the rules through the index below.
		modelBuilder.Entity("Briremex.Api.Domain.BankRule", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber").IsRequired(), "nvarchar(max)");
			// Optional bank account reference with no foreign key, so NULL leaves the rule
			// unrestricted to any single account.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("BankAccountId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// Direction, Field and Operator are int codes whose meanings are defined in
			// application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Direction"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Field"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Operator"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Text"), "nvarchar(max)");
			// Value is NOT NULL but nvarchar(max), so it can be long but cannot be indexed.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Value").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Non-unique index ordered by company and then SequenceNo. It returns one company's
			// rules already in sequence order, and two rules may share a SequenceNo.
			b.HasIndex("CompanyId", "SequenceNo");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "BankRules");
		});
		// Statement header for one bank account. It carries Number, StatementDate, opening and
		// closing balances, an optional source file name and a status, and its lines are linked in
		// the relationship pass. BankAccountId is required but has no foreign key to BankAccounts
		// in this model.
		modelBuilder.Entity("Briremex.Api.Domain.BankStatement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("BankAccountId"), "uniqueidentifier");
			// Opening and closing balances are stored values; the model does not check them
			// against the sum of the lines.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ClosingBalance").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			// Limited to 450 characters because Number is the last key column of the three-column
			// index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("OpeningBalance").HasPrecision(18, 4), "decimal(18,4)");
			// Optional source file name as free text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SourceFileName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("StatementDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			b.HasKey("Id");
			// Non-unique index on (CompanyId, BankAccountId, Number). It serves looking up a
			// statement of one account by number, but the database allows the same number twice
			// for one account.
			b.HasIndex("CompanyId", "BankAccountId", "Number");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "BankStatements");
		});
		// Cash register per company with a required account number and currency. RevaluedAt and
		// RevaluedRate stay NULL until a value is written, and Valuation is an int code. Code is
		// unique per company through the index below.
		modelBuilder.Entity("Briremex.Api.Domain.CashRegister", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber").IsRequired(), "nvarchar(max)");
			// 450 characters keeps Code usable as an index key, since 450 × 2 bytes = 900.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Currency").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			// A bit per row; the model does not limit how many registers of a company are marked
			// default.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("RevaluedAt"), "date");
			// Nullable decimal(18,4): NULL means no rate was recorded, and a rate with more than
			// four decimals, such as 25.12345, loses its fifth digit.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("RevaluedRate").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Valuation"), "int");
			b.HasKey("Id");
			// One register per Code per company; a duplicate Code within the same company fails on
			// insert.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "CashRegisters");
		});
		// Company master record with address, registration and tax identifiers, invoicing
		// defaults, VAT settings and an optional logo. Name, address and identifier fields are
		// required. It is the only parent of FiscalYears, and that is the only foreign key in this
		// model that targets Company.
		modelBuilder.Entity("Briremex.Api.Domain.Company", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AccountingUnitType"), "int");
			// AnalyticDigits is stored as a plain int with no range constraint in the database.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AnalyticDigits"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AssetDepreciationMonths"), "int");
			// AutoPostOnIssue is an int, not a bit, so it can hold more than two settings;
			// AutoStockIssueOnIssue next to it is a plain bit.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("AutoPostOnIssue"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("AutoStockIssueOnIssue"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("City").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Country").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Currency").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Dic").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EInvoiceInfo"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Email"), "nvarchar(max)");
			// FiscalYearStartMonth is an int with no check constraint, so the database accepts
			// values outside 1–12.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FiscalYearStartMonth"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("FxDiffInTaxBase"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Iban"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("IcDph"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Ico").IsRequired(), "nvarchar(max)");
			// Nullable percentage: NULL means no income tax rate is set, which is distinct from 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("IncomeTaxRatePercent").HasPrecision(18, 4), "decimal(18,4)");
			// Daily rate with four decimal places. 0.05 fits exactly, but 0.00123 keeps only
			// 0.0012.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("InterestRatePerDay").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("InvoiceTextAbove"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("InvoiceTextBelow"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDemo"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsVatPayer"), "bit");
			// IssuedInvoiceDueDays and ReceivedInvoiceDueDays are separate NOT NULL ints, so the
			// two directions can have different defaults.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("IssuedInvoiceDueDays"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("LegalForm").IsRequired(), "nvarchar(max)");
			// Raw image bytes in varbinary(max), which SQL Server allows up to 2 GB.
			// LogoContentType beside it holds the content type as text, and both are nullable.
			RelationalPropertyBuilderExtensions.HasColumnType<byte[]>(b.Property<byte[]>("Logo"), "varbinary(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("LogoContentType"), "nvarchar(max)");
			// A bit flag; a company row always has it set to 0 or 1.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("ManualDocumentNumbers"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Phone"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("ReceivedInvoiceDueDays"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RegisterEntry"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Signature"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SkNace"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Street").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TaxOfficeCode"), "nvarchar(max)");
			// VatCoefficient is stored with four decimal places and is NOT NULL.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("VatCoefficient").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("VatOnPayment"), "bit");
			// VatPeriod is an int code whose meaning is defined in application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("VatPeriod"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatRegistration"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Web"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Zip").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Companies");
		});
		// One finding of a control run. It carries required descriptive texts, an optional
		// document number and entity id, a Severity code and an Ignored flag. RunId is the
		// required parent key to ControlRun, configured in the relationship pass.
		modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Area").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Detail").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber"), "nvarchar(max)");
			// Nullable Guid with no foreign key. EntityType names what kind of record it refers
			// to.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EntityId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EntityType").IsRequired(), "nvarchar(max)");
			// FixRoute is optional text; HowItShows and HowToFix below are required.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FixRoute"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("HowItShows").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("HowToFix").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("Ignored"), "bit");
			// Required key of the run this finding belongs to, declared here so the relationship
			// pass can use this column.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("RunId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			// Severity is an int whose meaning lives in application code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Severity"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Title").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Leads with RunId, so one index both serves the foreign key to ControlRun and returns
			// a run's findings in SequenceNo order.
			b.HasIndex("RunId", "SequenceNo");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ControlFindings");
		});
		// Records that a control Code is ignored for a company, optionally for a single EntityId.
		// Rows with a NULL EntityId apply at the level of the code.
		modelBuilder.Entity("Briremex.Api.Domain.ControlIgnore", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// 450 characters, because Code is a key column of the index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EntityId"), "uniqueidentifier");
			b.HasKey("Id");
			// Non-unique index ordered company, code, entity. It serves checking whether a given
			// code and entity are ignored, and the database permits duplicate rows.
			b.HasIndex("CompanyId", "Code", "EntityId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ControlIgnores");
		});
		// Header of a control run: when it ran, who ran it and how many findings it stored.
		// Findings point back to it through RunId, while the run itself declares no collection of
		// findings.
		modelBuilder.Entity("Briremex.Api.Domain.ControlRun", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// FindingCount is stored, not counted from ControlFindings, so it holds whatever value
			// was written.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FindingCount"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("RunAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RunBy").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ControlRuns");
		});
		// Company-scoped cost centre list; Code is unique per company through the index below.
		modelBuilder.Entity("Briremex.Api.Domain.CostCenter", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			b.HasKey("Id");
			// One cost centre per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "CostCenters");
		});
		// One year of an asset's depreciation plan. It stores the accounting and tax amounts, the
		// amount posted, the residual value after that year, a Posted flag and an optional journal
		// entry link. It belongs to Asset.Plan with cascade delete.
		modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AccountingAmount and TaxAmount are separate columns, so the accounting and tax
			// schedules can differ in the same year.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AccountingAmount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("AssetId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Posted and PostedAmount are independent columns; the model does not tie the flag to
			// the amount.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("Posted"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("PostedAmount").HasPrecision(18, 4), "decimal(18,4)");
			// ResidualAfter is stored per row rather than derived from earlier rows.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ResidualAfter").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TaxAmount").HasPrecision(18, 4), "decimal(18,4)");
			// Year is a plain int; nothing in the database prevents two rows for the same asset
			// and year.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
			b.HasKey("Id");
			// Supports loading an asset's plan and the cascade delete from Assets.
			b.HasIndex("AssetId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "DepreciationRows");
		});
		// Business document such as an invoice or payment record. It carries dates, totals,
		// currency and rate, payment symbols, VAT flags and closing numbers. The partner's name,
		// address and identifiers are stored as text alongside an optional PartnerId, and
		// cross-links to other documents are kept as id-and-number pairs. Items and Payments hang
		// off it with cascade delete, and Partner uses SetNull.
		modelBuilder.Entity("Briremex.Api.Domain.Document", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Optional cash register link with no foreign key.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CashRegisterId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ConstantSymbol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContractNumber"), "nvarchar(max)");
			// Each cross-document link, here ConvertedTo and below CreditedDocument and
			// PaysDocument, is an unchecked Guid plus the target's number as text, so the number
			// stays readable without a join.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ConvertedToId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ConvertedToNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CreditedDocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CreditedDocumentNumber"), "nvarchar(max)");
			// Currency is required text. The exchange rate is stored beside it with four decimals.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Currency").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("CustomsConfirmed"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DeliveryDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DeliveryNoteNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DueDate"), "date");
			// ExchangeRate is NOT NULL decimal(18,4). Rates needing more than four decimals lose
			// precision, for example 0.123456 keeps 0.1235 or 0.1234 depending on how the provider
			// converts it.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ExchangeRate").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ExternalNumber"), "nvarchar(max)");
			// IsLocked, IsOpeningItem and CustomsConfirmed are bit flags, so a document row always
			// carries 0 or 1 for each.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLocked"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsOpeningItem"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("IssueDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Nullable bigint for an id carried over from an earlier data source; NULL when there
			// is none.
			RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LegacyId"), "bigint");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// Limited to 450 characters because Number is the last key column of the (CompanyId,
			// Type, Number) index.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("OrderNumber"), "nvarchar(max)");
			// PaidAmount is a stored running figure; the model does not compute it from the
			// Payments rows.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("PaidAmount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerCity"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerCode"), "nvarchar(max)");
			// PartnerCountry is the only copied partner field marked required, so every document
			// needs a country value even without a partner.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerCountry").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerDic"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerIcDph"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerIco"), "nvarchar(max)");
			// Nullable to match the SetNull relationship: deleting a partner clears this column
			// while the document row stays.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerStreet"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerZip"), "nvarchar(max)");
			// PaymentMethod is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("PaymentMethod"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PaysDocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PaysDocumentNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("ReceivedDate"), "date");
			// RevaluedAt and RevaluedRate stay NULL until a revaluation value is written.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("RevaluedAt"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("RevaluedRate").HasPrecision(18, 4), "decimal(18,4)");
			// Rounding is a separate NOT NULL amount with four decimals.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Rounding").HasPrecision(18, 4), "decimal(18,4)");
			// Required and limited to 450 characters so it can carry its own index.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SearchKey").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SpecificSymbol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SupplierIban"), "nvarchar(max)");
			// SvClosingNo and VatClosingNo are nullable ints, so NULL separates "not in any
			// closing" from a closing number.
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("SvClosingNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("TaxDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TextAbove"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TextBelow"), "nvarchar(max)");
			// TotalGross, TotalNet and TotalVat are stored separately; the database does not check
			// them against each other or against the items.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TotalGross").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TotalNet").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TotalVat").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Transport"), "nvarchar(max)");
			// Type is an int code and is part of the numbering index below.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
			// UpdatedAt is a NOT NULL datetime2 with no database default, so it carries whatever
			// the writing code sets.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("UpdatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VariableSymbol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("VatApplyDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("VatClosingNo"), "int");
			// VatLocked, VatNotApplied and VatOnPayment are independent bit flags.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("VatLocked"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("VatNotApplied"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("VatOnPayment"), "bit");
			b.HasKey("Id");
			// Index on the nullable foreign key. It serves the SetNull update when a partner is
			// deleted and lookups of one partner's documents.
			b.HasIndex("PartnerId");
			// Single-column index on SearchKey. It helps equality and prefix searches such as LIKE
			// 'abc%', but a pattern starting with a wildcard cannot seek on it.
			b.HasIndex("SearchKey");
			// Serves finding a document by number within a company and type. It is not unique, so
			// the database accepts two documents with the same company, type and number.
			b.HasIndex("CompanyId", "Type", "Number");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Documents");
		});
		// Log of document e-mails. Status is stored as text while Kind is an int code, and
		// recipients, subject and send time are recorded. DocumentId has no foreign key, so log
		// rows stay when a document is deleted.
		modelBuilder.Entity("Briremex.Api.Domain.DocumentEmailLog", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AttachmentName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Cc"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("DocumentId"), "uniqueidentifier");
			// Error is optional text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Error"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("SentAt"), "datetime2");
			// Status is required text here, unlike the int Status columns of most other entities.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Status").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Subject").IsRequired(), "nvarchar(max)");
			// To and Subject are required; Cc and AttachmentName are optional.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("To").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Serves listing the e-mails of one document within a company.
			b.HasIndex("CompanyId", "DocumentId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "DocumentEmailLogs");
		});
		// A line of a document. It holds description, unit, quantity, unit price, discount, net,
		// VAT and gross amounts, a VAT rate and its code, and optional links to activity, cost
		// centre, employee, project, stock item and an advance document. Only DocumentId has a
		// foreign key.
		modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Optional account number as text, not checked against Accounts.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber"), "nvarchar(max)");
			// Each optional dimension link is an unchecked Guid?, and NULL means no assignment.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ActivityId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AdvanceDocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CostCenterId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description").IsRequired(), "nvarchar(max)");
			// Discount percent with four decimals; 12.5 fits exactly.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("DiscountPercent").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("DocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EmployeeId"), "uniqueidentifier");
			// Gross, Net and Vat are stored per line; the model does not compute them from
			// Quantity, UnitPrice and VatRate.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Gross").HasPrecision(18, 4), "decimal(18,4)");
			// LineNo orders the lines but is not unique at database level.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Net").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProjectId"), "uniqueidentifier");
			// Quantity is decimal(18,4), so fractional quantities such as 2.5 are stored exactly.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Quantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("StockItemId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Unit").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("UnitPrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Vat").HasPrecision(18, 4), "decimal(18,4)");
			// VatRate is a number and VatRateCode is the required code text; the two are stored
			// independently.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("VatRate").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatRateCode").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Serves loading a document's items and the cascade delete from Documents.
			b.HasIndex("DocumentId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "DocumentItems");
		});
		// One payment applied to a document. It records the date, method and amount, an optional
		// EUR amount, the exchange difference and the VAT part, and optional links to a bank line,
		// a paying document, a journal entry and a VAT entry.
		modelBuilder.Entity("Briremex.Api.Domain.DocumentPayment", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Amount is NOT NULL.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			// AmountEur is nullable, unlike Amount, so a payment can be stored with no EUR figure.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("AmountEur").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("BankLineId"), "uniqueidentifier");
			// The bank statement is referenced only by number as text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankStatementNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("DocumentId"), "uniqueidentifier");
			// FxDifference is NOT NULL, so a payment with no difference stores 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("FxDifference").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Method is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Method"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PayingDocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("VatAmount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("VatEntryId"), "uniqueidentifier");
			b.HasKey("Id");
			// Serves loading a document's payments and the cascade delete from Documents.
			b.HasIndex("DocumentId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "DocumentPayments");
		});
		// Company-scoped employee list; Code is unique per company through the index below.
		modelBuilder.Entity("Briremex.Api.Domain.Employee", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Email"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Position"), "nvarchar(max)");
			b.HasKey("Id");
			// One employee per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Employees");
		});
		// Exchange rate of one currency on one day for a company, with its required source text.
		modelBuilder.Entity("Briremex.Api.Domain.ExchangeRate", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// 450 characters because Currency is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Currency").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			// Rate is kept to four decimal places.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Rate").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Source").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Allows only one rate per company, day and currency. A second INSERT for the same
			// trio fails, so reloading a day means updating the existing row.
			b.HasIndex("CompanyId", "Date", "Currency").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ExchangeRates");
		});
		// A company's fiscal year with its From and To dates, Year number, closed flag, and
		// optional carry-over and year-end timestamps. It is the child of Company.FiscalYears with
		// cascade delete.
		modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// CarriedOverAt and YearEndClosedAt stay NULL until set; CarryOverProtocol is optional
			// text.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CarriedOverAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CarryOverProtocol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// From and To are independent date columns; no check keeps From before To or prevents
			// overlapping years.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("From"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsClosed"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("To"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("YearEndClosedAt"), "datetime2");
			b.HasKey("Id");
			// Non-unique index on the foreign key. It serves loading a company's years and the
			// cascade delete, and it allows two rows with the same Year for one company.
			b.HasIndex("CompanyId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "FiscalYears");
		});
		// Income tax return data per company and year. Adjustments are held as required JSON text,
		// non-deductible accounts as required text, and loss deduction and paid advances as
		// amounts.
		modelBuilder.Entity("Briremex.Api.Domain.IncomeTaxReturn", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// JSON stored as opaque nvarchar(max). The database neither validates nor indexes its
			// contents.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AdjustmentsJson").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// LossDeduction and PaidAdvances are NOT NULL amounts with four decimals.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("LossDeduction").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("NonDeductibleAccounts").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("PaidAdvances").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("UpdatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
			b.HasKey("Id");
			// One return per company and year; saving a second row for the same Year fails.
			b.HasIndex("CompanyId", "Year").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "IncomeTaxReturns");
		});
		// One instalment of a plan, with due date, principal, interest, VAT and total amounts,
		// paid and posted flags, an optional paid date and optional entry links. PlanId is the
		// required parent key.
		modelBuilder.Entity("Briremex.Api.Domain.Instalment", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("DueDate"), "date");
			// Interest, Principal, Vat and Total are separate stored columns; any relation between
			// them is not enforced by the database.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Interest").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsPaid"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsPosted"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Nullable date independent of the IsPaid bit; the model does not keep the two
			// consistent.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("PaidDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PaymentEntryId"), "uniqueidentifier");
			// Required parent key. Its name differs from InstalmentPlanId, so the relationship
			// pass names it explicitly.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("PlanId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Principal").HasPrecision(18, 4), "decimal(18,4)");
			// SequenceNo orders instalments within a plan but is not unique.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Total").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Vat").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// Serves loading a plan's instalments and the cascade delete from InstalmentPlans.
			b.HasIndex("PlanId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Instalments");
		});
		// Instalment plan header. It records an account, the instalment Count and Frequency, Kind
		// and Status codes, a start date, principal, interest and VAT totals, and an optional
		// partner with its name as text. Number is unique per company.
		modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Account").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContractNumber"), "nvarchar(max)");
			// Count is a stored int and is not checked against the number of Instalments rows.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Count"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Frequency"), "int");
			// InterestTotal, TotalPrincipal and VatTotal are stored totals, not sums computed by
			// the database.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("InterestTotal").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// 450 characters because Number is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("StartDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TotalPrincipal").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("VatTotal").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// One plan per Number per company.
			b.HasIndex("CompanyId", "Number").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "InstalmentPlans");
		});
		// Inventory header per company and date. It holds commission, responsible person,
		// statement, conclusion and order texts, optional start and finish dates, a closed flag
		// and a SumBySynthetic setting. Its items hang off it with cascade delete.
		modelBuilder.Entity("Briremex.Api.Domain.Inventory", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AsOf is the date the inventory refers to and is part of the index below.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("AsOf"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Commission"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Conclusion"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			// StartedAt and FinishedAt are nullable dates, while CreatedAt is a datetime2
			// timestamp.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("FinishedAt"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsClosed"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("OrderText"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ResponsiblePerson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("StartedAt"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Statement"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("SumBySynthetic"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Title").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Non-unique index ordered by company and then date, so several inventories may share
			// an AsOf.
			b.HasIndex("CompanyId", "AsOf");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Inventories");
		});
		// One account line of an inventory. It holds the account number and name, the book
		// balance, an optional actual balance, optional JSON details, a State code and an optional
		// note.
		modelBuilder.Entity("Briremex.Api.Domain.InventoryItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountName").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber").IsRequired(), "nvarchar(max)");
			// Nullable, unlike BookBalance, so NULL keeps "no value" apart from an entered 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("ActualBalance").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("BookBalance").HasPrecision(18, 4), "decimal(18,4)");
			// DetailsJson is optional JSON text that the database does not inspect.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DetailsJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("InventoryId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// State is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("State"), "int");
			b.HasKey("Id");
			// Serves loading an inventory's items and the cascade delete from Inventories.
			b.HasIndex("InventoryId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "InventoryItems");
		});
		// Journal entry header. It carries a per-year Number, Date, FiscalYear and Period, a
		// required description and currency with an exchange rate, optional document and partner
		// references, symbols, user names for recording, posting and approval, and a required
		// SearchKey. Its lines are children with cascade delete.
		modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// ApprovedBy, PostedBy and RecordedBy are optional free-text names, not user ids.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ApprovedBy"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Currency").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description").IsRequired(), "nvarchar(max)");
			// Optional document link with no foreign key; the document number is stored beside it.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("DocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ExchangeRate").HasPrecision(18, 4), "decimal(18,4)");
			// ExcludeFromSaldo is a NOT NULL bit flag.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("ExcludeFromSaldo"), "bit");
			// FiscalYear is a plain int year value, not a key into FiscalYears.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FiscalYear"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLocked"), "bit");
			// Number is an int, so it sorts numerically, unlike the text numbers of documents.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Number"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Origin"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName"), "nvarchar(max)");
			// Period is an int with no range constraint.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Period"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PostedBy"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RecordedBy"), "nvarchar(max)");
			// SearchKey here is nvarchar(max) and not indexed, unlike the 450-character indexed
			// SearchKey of documents, partners and stock items.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SearchKey").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SpecificSymbol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VariableSymbol"), "nvarchar(max)");
			b.HasKey("Id");
			// Serves finding an entry by company, fiscal year and number. It is not unique, so the
			// database allows repeated numbers within a year.
			b.HasIndex("CompanyId", "FiscalYear", "Number");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "JournalEntries");
		});
		// One debit or credit line of a journal entry. It holds the account number, separate Debit
		// and Credit amounts, optional dimension links, optional text and optional VAT code
		// columns. JournalEntryId is the required parent key.
		modelBuilder.Entity("Briremex.Api.Domain.JournalLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Limited to 450 characters because AccountNumber has its own index below, which is
			// used to read all lines posted to one account.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ActivityId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CostCenterId"), "uniqueidentifier");
			// Credit and Debit are two NOT NULL columns. A line with only a debit stores 0 in
			// Credit, and the database does not check that an entry's debits equal its credits.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Credit").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Debit").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EmployeeId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("JournalEntryId"), "uniqueidentifier");
			// KvSection, VatRateCode and VatSumType are optional text codes.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("KvSection"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProjectId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Text"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatRateCode"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatSumType"), "nvarchar(max)");
			b.HasKey("Id");
			// Serves reading all lines of one account.
			b.HasIndex("AccountNumber");
			// CostCenterId and ProjectId are indexed for lookups by dimension. ActivityId,
			// EmployeeId and PartnerId have no index in this model.
			b.HasIndex("CostCenterId");
			// Index on the parent key, used to load an entry's lines and for the cascade delete
			// from JournalEntries.
			b.HasIndex("JournalEntryId");
			b.HasIndex("ProjectId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "JournalLines");
		});
		// Notes document per company and year, with a unit type, a PrintEmptyItems setting, an
		// optional LastItemKey and create and update timestamps. Items are children with cascade
		// delete.
		modelBuilder.Entity("Briremex.Api.Domain.NotesDocument", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("LastItemKey"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("PrintEmptyItems"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("UnitType"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("UpdatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
			b.HasKey("Id");
			// One notes document per company and year; a second one for the same Year fails.
			b.HasIndex("CompanyId", "Year").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "NotesDocuments");
		});
		// One item of a notes document, identified by a required Key text. It holds optional text,
		// note, options JSON and rows JSON, plus a State code.
		modelBuilder.Entity("Briremex.Api.Domain.NotesItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Key is required but nvarchar(max), so it is not indexed and the database does not
			// keep it unique within a document.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Key").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("NotesDocumentId"), "uniqueidentifier");
			// OptionsJson and RowsJson are optional JSON stored as text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("OptionsJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RowsJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("State"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Text"), "nvarchar(max)");
			b.HasKey("Id");
			// Serves loading a document's items and the cascade delete from NotesDocuments.
			b.HasIndex("NotesDocumentId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "NotesItems");
		});
		// Number series per company, document type, year and code. It holds a required prefix,
		// format and name, a NextNumber counter, an optional account number, a monthly-reset flag
		// and optional CounterPeriod text.
		modelBuilder.Entity("Briremex.Api.Domain.NumberSeries", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AccountNumber"), "nvarchar(max)");
			// 450 characters because Code is the last key column of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CounterPeriod"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DocumentType"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Format").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// NextNumber is an int, so it can reach at most 2,147,483,647.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("NextNumber"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Prefix").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("ResetMonthly"), "bit");
			// Year is one of the keys of the unique index, so each year holds its own series for a
			// code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Year"), "int");
			b.HasKey("Id");
			// Allows exactly one series per company, document type, year and code. The same code
			// in another year or for another document type is a separate series.
			b.HasIndex("CompanyId", "DocumentType", "Year", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "NumberSeries");
		});
		// Offset agreement between the company and one partner. It holds a Number unique per
		// company, a date, a status, a total and an optional journal entry link. PartnerId is
		// required here but has no foreign key, and PartnerName is also required.
		modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// 450 characters because Number is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			// Total is a stored amount and is not checked against the lines.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Total").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// One agreement per Number per company.
			b.HasIndex("CompanyId", "Number").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "OffsetAgreements");
		});
		// One document on one side of an offset agreement. It records the document id, number and
		// type, its due date, the outstanding amount and the amount offset. AgreementId is the
		// required parent key.
		modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// The parent key is named AgreementId rather than OffsetAgreementId, so the
			// relationship pass must name it for EF Core to use this column instead of adding a
			// shadow one.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("AgreementId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("DocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber").IsRequired(), "nvarchar(max)");
			// DocumentType and Side are int codes.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DocumentType"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DueDate"), "date");
			// Outstanding and Amount are stored separately; the database does not require Amount
			// to stay within Outstanding.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Outstanding").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Side"), "int");
			b.HasKey("Id");
			// Serves loading an agreement's lines and the cascade delete from OffsetAgreements.
			b.HasIndex("AgreementId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "OffsetAgreementLines");
		});
		// Business partner per company. It holds a required Code, Name, Country and SearchKey,
		// optional identifiers, address, contact and two IBAN fields, bit flags, a default due-day
		// count and an optional LegacyId. Documents reference it with SetNull.
		modelBuilder.Entity("Briremex.Api.Domain.Partner", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Bic"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("City"), "nvarchar(max)");
			// 450 characters because Code is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContactFirstName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ContactLastName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Country").IsRequired(), "nvarchar(max)");
			// DefaultDueDays is a NOT NULL int with no range check.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DefaultDueDays"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Dic"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Email"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Iban"), "nvarchar(max)");
			// Iban2 is a second, independent optional account field.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Iban2"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("IcDph"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Ico"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			// IsNaturalPerson and IsVatPayer are NOT NULL bit flags.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsNaturalPerson"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsVatPayer"), "bit");
			// Nullable bigint carrying an id from an earlier data source; NULL when there is none.
			RelationalPropertyBuilderExtensions.HasColumnType<long?>(b.Property<long?>("LegacyId"), "bigint");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Phone"), "nvarchar(max)");
			// Required and limited to 450 characters so it can carry the index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SearchKey").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ShortName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Street"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Web"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Zip"), "nvarchar(max)");
			b.HasKey("Id");
			// Serves exact and prefix searches on SearchKey across all companies.
			b.HasIndex("SearchKey");
			// One partner per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Partners");
		});
		// Payment order for one bank account. It holds Number, order date and due date, a status,
		// an optional export time and note, and its lines are children with cascade delete. Number
		// is nvarchar(max) with no index, so the database does not keep it unique.
		modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Required bank account id with no foreign key in this model.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("BankAccountId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("DueDate"), "date");
			// ExportedAt stays NULL until an export time is written.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("ExportedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(max)");
			// Status is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "PaymentOrders");
		});
		// One payment line of a payment order. It holds the required IBAN and partner name, the
		// amount, payment symbols, an optional BIC and message, and an optional source document
		// with its number.
		modelBuilder.Entity("Briremex.Api.Domain.PaymentOrderLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Bic"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ConstantSymbol"), "nvarchar(max)");
			// Optional document link with no foreign key; DocumentNumber keeps the number as text.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("DocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber"), "nvarchar(max)");
			// Iban is required text; the database does not validate its format.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Iban").IsRequired(), "nvarchar(max)");
			// LineNo orders lines but is not unique within an order.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Message"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("PaymentOrderId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SpecificSymbol"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VariableSymbol"), "nvarchar(max)");
			b.HasKey("Id");
			// Serves loading an order's lines and the cascade delete from PaymentOrders.
			b.HasIndex("PaymentOrderId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "PaymentOrderLines");
		});
		// Default posting accounts per company and document type: bank, cash, receivable, payable,
		// VAT input and output, and default revenue and expense accounts. All are required text.
		modelBuilder.Entity("Briremex.Api.Domain.PostingRule", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("BankAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CashAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DefaultExpenseAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DefaultRevenueAccount").IsRequired(), "nvarchar(max)");
			// DocumentType is the int code that, together with CompanyId, forms the unique key
			// below.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DocumentType"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PayableAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ReceivableAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatInputAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatOutputAccount").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// At most one posting rule per document type per company; a second one for the same
			// type fails on insert.
			b.HasIndex("CompanyId", "DocumentType").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "PostingRules");
		});
		// Company-scoped project with a required unique Code and Name, an optional date range and
		// partner, an active flag and a Status code.
		modelBuilder.Entity("Briremex.Api.Domain.Project", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// DateFrom and DateTo are nullable and independent; an open range stays NULL on that
			// side.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DateFrom"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DateTo"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// Optional partner link with no foreign key.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			b.HasKey("Id");
			// One project per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Projects");
		});
		// Assigns a property definition to a target record within a Scope. TargetId is a plain
		// Guid whose table depends on Scope, so it has no foreign key.
		modelBuilder.Entity("Briremex.Api.Domain.PropertyAssignment", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("PropertyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Scope"), "int");
			// TargetId is required, but because its table depends on Scope, the database cannot
			// check it.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("TargetId"), "uniqueidentifier");
			b.HasKey("Id");
			// Serves finding all assignments of one property.
			b.HasIndex("PropertyId");
			// Serves finding the properties assigned to one target in a scope. It is not unique,
			// so the same property can be stored twice for one target.
			b.HasIndex("CompanyId", "Scope", "TargetId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "PropertyAssignments");
		});
		// Property definition per company and Scope, with a required Code and Name, an active flag
		// and a SortOrder.
		modelBuilder.Entity("Briremex.Api.Domain.PropertyDefinition", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Scope"), "int");
			// SortOrder is a plain int; ties are allowed.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SortOrder"), "int");
			b.HasKey("Id");
			// Code is unique per company within a Scope, so the same Code can be defined once per
			// scope.
			b.HasIndex("CompanyId", "Scope", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "PropertyDefinitions");
		});
		// Payment reminder to one partner. It holds a Level, a date and an optional due date,
		// interest and total amounts, an optional sent time and an optional penalty invoice link.
		// Its documents are children with cascade delete. Number is nvarchar(max) and only the
		// primary key is indexed.
		modelBuilder.Entity("Briremex.Api.Domain.Reminder", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DueDate"), "date");
			// Interest and Total are stored amounts, not sums computed from the reminder
			// documents.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Interest").HasPrecision(18, 4), "decimal(18,4)");
			// Level is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Level"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName").IsRequired(), "nvarchar(max)");
			// Optional link to a document with no foreign key.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PenaltyInvoiceId"), "uniqueidentifier");
			// SentAt stays NULL until a send time is recorded.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("SentAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Total").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Reminders");
		});
		// One overdue document listed on a reminder. It holds the document id and number, its due
		// date, days overdue, outstanding amount and interest. ReminderId is the required parent
		// key.
		modelBuilder.Entity("Briremex.Api.Domain.ReminderDocument", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// DaysOverdue is stored, not computed from DueDate, so it keeps whatever value was
			// written.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DaysOverdue"), "int");
			// Required document id with no foreign key, so deleting the document leaves this line
			// in place.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("DocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("DueDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Interest").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Outstanding").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("ReminderId"), "uniqueidentifier");
			b.HasKey("Id");
			// Serves loading a reminder's documents and the cascade delete from Reminders.
			b.HasIndex("ReminderId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ReminderDocuments");
		});
		// Company-scoped service catalogue item. It holds a required unique Code, Name, Unit and
		// VAT code, a unit price with four decimals, and optional revenue and expense accounts.
		modelBuilder.Entity("Briremex.Api.Domain.ServiceItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ExpenseAccount"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RevenueAccount"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Unit").IsRequired(), "nvarchar(max)");
			// UnitPrice is NOT NULL, so an item without a price stores 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("UnitPrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatRateCode").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// One service item per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ServiceItems");
		});
		// Low-value asset record. It holds a required unique inventory number and name,
		// acquisition date and document, price and quantity, an intangible flag, an optional
		// disposal date and reason, a location, a responsible person, a serial number and a Status
		// code.
		modelBuilder.Entity("Briremex.Api.Domain.SmallAsset", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("AcquisitionDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AcquisitionDocument"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("DisposalDate"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DisposalReason"), "nvarchar(max)");
			// 450 characters because InventoryNumber is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("InventoryNumber").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsIntangible"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Location"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// Price and Quantity are separate decimal(18,4) values; a total is not stored.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Price").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Quantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ResponsiblePerson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SerialNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			b.HasKey("Id");
			// One small asset per inventory number per company. This index is separate from the
			// Assets index on the same column name.
			b.HasIndex("CompanyId", "InventoryNumber").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "SmallAssets");
		});
		// Stock closing up to the ClosedThrough date. It stores receipts, issues, stock and ledger
		// values, a movement count, an optional cancellation time and a note. Only the (CompanyId,
		// ClosedThrough) index besides the key is declared.
		modelBuilder.Entity("Briremex.Api.Domain.StockClosing", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CancelledAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("ClosedThrough"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			// IssuesValue, LedgerValue, ReceiptsValue and StockValue are stored figures; the
			// database does not relate them to movements.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("IssuesValue").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("LedgerValue").HasPrecision(18, 4), "decimal(18,4)");
			// MovementCount is a stored int.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("MovementCount"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ReceiptsValue").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("StockValue").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// Non-unique index by company and date, so several closings may share a ClosedThrough
			// date.
			b.HasIndex("CompanyId", "ClosedThrough");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "StockClosings");
		});
		// Stock count header per company and date, optionally for one warehouse. It holds
		// commission and responsible-person texts, a closed flag with an optional close time, and
		// an optional adjustment movement id and number. Its lines are children with cascade
		// delete.
		modelBuilder.Entity("Briremex.Api.Domain.StockInventory", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// The adjustment movement is kept as an unchecked id plus its number text.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AdjustmentMovementId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("AdjustmentMovementNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("AsOf"), "date");
			// ClosedAt is nullable and separate from the IsClosed bit; the model does not keep the
			// two in step.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("ClosedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Commission"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsClosed"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ResponsiblePerson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Title").IsRequired(), "nvarchar(max)");
			// Nullable warehouse id with no foreign key; NULL means no single warehouse is set.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("WarehouseId"), "uniqueidentifier");
			b.HasKey("Id");
			// Non-unique index by company and AsOf date.
			b.HasIndex("CompanyId", "AsOf");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "StockInventories");
		});
		// One stock item on a stock count. It holds the item's code, name and unit as required
		// text, the book quantity, an optional counted quantity, an average price and a note.
		modelBuilder.Entity("Briremex.Api.Domain.StockInventoryLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Nullable, unlike BookQuantity, so an uncounted item is NULL rather than 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("ActualQuantity").HasPrecision(18, 4), "decimal(18,4)");
			// AvgPrice is a stored price with four decimals.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AvgPrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("BookQuantity").HasPrecision(18, 4), "decimal(18,4)");
			// Code is stored as nvarchar(max) text on the line, so it is not indexed here.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("StockInventoryId"), "uniqueidentifier");
			// Required stock item id with no foreign key in this model.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("StockItemId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Unit").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// Serves loading a count's lines and the cascade delete from StockInventories.
			b.HasIndex("StockInventoryId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "StockInventoryLines");
		});
		// Stock item card per company. It holds a required unique Code, Name, Unit, VAT code and
		// SearchKey, prices and quantities with four decimals, optional identifiers, accounts and
		// a default supplier, a Kind code and flags.
		modelBuilder.Entity("Briremex.Api.Domain.StockItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AvgPrice and Quantity are stored on the item itself, not computed from movements by
			// the database.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AvgPrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// CreatedAt here is a nullable date without time, unlike the datetime2 CreatedAt
			// columns elsewhere.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("CreatedAt"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CustomsCode"), "nvarchar(max)");
			// Optional supplier id with no foreign key.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("DefaultSupplierId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Ean"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ExpenseAccount"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ForeignName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
			// MaxQuantity and UsualQuantity are nullable, while MinQuantity is NOT NULL, so an
			// item without a minimum stores 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("MaxQuantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("MinQuantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("PurchasePrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Quantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("RevenueAccount"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("ReverseCharge"), "bit");
			// SalePrice, SalePrice2 and SalePrice3 are three independent NOT NULL price columns.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("SalePrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("SalePrice2").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("SalePrice3").HasPrecision(18, 4), "decimal(18,4)");
			// Required and limited to 450 characters for the index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SearchKey").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Unit").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("UsualQuantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("VatRateCode").IsRequired(), "nvarchar(max)");
			// Nullable warranty length in months.
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("WarrantyMonths"), "int");
			b.HasKey("Id");
			// Serves exact and prefix searches on SearchKey.
			b.HasIndex("SearchKey");
			// One stock item per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "StockItems");
		});
		// Stock movement header. It holds a date, a warehouse, a Type int, a Kind stored as text,
		// a status, a total value and ancillary costs, optional partner, document and journal
		// links, and delivery-note and invoice numbers. Its lines are children with cascade
		// delete.
		modelBuilder.Entity("Briremex.Api.Domain.StockMovement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AncillaryCosts and TotalValue are stored header amounts, not computed from the lines
			// by the database.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AncillaryCosts").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DeliveryNote"), "nvarchar(max)");
			// Optional document link with no foreign key; the number is kept beside it.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("DocumentId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DocumentNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("InvoiceNumber"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("IssuedBy"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Kind is nvarchar(max) text here, unlike the int Kind columns of other entities.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Kind"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// 450 characters because Number is part of the index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PartnerName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TotalValue").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
			// Required warehouse id with no foreign key in this model.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("WarehouseId"), "uniqueidentifier");
			b.HasKey("Id");
			// Serves finding a movement by number within a company. It is not unique.
			b.HasIndex("CompanyId", "Number");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "StockMovements");
		});
		// One stock item line of a movement. It holds quantity, unit price, value, an ancillary
		// cost share and a LineNo. StockMovementId is the required parent key; StockItemId is
		// required but has no foreign key.
		modelBuilder.Entity("Briremex.Api.Domain.StockMovementLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AncillaryCost is stored per line with four decimals.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AncillaryCost").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LineNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Quantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("StockItemId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("StockMovementId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("UnitPrice").HasPrecision(18, 4), "decimal(18,4)");
			// Value is stored separately; the database does not compute it from Quantity and
			// UnitPrice.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Value").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// Serves loading a movement's lines and the cascade delete from StockMovements.
			b.HasIndex("StockMovementId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "StockMovementLines");
		});
		// Company-scoped template with a required unique Code and Name, an active flag and a note.
		// Its items are children with cascade delete.
		modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplate", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			b.HasKey("Id");
			// One template per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "SzcpTemplates");
		});
		// One entry of a template. It holds a Type code, a Value, a SequenceNo and optional links
		// to activity, cost centre, employee and project, none of which has a foreign key.
		modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplateItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ActivityId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("CostCenterId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("EmployeeId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("ProjectId"), "uniqueidentifier");
			// SequenceNo orders entries within a template but is not unique.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("SzcpTemplateId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Type"), "int");
			// Value is a decimal(18,4) number.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Value").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// Serves loading a template's items and the cascade delete from SzcpTemplates.
			b.HasIndex("SzcpTemplateId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "SzcpTemplateItems");
		});
		// One expense of a travel order, with a Kind code, an amount, an IsComputed flag and a
		// note. TravelOrderId is the required parent key.
		modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Amount").HasPrecision(18, 4), "decimal(18,4)");
			// IsComputed is a NOT NULL bit.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsComputed"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("TravelOrderId"), "uniqueidentifier");
			b.HasKey("Id");
			// Serves loading an order's expenses and the cascade delete from TravelOrders.
			b.HasIndex("TravelOrderId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "TravelExpenses");
		});
		// Travel order per company. It holds a required unique Number, the employee name,
		// destination and purpose, departure and arrival times, provided meal counts, distance,
		// consumption and fuel price, an optional vehicle, a Transport code, a Status code, an
		// advance amount, approval and settlement dates, and optional journal entry links for the
		// advance and the settlement.
		modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// AdvanceAmount is NOT NULL, so an order without an advance stores 0.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AdvanceAmount").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("AdvanceJournalEntryId"), "uniqueidentifier");
			// ApprovedOn and SettledOn are date-only and nullable, while DepartureAt and ArrivalAt
			// below keep the time of day.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("ApprovedOn"), "date");
			// ArrivalAt and DepartureAt are datetime2, so a trip's length in hours can be read
			// from them, for example 08:00 to 17:30 gives 9.5 hours.
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("ArrivalAt"), "datetime2");
			// BreakfastsProvided, DinnersProvided and LunchesProvided are NOT NULL int counts.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("BreakfastsProvided"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CalculatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// Consumption per 100 km with four decimals. With DistanceKm 250 and 6.5 here, the
			// fuel used works out to 250 × 6.5 / 100 = 16.25, though the model stores no such
			// result.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ConsumptionPer100Km").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("DepartureAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Destination").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DinnersProvided"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("DistanceKm").HasPrecision(18, 4), "decimal(18,4)");
			// EmployeeName is required text, not an employee id.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EmployeeName").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("FuelPrice").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("LunchesProvided"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// 450 characters because Number is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Number").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Purpose").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("SettledOn"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("SettlementJournalEntryId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Status"), "int");
			// Transport is an int code here, while Document.Transport is text.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Transport"), "int");
			// Optional vehicle id with no foreign key.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("VehicleId"), "uniqueidentifier");
			b.HasKey("Id");
			// One travel order per Number per company.
			b.HasIndex("CompanyId", "Number").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "TravelOrders");
		});
		// Trip-log closing summary. It records total, business and private kilometres, a trip
		// count, optional JSON summary and note, the ClosedThrough date and an optional
		// cancellation time. Only the primary key is indexed.
		modelBuilder.Entity("Briremex.Api.Domain.TripClosing", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// BusinessKm, PrivateKm and TotalKm are stored separately; the database does not
			// require TotalKm to equal their sum.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("BusinessKm").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CancelledAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("ClosedThrough"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("PrivateKm").HasPrecision(18, 4), "decimal(18,4)");
			// SummaryJson is optional JSON stored as text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("SummaryJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TotalKm").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("TripCount"), "int");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "TripClosings");
		});
		// One trip of a vehicle. It holds the date, required from, to and purpose texts, start and
		// end odometer readings, the distance, a private flag and an optional driver name.
		// VehicleId is required but has no foreign key.
		modelBuilder.Entity("Briremex.Api.Domain.TripLog", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			// DistanceKm is stored beside the odometer readings. Start 10000 and end 10150 would
			// give 150 km, but the database does not check that the two agree.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("DistanceKm").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DriverName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("FromPlace").IsRequired(), "nvarchar(max)");
			// IsPrivate is a NOT NULL bit.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsPrivate"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			// Odometer readings are decimal(18,4), so fractional kilometres fit.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("OdometerEnd").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("OdometerStart").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Purpose").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ToPlace").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("VehicleId"), "uniqueidentifier");
			b.HasKey("Id");
			// Ordered company, vehicle, date, this index returns one vehicle's trips in date
			// order. It is not unique, so several trips per day are allowed.
			b.HasIndex("CompanyId", "VehicleId", "Date");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "TripLogs");
		});
		// Login account with a required Email, Name and PasswordHash, a Role code, an optional
		// group id and a creation time. Companies are linked through UserCompanies rather than a
		// CompanyId column.
		modelBuilder.Entity("Briremex.Api.Domain.User", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			// 450 characters because Email carries the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Email").IsRequired(), "nvarchar(450)");
			// Optional group id with no foreign key to UserGroups.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("GroupId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// PasswordHash is required nvarchar(max) text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PasswordHash").IsRequired(), "nvarchar(max)");
			// Role is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Role"), "int");
			b.HasKey("Id");
			// Email is unique across the whole table rather than per company, so one address can
			// belong to only one user row.
			b.HasIndex("Email").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Users");
		});
		// Join table between users and companies, with no surrogate Id.
		modelBuilder.Entity("Briremex.Api.Domain.UserCompany", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Neither key part is generated, so both Guids must be supplied on insert.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("UserId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			// Composite primary key (UserId, CompanyId). Each pair can occur once, and because
			// UserId leads, looking up a user's companies uses the key directly. Neither column
			// has a foreign key in this model.
			b.HasKey("UserId", "CompanyId");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "UserCompanies");
		});
		// Named permission group with a required PermissionsJson text, an optional description and
		// a creation time.
		modelBuilder.Entity("Briremex.Api.Domain.UserGroup", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Description"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// Required JSON stored as opaque text, which the database does not validate.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("PermissionsJson").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "UserGroups");
		});
		// Movement of a valuable type per company. It holds a Number int, a date, a Direction
		// code, quantity, unit value and total, a required counter account and text, and optional
		// employee name, partner and journal entry. TypeId is required but has no foreign key to
		// ValuableTypes.
		modelBuilder.Entity("Briremex.Api.Domain.ValuableMovement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("CounterAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime>(b.Property<DateTime>("CreatedAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("Date"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Direction"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("EmployeeName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("JournalEntryId"), "uniqueidentifier");
			// Number is an int and is not unique in the database.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Number"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("PartnerId"), "uniqueidentifier");
			// Quantity, UnitValue and Total are stored separately; the database does not check
			// that Total equals Quantity × UnitValue, for example 3 × 10 = 30.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Quantity").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Text").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Total").HasPrecision(18, 4), "decimal(18,4)");
			// Required type id with no foreign key.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("TypeId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("UnitValue").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// Non-unique index by company and date, serving date-ordered listings.
			b.HasIndex("CompanyId", "Date");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ValuableMovements");
		});
		// Valuable type per company with a required unique Code, Name, accounts and a nominal
		// value.
		modelBuilder.Entity("Briremex.Api.Domain.ValuableType", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			// Account and ExpenseAccount are required account numbers held as text.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Account").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ExpenseAccount").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// NominalValue is NOT NULL with four decimals.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("NominalValue").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// One valuable type per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "ValuableTypes");
		});
		// VAT period closing per company. It stores the period dates, closing date and user,
		// output and input VAT, liability, document count, transfer account, amount and entry,
		// optional control and return JSON, and cancelled and locked flags. SequenceNo is unique
		// per company.
		modelBuilder.Entity("Briremex.Api.Domain.VatClosing", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CancelledAt"), "datetime2");
			// ClosedAt is a date, while CancelledAt is a datetime2 timestamp.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("ClosedAt"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClosedBy").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ControlJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DocumentCount"), "int");
			// InputVat, OutputVat and Liability are separate stored amounts; the database does not
			// derive Liability from the other two.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("InputVat").HasPrecision(18, 4), "decimal(18,4)");
			// IsCancelled is a bit independent of the nullable CancelledAt; the model does not tie
			// them together.
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsCancelled"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsLocked"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Liability").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("OutputVat").HasPrecision(18, 4), "decimal(18,4)");
			// PeriodFrom and PeriodTo are NOT NULL dates with no check on their order or on
			// overlaps.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("PeriodFrom"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("PeriodTo"), "date");
			// ControlJson and ReturnJson are optional JSON texts.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ReturnJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("TransferAccount"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("TransferAmount").HasPrecision(18, 4), "decimal(18,4)");
			// The transfer entry is kept as an unchecked id plus its number.
			RelationalPropertyBuilderExtensions.HasColumnType<Guid?>(b.Property<Guid?>("TransferEntryId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("TransferEntryNumber"), "int");
			b.HasKey("Id");
			// SequenceNo is unique per company and IsCancelled is not part of the index, so a
			// cancelled closing still occupies its number.
			b.HasIndex("CompanyId", "SequenceNo").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "VatClosings");
		});
		// VAT rate per company with a Code, a Name, a Rate and a validity start date, plus an
		// optional end date. Code is nvarchar(max) and only the primary key is indexed.
		modelBuilder.Entity("Briremex.Api.Domain.VatRate", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// Rate is stored with four decimals, so 23 or 19.5 fit exactly.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Rate").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("ValidFrom"), "date");
			// A NULL ValidTo leaves the validity open-ended. No constraint stops periods of one
			// Code from overlapping.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("ValidTo"), "date");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "VatRates");
		});
		// Summary statement closing per company. It stores a required Kind text, period dates,
		// closing date and user, document and row counts, a total, optional statement JSON and a
		// cancelled flag with an optional time.
		modelBuilder.Entity("Briremex.Api.Domain.VatSummaryClosing", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<DateTime?>(b.Property<DateTime?>("CancelledAt"), "datetime2");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("ClosedAt"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("ClosedBy").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("DocumentCount"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsCancelled"), "bit");
			// Kind is required text rather than an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Kind").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("PeriodFrom"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly>(b.Property<DateOnly>("PeriodTo"), "date");
			// RowCount and DocumentCount are stored counts.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("RowCount"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SequenceNo"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("StatementJson"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("Total").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			// Non-unique index by company and SequenceNo, unlike the unique one on VatClosings, so
			// two summary closings may share a number.
			b.HasIndex("CompanyId", "SequenceNo");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "VatSummaryClosings");
		});
		// Vehicle per company. It holds a required Plate, Brand and Category, a FuelType code,
		// consumption and starting odometer, optional technical data, a business-use date range,
		// and active, company-car, tax-exempt and alternative-fuel flags.
		modelBuilder.Entity("Briremex.Api.Domain.Vehicle", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("AlternativeFuel"), "bit");
			// Axles and EngineCm3 are nullable ints, so unknown values stay NULL instead of 0.
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("Axles"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Brand").IsRequired(), "nvarchar(max)");
			// BusinessFrom and BusinessTo are nullable and independent; either side of the range
			// may be open.
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("BusinessFrom"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("BusinessTo"), "date");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Category").IsRequired(), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("ConsumptionPer100Km").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("DriverName"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<int?>(b.Property<int?>("EngineCm3"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<DateOnly?>(b.Property<DateOnly?>("FirstRegistration"), "date");
			// FuelType is an int code.
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("FuelType"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsActive"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsCompanyCar"), "bit");
			// MaxWeightTons is a nullable decimal(18,4).
			RelationalPropertyBuilderExtensions.HasColumnType<decimal?>(b.Property<decimal?>("MaxWeightTons").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Model"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Note"), "nvarchar(max)");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("OdometerStart").HasPrecision(18, 4), "decimal(18,4)");
			// 450 characters because Plate is part of the unique index below.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Plate").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("TaxExempt"), "bit");
			b.HasKey("Id");
			// One vehicle per plate per company.
			b.HasIndex("CompanyId", "Plate").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Vehicles");
		});
		// Vehicle tax rate table per company. Each row holds a Kind code, an Axles count, an UpTo
		// threshold, an AnnualRate and a SortOrder. Only the primary key is indexed, so the
		// database does not order or deduplicate rows.
		modelBuilder.Entity("Briremex.Api.Domain.VehicleTaxRate", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("AnnualRate").HasPrecision(18, 4), "decimal(18,4)");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Axles"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("Kind"), "int");
			RelationalPropertyBuilderExtensions.HasColumnType<int>(b.Property<int>("SortOrder"), "int");
			// UpTo is a decimal(18,4) threshold value. How thresholds are compared is decided by
			// the code that reads them.
			RelationalPropertyBuilderExtensions.HasColumnType<decimal>(b.Property<decimal>("UpTo").HasPrecision(18, 4), "decimal(18,4)");
			b.HasKey("Id");
			RelationalEntityTypeBuilderExtensions.ToTable(b, "VehicleTaxRates");
		});
		// Warehouse per company with a required unique Code, Name and stock account, plus a
		// default flag.
		modelBuilder.Entity("Briremex.Api.Domain.Warehouse", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("Id").ValueGeneratedOnAdd(), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Code").IsRequired(), "nvarchar(450)");
			RelationalPropertyBuilderExtensions.HasColumnType<Guid>(b.Property<Guid>("CompanyId"), "uniqueidentifier");
			RelationalPropertyBuilderExtensions.HasColumnType<bool>(b.Property<bool>("IsDefault"), "bit");
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("Name").IsRequired(), "nvarchar(max)");
			// StockAccount is required text, not checked against Accounts.
			RelationalPropertyBuilderExtensions.HasColumnType<string>(b.Property<string>("StockAccount").IsRequired(), "nvarchar(max)");
			b.HasKey("Id");
			// One warehouse per Code per company.
			b.HasIndex("CompanyId", "Code").IsUnique();
			RelationalEntityTypeBuilderExtensions.ToTable(b, "Warehouses");
		});
		// The second pass starts here and adds foreign keys to entities already declared above.
		// AssetClosingLine.AssetClosingId becomes a required key into AssetClosing, whose Lines
		// collection holds the lines. The null second argument means a line has no navigation back
		// to its closing. Cascade turns into ON DELETE CASCADE in the database, and EF Core also
		// deletes tracked children.
		modelBuilder.Entity("Briremex.Api.Domain.AssetClosingLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// HasForeignKey names the property declared in the first pass. A name with no matching
			// property would make EF Core add a shadow property of that name instead. IsRequired
			// keeps the column NOT NULL, so a line cannot exist without its closing.
			b.HasOne("Briremex.Api.Domain.AssetClosing", null).WithMany("Lines").HasForeignKey("AssetClosingId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting an asset removes its AssetMovements rows through the Movements collection.
		modelBuilder.Entity("Briremex.Api.Domain.AssetMovement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Asset", null).WithMany("Movements").HasForeignKey("AssetId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a bank statement removes all its lines. DocumentPayment.BankLineId has no
		// foreign key to BankLines, so the database does not block or clear payments that refer to
		// a removed line.
		modelBuilder.Entity("Briremex.Api.Domain.BankLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.BankStatement", null).WithMany("Lines").HasForeignKey("BankStatementId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// WithMany() has no collection name, so ControlRun exposes no findings collection, yet
		// deleting a run still cascades to its findings. RunId is named explicitly because it does
		// not follow the ControlRunId convention.
		modelBuilder.Entity("Briremex.Api.Domain.ControlFinding", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.ControlRun", null).WithMany().HasForeignKey("RunId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// DepreciationRow rows are Asset's Plan collection. Together with Movements above,
		// deleting one asset cascades into two tables.
		modelBuilder.Entity("Briremex.Api.Domain.DepreciationRow", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Asset", null).WithMany("Plan").HasForeignKey("AssetId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Optional relationship: without IsRequired, PartnerId stays nullable, and SetNull makes
		// the database set PartnerId to NULL on a partner's documents instead of deleting them.
		// The copied PartnerName, PartnerIco and other text columns are untouched, so such
		// documents keep their partner details as text.
		modelBuilder.Entity("Briremex.Api.Domain.Document", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Partner", "Partner").WithMany().HasForeignKey("PartnerId")
				.OnDelete(DeleteBehavior.SetNull);
			// Document has a reference navigation named Partner, while Partner has no collection
			// of documents because WithMany() is empty.
			b.Navigation("Partner");
		});
		// Deleting a document removes its items through the Items collection.
		modelBuilder.Entity("Briremex.Api.Domain.DocumentItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Document", null).WithMany("Items").HasForeignKey("DocumentId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a document also removes its payments, so one document delete cascades into both
		// DocumentItems and DocumentPayments.
		modelBuilder.Entity("Briremex.Api.Domain.DocumentPayment", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Document", null).WithMany("Payments").HasForeignKey("DocumentId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// The only foreign key in this model that targets Company. Deleting a company removes its
		// fiscal years, while rows of other tables keep their CompanyId values, since no
		// constraint links them.
		modelBuilder.Entity("Briremex.Api.Domain.FiscalYear", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Company", null).WithMany("FiscalYears").HasForeignKey("CompanyId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// PlanId is given explicitly because it does not match the InstalmentPlanId naming
		// convention. Deleting a plan removes its instalments.
		modelBuilder.Entity("Briremex.Api.Domain.Instalment", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.InstalmentPlan", null).WithMany("Instalments").HasForeignKey("PlanId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting an inventory removes its items.
		modelBuilder.Entity("Briremex.Api.Domain.InventoryItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Inventory", null).WithMany("Items").HasForeignKey("InventoryId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a journal entry removes all its lines, using the JournalEntryId index declared
		// in the first pass. Other tables' JournalEntryId columns have no foreign key and keep
		// their values.
		modelBuilder.Entity("Briremex.Api.Domain.JournalLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.JournalEntry", null).WithMany("Lines").HasForeignKey("JournalEntryId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a notes document removes its items.
		modelBuilder.Entity("Briremex.Api.Domain.NotesItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.NotesDocument", null).WithMany("Items").HasForeignKey("NotesDocumentId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// AgreementId is named explicitly because it does not follow the OffsetAgreementId
		// convention. Deleting an agreement removes its lines.
		modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreementLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.OffsetAgreement", null).WithMany("Lines").HasForeignKey("AgreementId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a payment order removes its lines.
		modelBuilder.Entity("Briremex.Api.Domain.PaymentOrderLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.PaymentOrder", null).WithMany("Lines").HasForeignKey("PaymentOrderId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a reminder removes its document lines. The documents themselves are untouched,
		// because DocumentId has no foreign key.
		modelBuilder.Entity("Briremex.Api.Domain.ReminderDocument", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.Reminder", null).WithMany("Documents").HasForeignKey("ReminderId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a stock count removes its lines.
		modelBuilder.Entity("Briremex.Api.Domain.StockInventoryLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.StockInventory", null).WithMany("Lines").HasForeignKey("StockInventoryId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a stock movement removes its lines. Stock items referenced by StockItemId are
		// untouched.
		modelBuilder.Entity("Briremex.Api.Domain.StockMovementLine", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.StockMovement", null).WithMany("Lines").HasForeignKey("StockMovementId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a template removes its items.
		modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplateItem", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.SzcpTemplate", null).WithMany("Items").HasForeignKey("SzcpTemplateId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// Deleting a travel order removes its expenses.
		modelBuilder.Entity("Briremex.Api.Domain.TravelExpense", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.HasOne("Briremex.Api.Domain.TravelOrder", null).WithMany("Expenses").HasForeignKey("TravelOrderId")
				.OnDelete(DeleteBehavior.Cascade)
				.IsRequired();
		});
		// The third pass starts here. Each parent names the collection navigations that the
		// WithMany calls above referred to, so EF Core attaches each relationship to these
		// members. Asset has two, Movements and Plan, which match the AssetMovement and
		// DepreciationRow relationships.
		modelBuilder.Entity("Briremex.Api.Domain.Asset", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			b.Navigation("Movements");
			b.Navigation("Plan");
		});
		modelBuilder.Entity("Briremex.Api.Domain.AssetClosing", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches WithMany("Lines") in the AssetClosingLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.BankStatement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Lines collection of the BankLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.Company", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Company's only navigation here, matching the FiscalYear relationship. No other
			// entity is reachable from Company in this model.
			b.Navigation("FiscalYears");
		});
		modelBuilder.Entity("Briremex.Api.Domain.Document", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Items and Payments match the two cascading relationships declared for DocumentItem
			// and DocumentPayment. The Partner reference was named in the relationship pass.
			b.Navigation("Items");
			b.Navigation("Payments");
		});
		modelBuilder.Entity("Briremex.Api.Domain.InstalmentPlan", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches WithMany("Instalments") in the Instalment relationship.
			b.Navigation("Instalments");
		});
		modelBuilder.Entity("Briremex.Api.Domain.Inventory", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Items collection of the InventoryItem relationship.
			b.Navigation("Items");
		});
		modelBuilder.Entity("Briremex.Api.Domain.JournalEntry", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Lines collection of the JournalLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.NotesDocument", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Items collection of the NotesItem relationship.
			b.Navigation("Items");
		});
		modelBuilder.Entity("Briremex.Api.Domain.OffsetAgreement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Lines collection of the OffsetAgreementLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.PaymentOrder", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Lines collection of the PaymentOrderLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.Reminder", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Reminder's collection is named Documents, matching the ReminderDocument
			// relationship.
			b.Navigation("Documents");
		});
		modelBuilder.Entity("Briremex.Api.Domain.StockInventory", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Lines collection of the StockInventoryLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.StockMovement", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Lines collection of the StockMovementLine relationship.
			b.Navigation("Lines");
		});
		modelBuilder.Entity("Briremex.Api.Domain.SzcpTemplate", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// Matches the Items collection of the SzcpTemplateItem relationship.
			b.Navigation("Items");
		});
		modelBuilder.Entity("Briremex.Api.Domain.TravelOrder", (Action<EntityTypeBuilder>)delegate(EntityTypeBuilder b)
		{
			// TravelOrder's collection is named Expenses, matching the TravelExpense relationship.
			b.Navigation("Expenses");
		});
	}
}
