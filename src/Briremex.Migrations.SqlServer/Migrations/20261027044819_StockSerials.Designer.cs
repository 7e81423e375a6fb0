using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
	partial class StockSerials
	{
		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.DropTable(
				name: "StockSerials");

			migrationBuilder.DropColumn(
				name: "TracksBatches",
				table: "StockItems");

			migrationBuilder.DropColumn(
				name: "TracksSerialNumbers",
				table: "StockItems");
		}

	    /// <inheritdoc />
	    protected override void Up(MigrationBuilder migrationBuilder)
	    {
	        migrationBuilder.AddColumn<bool>(
	            name: "TracksBatches",
	            table: "StockItems",
	            type: "bit",
	            nullable: false,
	            defaultValue: false);

	        migrationBuilder.AddColumn<bool>(
	            name: "TracksSerialNumbers",
	            table: "StockItems",
	            type: "bit",
	            nullable: false,
	            defaultValue: false);

	        migrationBuilder.CreateTable(
	            name: "StockSerials",
	            columns: table => new
	            {
	                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
	                BatchCode = table.Column<string>(type: "nvarchar(max)", nullable: true),
	                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
	                ExpiresAt = table.Column<DateOnly>(type: "date", nullable: true),
	                IssuedAt = table.Column<DateOnly>(type: "date", nullable: true),
	                IssuedDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
	                IssuedMovementId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
	                Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
	                Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
	                ReceivedAt = table.Column<DateOnly>(type: "date", nullable: false),
	                ReceivedMovementId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
	                SerialNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
	                StockItemId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
	                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
	            },
	            constraints: table =>
	            {
	                table.PrimaryKey("PK_StockSerials", x => x.Id);
	                table.ForeignKey(
	                    name: "FK_StockSerials_Documents_IssuedDocumentId",
	                    column: x => x.IssuedDocumentId,
	                    principalTable: "Documents",
	                    principalColumn: "Id",
	                    onDelete: ReferentialAction.SetNull);
	                table.ForeignKey(
	                    name: "FK_StockSerials_StockItems_StockItemId",
	                    column: x => x.StockItemId,
	                    principalTable: "StockItems",
	                    principalColumn: "Id");
	                table.ForeignKey(
	                    name: "FK_StockSerials_StockMovements_IssuedMovementId",
	                    column: x => x.IssuedMovementId,
	                    principalTable: "StockMovements",
	                    principalColumn: "Id",
	                    onDelete: ReferentialAction.SetNull);
	                table.ForeignKey(
	                    name: "FK_StockSerials_StockMovements_ReceivedMovementId",
	                    column: x => x.ReceivedMovementId,
	                    principalTable: "StockMovements",
	                    principalColumn: "Id");
	            });

	        migrationBuilder.CreateIndex(
	            name: "IX_StockSerials_IssuedDocumentId",
	            table: "StockSerials",
	            column: "IssuedDocumentId");

	        migrationBuilder.CreateIndex(
	            name: "IX_StockSerials_IssuedMovementId",
	            table: "StockSerials",
	            column: "IssuedMovementId");

	        migrationBuilder.CreateIndex(
	            name: "IX_StockSerials_ReceivedMovementId",
	            table: "StockSerials",
	            column: "ReceivedMovementId");

	        migrationBuilder.CreateIndex(
	            name: "IX_StockSerials_StockItemId",
	            table: "StockSerials",
	            column: "StockItemId");
	    }
	}
}
