using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261116203000_VehicleTaxAnnexes2025")]
    public partial class VehicleTaxAnnexes2025 : Migration
    {
        public VehicleTaxAnnexes2025()
        {
        }
    }
}
