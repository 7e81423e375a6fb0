/*
 * Evolves the PostgreSQL schema behind AppDbContext as one Entity Framework Core migration. Up
 * adds columns to twelve existing tables, creates five new tables, replaces one VatRates index
 * with a composite one and links TripClosings to Vehicles. Down undoes those steps in roughly
 * reverse order: the foreign key comes off before the column it guards, and the old single-column
 * VatRates index returns only after the composite one is gone. No step copies or transforms data,
 * so Down discards whatever was stored in the dropped tables and columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261017005235_Integracia20261017")]
    public partial class Integracia20261017 : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This key is removed first so that no constraint still points at
            // TripClosings.VehicleId when that column and its index are dropped further down. It
            // mirrors Up, which adds the key as its last step.
            migrationBuilder.DropForeignKey(
                name: "FK_TripClosings_Vehicles_VehicleId",
                table: "TripClosings");

            // Dropping the tables that Up created removes all their rows. No other table's foreign
            // key in this migration refers to any of these five, so their drop order is free.
            migrationBuilder.DropTable(
                name: "AccountingClosings");

            // ControlFixes is the only new table with a foreign key. Dropping it also removes that
            // key to ControlRuns and IX_ControlFixes_RunId, so neither needs its own step, and
            // ControlRuns rows are left untouched.
            migrationBuilder.DropTable(
                name: "ControlFixes");

            migrationBuilder.DropTable(
                name: "IncomeTaxLosses");

            migrationBuilder.DropTable(
                name: "ReminderSettings");

            migrationBuilder.DropTable(
                name: "TravelRatePeriods");

            // The composite index is dropped here, and the plain CompanyId index that Up removed
            // is recreated at the end of Down.
            migrationBuilder.DropIndex(
                name: "IX_VatRates_CompanyId_Code_ValidFrom",
                table: "VatRates");

            // This index was created in Up only to back the VehicleId foreign key, and it goes
            // before the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_TripClosings_VehicleId",
                table: "TripClosings");

            // The three VatRates account columns are nullable text, so dropping them loses only
            // the values written since Up ran.
            migrationBuilder.DropColumn(
                name: "InputAccount",
                table: "VatRates");

            migrationBuilder.DropColumn(
                name: "OutputAccount",
                table: "VatRates");

            migrationBuilder.DropColumn(
                name: "UnclaimedAccount",
                table: "VatRates");

            // ValidFrom and VehicleId leave TripClosings only after the foreign key and index on
            // VehicleId are already gone.
            migrationBuilder.DropColumn(
                name: "ValidFrom",
                table: "TripClosings");

            migrationBuilder.DropColumn(
                name: "VehicleId",
                table: "TripClosings");

            migrationBuilder.DropColumn(
                name: "SettledCalculationJson",
                table: "TravelOrders");

            // Version and IsSystem were filled with 0 and false for pre-existing rows. Any values
            // written later are lost here.
            migrationBuilder.DropColumn(
                name: "Version",
                table: "NumberSeries");

            migrationBuilder.DropColumn(
                name: "IsSystem",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "VatRateCode",
                table: "InstalmentPlans");

            // All five IncomeTaxReturns columns are dropped together, including the two Json text
            // columns.
            migrationBuilder.DropColumn(
                name: "DisabledEmployeesShare",
                table: "IncomeTaxReturns");

            migrationBuilder.DropColumn(
                name: "LossDeductionsJson",
                table: "IncomeTaxReturns");

            migrationBuilder.DropColumn(
                name: "MinimumTaxCreditsJson",
                table: "IncomeTaxReturns");

            migrationBuilder.DropColumn(
                name: "MinimumTaxDifference",
                table: "IncomeTaxReturns");

            migrationBuilder.DropColumn(
                name: "MinimumTaxExemption",
                table: "IncomeTaxReturns");

            migrationBuilder.DropColumn(
                name: "TaxApplied",
                table: "DepreciationRows");

            // Codes, From and To are dropped together, so ControlRuns returns to having no stored
            // code list or date range.
            migrationBuilder.DropColumn(
                name: "Codes",
                table: "ControlRuns");

            migrationBuilder.DropColumn(
                name: "From",
                table: "ControlRuns");

            migrationBuilder.DropColumn(
                name: "To",
                table: "ControlRuns");

            // FixId has no constraint, so it can be dropped without touching ControlFixes, which
            // is already gone by this point.
            migrationBuilder.DropColumn(
                name: "FixId",
                table: "ControlFindings");

            migrationBuilder.DropColumn(
                name: "AmountEur",
                table: "BankLines");

            migrationBuilder.DropColumn(
                name: "ExchangeRate",
                table: "BankLines");

            // The three opening-depreciation columns on Assets are dropped last among the columns.
            // They have no index or key depending on them.
            migrationBuilder.DropColumn(
                name: "OpeningAccountingDepreciation",
                table: "Assets");

            migrationBuilder.DropColumn(
                name: "OpeningDepreciationYear",
                table: "Assets");

            migrationBuilder.DropColumn(
                name: "OpeningTaxDepreciation",
                table: "Assets");

            // This index is recreated only after the composite index is dropped, giving VatRates
            // back the non-unique CompanyId index it had before Up.
            migrationBuilder.CreateIndex(
                name: "IX_VatRates_CompanyId",
                table: "VatRates",
                column: "CompanyId");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The composite index created later starts with CompanyId, so a B-tree on it can serve
            // lookups by CompanyId alone. This single-column index is dropped because of that.
            migrationBuilder.DropIndex(
                name: "IX_VatRates_CompanyId",
                table: "VatRates");

            // These nullable text columns need no default: existing VatRates rows get null in each
            // account column.
            migrationBuilder.AddColumn<string>(
                name: "InputAccount",
                table: "VatRates",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "OutputAccount",
                table: "VatRates",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "UnclaimedAccount",
                table: "VatRates",
                type: "text",
                nullable: true);

            // Both TripClosings columns are nullable, so existing rows hold a null VehicleId. The
            // foreign key added at the end of Up accepts null. DateOnly maps to date, with no time
            // part.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ValidFrom",
                table: "TripClosings",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "VehicleId",
                table: "TripClosings",
                type: "uuid",
                nullable: true);

            // The calculation is stored as plain text. The database does not check that it is
            // valid JSON.
            migrationBuilder.AddColumn<string>(
                name: "SettledCalculationJson",
                table: "TravelOrders",
                type: "text",
                nullable: true);

            // A non-nullable column added to a table that may already hold rows needs a default.
            // Every existing NumberSeries row starts at Version 0, and every JournalEntries row
            // starts with IsSystem false.
            migrationBuilder.AddColumn<int>(
                name: "Version",
                table: "NumberSeries",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<bool>(
                name: "IsSystem",
                table: "JournalEntries",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // VatRateCode is free text with no foreign key, so the database does not check it
            // against VatRates.Code.
            migrationBuilder.AddColumn<string>(
                name: "VatRateCode",
                table: "InstalmentPlans",
                type: "text",
                nullable: true);

            // Existing IncomeTaxReturns rows get false here, the given default string in both Json
            // columns, and 0 in MinimumTaxDifference. MinimumTaxExemption stays null.
            migrationBuilder.AddColumn<bool>(
                name: "DisabledEmployeesShare",
                table: "IncomeTaxReturns",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "LossDeductionsJson",
                table: "IncomeTaxReturns",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "MinimumTaxCreditsJson",
                table: "IncomeTaxReturns",
                type: "text",
                nullable: false,
                defaultValue: "");

            // numeric(18,4) holds 18 digits, 4 of them after the point, so the largest value is
            // 99,999,999,999,999.9999. A value such as 1.23456 is stored rounded to 1.2346.
            migrationBuilder.AddColumn<decimal>(
                name: "MinimumTaxDifference",
                table: "IncomeTaxReturns",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<string>(
                name: "MinimumTaxExemption",
                table: "IncomeTaxReturns",
                type: "text",
                nullable: true);

            // Every depreciation row that already exists gets TaxApplied false.
            migrationBuilder.AddColumn<bool>(
                name: "TaxApplied",
                table: "DepreciationRows",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // ControlRuns gains a nullable code list and a nullable From–To date range. Older runs
            // keep null in all three, and no check makes From precede To.
            migrationBuilder.AddColumn<string>(
                name: "Codes",
                table: "ControlRuns",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<DateOnly>(
                name: "From",
                table: "ControlRuns",
                type: "date",
                nullable: true);

            migrationBuilder.AddColumn<DateOnly>(
                name: "To",
                table: "ControlRuns",
                type: "date",
                nullable: true);

            // FixId is a plain uuid with no foreign key, so the database does not ensure it names
            // an existing ControlFixes row. The same holds for ControlFixes.FindingId in the other
            // direction.
            migrationBuilder.AddColumn<Guid>(
                name: "FixId",
                table: "ControlFindings",
                type: "uuid",
                nullable: true);

            // Both BankLines columns are nullable, so existing lines have neither a EUR amount nor
            // a rate. With scale 4, a rate of 1.08567 is stored as 1.0857.
            migrationBuilder.AddColumn<decimal>(
                name: "AmountEur",
                table: "BankLines",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "ExchangeRate",
                table: "BankLines",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);

            // Existing assets start with both opening depreciation amounts at 0 and a null
            // OpeningDepreciationYear.
            migrationBuilder.AddColumn<decimal>(
                name: "OpeningAccountingDepreciation",
                table: "Assets",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<int>(
                name: "OpeningDepreciationYear",
                table: "Assets",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "OpeningTaxDepreciation",
                table: "Assets",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: false,
                defaultValue: 0m);

            // Each new table gets a uuid primary key and a required CompanyId. No foreign key or
            // index on CompanyId is declared for any of them. DateTime maps to timestamp without
            // time zone, so stored times carry no offset.
            migrationBuilder.CreateTable(
                name: "AccountingClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ClosedThrough = table.Column<DateOnly>(type: "date", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CancelledAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    EntryCount = table.Column<int>(type: "integer", nullable: false),
                    ClosedBy = table.Column<string>(type: "text", nullable: false),
                    Note = table.Column<string>(type: "text", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AccountingClosings", x => x.Id);
                });

            // Each fix keeps a required Before and After text snapshot. Its links to an entity, a
            // document number and a journal entry are optional and not backed by foreign keys.
            migrationBuilder.CreateTable(
                name: "ControlFixes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    FindingId = table.Column<Guid>(type: "uuid", nullable: false),
                    RunId = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    EntityType = table.Column<string>(type: "text", nullable: false),
                    EntityId = table.Column<Guid>(type: "uuid", nullable: true),
                    DocumentNumber = table.Column<string>(type: "text", nullable: true),
                    Before = table.Column<string>(type: "text", nullable: false),
                    After = table.Column<string>(type: "text", nullable: false),
                    JournalEntryId = table.Column<Guid>(type: "uuid", nullable: true),
                    FixedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    FixedBy = table.Column<string>(type: "text", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ControlFixes", x => x.Id);
                    // RunId is non-nullable, so every fix belongs to exactly one run. Cascade
                    // means deleting a ControlRuns row also deletes all ControlFixes rows that
                    // name it.
                    table.ForeignKey(
                        name: "FK_ControlFixes_ControlRuns_RunId",
                        column: x => x.RunId,
                        principalTable: "ControlRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // There is no unique constraint on Year or on CompanyId with Year, so several loss
            // rows for the same company and year can coexist.
            migrationBuilder.CreateTable(
                name: "IncomeTaxLosses",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Year = table.Column<int>(type: "integer", nullable: false),
                    Amount = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    Note = table.Column<string>(type: "text", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncomeTaxLosses", x => x.Id);
                });

            // InterestMode is stored as a plain integer. No constraint keeps MinDays, MaxLevel,
            // IntervalDays or the due-day counts in any range, and nothing limits a company to a
            // single settings row.
            migrationBuilder.CreateTable(
                name: "ReminderSettings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    MinDays = table.Column<int>(type: "integer", nullable: false),
                    MinAmount = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    MaxLevel = table.Column<int>(type: "integer", nullable: false),
                    IntervalDays = table.Column<int>(type: "integer", nullable: false),
                    DueDays = table.Column<int>(type: "integer", nullable: false),
                    PenaltyDueDays = table.Column<int>(type: "integer", nullable: false),
                    InterestMode = table.Column<int>(type: "integer", nullable: false),
                    Commercial = table.Column<bool>(type: "boolean", nullable: false),
                    TextLevel1 = table.Column<string>(type: "text", nullable: true),
                    TextLevel2 = table.Column<string>(type: "text", nullable: true),
                    TextLevel3 = table.Column<string>(type: "text", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ReminderSettings", x => x.Id);
                });

            // Rates are stored per ValidFrom date, but no unique constraint or index covers
            // CompanyId with ValidFrom. Two periods starting on the same day are therefore
            // allowed.
            migrationBuilder.CreateTable(
                name: "TravelRatePeriods",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    MealAllowance12To18 = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    MealAllowance5To12 = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    MealAllowanceOver18 = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    Source = table.Column<string>(type: "text", nullable: false),
                    ValidFrom = table.Column<DateOnly>(type: "date", nullable: false),
                    VehicleRatePerKmCar = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    VehicleRatePerKmMotorcycle = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TravelRatePeriods", x => x.Id);
                });

            // The index is non-unique, so duplicate CompanyId, Code and ValidFrom combinations
            // remain possible. Code and ValidFrom are not added here, so they must already exist
            // on VatRates. Because CompanyId leads, a lookup by CompanyId, or by CompanyId and
            // Code, can use the index.
            migrationBuilder.CreateIndex(
                name: "IX_VatRates_CompanyId_Code_ValidFrom",
                table: "VatRates",
                columns: new[] { "CompanyId", "Code", "ValidFrom" });

            // This index is created before the foreign key it supports. PostgreSQL does not index
            // referencing columns on its own.
            migrationBuilder.CreateIndex(
                name: "IX_TripClosings_VehicleId",
                table: "TripClosings",
                column: "VehicleId");

            // Without this index, each cascade from a deleted ControlRuns row would have to scan
            // ControlFixes to find the matching RunId values.
            migrationBuilder.CreateIndex(
                name: "IX_ControlFixes_RunId",
                table: "ControlFixes",
                column: "RunId");

            // No onDelete is given, so EF's default ReferentialAction.NoAction applies. Deleting a
            // Vehicle that a TripClosings row still references fails, while rows with a null
            // VehicleId are not checked. The key is added last, after its column and index exist.
            migrationBuilder.AddForeignKey(
                name: "FK_TripClosings_Vehicles_VehicleId",
                table: "TripClosings",
                column: "VehicleId",
                principalTable: "Vehicles",
                principalColumn: "Id");
        }
    }
}
