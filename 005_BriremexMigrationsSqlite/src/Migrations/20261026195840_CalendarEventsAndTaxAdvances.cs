using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations
{
    public partial class CalendarEventsAndTaxAdvances : Migration
    {
    }
}
