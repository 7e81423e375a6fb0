#pragma warning disable CA1814 // EF migrations are expressed as arrays; jagged arrays are worse EF tooling
#pragma warning disable MA0048
#pragma warning disable MA0051

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <summary>
    /// One additive column:
    ///
    /// <list type="bullet">
    /// <item><description>
    /// <c>Users.SecurityStamp</c> — the token's "ver" claim. Changes
    /// on "sign out everywhere" and on a demo wipe, and an already-issued token that no longer matches it
    /// is treated as signed-out.
    /// </description></item>
    /// </list>
    ///
    /// NOT NULL with the empty string as default: existing rows stay valid without a backfill.
    /// </summary>
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261017082937_SecurityStampAndPostingConcurrency")]
    public partial class SecurityStampAndPostingConcurrency : Migration
    {
        /// <summary>
        /// Called when applying the migration.
        /// </summary>
        /// <param name="migrationBuilder">The migration builder.</param>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "SecurityStamp",
                table: "Users",
                type: "text",
                nullable: false,
                defaultValue: "");
        }

        /// <summary>
        /// Called when reverting the migration.
        /// </summary>
        /// <param name="migrationBuilder">The migration builder.</param>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "SecurityStamp",
                table: "Users");
        }
    }
}
