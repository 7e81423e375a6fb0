using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261025131314_DeviceSessions")]
public partial class DeviceSessions : Migration
{
}
