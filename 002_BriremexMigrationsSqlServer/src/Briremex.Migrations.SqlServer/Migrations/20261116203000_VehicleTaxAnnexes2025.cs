using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261116203000_VehicleTaxAnnexes2025")]
    public partial class VehicleTaxAnnexes2025 : Migration
    {
    }
}
