using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014224207_OrganizationsAndLoginTokens")]
public partial class OrganizationsAndLoginTokens : Migration { }
