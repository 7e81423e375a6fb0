using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations;

public partial class RetailSales : Migration
{
}
