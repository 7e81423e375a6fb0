#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Sqlite.Migrations
{
    public partial class G008CompanySoftDeleteUserDeactivation : Migration
    {
    }
}
