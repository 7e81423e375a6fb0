using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261031092228_CompanyModes")]
    public partial class CompanyModes : Migration
    { public CompanyModes() { } }
}
