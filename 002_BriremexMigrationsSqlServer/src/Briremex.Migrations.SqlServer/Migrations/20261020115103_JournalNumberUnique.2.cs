using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Api.Data.AppDbContext))]
    [Migration("20261020115103_JournalNumberUnique")]
    public partial class JournalNumberUnique : Migration
    {
    }
}
