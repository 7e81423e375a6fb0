using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261128120000_SingleEntryJournalAndStatements")]
    public partial class SingleEntryJournalAndStatements : Migration
    {
    }
}
