using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020094527_G008CompanySoftDeleteUserDeactivation")]
    public partial class G008CompanySoftDeleteUserDeactivation : Migration
    {
    }
}
