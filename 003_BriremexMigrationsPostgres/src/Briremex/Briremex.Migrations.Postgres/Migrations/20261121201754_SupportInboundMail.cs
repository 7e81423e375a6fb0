using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

namespace Briremex.Migrations.Postgres.Migrations;

public partial class SupportInboundMail : Migration
{
}
