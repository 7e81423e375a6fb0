using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261020095000_JournalEntryCorrectionTrail")]
public partial class JournalEntryCorrectionTrail : Migration
{
}
