namespace Briremex.Migrations.Sqlite.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

[DbContext(typeof(AppDbContext))]
[Migration("20261107005959_FakturujBankFeed")]
public partial class FakturujBankFeed : Migration;
