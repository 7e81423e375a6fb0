/*
 * Declares an Entity Framework Core migration tied to the application's database context, so the
 * migrations tooling can find and order it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261121095652_OfflineDocuments")]
    public partial class OfflineDocuments : Migration
    {
        /// <summary>
        /// Adds no setup beyond the base migration constructor.
        /// </summary>
        public OfflineDocuments()
        {
        }
    }
}
