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
            migrationBuilder.DropForeignKey(
                name: "FK_TripClosings_Vehicles_VehicleId",
                table: "TripClosings");

            migrationBuilder.DropTable(
                name: "AccountingClosings");

            migrationBuilder.DropTable(
                name: "ControlFixes");

            migrationBuilder.DropTable(
                name: "IncomeTaxLosses");

            migrationBuilder.DropTable(
                name: "ReminderSettings");

            migrationBuilder.DropTable(
                name: "TravelRatePeriods");

            migrationBuilder.DropIndex(
                name: "IX_VatRates_CompanyId_Code_ValidFrom",
                table: "VatRates");

            migrationBuilder.DropIndex(
                name: "IX_TripClosings_VehicleId",
                table: "TripClosings");

            migrationBuilder.DropColumn(
                name: "InputAccount",
                table: "VatRates");

            migrationBuilder.DropColumn(
                name: "OutputAccount",
                table: "VatRates");

            migrationBuilder.DropColumn(
                name: "UnclaimedAccount",
                table: "VatRates");

            migrationBuilder.DropColumn(
                name: "ValidFrom",
                table: "TripClosings");

            migrationBuilder.DropColumn(
                name: "VehicleId",
                table: "TripClosings");

            migrationBuilder.DropColumn(
                name: "SettledCalculationJson",
                table: "TravelOrders");

            migrationBuilder.DropColumn(
                name: "Version",
                table: "NumberSeries");

            migrationBuilder.DropColumn(
                name: "IsSystem",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "VatRateCode",
                table: "InstalmentPlans");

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

            migrationBuilder.DropColumn(
                name: "Codes",
                table: "ControlRuns");

            migrationBuilder.DropColumn(
                name: "From",
                table: "ControlRuns");

            migrationBuilder.DropColumn(
                name: "To",
                table: "ControlRuns");

            migrationBuilder.DropColumn(
                name: "FixId",
                table: "ControlFindings");

            migrationBuilder.DropColumn(
                name: "AmountEur",
                table: "BankLines");

            migrationBuilder.DropColumn(
                name: "ExchangeRate",
                table: "BankLines");

            migrationBuilder.DropColumn(
                name: "OpeningAccountingDepreciation",
                table: "Assets");

            migrationBuilder.DropColumn(
                name: "OpeningDepreciationYear",
                table: "Assets");

            migrationBuilder.DropColumn(
                name: "OpeningTaxDepreciation",
                table: "Assets");

            migrationBuilder.CreateIndex(
                name: "IX_VatRates_CompanyId",
                table: "VatRates",
                column: "CompanyId");
        }
    }
}
