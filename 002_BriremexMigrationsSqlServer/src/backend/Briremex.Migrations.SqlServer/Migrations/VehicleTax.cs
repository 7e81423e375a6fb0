using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014071000_VehicleTax")]
public partial class VehicleTax : Migration
{
}
