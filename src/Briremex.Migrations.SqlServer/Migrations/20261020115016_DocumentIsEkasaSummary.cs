/*
 * Adds a required boolean IsEkasaSummary column to the Documents table when applied, and removes
 * it again when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020115016_DocumentIsEkasaSummary")]
    public partial class DocumentIsEkasaSummary : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills existing rows, because SQL Server cannot add a NOT NULL
            // "bit" column to a populated table without a value.
            migrationBuilder.AddColumn<bool>(
                name: "IsEkasaSummary",
                table: "Documents",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards all stored flag values, and reapplying brings every row back
            // as false.
            migrationBuilder.DropColumn(
                name: "IsEkasaSummary",
                table: "Documents");
        }
    }
}
