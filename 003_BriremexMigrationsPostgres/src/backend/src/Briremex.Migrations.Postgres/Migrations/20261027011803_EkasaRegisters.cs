using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    public partial class EkasaRegisters : Migration
    {
    }
}
