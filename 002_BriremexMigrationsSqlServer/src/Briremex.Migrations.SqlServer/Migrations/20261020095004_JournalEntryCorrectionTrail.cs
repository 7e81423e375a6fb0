using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class JournalEntryCorrectionTrail : Migration
    {
    }
}
