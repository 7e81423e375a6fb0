using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261115214933_UserPreferencesJson")]
    public partial class UserPreferencesJson : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
