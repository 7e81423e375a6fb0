using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261116203000_VehicleTaxAnnexes2025")]
public partial class VehicleTaxAnnexes2025 : Migration
{
    public VehicleTaxAnnexes2025()
    {
    }
}
