/*
 * Applies a schema change to a SQLite database through Entity Framework Core, creating one table
 * for property definitions and one for their assignments to targets. Up creates both tables and
 * then their indexes, and Down drops both tables, which also removes their indexes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014091718_Properties")]
    public partial class Properties : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Guid columns are stored as TEXT because SQLite has no native GUID type. No foreign
            // key ties PropertyId to PropertyDefinitions.
            migrationBuilder.CreateTable(
                name: "PropertyAssignments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    PropertyId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Scope = table.Column<int>(type: "INTEGER", nullable: false),
                    TargetId = table.Column<Guid>(type: "TEXT", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The Id column alone is the key, so the same property can be assigned to the
                    // same target more than once.
                    table.PrimaryKey("PK_PropertyAssignments", x => x.Id);
                });

            // IsActive is stored as INTEGER because SQLite has no boolean type.
            migrationBuilder.CreateTable(
                name: "PropertyDefinitions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    Scope = table.Column<int>(type: "INTEGER", nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PropertyDefinitions", x => x.Id);
                });

            // This index is not unique, so one target can hold many assignments. Its column order
            // lets it also serve queries filtering by CompanyId alone, or by CompanyId and Scope.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyAssignments_CompanyId_Scope_TargetId",
                table: "PropertyAssignments",
                columns: new[] { "CompanyId", "Scope", "TargetId" });

            migrationBuilder.CreateIndex(
                name: "IX_PropertyAssignments_PropertyId",
                table: "PropertyAssignments",
                column: "PropertyId");

            // Each company can use a code only once per scope. For example, code "X" may exist in
            // scopes 1 and 2 of the same company, but not twice in scope 1.
            migrationBuilder.CreateIndex(
                name: "IX_PropertyDefinitions_CompanyId_Scope_Code",
                table: "PropertyDefinitions",
                columns: new[] { "CompanyId", "Scope", "Code" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // With no foreign key between the tables, either drop order works.
            migrationBuilder.DropTable(
                name: "PropertyAssignments");

            migrationBuilder.DropTable(
                name: "PropertyDefinitions");
        }
    }
}
