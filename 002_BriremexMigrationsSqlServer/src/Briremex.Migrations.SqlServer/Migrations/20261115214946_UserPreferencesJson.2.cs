using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261115214946_UserPreferencesJson")]
    public partial class UserPreferencesJson : Migration
    {
    }
}
