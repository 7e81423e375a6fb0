/*
 * Extends the schema with organizations and login tokens, and can undo the change. Up adds
 * nullable columns to Users and Companies, creates the LoginTokens and Organizations tables,
 * indexes the key columns, and then links Users and Companies to Organizations. Up creates each
 * table before any key points at it. Down reverses Up, dropping the Organizations keys before the
 * Organizations table and the indexes before their columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014224207_OrganizationsAndLoginTokens")]
public partial class OrganizationsAndLoginTokens : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The new Users columns are nullable, so existing rows need no value. The timestamp
        // without time zone type stores no offset, so callers must agree on which clock the values
        // use.
        migrationBuilder.AddColumn<DateTime>(
            name: "EmailConfirmedAt",
            table: "Users",
            type: "timestamp without time zone",
            nullable: true);

        migrationBuilder.AddColumn<DateTime>(
            name: "LastLoginAt",
            table: "Users",
            type: "timestamp without time zone",
            nullable: true);

        // OrganizationId is nullable on both tables, so existing users and companies stay valid
        // with no organization. A null value is not checked against the foreign key added later.
        migrationBuilder.AddColumn<Guid>(
            name: "OrganizationId",
            table: "Users",
            type: "uuid",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "OrganizationId",
            table: "Companies",
            type: "uuid",
            nullable: true);

        // Each token row belongs to one user, and the cascade deletes a user's tokens along with
        // the user. UsedAt is the only nullable column in the table.
        migrationBuilder.CreateTable(
            name: "LoginTokens",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                UserId = table.Column<Guid>(type: "uuid", nullable: false),
                TokenHash = table.Column<string>(type: "text", nullable: false),
                Purpose = table.Column<int>(type: "integer", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                ExpiresAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                UsedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_LoginTokens", x => x.Id);
                table.ForeignKey(
                    name: "FK_LoginTokens_Users_UserId",
                    column: x => x.UserId,
                    principalTable: "Users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Organizations is created before the AddForeignKey calls below, which need the table to
        // exist.
        migrationBuilder.CreateTable(
            name: "Organizations",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                Name = table.Column<string>(type: "text", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Organizations", x => x.Id);
            });

        // These three indexes cover the foreign key columns, so lookups and joins by organization
        // or user avoid a full table scan.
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

        // No onDelete is given, so MigrationBuilder defaults to NoAction. Deleting an organization
        // that a company or user still references fails.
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
        // Both foreign keys are dropped first, because PostgreSQL refuses to drop the
        // Organizations table while other tables still reference it.
        migrationBuilder.DropForeignKey(
            name: "FK_Companies_Organizations_OrganizationId",
            table: "Companies");

        migrationBuilder.DropForeignKey(
            name: "FK_Users_Organizations_OrganizationId",
            table: "Users");

        // Dropping LoginTokens also removes its primary key, its index and its foreign key, and
        // discards every stored token.
        migrationBuilder.DropTable(
            name: "LoginTokens");

        migrationBuilder.DropTable(
            name: "Organizations");

        migrationBuilder.DropIndex(
            name: "IX_Users_OrganizationId",
            table: "Users");

        migrationBuilder.DropIndex(
            name: "IX_Companies_OrganizationId",
            table: "Companies");

        // Dropping these columns discards the confirmation times, the login times and the
        // organization links, so Up run again starts them all as null.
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
