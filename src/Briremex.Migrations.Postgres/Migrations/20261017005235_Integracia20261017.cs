/*
 * Declares an Entity Framework Core migration as a partial class deriving from Migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations;

public partial class Integracia20261017 : Migration
{
    /// <summary>
    /// Public and parameterless, so EF Core can create the migration by reflection.
    /// </summary>
    public Integracia20261017()
    {
    }
}
