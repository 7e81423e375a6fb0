using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    public partial class AuditLog : Migration
    {
    }
}
