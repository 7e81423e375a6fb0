namespace Briremex.Migrations.SqlServer.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class Complaints: Migration {

	protected override void Down(MigrationBuilder migrationBuilder) {
		migrationBuilder.DropTable(
			name: "Complaints"
		);
	}
}
