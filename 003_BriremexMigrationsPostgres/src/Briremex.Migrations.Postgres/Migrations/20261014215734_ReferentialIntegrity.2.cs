#nullable disable
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014215734_ReferentialIntegrity")]
    public partial class ReferentialIntegrity : Migration
    {
    }
}
