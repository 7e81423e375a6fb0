#pragma warning disable CS1591

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(global::Briremex.Api.Data.AppDbContext))]
    [Migration("20261013211323_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
