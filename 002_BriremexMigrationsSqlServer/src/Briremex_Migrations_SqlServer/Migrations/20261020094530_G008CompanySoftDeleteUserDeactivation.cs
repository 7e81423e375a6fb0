#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261020094530_G008CompanySoftDeleteUserDeactivation")]
    public partial class G008CompanySoftDeleteUserDeactivation : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "AccountDeactivationReason",
                table: "users",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "AccountDeactivationRequestedAt",
                table: "users",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "AccountDeactivationStatus",
                table: "users",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AccountDeactivationReason",
                table: "users");

            migrationBuilder.DropColumn(
                name: "AccountDeactivationRequestedAt",
                table: "users");

            migrationBuilder.DropColumn(
                name: "AccountDeactivationStatus",
                table: "users");
        }
    }
}
