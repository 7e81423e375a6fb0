/*
 * Adds three columns to the Vehicles table through an Entity Framework Core migration tied to
 * AppDbContext, and removes them again when rolled back. Up adds a required boolean, a nullable
 * text column and a nullable decimal; Down drops the same three.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261116203000_VehicleTaxAnnexes2025")]
    public partial class VehicleTaxAnnexes2025 : Migration
    {
        public VehicleTaxAnnexes2025()
        {
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for a non-nullable column, so each one gets false.
            migrationBuilder.AddColumn<bool>(
                name: "AirSuspension",
                table: "Vehicles",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "BodyCode",
                table: "Vehicles",
                type: "text",
                nullable: true);

            // numeric(18,4) keeps 14 digits before the point and 4 after, so 110.25 is stored as
            // 110.2500.
            migrationBuilder.AddColumn<decimal>(
                name: "PowerKw",
                table: "Vehicles",
                type: "numeric(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping deletes the stored values. Running Up again resets AirSuspension to false
            // and leaves the other two null.
            migrationBuilder.DropColumn(
                name: "AirSuspension",
                table: "Vehicles");

            migrationBuilder.DropColumn(
                name: "BodyCode",
                table: "Vehicles");

            migrationBuilder.DropColumn(
                name: "PowerKw",
                table: "Vehicles");
        }
    }
}
