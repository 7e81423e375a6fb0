#pragma warning disable CA1861, CS8981
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261022165751_DocumentItemCustomsCode")]
public partial class DocumentItemCustomsCode : Migration
{
}
