/*
 * Builds the SQL Server schema for AppDbContext from an empty database in Up and removes it again
 * in Down. EF Core records the step as applied under the id in the Migration attribute and orders
 * it among other migrations by that id. Up runs in three phases: first the tables with no foreign
 * key, then the tables whose foreign key targets a table already created, then every index, so no
 * statement refers to an object that does not exist yet. Down drops child tables before their
 * parents for the same reason. Every top-level table except Companies and Users carries a
 * CompanyId, yet only FiscalYears ties it to Companies by a constraint.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261013211326_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table in SQL Server also removes its indexes and the foreign keys it
            // declares, so Down needs no DropIndex or DropForeignKey calls. The direction that
            // matters is the other one: a table cannot be dropped while a foreign key in another
            // table still references it. This first run drops the tables whose foreign key targets
            // a parent dropped later, plus the tables no constraint touches. The referenced
            // parents wait for the second run. Accounts is neither parent nor child, so its place
            // in the list is free.
            migrationBuilder.DropTable(
                name: "Accounts");

            // ActivityId appears in JournalLines, DocumentItems and SzcpTemplateItems only as a
            // plain column. No constraint binds Activities, so it can be dropped ahead of those
            // tables without error.
            migrationBuilder.DropTable(
                name: "Activities");

            // FK_AssetClosingLines_AssetClosings_AssetClosingId would block the drop of
            // AssetClosings, so the lines go here and AssetClosings waits for the second run.
            migrationBuilder.DropTable(
                name: "AssetClosingLines");

            // AssetMovements and DepreciationRows both hold foreign keys to Assets, and both are
            // dropped in this run so that Assets can go later. If either were moved below Assets,
            // the DROP of Assets would fail with a reference error and the revert would stop at
            // that statement.
            migrationBuilder.DropTable(
                name: "AssetMovements");

            // BankStatements, BankRules and PaymentOrders hold a BankAccountId, but as plain
            // columns. Nothing in the database references BankAccounts, so it can be dropped in
            // any position.
            migrationBuilder.DropTable(
                name: "BankAccounts");

            // BankLines references BankStatements and must be gone first.
            // DocumentPayments.BankLineId carries no constraint, so nothing holds BankLines
            // itself.
            migrationBuilder.DropTable(
                name: "BankLines");

            migrationBuilder.DropTable(
                name: "BankRules");

            migrationBuilder.DropTable(
                name: "CashRegisters");

            // ControlFindings holds the foreign key to ControlRuns. It must be dropped before
            // ControlRuns, which is in the second run.
            migrationBuilder.DropTable(
                name: "ControlFindings");

            migrationBuilder.DropTable(
                name: "ControlIgnores");

            migrationBuilder.DropTable(
                name: "CostCenters");

            migrationBuilder.DropTable(
                name: "DepreciationRows");

            migrationBuilder.DropTable(
                name: "DocumentEmailLogs");

            // DocumentItems, and DocumentPayments on the next call, reference Documents. That is
            // why Documents can only be dropped in the second run.
            migrationBuilder.DropTable(
                name: "DocumentItems");

            migrationBuilder.DropTable(
                name: "DocumentPayments");

            migrationBuilder.DropTable(
                name: "Employees");

            migrationBuilder.DropTable(
                name: "ExchangeRates");

            // FiscalYears holds the only foreign key to Companies, so it must be gone before
            // Companies is dropped below. No other CompanyId column creates that dependency.
            migrationBuilder.DropTable(
                name: "FiscalYears");

            migrationBuilder.DropTable(
                name: "Instalments");

            migrationBuilder.DropTable(
                name: "InventoryItems");

            // JournalLines holds the only constraint on JournalEntries. The many JournalEntryId
            // columns elsewhere are plain, so they play no part in the drop order.
            migrationBuilder.DropTable(
                name: "JournalLines");

            migrationBuilder.DropTable(
                name: "NotesItems");

            migrationBuilder.DropTable(
                name: "NumberSeries");

            migrationBuilder.DropTable(
                name: "OffsetAgreementLines");

            migrationBuilder.DropTable(
                name: "PaymentOrderLines");

            migrationBuilder.DropTable(
                name: "PostingRules");

            migrationBuilder.DropTable(
                name: "Projects");

            migrationBuilder.DropTable(
                name: "ReminderDocuments");

            migrationBuilder.DropTable(
                name: "ServiceItems");

            migrationBuilder.DropTable(
                name: "SmallAssets");

            migrationBuilder.DropTable(
                name: "StockClosings");

            migrationBuilder.DropTable(
                name: "StockInventoryLines");

            migrationBuilder.DropTable(
                name: "StockItems");

            migrationBuilder.DropTable(
                name: "StockMovementLines");

            migrationBuilder.DropTable(
                name: "SzcpTemplateItems");

            migrationBuilder.DropTable(
                name: "TravelExpenses");

            migrationBuilder.DropTable(
                name: "TripClosings");

            migrationBuilder.DropTable(
                name: "TripLogs");

            // Users stands apart from every other table: it has no CompanyId and no foreign key in
            // either direction.
            migrationBuilder.DropTable(
                name: "Users");

            migrationBuilder.DropTable(
                name: "ValuableMovements");

            migrationBuilder.DropTable(
                name: "ValuableTypes");

            migrationBuilder.DropTable(
                name: "VatClosings");

            migrationBuilder.DropTable(
                name: "VatRates");

            migrationBuilder.DropTable(
                name: "VatSummaryClosings");

            migrationBuilder.DropTable(
                name: "Vehicles");

            migrationBuilder.DropTable(
                name: "Warehouses");

            // This second run drops the parents whose child tables are already gone. Within this
            // run only Documents still declares a foreign key, to Partners. So the single fixed
            // order here is Documents before Partners, and the rest could be dropped in any order.
            migrationBuilder.DropTable(
                name: "AssetClosings");

            migrationBuilder.DropTable(
                name: "BankStatements");

            migrationBuilder.DropTable(
                name: "ControlRuns");

            migrationBuilder.DropTable(
                name: "Assets");

            // Documents is both a child of Partners and the parent of DocumentItems and
            // DocumentPayments. It can be dropped only after those two children above and before
            // Partners below.
            migrationBuilder.DropTable(
                name: "Documents");

            // Companies loses its last referencing table once FiscalYears is dropped. The
            // CompanyId columns of the other tables are not constraints and never block this drop.
            migrationBuilder.DropTable(
                name: "Companies");

            migrationBuilder.DropTable(
                name: "InstalmentPlans");

            migrationBuilder.DropTable(
                name: "Inventories");

            migrationBuilder.DropTable(
                name: "JournalEntries");

            migrationBuilder.DropTable(
                name: "NotesDocuments");

            migrationBuilder.DropTable(
                name: "OffsetAgreements");

            migrationBuilder.DropTable(
                name: "PaymentOrders");

            migrationBuilder.DropTable(
                name: "Reminders");

            migrationBuilder.DropTable(
                name: "StockInventories");

            migrationBuilder.DropTable(
                name: "StockMovements");

            migrationBuilder.DropTable(
                name: "SzcpTemplates");

            migrationBuilder.DropTable(
                name: "TravelOrders");

            // Partners comes last because Documents, dropped above, was the only table whose
            // foreign key pointed at it.
            migrationBuilder.DropTable(
                name: "Partners");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Accounts keeps Number as nvarchar(450) and every other text as nvarchar(max). SQL
            // Server cannot use an nvarchar(max) column as an index key, and 450 two-byte
            // characters fill its 900-byte key limit for clustered indexes. That lets Number take
            // part in the unique IX_Accounts_CompanyId_Number created at the end. Type is a bare
            // int with no check constraint, so the database accepts any integer. The nine bool
            // flags are NOT NULL bit columns with no declared default, so each insert must supply
            // every flag.
            migrationBuilder.CreateTable(
                name: "Accounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BalanceSheetRow = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CarryOverAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ForeignName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IncomeStatementRow = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsAnalytic = table.Column<bool>(type: "bit", nullable: false),
                    IsClosingAccount = table.Column<bool>(type: "bit", nullable: false),
                    IsCorrective = table.Column<bool>(type: "bit", nullable: false),
                    IsInternal = table.Column<bool>(type: "bit", nullable: false),
                    IsNonTax = table.Column<bool>(type: "bit", nullable: false),
                    IsSaldoOther = table.Column<bool>(type: "bit", nullable: false),
                    IsSaldoPayable = table.Column<bool>(type: "bit", nullable: false),
                    IsSaldoReceivable = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // SQL Server makes a primary key the clustered index unless told otherwise, so
                    // rows are stored in uniqueidentifier order of Id. No default value is
                    // declared for Id, so each inserted row must arrive with its Guid already set.
                    // Every table below uses the same single-column PK_<table> key on Id.
                    table.PrimaryKey("PK_Accounts", x => x.Id);
                });

            // Activities has the same column set as CostCenters and SzcpTemplates, and as
            // Employees apart from Email and Position: Id, Code, IsActive, Name, an optional Note
            // and CompanyId. Rows that point at an activity do so through a nullable ActivityId
            // with no constraint. Deleting an activity therefore neither fails nor clears those
            // ids.
            migrationBuilder.CreateTable(
                name: "Activities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Activities", x => x.Id);
                });

            // ClosedThrough is a date column, while CreatedAt and CancelledAt are datetime2 and
            // keep a time of day. Unlike VatClosings, this table has no IsCancelled flag, so
            // CancelledAt is its only cancellation field. JournalEntryId and JournalEntryNumber
            // are both nullable and unconstrained, so a closing can exist without an entry and the
            // two values are not checked against each other. AssetCount is stored as given, not
            // derived from AssetClosingLines.
            migrationBuilder.CreateTable(
                name: "AssetClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AssetCount = table.Column<int>(type: "int", nullable: false),
                    CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ClosedThrough = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    JournalEntryNumber = table.Column<int>(type: "int", nullable: true),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssetClosings", x => x.Id);
                });

            // AcquisitionPrice, like every decimal in this schema, is decimal(18,4): 14 digits
            // before the point and 4 after. The largest storable value is 99,999,999,999,999.9999,
            // and 1250.5 is kept as 1250.5000. AssetAccount, DepreciationAccount and
            // ExpenseAccount are required text with no constraint to Accounts. CostCenterId and
            // ProjectId are nullable plain Guids. Group is a T-SQL reserved word; the provider
            // brackets it, but hand-written SQL must write [Group].
            migrationBuilder.CreateTable(
                name: "Assets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountingYears = table.Column<int>(type: "int", nullable: false),
                    AcquisitionDate = table.Column<DateOnly>(type: "date", nullable: false),
                    AcquisitionPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AssetAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CostCenterId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DepreciationAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DisposalDate = table.Column<DateOnly>(type: "date", nullable: true),
                    ExpenseAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Group = table.Column<int>(type: "int", nullable: false),
                    InServiceDate = table.Column<DateOnly>(type: "date", nullable: false),
                    InventoryNumber = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsLeasedOut = table.Column<bool>(type: "bit", nullable: false),
                    IsPersonalUse = table.Column<bool>(type: "bit", nullable: false),
                    Kp = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Location = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Manufacturer = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Method = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ProductionYear = table.Column<int>(type: "int", nullable: true),
                    ProjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ResponsiblePerson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    TaxClassItem = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TaxYears = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // Two foreign keys declared later target this key, from AssetMovements and
                    // from DepreciationRows, so Assets must exist before those CreateTable calls
                    // run. AssetClosingLines also stores an AssetId, but without a constraint, so
                    // deleting an asset does not reach closing lines.
                    table.PrimaryKey("PK_Assets", x => x.Id);
                });

            // Iban, AccountNumber, Currency and Name are required text. AccountNumberLegacy,
            // BankCode, BankName, Bic, Branch, Code, StatementPrefix and Swift are optional.
            // OpeningBalance is NOT NULL with no default, so a new row must state a value such as
            // 0. SequenceNo and IsDefault carry no index or constraint, so two accounts of one
            // company may share a sequence number and several may be flagged default at once.
            migrationBuilder.CreateTable(
                name: "BankAccounts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AccountNumberLegacy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BankCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    BankName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Bic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Branch = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Currency = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Iban = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    OpeningBalance = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    StatementPrefix = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Swift = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BankAccounts", x => x.Id);
                });

            // Direction, Field and Operator are int columns with no check constraint, so any
            // integer is accepted. Value is required text and Text is optional. BankAccountId and
            // PartnerId are nullable and unconstrained, so a rule may name neither. SequenceNo is
            // required and indexed together with CompanyId at the end, but not uniquely.
            migrationBuilder.CreateTable(
                name: "BankRules",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    BankAccountId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    Field = table.Column<int>(type: "int", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Operator = table.Column<int>(type: "int", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Value = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BankRules", x => x.Id);
                });

            // BankAccountId is required yet has no foreign key, so the database does not check it
            // against BankAccounts. Number is nvarchar(450) so it can join CompanyId and
            // BankAccountId in an index. OpeningBalance and ClosingBalance are both stored as
            // given. No constraint relates them to the sum of the statement's BankLines amounts.
            // Status is a plain int.
            migrationBuilder.CreateTable(
                name: "BankStatements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BankAccountId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ClosingBalance = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    OpeningBalance = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SourceFileName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StatementDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BankStatements", x => x.Id);
                });

            // RevaluedAt and RevaluedRate are both nullable and independent in the schema, so one
            // can be NULL while the other is set. RevaluedRate keeps four decimal places, so a
            // rate such as 25.12345 cannot be stored exactly. Code is nvarchar(450) because it
            // forms a unique key with CompanyId. AccountNumber and Currency are required free
            // text, and Valuation is an unchecked int.
            migrationBuilder.CreateTable(
                name: "CashRegisters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Currency = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RevaluedAt = table.Column<DateOnly>(type: "date", nullable: true),
                    RevaluedRate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    Valuation = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CashRegisters", x => x.Id);
                });

            // Companies has no CompanyId of its own and no index besides its key.
            // InterestRatePerDay and VatCoefficient are decimal(18,4), so their smallest step is
            // 0.0001 and a daily rate of 0.05 is stored as 0.0500. Logo is an optional
            // varbinary(max) beside a separate optional LogoContentType. AutoPostOnIssue is an int
            // while AutoStockIssueOnIssue is a bit. FiscalYearStartMonth, VatPeriod and the
            // due-day counts are unchecked ints, so the database accepts values outside any
            // calendar range.
            migrationBuilder.CreateTable(
                name: "Companies",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountingUnitType = table.Column<int>(type: "int", nullable: false),
                    AnalyticDigits = table.Column<int>(type: "int", nullable: false),
                    AssetDepreciationMonths = table.Column<int>(type: "int", nullable: false),
                    AutoPostOnIssue = table.Column<int>(type: "int", nullable: false),
                    AutoStockIssueOnIssue = table.Column<bool>(type: "bit", nullable: false),
                    City = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Country = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Currency = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Dic = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    EInvoiceInfo = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FiscalYearStartMonth = table.Column<int>(type: "int", nullable: false),
                    FxDiffInTaxBase = table.Column<bool>(type: "bit", nullable: false),
                    Iban = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IcDph = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Ico = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    InterestRatePerDay = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    InvoiceTextAbove = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InvoiceTextBelow = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsDemo = table.Column<bool>(type: "bit", nullable: false),
                    IsVatPayer = table.Column<bool>(type: "bit", nullable: false),
                    IssuedInvoiceDueDays = table.Column<int>(type: "int", nullable: false),
                    LegalForm = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Logo = table.Column<byte[]>(type: "varbinary(max)", nullable: true),
                    LogoContentType = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Phone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReceivedInvoiceDueDays = table.Column<int>(type: "int", nullable: false),
                    RegisterEntry = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Signature = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SkNace = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Street = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    TaxOfficeCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VatCoefficient = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    VatOnPayment = table.Column<bool>(type: "bit", nullable: false),
                    VatPeriod = table.Column<int>(type: "int", nullable: false),
                    VatRegistration = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Web = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Zip = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // FK_FiscalYears_Companies_CompanyId is the only constraint that targets this
                    // key. Every other CompanyId is a plain column, so deleting a company removes
                    // its fiscal years and leaves all other rows in place.
                    table.PrimaryKey("PK_Companies", x => x.Id);
                });

            // EntityId is nullable, so a row can name a Code without any entity. Code is
            // nvarchar(450) so it can be an index key. The index built on these columns at the end
            // is not unique, so the same company, code and entity can be stored twice.
            migrationBuilder.CreateTable(
                name: "ControlIgnores",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EntityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ControlIgnores", x => x.Id);
                });

            // FindingCount is stored, not computed. No constraint keeps it equal to the number of
            // ControlFindings rows that carry this run's Id. RunBy is required text and RunAt a
            // datetime2.
            migrationBuilder.CreateTable(
                name: "ControlRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    FindingCount = table.Column<int>(type: "int", nullable: false),
                    RunAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RunBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ControlRuns", x => x.Id);
                });

            // CostCenters is a per-company code list. JournalLines.CostCenterId gets its own index
            // at the end but no foreign key, so deleting a cost center leaves journal lines
            // pointing at the missing id.
            migrationBuilder.CreateTable(
                name: "CostCenters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CostCenters", x => x.Id);
                });

            // DocumentId is required but has no foreign key, so a log row survives when its
            // document is deleted, unlike DocumentItems and DocumentPayments, which cascade.
            // Status is text here rather than an int, and Error is optional. To is a T-SQL
            // reserved word; the provider quotes it as [To], and raw SQL against this table must
            // do the same.
            migrationBuilder.CreateTable(
                name: "DocumentEmailLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AttachmentName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Cc = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Error = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    SentAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Status = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Subject = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    To = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentEmailLogs", x => x.Id);
                });

            // Employees adds Email and Position to the common code-list shape. EmployeeId in
            // JournalLines, DocumentItems and SzcpTemplateItems references it with neither a
            // constraint nor an index, so lookups by employee on those tables scan.
            migrationBuilder.CreateTable(
                name: "Employees",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Position = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Employees", x => x.Id);
                });

            // Currency is nvarchar(450) because it belongs to the unique (CompanyId, Date,
            // Currency) index. Date is a date with no time part, so each company can hold at most
            // one rate per currency per day. Rate keeps four decimals, so 1.0835 can be stored but
            // 1.08345 cannot. Source is required text.
            migrationBuilder.CreateTable(
                name: "ExchangeRates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Currency = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Rate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Source = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ExchangeRates", x => x.Id);
                });

            // TotalPrincipal, InterestTotal and VatTotal are stored totals. No constraint keeps
            // them equal to the sums over the plan's Instalments, and Count is not tied to how
            // many Instalments rows exist. PartnerId and PartnerName are both optional and
            // unconstrained. Number is nvarchar(450) for the unique per-company index, and
            // Frequency, Kind and Status are unchecked ints.
            migrationBuilder.CreateTable(
                name: "InstalmentPlans",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Account = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ContractNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Count = table.Column<int>(type: "int", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Frequency = table.Column<int>(type: "int", nullable: false),
                    InterestTotal = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StartDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    TotalPrincipal = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    VatTotal = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstalmentPlans", x => x.Id);
                });

            // AsOf is required. StartedAt and FinishedAt are optional dates with no check on their
            // order. IsClosed is a bit with no link to FinishedAt, so a closed row may lack a
            // finish date. Title is required; Commission, Conclusion, OrderText, Statement and
            // ResponsiblePerson are optional.
            migrationBuilder.CreateTable(
                name: "Inventories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AsOf = table.Column<DateOnly>(type: "date", nullable: false),
                    Commission = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Conclusion = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    FinishedAt = table.Column<DateOnly>(type: "date", nullable: true),
                    IsClosed = table.Column<bool>(type: "bit", nullable: false),
                    OrderText = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ResponsiblePerson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StartedAt = table.Column<DateOnly>(type: "date", nullable: true),
                    Statement = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SumBySynthetic = table.Column<bool>(type: "bit", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Inventories", x => x.Id);
                });

            // Number is an int here, whereas Documents and most other tables keep numbers as text.
            // FiscalYear and Period are stored ints beside Date, and no constraint derives them
            // from it. ExchangeRate is NOT NULL, so every entry must store a rate whatever its
            // Currency. SearchKey is nvarchar(max), unlike the indexed nvarchar(450) SearchKey of
            // Partners, Documents and StockItems, so it cannot become an index key without a type
            // change.
            migrationBuilder.CreateTable(
                name: "JournalEntries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ApprovedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Currency = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExchangeRate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ExcludeFromSaldo = table.Column<bool>(type: "bit", nullable: false),
                    FiscalYear = table.Column<int>(type: "int", nullable: false),
                    IsLocked = table.Column<bool>(type: "bit", nullable: false),
                    Number = table.Column<int>(type: "int", nullable: false),
                    Origin = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Period = table.Column<int>(type: "int", nullable: false),
                    PostedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RecordedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SearchKey = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SpecificSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VariableSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // JournalLines is the only table whose foreign key targets this key. The
                    // JournalEntryId columns in AssetClosings, AssetMovements, BankLines,
                    // DepreciationRows, Documents, StockMovements and other tables are plain.
                    // Deleting an entry therefore removes its lines by cascade and leaves those
                    // ids untouched.
                    table.PrimaryKey("PK_JournalEntries", x => x.Id);
                });

            // Year is a plain int and forms a unique key with CompanyId, so a company has at most
            // one notes document per year. UpdatedAt is NOT NULL like CreatedAt, so both must be
            // set on insert. UnitType is an unchecked int and LastItemKey is optional text.
            migrationBuilder.CreateTable(
                name: "NotesDocuments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastItemKey = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PrintEmptyItems = table.Column<bool>(type: "bit", nullable: false),
                    UnitType = table.Column<int>(type: "int", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotesDocuments", x => x.Id);
                });

            // NextNumber is an int, so the counter cannot pass 2,147,483,647. Prefix and Format
            // are required text, and CounterPeriod is optional. Year is part of the unique key
            // with CompanyId, DocumentType and Code, so code 'A' for one document type may exist
            // under two different Year values but not twice under one. IsDefault has no uniqueness
            // rule.
            migrationBuilder.CreateTable(
                name: "NumberSeries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    CounterPeriod = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DocumentType = table.Column<int>(type: "int", nullable: false),
                    Format = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    NextNumber = table.Column<int>(type: "int", nullable: false),
                    Prefix = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ResetMonthly = table.Column<bool>(type: "bit", nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NumberSeries", x => x.Id);
                });

            // PartnerId and PartnerName are both required, but PartnerId has no foreign key, so
            // the row keeps its own copy of the partner's name. Total is a stored amount not tied
            // to the agreement's lines. JournalEntryId is optional and unconstrained.
            migrationBuilder.CreateTable(
                name: "OffsetAgreements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Total = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OffsetAgreements", x => x.Id);
                });

            // Code and SearchKey are the only nvarchar(450) columns because only they are indexed.
            // Besides them, Country and Name are the only required text; Ico, Dic, IcDph, both
            // Iban columns and all address fields are optional. LegacyId is a nullable bigint, so
            // it can hold values beyond int range. DefaultDueDays is an unchecked int.
            migrationBuilder.CreateTable(
                name: "Partners",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Bic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    City = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ContactFirstName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ContactLastName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Country = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DefaultDueDays = table.Column<int>(type: "int", nullable: false),
                    Dic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Email = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Iban = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Iban2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IcDph = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Ico = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsNaturalPerson = table.Column<bool>(type: "bit", nullable: false),
                    IsVatPayer = table.Column<bool>(type: "bit", nullable: false),
                    LegacyId = table.Column<long>(type: "bigint", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Phone = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SearchKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ShortName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Street = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Web = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Zip = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // FK_Documents_Partners_PartnerId, created later with SetNull, targets this
                    // key. The PartnerId columns of JournalEntries, BankRules, Projects, Reminders
                    // and other tables have no constraint on it.
                    table.PrimaryKey("PK_Partners", x => x.Id);
                });

            // BankAccountId is required but unconstrained. Number is nvarchar(max) and has no
            // index, so lookups by number scan the table. Date and DueDate are both required
            // dates. ExportedAt is a nullable datetime2.
            migrationBuilder.CreateTable(
                name: "PaymentOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BankAccountId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: false),
                    ExportedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PaymentOrders", x => x.Id);
                });

            // All eight account columns are required text with no constraint to Accounts. The
            // unique (CompanyId, DocumentType) index added at the end allows one row per document
            // type per company, so inserting a second rule for the same type fails.
            migrationBuilder.CreateTable(
                name: "PostingRules",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BankAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CashAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DefaultExpenseAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DefaultRevenueAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DocumentType = table.Column<int>(type: "int", nullable: false),
                    PayableAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ReceivableAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    VatInputAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    VatOutputAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PostingRules", x => x.Id);
                });

            // DateFrom and DateTo are both optional, and no check constraint keeps DateFrom on or
            // before DateTo. PartnerId is optional and unconstrained, and Status is an unchecked
            // int. JournalLines.ProjectId is indexed but has no foreign key to this table.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    DateFrom = table.Column<DateOnly>(type: "date", nullable: true),
                    DateTo = table.Column<DateOnly>(type: "date", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.Id);
                });

            // Level is an unchecked int. Interest and Total are stored decimals, not sums kept in
            // line with ReminderDocuments. PenaltyInvoiceId is optional and has no constraint.
            // PartnerId and PartnerName are required, and DueDate and SentAt are optional. Number
            // is nvarchar(max) and unindexed.
            migrationBuilder.CreateTable(
                name: "Reminders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: true),
                    Interest = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Level = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PenaltyInvoiceId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    SentAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Total = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Reminders", x => x.Id);
                });

            // VatRateCode is required text. VatRates has no key or index on Code, so the database
            // cannot check that the code exists. ExpenseAccount and RevenueAccount are optional,
            // Unit is required, and UnitPrice keeps four decimal places.
            migrationBuilder.CreateTable(
                name: "ServiceItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExpenseAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RevenueAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Unit = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    VatRateCode = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ServiceItems", x => x.Id);
                });

            // Quantity is decimal(18,4), so fractional quantities such as 2.5 are accepted. Price
            // is required. DisposalDate and DisposalReason are independent optional fields.
            // InventoryNumber is the nvarchar(450) key of the unique per-company index. Unlike
            // Assets, no table here references SmallAssets.
            migrationBuilder.CreateTable(
                name: "SmallAssets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AcquisitionDate = table.Column<DateOnly>(type: "date", nullable: false),
                    AcquisitionDocument = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DisposalDate = table.Column<DateOnly>(type: "date", nullable: true),
                    DisposalReason = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InventoryNumber = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsIntangible = table.Column<bool>(type: "bit", nullable: false),
                    Location = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Price = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ResponsiblePerson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SmallAssets", x => x.Id);
                });

            // ReceiptsValue, IssuesValue, StockValue and LedgerValue are four stored decimals, and
            // no constraint relates them. MovementCount is a stored count. ClosedThrough is
            // indexed with CompanyId but not uniquely, so two closings through the same date can
            // coexist. CancelledAt is the only cancellation field.
            migrationBuilder.CreateTable(
                name: "StockClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ClosedThrough = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IssuesValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    LedgerValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    MovementCount = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReceiptsValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    StockValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockClosings", x => x.Id);
                });

            // WarehouseId is nullable and unconstrained, so a row may name no warehouse.
            // AdjustmentMovementId and AdjustmentMovementNumber are both optional and
            // unconstrained. IsClosed and ClosedAt are independent columns.
            migrationBuilder.CreateTable(
                name: "StockInventories",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AdjustmentMovementId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    AdjustmentMovementNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    AsOf = table.Column<DateOnly>(type: "date", nullable: false),
                    ClosedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Commission = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsClosed = table.Column<bool>(type: "bit", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ResponsiblePerson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    WarehouseId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockInventories", x => x.Id);
                });

            // CreatedAt here is a nullable date, the only CreatedAt in the schema that is not a
            // required datetime2. MinQuantity is required while MaxQuantity and UsualQuantity are
            // nullable, so a NULL maximum is distinct from 0. Quantity and AvgPrice are stored
            // values, and all three sale prices are required. DefaultSupplierId is unconstrained,
            // and VatRateCode is required text.
            migrationBuilder.CreateTable(
                name: "StockItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AvgPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    CreatedAt = table.Column<DateOnly>(type: "date", nullable: true),
                    CustomsCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DefaultSupplierId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Ean = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExpenseAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ForeignName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    MaxQuantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    MinQuantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PurchasePrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    RevenueAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReverseCharge = table.Column<bool>(type: "bit", nullable: false),
                    SalePrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SalePrice2 = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SalePrice3 = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SearchKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Unit = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UsualQuantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    VatRateCode = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    WarrantyMonths = table.Column<int>(type: "int", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockItems", x => x.Id);
                });

            // Kind is nullable text while Type is a required int. WarehouseId is required but
            // unconstrained. TotalValue and AncillaryCosts are stored, and no constraint ties them
            // to StockMovementLines. Number is nvarchar(450) for an index with CompanyId, and that
            // index is not unique.
            migrationBuilder.CreateTable(
                name: "StockMovements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AncillaryCosts = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DeliveryNote = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InvoiceNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IssuedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Kind = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    TotalValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    WarehouseId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockMovements", x => x.Id);
                });

            // SzcpTemplates has the same code-list shape as Activities. Its items live in
            // SzcpTemplateItems, created in the second phase with a cascading foreign key.
            migrationBuilder.CreateTable(
                name: "SzcpTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SzcpTemplates", x => x.Id);
                });

            // DepartureAt and ArrivalAt are required datetime2 values, with no check that arrival
            // follows departure. BreakfastsProvided, LunchesProvided and DinnersProvided are
            // unchecked ints. DistanceKm, ConsumptionPer100Km and FuelPrice are required decimals.
            // AdvanceJournalEntryId and SettlementJournalEntryId are separate unconstrained ids,
            // and VehicleId is optional. Number is unique per company.
            migrationBuilder.CreateTable(
                name: "TravelOrders",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AdvanceAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AdvanceJournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ApprovedOn = table.Column<DateOnly>(type: "date", nullable: true),
                    ArrivalAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    BreakfastsProvided = table.Column<int>(type: "int", nullable: false),
                    CalculatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ConsumptionPer100Km = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    DepartureAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Destination = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DinnersProvided = table.Column<int>(type: "int", nullable: false),
                    DistanceKm = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    EmployeeName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    FuelPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    LunchesProvided = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Purpose = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SettledOn = table.Column<DateOnly>(type: "date", nullable: true),
                    SettlementJournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Transport = table.Column<int>(type: "int", nullable: false),
                    VehicleId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TravelOrders", x => x.Id);
                });

            // BusinessKm, PrivateKm and TotalKm are stored separately. No constraint enforces
            // TotalKm = BusinessKm + PrivateKm, so a row with 120, 30 and 140 is accepted.
            // SummaryJson is optional text with no format check.
            migrationBuilder.CreateTable(
                name: "TripClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    BusinessKm = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ClosedThrough = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PrivateKm = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SummaryJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TotalKm = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TripCount = table.Column<int>(type: "int", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TripClosings", x => x.Id);
                });

            // OdometerStart, OdometerEnd and DistanceKm are three stored decimals; the schema does
            // not compute DistanceKm from the readings. VehicleId is required but unconstrained.
            // IsPrivate is a required bit, and FromPlace, ToPlace and Purpose are required text.
            migrationBuilder.CreateTable(
                name: "TripLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DistanceKm = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    DriverName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FromPlace = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsPrivate = table.Column<bool>(type: "bit", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OdometerEnd = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    OdometerStart = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Purpose = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ToPlace = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    VehicleId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TripLogs", x => x.Id);
                });

            // Users has no CompanyId, so the schema does not scope its rows to a company. Email is
            // nvarchar(450) because it carries a unique index over the whole table. PasswordHash
            // is required text and Role an unchecked int.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Email = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PasswordHash = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Role = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // TypeId is required yet has no constraint to ValuableTypes. Quantity, UnitValue and
            // Total are stored separately. Number is an int with no index or uniqueness. Direction
            // is an unchecked int and CounterAccount is required text.
            migrationBuilder.CreateTable(
                name: "ValuableMovements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CounterAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Direction = table.Column<int>(type: "int", nullable: false),
                    EmployeeName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Number = table.Column<int>(type: "int", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Total = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TypeId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UnitValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValuableMovements", x => x.Id);
                });

            // Account and ExpenseAccount are required text with no constraint to Accounts.
            // NominalValue is a required decimal. Code is unique per company through the index at
            // the end.
            migrationBuilder.CreateTable(
                name: "ValuableTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Account = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ExpenseAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    NominalValue = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ValuableTypes", x => x.Id);
                });

            // IsCancelled, CancelledAt and IsLocked all exist here, and the schema links none of
            // them. OutputVat, InputVat, Liability and TransferAmount are stored decimals.
            // PeriodFrom and PeriodTo are required dates with no order check. TransferEntryId and
            // TransferEntryNumber are optional and unconstrained. ControlJson and ReturnJson are
            // plain optional text. SequenceNo is unique per company.
            migrationBuilder.CreateTable(
                name: "VatClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ClosedAt = table.Column<DateOnly>(type: "date", nullable: false),
                    ClosedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ControlJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DocumentCount = table.Column<int>(type: "int", nullable: false),
                    InputVat = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    IsCancelled = table.Column<bool>(type: "bit", nullable: false),
                    IsLocked = table.Column<bool>(type: "bit", nullable: false),
                    Liability = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OutputVat = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    PeriodFrom = table.Column<DateOnly>(type: "date", nullable: false),
                    PeriodTo = table.Column<DateOnly>(type: "date", nullable: false),
                    ReturnJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    TransferAccount = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TransferAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TransferEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    TransferEntryNumber = table.Column<int>(type: "int", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VatClosings", x => x.Id);
                });

            // VatRates has no index besides its key. Code is nvarchar(max), so nothing prevents
            // two rows with the same code, and ValidFrom/ValidTo ranges of one company may
            // overlap. ValidTo is nullable while ValidFrom is required. Rate keeps four decimal
            // places.
            migrationBuilder.CreateTable(
                name: "VatRates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Rate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ValidFrom = table.Column<DateOnly>(type: "date", nullable: false),
                    ValidTo = table.Column<DateOnly>(type: "date", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VatRates", x => x.Id);
                });

            // Kind is required text. RowCount is a T-SQL reserved word and must be bracketed in
            // raw SQL. SequenceNo is indexed with CompanyId but, unlike VatClosings, not uniquely.
            // StatementJson is optional text.
            migrationBuilder.CreateTable(
                name: "VatSummaryClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CancelledAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ClosedAt = table.Column<DateOnly>(type: "date", nullable: false),
                    ClosedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DocumentCount = table.Column<int>(type: "int", nullable: false),
                    IsCancelled = table.Column<bool>(type: "bit", nullable: false),
                    Kind = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PeriodFrom = table.Column<DateOnly>(type: "date", nullable: false),
                    PeriodTo = table.Column<DateOnly>(type: "date", nullable: false),
                    RowCount = table.Column<int>(type: "int", nullable: false),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    StatementJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Total = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VatSummaryClosings", x => x.Id);
                });

            // Plate is nvarchar(450) for the unique per-company index. Axles and EngineCm3 are
            // nullable ints, MaxWeightTons is a nullable decimal, and FirstRegistration,
            // BusinessFrom and BusinessTo are nullable dates. OdometerStart and
            // ConsumptionPer100Km are required decimals. TripLogs and TravelOrders store a
            // VehicleId without a constraint.
            migrationBuilder.CreateTable(
                name: "Vehicles",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AlternativeFuel = table.Column<bool>(type: "bit", nullable: false),
                    Axles = table.Column<int>(type: "int", nullable: true),
                    Brand = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    BusinessFrom = table.Column<DateOnly>(type: "date", nullable: true),
                    BusinessTo = table.Column<DateOnly>(type: "date", nullable: true),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ConsumptionPer100Km = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    DriverName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EngineCm3 = table.Column<int>(type: "int", nullable: true),
                    FirstRegistration = table.Column<DateOnly>(type: "date", nullable: true),
                    FuelType = table.Column<int>(type: "int", nullable: false),
                    IsActive = table.Column<bool>(type: "bit", nullable: false),
                    IsCompanyCar = table.Column<bool>(type: "bit", nullable: false),
                    MaxWeightTons = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    Model = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    OdometerStart = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Plate = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    TaxExempt = table.Column<bool>(type: "bit", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Vehicles", x => x.Id);
                });

            // StockAccount is required text. IsDefault has no filtered unique index, so several
            // warehouses of one company may all be flagged. StockMovements and StockInventories
            // reference warehouses without constraints. This is the last table of the first phase.
            migrationBuilder.CreateTable(
                name: "Warehouses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    IsDefault = table.Column<bool>(type: "bit", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    StockAccount = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Warehouses", x => x.Id);
                });

            // The second phase starts here: each table from now on declares a foreign key and is
            // created after its principal. In this table AssetClosingId is the constrained key,
            // while AssetId is a plain Guid. There is no CompanyId; a line's company is reachable
            // only through its closing.
            migrationBuilder.CreateTable(
                name: "AssetClosingLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AssetClosingId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AssetId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssetClosingLines", x => x.Id);
                    // With Cascade, deleting an AssetClosings row makes SQL Server delete its
                    // lines in the same statement. AssetClosingId is NOT NULL, so every line must
                    // name an existing closing when inserted, or the insert fails.
                    table.ForeignKey(
                        name: "FK_AssetClosingLines_AssetClosings_AssetClosingId",
                        column: x => x.AssetClosingId,
                        principalTable: "AssetClosings",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Generated is a required bit and Type an unchecked int. JournalEntryId is optional
            // and unconstrained. Amount, Date and Text are required.
            migrationBuilder.CreateTable(
                name: "AssetMovements",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AssetId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Generated = table.Column<bool>(type: "bit", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssetMovements", x => x.Id);
                    // Deleting an asset cascades into AssetMovements here and into
                    // DepreciationRows below. The two paths lead to different tables, so SQL
                    // Server accepts both cascades.
                    table.ForeignKey(
                        name: "FK_AssetMovements_Assets_AssetId",
                        column: x => x.AssetId,
                        principalTable: "Assets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // AccountingAmount, TaxAmount, PostedAmount and ResidualAfter are separate stored
            // amounts, and Posted is a bit. The only index is on AssetId, not a unique (AssetId,
            // Year) pair, so the schema allows two rows for one asset and year.
            migrationBuilder.CreateTable(
                name: "DepreciationRows",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountingAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AssetId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Posted = table.Column<bool>(type: "bit", nullable: false),
                    PostedAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ResidualAfter = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TaxAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DepreciationRows", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DepreciationRows_Assets_AssetId",
                        column: x => x.AssetId,
                        principalTable: "Assets",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // LineNo is a plain int with no uniqueness. MatchedDocumentId, RuleId, PartnerId and
            // JournalEntryId are nullable and unconstrained; RuleId does not reference BankRules,
            // and RuleName is a stored copy. Amount and Date are required, and the counterparty
            // fields are optional.
            migrationBuilder.CreateTable(
                name: "BankLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    BankStatementId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ConstantSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CounterpartyIban = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CounterpartyName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    MatchedDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    MatchedDocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    RuleId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    RuleName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SpecificSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VariableSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BankLines", x => x.Id);
                    // Deleting a statement deletes its lines. DocumentPayments.BankLineId is
                    // unconstrained, so payments that named a removed line keep that id.
                    table.ForeignKey(
                        name: "FK_BankLines_BankStatements_BankStatementId",
                        column: x => x.BankStatementId,
                        principalTable: "BankStatements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // FiscalYears is created only here, after Companies, because its CompanyId carries a
            // foreign key. From and To are required dates and are T-SQL reserved words as column
            // names. CarriedOverAt and YearEndClosedAt are optional.
            migrationBuilder.CreateTable(
                name: "FiscalYears",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CarriedOverAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CarryOverProtocol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    From = table.Column<DateOnly>(type: "date", nullable: false),
                    IsClosed = table.Column<bool>(type: "bit", nullable: false),
                    To = table.Column<DateOnly>(type: "date", nullable: false),
                    Year = table.Column<int>(type: "int", nullable: false),
                    YearEndClosedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_FiscalYears", x => x.Id);
                    // Deleting a Companies row cascades only into FiscalYears; no other
                    // company-owned rows are removed by the database.
                    table.ForeignKey(
                        name: "FK_FiscalYears_Companies_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "Companies",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // RunId ties each finding to a run, and CompanyId is stored again without a
            // constraint. Area, Code, Detail, EntityType, HowItShows, HowToFix and Title are
            // required text. Ignored is a bit and Severity an unchecked int.
            migrationBuilder.CreateTable(
                name: "ControlFindings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Area = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Detail = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EntityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    EntityType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    FixRoute = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HowItShows = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    HowToFix = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Ignored = table.Column<bool>(type: "bit", nullable: false),
                    RunId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    Severity = table.Column<int>(type: "int", nullable: false),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ControlFindings", x => x.Id);
                    // Deleting a run deletes its findings. ControlIgnores has no link to findings,
                    // so ignores survive.
                    table.ForeignKey(
                        name: "FK_ControlFindings_ControlRuns_RunId",
                        column: x => x.RunId,
                        principalTable: "ControlRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Principal, Interest, Vat and Total are stored separately; the database does not
            // compute Total from the other three. IsPaid and PaidDate are independent.
            // JournalEntryId and PaymentEntryId are unconstrained.
            migrationBuilder.CreateTable(
                name: "Instalments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Interest = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    IsPaid = table.Column<bool>(type: "bit", nullable: false),
                    IsPosted = table.Column<bool>(type: "bit", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PaidDate = table.Column<DateOnly>(type: "date", nullable: true),
                    PaymentEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PlanId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Principal = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    Total = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Vat = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Instalments", x => x.Id);
                    // Deleting an InstalmentPlans row deletes all of its instalments.
                    table.ForeignKey(
                        name: "FK_Instalments_InstalmentPlans_PlanId",
                        column: x => x.PlanId,
                        principalTable: "InstalmentPlans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ActualBalance is nullable while BookBalance is required, so NULL and 0.0000 remain
            // distinct in ActualBalance. AccountNumber and AccountName are required text, and
            // DetailsJson is optional. State is an unchecked int.
            migrationBuilder.CreateTable(
                name: "InventoryItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ActualBalance = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    BookBalance = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    DetailsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    InventoryId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    State = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InventoryItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_InventoryItems_Inventories_InventoryId",
                        column: x => x.InventoryId,
                        principalTable: "Inventories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Debit and Credit are both required. No check constraint keeps one of them at zero or
            // keeps an entry balanced. AccountNumber is nvarchar(450) because it has its own
            // index. The dimension ids are nullable, and VatRateCode, VatSumType and KvSection are
            // optional text.
            migrationBuilder.CreateTable(
                name: "JournalLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CostCenterId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Credit = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Debit = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    KvSection = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ProjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VatRateCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VatSumType = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JournalLines", x => x.Id);
                    // Deleting a journal entry deletes its lines in the same statement.
                    table.ForeignKey(
                        name: "FK_JournalLines_JournalEntries_JournalEntryId",
                        column: x => x.JournalEntryId,
                        principalTable: "JournalEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Key is a T-SQL reserved word and must be bracketed in raw SQL. OptionsJson and
            // RowsJson are optional text, and State is an unchecked int.
            migrationBuilder.CreateTable(
                name: "NotesItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Key = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NotesDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    OptionsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    RowsJson = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    State = table.Column<int>(type: "int", nullable: false),
                    Text = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_NotesItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_NotesItems_NotesDocuments_NotesDocumentId",
                        column: x => x.NotesDocumentId,
                        principalTable: "NotesDocuments",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DocumentId and DocumentNumber are required, but DocumentId is unconstrained. Side
            // and DocumentType are unchecked ints. Amount and Outstanding are stored separately,
            // and DueDate is optional.
            migrationBuilder.CreateTable(
                name: "OffsetAgreementLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AgreementId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DocumentType = table.Column<int>(type: "int", nullable: false),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: true),
                    Outstanding = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Side = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OffsetAgreementLines", x => x.Id);
                    // Deleting an agreement deletes its lines.
                    table.ForeignKey(
                        name: "FK_OffsetAgreementLines_OffsetAgreements_AgreementId",
                        column: x => x.AgreementId,
                        principalTable: "OffsetAgreements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Documents is created this late because its foreign key needs Partners, and it must
            // precede DocumentItems and DocumentPayments. Number and SearchKey are nvarchar(450)
            // for their indexes. The Partner* columns hold copies of partner data alongside
            // PartnerId. TotalNet, TotalVat, TotalGross, Rounding and PaidAmount are stored, not
            // computed. LegacyId is a nullable bigint.
            migrationBuilder.CreateTable(
                name: "Documents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ConstantSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ContractNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConvertedToId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ConvertedToNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreditedDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CreditedDocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Currency = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CustomsConfirmed = table.Column<bool>(type: "bit", nullable: false),
                    DeliveryDate = table.Column<DateOnly>(type: "date", nullable: true),
                    DeliveryNoteNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: true),
                    ExchangeRate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ExternalNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    IsLocked = table.Column<bool>(type: "bit", nullable: false),
                    IsOpeningItem = table.Column<bool>(type: "bit", nullable: false),
                    IssueDate = table.Column<DateOnly>(type: "date", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LegacyId = table.Column<long>(type: "bigint", nullable: true),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    OrderNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PaidAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    PartnerCity = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerCountry = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PartnerDic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerIcDph = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerIco = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerStreet = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerZip = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PaymentMethod = table.Column<int>(type: "int", nullable: false),
                    PaysDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PaysDocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ReceivedDate = table.Column<DateOnly>(type: "date", nullable: true),
                    RevaluedAt = table.Column<DateOnly>(type: "date", nullable: true),
                    RevaluedRate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    Rounding = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SearchKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    SpecificSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Status = table.Column<int>(type: "int", nullable: false),
                    SupplierIban = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    SvClosingNo = table.Column<int>(type: "int", nullable: true),
                    TaxDate = table.Column<DateOnly>(type: "date", nullable: false),
                    TextAbove = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TextBelow = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TotalGross = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TotalNet = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TotalVat = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Transport = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Type = table.Column<int>(type: "int", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    VariableSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VatApplyDate = table.Column<DateOnly>(type: "date", nullable: true),
                    VatClosingNo = table.Column<int>(type: "int", nullable: true),
                    VatLocked = table.Column<bool>(type: "bit", nullable: false),
                    VatNotApplied = table.Column<bool>(type: "bit", nullable: false),
                    VatOnPayment = table.Column<bool>(type: "bit", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Documents", x => x.Id);
                    // With SetNull, deleting a partner sets PartnerId to NULL on its documents
                    // instead of deleting them. This works only because PartnerId is nullable. The
                    // copied PartnerName, PartnerIco and address columns keep their values.
                    table.ForeignKey(
                        name: "FK_Documents_Partners_PartnerId",
                        column: x => x.PartnerId,
                        principalTable: "Partners",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Iban and PartnerName are required. DocumentId is optional and unconstrained, so a
            // line can exist without a document. Amount is required.
            migrationBuilder.CreateTable(
                name: "PaymentOrderLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Bic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ConstantSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Iban = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PaymentOrderId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SpecificSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    VariableSymbol = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PaymentOrderLines", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PaymentOrderLines_PaymentOrders_PaymentOrderId",
                        column: x => x.PaymentOrderId,
                        principalTable: "PaymentOrders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DaysOverdue is a stored int, not computed from DueDate. DocumentId and
            // DocumentNumber are required, and DocumentId is unconstrained. Interest and
            // Outstanding are stored decimals.
            migrationBuilder.CreateTable(
                name: "ReminderDocuments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DaysOverdue = table.Column<int>(type: "int", nullable: false),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DueDate = table.Column<DateOnly>(type: "date", nullable: false),
                    Interest = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Outstanding = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ReminderId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReminderDocuments", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ReminderDocuments_Reminders_ReminderId",
                        column: x => x.ReminderId,
                        principalTable: "Reminders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ActualQuantity is nullable while BookQuantity is required. StockItemId is required
            // but unconstrained. Code, Name and Unit are stored copies.
            migrationBuilder.CreateTable(
                name: "StockInventoryLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActualQuantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    AvgPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    BookQuantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Code = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StockInventoryId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    StockItemId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Unit = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockInventoryLines", x => x.Id);
                    table.ForeignKey(
                        name: "FK_StockInventoryLines_StockInventories_StockInventoryId",
                        column: x => x.StockInventoryId,
                        principalTable: "StockInventories",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // StockItemId is required but unconstrained. Quantity, UnitPrice, AncillaryCost and
            // Value are stored separately, and no rule computes Value from the others.
            migrationBuilder.CreateTable(
                name: "StockMovementLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AncillaryCost = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    StockItemId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    StockMovementId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Value = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StockMovementLines", x => x.Id);
                    table.ForeignKey(
                        name: "FK_StockMovementLines_StockMovements_StockMovementId",
                        column: x => x.StockMovementId,
                        principalTable: "StockMovements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // ActivityId, CostCenterId, EmployeeId and ProjectId are all optional and
            // unconstrained. Type is an unchecked int, Value a required decimal, and SequenceNo a
            // plain int.
            migrationBuilder.CreateTable(
                name: "SzcpTemplateItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CostCenterId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    ProjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    SequenceNo = table.Column<int>(type: "int", nullable: false),
                    SzcpTemplateId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<int>(type: "int", nullable: false),
                    Value = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SzcpTemplateItems", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SzcpTemplateItems_SzcpTemplates_SzcpTemplateId",
                        column: x => x.SzcpTemplateId,
                        principalTable: "SzcpTemplates",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Kind is an unchecked int, and IsComputed is a required bit. Amount is required.
            migrationBuilder.CreateTable(
                name: "TravelExpenses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    IsComputed = table.Column<bool>(type: "bit", nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TravelOrderId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TravelExpenses", x => x.Id);
                    table.ForeignKey(
                        name: "FK_TravelExpenses_TravelOrders_TravelOrderId",
                        column: x => x.TravelOrderId,
                        principalTable: "TravelOrders",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // DocumentItems is created after Documents because of its foreign key. Net, Vat and
            // Gross are stored, not computed. VatRate is a required decimal beside the required
            // VatRateCode text. DiscountPercent keeps four decimals. StockItemId,
            // AdvanceDocumentId and the dimension ids are unconstrained.
            migrationBuilder.CreateTable(
                name: "DocumentItems",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AccountNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    AdvanceDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CostCenterId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    DiscountPercent = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Gross = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    LineNo = table.Column<int>(type: "int", nullable: false),
                    Net = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ProjectId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    StockItemId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Unit = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Vat = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    VatRate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    VatRateCode = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentItems", x => x.Id);
                    // Deleting a document deletes its items, and through the next table's key its
                    // payments too.
                    table.ForeignKey(
                        name: "FK_DocumentItems_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Amount is required and AmountEur nullable, so NULL and 0 remain distinct.
            // FxDifference and VatAmount are required. BankLineId, PayingDocumentId,
            // JournalEntryId and VatEntryId are unconstrained.
            migrationBuilder.CreateTable(
                name: "DocumentPayments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Amount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    AmountEur = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                    BankLineId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    BankStatementNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    FxDifference = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Method = table.Column<int>(type: "int", nullable: false),
                    PayingDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    VatAmount = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    VatEntryId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DocumentPayments", x => x.Id);
                    // The cascade removes a document's payments when the document is deleted.
                    table.ForeignKey(
                        name: "FK_DocumentPayments_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The third phase starts here, once every table exists. A unique index makes SQL
            // Server reject any insert or update that repeats its key. Number '100' can exist once
            // per company, so a second '100' in the same company fails while another company may
            // use it.
            migrationBuilder.CreateIndex(
                name: "IX_Accounts_CompanyId_Number",
                table: "Accounts",
                columns: new[] { "CompanyId", "Number" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Activities_CompanyId_Code",
                table: "Activities",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            // This and the other single-column indexes on a foreign key column are non-unique, so
            // a parent may have any number of children. They let finding a parent's children,
            // including the rows a cascade delete removes, use a seek.
            migrationBuilder.CreateIndex(
                name: "IX_AssetClosingLines_AssetClosingId",
                table: "AssetClosingLines",
                column: "AssetClosingId");

            migrationBuilder.CreateIndex(
                name: "IX_AssetMovements_AssetId",
                table: "AssetMovements",
                column: "AssetId");

            migrationBuilder.CreateIndex(
                name: "IX_Assets_CompanyId_InventoryNumber",
                table: "Assets",
                columns: new[] { "CompanyId", "InventoryNumber" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_BankLines_BankStatementId",
                table: "BankLines",
                column: "BankStatementId");

            // This index is not unique, so two rules of one company may share a SequenceNo.
            // Because CompanyId leads, a query on CompanyId alone can seek here, while one on
            // SequenceNo alone cannot.
            migrationBuilder.CreateIndex(
                name: "IX_BankRules_CompanyId_SequenceNo",
                table: "BankRules",
                columns: new[] { "CompanyId", "SequenceNo" });

            // This index is not unique, so the same statement Number can occur twice for one bank
            // account.
            migrationBuilder.CreateIndex(
                name: "IX_BankStatements_CompanyId_BankAccountId_Number",
                table: "BankStatements",
                columns: new[] { "CompanyId", "BankAccountId", "Number" });

            migrationBuilder.CreateIndex(
                name: "IX_CashRegisters_CompanyId_Code",
                table: "CashRegisters",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            // Findings of one run are reached here by RunId and SequenceNo. The index is not
            // unique, so two findings may share a sequence number.
            migrationBuilder.CreateIndex(
                name: "IX_ControlFindings_RunId_SequenceNo",
                table: "ControlFindings",
                columns: new[] { "RunId", "SequenceNo" });

            // This index is not unique and includes the nullable EntityId. Rows with a NULL
            // EntityId are indexed too, and duplicates are accepted.
            migrationBuilder.CreateIndex(
                name: "IX_ControlIgnores_CompanyId_Code_EntityId",
                table: "ControlIgnores",
                columns: new[] { "CompanyId", "Code", "EntityId" });

            migrationBuilder.CreateIndex(
                name: "IX_CostCenters_CompanyId_Code",
                table: "CostCenters",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_DepreciationRows_AssetId",
                table: "DepreciationRows",
                column: "AssetId");

            // Email logs are found by company and document here, even though DocumentId has no
            // foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_DocumentEmailLogs_CompanyId_DocumentId",
                table: "DocumentEmailLogs",
                columns: new[] { "CompanyId", "DocumentId" });

            migrationBuilder.CreateIndex(
                name: "IX_DocumentItems_DocumentId",
                table: "DocumentItems",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_DocumentPayments_DocumentId",
                table: "DocumentPayments",
                column: "DocumentId");

            // This index is not unique, so the schema allows two documents of one company and Type
            // with the same Number.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_CompanyId_Type_Number",
                table: "Documents",
                columns: new[] { "CompanyId", "Type", "Number" });

            // Besides lookups by partner, this index lets the SetNull action find the documents of
            // a deleted partner.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_PartnerId",
                table: "Documents",
                column: "PartnerId");

            // SearchKey is indexed alone without CompanyId, so a seek spans all companies'
            // documents. A LIKE pattern with a leading wildcard cannot use it.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_SearchKey",
                table: "Documents",
                column: "SearchKey");

            migrationBuilder.CreateIndex(
                name: "IX_Employees_CompanyId_Code",
                table: "Employees",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            // The unique key on company, date and currency means loading a second rate for the
            // same day fails with a duplicate-key error.
            migrationBuilder.CreateIndex(
                name: "IX_ExchangeRates_CompanyId_Date_Currency",
                table: "ExchangeRates",
                columns: new[] { "CompanyId", "Date", "Currency" },
                unique: true);

            // This index is not unique, so nothing stops two FiscalYears rows with the same Year
            // for one company.
            migrationBuilder.CreateIndex(
                name: "IX_FiscalYears_CompanyId",
                table: "FiscalYears",
                column: "CompanyId");

            migrationBuilder.CreateIndex(
                name: "IX_InstalmentPlans_CompanyId_Number",
                table: "InstalmentPlans",
                columns: new[] { "CompanyId", "Number" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Instalments_PlanId",
                table: "Instalments",
                column: "PlanId");

            migrationBuilder.CreateIndex(
                name: "IX_Inventories_CompanyId_AsOf",
                table: "Inventories",
                columns: new[] { "CompanyId", "AsOf" });

            migrationBuilder.CreateIndex(
                name: "IX_InventoryItems_InventoryId",
                table: "InventoryItems",
                column: "InventoryId");

            // This index is not unique, so the database does not prevent a repeated entry Number
            // within one company and fiscal year.
            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries",
                columns: new[] { "CompanyId", "FiscalYear", "Number" });

            // AccountNumber is indexed alone because JournalLines has no CompanyId, so a seek
            // returns matching lines of every company.
            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_AccountNumber",
                table: "JournalLines",
                column: "AccountNumber");

            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_CostCenterId",
                table: "JournalLines",
                column: "CostCenterId");

            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_JournalEntryId",
                table: "JournalLines",
                column: "JournalEntryId");

            // JournalLines indexes CostCenterId and ProjectId but not ActivityId or EmployeeId.
            migrationBuilder.CreateIndex(
                name: "IX_JournalLines_ProjectId",
                table: "JournalLines",
                column: "ProjectId");

            // One notes document per company and Year; a second insert for the same year fails.
            migrationBuilder.CreateIndex(
                name: "IX_NotesDocuments_CompanyId_Year",
                table: "NotesDocuments",
                columns: new[] { "CompanyId", "Year" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_NotesItems_NotesDocumentId",
                table: "NotesItems",
                column: "NotesDocumentId");

            // The four-column unique key lets one code repeat across document types and years but
            // not within one company, type and year.
            migrationBuilder.CreateIndex(
                name: "IX_NumberSeries_CompanyId_DocumentType_Year_Code",
                table: "NumberSeries",
                columns: new[] { "CompanyId", "DocumentType", "Year", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_OffsetAgreementLines_AgreementId",
                table: "OffsetAgreementLines",
                column: "AgreementId");

            migrationBuilder.CreateIndex(
                name: "IX_OffsetAgreements_CompanyId_Number",
                table: "OffsetAgreements",
                columns: new[] { "CompanyId", "Number" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Partners_CompanyId_Code",
                table: "Partners",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            // Like the Documents SearchKey index, this one omits CompanyId, so a seek spans all
            // companies' partners.
            migrationBuilder.CreateIndex(
                name: "IX_Partners_SearchKey",
                table: "Partners",
                column: "SearchKey");

            migrationBuilder.CreateIndex(
                name: "IX_PaymentOrderLines_PaymentOrderId",
                table: "PaymentOrderLines",
                column: "PaymentOrderId");

            // One posting rule per company and DocumentType.
            migrationBuilder.CreateIndex(
                name: "IX_PostingRules_CompanyId_DocumentType",
                table: "PostingRules",
                columns: new[] { "CompanyId", "DocumentType" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Projects_CompanyId_Code",
                table: "Projects",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ReminderDocuments_ReminderId",
                table: "ReminderDocuments",
                column: "ReminderId");

            migrationBuilder.CreateIndex(
                name: "IX_ServiceItems_CompanyId_Code",
                table: "ServiceItems",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SmallAssets_CompanyId_InventoryNumber",
                table: "SmallAssets",
                columns: new[] { "CompanyId", "InventoryNumber" },
                unique: true);

            // This index is not unique, so closings of one company may repeat a ClosedThrough
            // date.
            migrationBuilder.CreateIndex(
                name: "IX_StockClosings_CompanyId_ClosedThrough",
                table: "StockClosings",
                columns: new[] { "CompanyId", "ClosedThrough" });

            migrationBuilder.CreateIndex(
                name: "IX_StockInventories_CompanyId_AsOf",
                table: "StockInventories",
                columns: new[] { "CompanyId", "AsOf" });

            migrationBuilder.CreateIndex(
                name: "IX_StockInventoryLines_StockInventoryId",
                table: "StockInventoryLines",
                column: "StockInventoryId");

            migrationBuilder.CreateIndex(
                name: "IX_StockItems_CompanyId_Code",
                table: "StockItems",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_StockItems_SearchKey",
                table: "StockItems",
                column: "SearchKey");

            migrationBuilder.CreateIndex(
                name: "IX_StockMovementLines_StockMovementId",
                table: "StockMovementLines",
                column: "StockMovementId");

            // This index is not unique, so two movements of one company may share a Number.
            migrationBuilder.CreateIndex(
                name: "IX_StockMovements_CompanyId_Number",
                table: "StockMovements",
                columns: new[] { "CompanyId", "Number" });

            migrationBuilder.CreateIndex(
                name: "IX_SzcpTemplateItems_SzcpTemplateId",
                table: "SzcpTemplateItems",
                column: "SzcpTemplateId");

            migrationBuilder.CreateIndex(
                name: "IX_SzcpTemplates_CompanyId_Code",
                table: "SzcpTemplates",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_TravelExpenses_TravelOrderId",
                table: "TravelExpenses",
                column: "TravelOrderId");

            migrationBuilder.CreateIndex(
                name: "IX_TravelOrders_CompanyId_Number",
                table: "TravelOrders",
                columns: new[] { "CompanyId", "Number" },
                unique: true);

            // This index is not unique, so several trips of one vehicle on the same Date are
            // allowed; it orders them by company, vehicle and date.
            migrationBuilder.CreateIndex(
                name: "IX_TripLogs_CompanyId_VehicleId_Date",
                table: "TripLogs",
                columns: new[] { "CompanyId", "VehicleId", "Date" });

            // The only global unique index: an Email may appear once in Users across all
            // companies, and equality follows the column's collation.
            migrationBuilder.CreateIndex(
                name: "IX_Users_Email",
                table: "Users",
                column: "Email",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_ValuableMovements_CompanyId_Date",
                table: "ValuableMovements",
                columns: new[] { "CompanyId", "Date" });

            migrationBuilder.CreateIndex(
                name: "IX_ValuableTypes_CompanyId_Code",
                table: "ValuableTypes",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            // Unique per company, so each VatClosings SequenceNo can occur once per company.
            migrationBuilder.CreateIndex(
                name: "IX_VatClosings_CompanyId_SequenceNo",
                table: "VatClosings",
                columns: new[] { "CompanyId", "SequenceNo" },
                unique: true);

            // Unlike the VatClosings index, this one is not unique, so VatSummaryClosings
            // SequenceNo values may repeat.
            migrationBuilder.CreateIndex(
                name: "IX_VatSummaryClosings_CompanyId_SequenceNo",
                table: "VatSummaryClosings",
                columns: new[] { "CompanyId", "SequenceNo" });

            migrationBuilder.CreateIndex(
                name: "IX_Vehicles_CompanyId_Plate",
                table: "Vehicles",
                columns: new[] { "CompanyId", "Plate" },
                unique: true);

            // This last index makes a warehouse Code unique per company; Down needs no counterpart
            // because dropping Warehouses removes it.
            migrationBuilder.CreateIndex(
                name: "IX_Warehouses_CompanyId_Code",
                table: "Warehouses",
                columns: new[] { "CompanyId", "Code" },
                unique: true);
        }
    }
}
