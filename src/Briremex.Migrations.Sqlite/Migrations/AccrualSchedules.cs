/*
 * Declares an Entity Framework Core migration bound to AppDbContext; the migration id's timestamp
 * prefix sets where it runs among the other migrations.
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
    [Migration("20261014101447_AccrualSchedules")]
    public partial class AccrualSchedules : Migration
    {
        /// <summary>
        /// Does no setup, so the migrations tooling can create it without arguments.
        /// </summary>
        public AccrualSchedules()
        {
        }
    }
}
