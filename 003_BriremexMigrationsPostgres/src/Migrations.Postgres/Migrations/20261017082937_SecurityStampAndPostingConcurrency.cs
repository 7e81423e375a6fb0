#pragma warning disable CA1814 // EF migrations are expressed as arrays; jagged arrays are worse EF tooling
#pragma warning disable MA0048
#pragma warning disable MA0051

using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <summary>
    /// Two additive columns:
    ///
    /// <list type="bullet">
    /// <item><description>
    /// <c>asp_net_users.security_stamp</c> — ASP.NET Identity's standard "stamp token". Changes
    /// on password / role / disable, and an already-issued auth cookie that no longer matches it
    /// is treated as signed-out.
    /// </description></item>
    /// <item><description>
    /// <c>news_articles.row_version</c> — optimistic concurrency on a post. Two admins editing the
    /// same post no longer silently overwrite each other.
    /// </description></item>
    /// </list>
    ///
    /// Both are NULLABLE with no default on purpose: existing rows stay valid without a backfill.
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
                name: "security_stamp",
                table: "asp_net_users",
                type: "character varying",
                maxLength: 256,
                nullable: true);

            migrationBuilder.AddColumn<byte[]>(
                name: "row_version",
                table: "news_articles",
                type: "bytea",
                rowVersion: true,
                nullable: true);
        }

        /// <summary>
        /// Called when reverting the migration.
        /// </summary>
        /// <param name="migrationBuilder">The migration builder.</param>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "security_stamp", table: "asp_net_users");
            migrationBuilder.DropColumn(name: "row_version", table: "news_articles");
        }
    }
}
