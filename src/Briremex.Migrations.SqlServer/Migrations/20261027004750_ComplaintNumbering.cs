/*
 * Adds non-null Sequence and Year columns to Complaints, numbers existing complaints within each
 * company, and then makes each (CompanyId, Year, Sequence) triple unique. Down undoes this,
 * dropping the index before the columns it covers.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261027004750_ComplaintNumbering")]
    public partial class ComplaintNumbering : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every existing row starts at 0. The script below renumbers them, and without that
            // any company with two complaints would block the unique index.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "Complaints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The script never sets Year, so existing rows keep 0. Sequence alone keeps them
            // distinct: a company with three complaints gets 1, 2 and 3, in no guaranteed order.
            migrationBuilder.AddColumn<int>(
                name: "Year",
                table: "Complaints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // EXEC: a script runs this in the batch that adds the column, which SQL Server compiles before the column exists.
            migrationBuilder.Sql(
                "EXEC(N'WITH numbered AS (SELECT [Sequence], ROW_NUMBER() OVER (PARTITION BY [CompanyId] ORDER BY (SELECT NULL)) AS rn FROM [Complaints]) " +
                "UPDATE numbered SET [Sequence] = rn;');");

            // This must run after the backfill, or duplicate zeros make index creation fail.
            migrationBuilder.CreateIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints",
                columns: new[] { "CompanyId", "Year", "Sequence" },
                unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server won't drop a column that an index still uses, so the index goes first.
            migrationBuilder.DropIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints");

            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "Complaints");

            migrationBuilder.DropColumn(
                name: "Year",
                table: "Complaints");
        }
    }
}
