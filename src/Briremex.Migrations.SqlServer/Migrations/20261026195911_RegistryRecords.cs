using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261026195911_RegistryRecords")]
    public partial class RegistryRecords : Migration
    {
    }
}
