using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261017005235_Integracia20261017")]
public partial class Integracia20261017 : Migration
{
    public Integracia20261017()
    {
    }
}
