using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261026195900_CalendarEventsAndTaxAdvances")]
    public partial class CalendarEventsAndTaxAdvances : Migration
    {
    }
}
