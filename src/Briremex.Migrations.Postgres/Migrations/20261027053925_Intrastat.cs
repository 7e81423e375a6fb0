/*
 * Extends three tables with twelve columns in Up: five on StockItems, four on Documents and three
 * on Companies. Down drops those same twelve columns, which returns the schema to its earlier
 * shape but discards any values stored in them. None of the added columns has an index, a foreign
 * key or a check constraint, so the columns don't depend on each other and can be added or dropped
 * in any order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Briremex.Migrations.Postgres.Migrations;

[DbContext(typeof(global::Briremex.Api.Data.AppDbContext))]
[MigrationAttribute("20261027053925_Intrastat")]
public partial class Intrastat : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The StockItems columns are all nullable, so existing rows simply get NULL and no default
        // is needed; character varying(8) makes PostgreSQL reject any value longer than 8
        // characters.
        migrationBuilder.AddColumn<string>(
            name: "CnCode",
            table: "StockItems",
            type: "character varying(8)",
            maxLength: 8,
            nullable: true);

        // numeric(18,4) allows 14 digits before the point and 4 after, so a weight of 1.23456 is
        // stored as 1.2346.
        migrationBuilder.AddColumn<decimal>(
            name: "NetWeightKg",
            table: "StockItems",
            type: "numeric(18,4)",
            precision: 18,
            scale: 4,
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "OriginCountry",
            table: "StockItems",
            type: "character varying(2)",
            maxLength: 2,
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "SupplementaryUnit",
            table: "StockItems",
            type: "character varying(10)",
            maxLength: 10,
            nullable: true);

        // Nullability here is separate from SupplementaryUnit, so the schema allows a factor
        // without a unit or a unit without a factor.
        migrationBuilder.AddColumn<decimal>(
            name: "SupplementaryUnitFactor",
            table: "StockItems",
            type: "numeric(18,4)",
            precision: 18,
            scale: 4,
            nullable: true);

        migrationBuilder.AddColumn<string>(
            name: "IntrastatDeliveryTerms",
            table: "Documents",
            type: "character varying(3)",
            maxLength: 3,
            nullable: true);

        // Adding a NOT NULL column to a table that already has rows needs a default; defaultValue
        // false fills every existing document, and without it the ALTER would fail on a non-empty
        // table.
        migrationBuilder.AddColumn<bool>(
            name: "IntrastatExcluded",
            table: "Documents",
            type: "boolean",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<string>(
            name: "IntrastatTransactionKind",
            table: "Documents",
            type: "character varying(2)",
            maxLength: 2,
            nullable: true);

        // Stored as a plain nullable integer with no constraint, so the database accepts any int
        // value.
        migrationBuilder.AddColumn<int>(
            name: "IntrastatTransportMode",
            table: "Documents",
            type: "integer",
            nullable: true);

        // Existing companies receive 0 through defaultValue 0m, which is what keeps this NOT NULL
        // column valid for rows created before the migration.
        migrationBuilder.AddColumn<decimal>(
            name: "IntrastatArrivalThreshold",
            table: "Companies",
            type: "numeric(18,4)",
            precision: 18,
            scale: 4,
            nullable: false,
            defaultValue: 0m);

        migrationBuilder.AddColumn<decimal>(
            name: "IntrastatDispatchThreshold",
            table: "Companies",
            type: "numeric(18,4)",
            precision: 18,
            scale: 4,
            nullable: false,
            defaultValue: 0m);

        // Every existing company starts with false because of the default.
        migrationBuilder.AddColumn<bool>(
            name: "IntrastatEnabled",
            table: "Companies",
            type: "boolean",
            nullable: false,
            defaultValue: false);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping a column deletes its data, so running Down and then Up again brings the columns
        // back empty or with their defaults, not with their earlier values.
        migrationBuilder.DropColumn(
            name: "CnCode",
            table: "StockItems");

        migrationBuilder.DropColumn(
            name: "NetWeightKg",
            table: "StockItems");

        migrationBuilder.DropColumn(
            name: "OriginCountry",
            table: "StockItems");

        migrationBuilder.DropColumn(
            name: "SupplementaryUnit",
            table: "StockItems");

        migrationBuilder.DropColumn(
            name: "SupplementaryUnitFactor",
            table: "StockItems");

        migrationBuilder.DropColumn(
            name: "IntrastatDeliveryTerms",
            table: "Documents");

        migrationBuilder.DropColumn(
            name: "IntrastatExcluded",
            table: "Documents");

        migrationBuilder.DropColumn(
            name: "IntrastatTransactionKind",
            table: "Documents");

        migrationBuilder.DropColumn(
            name: "IntrastatTransportMode",
            table: "Documents");

        migrationBuilder.DropColumn(
            name: "IntrastatArrivalThreshold",
            table: "Companies");

        migrationBuilder.DropColumn(
            name: "IntrastatDispatchThreshold",
            table: "Companies");

        migrationBuilder.DropColumn(
            name: "IntrastatEnabled",
            table: "Companies");
    }
}
