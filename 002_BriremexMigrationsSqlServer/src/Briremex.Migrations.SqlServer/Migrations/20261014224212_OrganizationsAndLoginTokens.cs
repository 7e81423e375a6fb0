using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014224212_OrganizationsAndLoginTokens")]
public partial class OrganizationsAndLoginTokens : Migration
{
}
