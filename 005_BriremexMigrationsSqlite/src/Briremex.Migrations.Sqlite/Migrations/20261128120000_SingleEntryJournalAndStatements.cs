#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations;

public partial class SingleEntryJournalAndStatements : Migration
{
}
