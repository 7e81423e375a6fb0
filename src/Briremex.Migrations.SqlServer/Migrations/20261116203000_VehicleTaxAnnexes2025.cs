/*
 * Adds three columns to the Vehicles table in Up and drops the same three in Down, so rolling back
 * removes exactly what applying created.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261116203000_VehicleTaxAnnexes2025")]
    public partial class VehicleTaxAnnexes2025 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable, so rows that already exist need a value; the default false fills them
            // as the column is added.
            migrationBuilder.AddColumn<bool>(
                name: "AirSuspension",
                table: "Vehicles",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // Nullable with no default, so rows that already exist get NULL.
            migrationBuilder.AddColumn<string>(
                name: "BodyCode",
                table: "Vehicles",
                type: "nvarchar(max)",
                nullable: true);

            // decimal(18,4) keeps four digits after the point, for example 110.2500; rows that
            // already exist get NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "PowerKw",
                table: "Vehicles",
                type: "decimal(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping loses any stored values; running Up again brings back the columns with
            // defaults or NULL, not the old data.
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
