namespace Briremex.Migrations.Sqlite.Migrations
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using Briremex.Api.Data;

    [DbContext(typeof(AppDbContext))]
    [Migration("20261026231458_Complaints")]
    public partial class Complaints : Migration
    {
    }
}
