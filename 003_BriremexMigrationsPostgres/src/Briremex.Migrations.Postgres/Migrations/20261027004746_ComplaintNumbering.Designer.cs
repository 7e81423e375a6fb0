#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261027004746_ComplaintNumbering")]
    public partial class ComplaintNumbering : Migration
    {
    }
}
