/*
 * Adds organizations and login tokens to an existing SQL Server schema, and removes them again on
 * rollback. Up adds new nullable columns to Users and Companies, creates the LoginTokens and
 * Organizations tables, indexes the new key columns, and only then adds the foreign keys to
 * Organizations, since that table must exist first. Down runs the same work in reverse: it drops
 * the constraints, then the tables, then the indexes, then the columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014224212_OrganizationsAndLoginTokens")]
public partial class OrganizationsAndLoginTokens : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Each added column is nullable, so existing Users and Companies rows get NULL and need no
        // default value.
        migrationBuilder.AddColumn<DateTime>(
            name: "EmailConfirmedAt",
            table: "Users",
            type: "datetime2",
            nullable: true);

        migrationBuilder.AddColumn<DateTime>(
            name: "LastLoginAt",
            table: "Users",
            type: "datetime2",
            nullable: true);

        // Users and Companies both gain an optional organization link; the constraints that
        // enforce it are added at the end of Up.
        migrationBuilder.AddColumn<Guid>(
            name: "OrganizationId",
            table: "Users",
            type: "uniqueidentifier",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "OrganizationId",
            table: "Companies",
            type: "uniqueidentifier",
            nullable: true);

        // Each token row belongs to exactly one user through UserId, and UsedAt stays NULL until
        // it is set.
        migrationBuilder.CreateTable(
            name: "LoginTokens",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                TokenHash = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Purpose = table.Column<int>(type: "int", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                UsedAt = table.Column<DateTime>(type: "datetime2", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_LoginTokens", x => x.Id);
                // With Cascade, deleting a user also deletes that user's login tokens, so no token
                // can outlive its user.
                table.ForeignKey(
                    name: "FK_LoginTokens_Users_UserId",
                    column: x => x.UserId,
                    principalTable: "Users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        migrationBuilder.CreateTable(
            name: "Organizations",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Name = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Organizations", x => x.Id);
            });

        // These indexes cover the foreign key columns, which keeps lookups by organization or user
        // from scanning the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_Users_OrganizationId",
            table: "Users",
            column: "OrganizationId");

        migrationBuilder.CreateIndex(
            name: "IX_Companies_OrganizationId",
            table: "Companies",
            column: "OrganizationId");

        migrationBuilder.CreateIndex(
            name: "IX_LoginTokens_UserId",
            table: "LoginTokens",
            column: "UserId");

        // No onDelete is given, so EF Core applies NoAction here: an organization still referenced
        // by a company or user cannot be deleted.
        migrationBuilder.AddForeignKey(
            name: "FK_Companies_Organizations_OrganizationId",
            table: "Companies",
            column: "OrganizationId",
            principalTable: "Organizations",
            principalColumn: "Id");

        migrationBuilder.AddForeignKey(
            name: "FK_Users_Organizations_OrganizationId",
            table: "Users",
            column: "OrganizationId",
            principalTable: "Organizations",
            principalColumn: "Id");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The constraints are dropped first because SQL Server won't drop Organizations while
        // other tables still reference it.
        migrationBuilder.DropForeignKey(
            name: "FK_Companies_Organizations_OrganizationId",
            table: "Companies");

        migrationBuilder.DropForeignKey(
            name: "FK_Users_Organizations_OrganizationId",
            table: "Users");

        // Dropping LoginTokens also removes its foreign key to Users, so that key needs no
        // separate drop.
        migrationBuilder.DropTable(
            name: "LoginTokens");

        migrationBuilder.DropTable(
            name: "Organizations");

        // The indexes go before their columns because SQL Server won't drop a column that an index
        // depends on.
        migrationBuilder.DropIndex(
            name: "IX_Users_OrganizationId",
            table: "Users");

        migrationBuilder.DropIndex(
            name: "IX_Companies_OrganizationId",
            table: "Companies");

        // Rolling back discards every stored email confirmation time, last login time and
        // organization link.
        migrationBuilder.DropColumn(
            name: "EmailConfirmedAt",
            table: "Users");

        migrationBuilder.DropColumn(
            name: "LastLoginAt",
            table: "Users");

        migrationBuilder.DropColumn(
            name: "OrganizationId",
            table: "Users");

        migrationBuilder.DropColumn(
            name: "OrganizationId",
            table: "Companies");
    }
}
