using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Briremex.Migrations.Postgres.Migrations;

[DbContext(typeof(global::Briremex.Api.Data.AppDbContext))]
[MigrationAttribute("20261027053925_Intrastat")]
public partial class Intrastat : Migration
{
}
