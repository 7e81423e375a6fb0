using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261021133315_ImportEudDocumentFields")]
    public partial class ImportEudDocumentFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "DocumentCreatedAt",
                table: "ImportEudDokDetails",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<long>(
                name: "DocumentNumber",
                table: "ImportEudDokDetails",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "DocumentUpdatedAt",
                table: "ImportEudDokDetails",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RootDocumentId",
                table: "ImportEudDokDetails",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "DocumentCreatedAt",
                table: "ImportEudDokDetails");

            migrationBuilder.DropColumn(
                name: "DocumentNumber",
                table: "ImportEudDokDetails");

            migrationBuilder.DropColumn(
                name: "DocumentUpdatedAt",
                table: "ImportEudDokDetails");

            migrationBuilder.DropColumn(
                name: "RootDocumentId",
                table: "ImportEudDokDetails");
        }
    }
}
