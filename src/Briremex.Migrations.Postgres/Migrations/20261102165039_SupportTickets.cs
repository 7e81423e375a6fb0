/*
 * Adds the support-ticket schema to PostgreSQL. Up creates a tickets table that may point to an
 * organization and a user, then a messages table whose rows must point to a ticket, then an index
 * on each foreign-key column. Down drops both tables, child table first. Order matters in both
 * directions because the messages table references the tickets table: it cannot be created before
 * that table, and that table cannot be dropped while it remains.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261102165039_SupportTickets")]
    public partial class SupportTickets : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both Id columns are uuid with no database default, so the application must supply
            // each row's key. Timestamps are "without time zone", so PostgreSQL stores the given
            // wall-clock value and applies no offset conversion. Every Draft and Scheduled column
            // is nullable, so a ticket row is valid with none of them set.
            migrationBuilder.CreateTable(
                name: "SupportTickets",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Category = table.Column<string>(type: "text", nullable: false),
                    ClosedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    DoNotContact = table.Column<bool>(type: "boolean", nullable: false),
                    DraftAuthor = table.Column<string>(type: "text", nullable: true),
                    DraftBody = table.Column<string>(type: "text", nullable: true),
                    DraftUpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Email = table.Column<string>(type: "text", nullable: false),
                    FromName = table.Column<string>(type: "text", nullable: true),
                    LastMessageAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: true),
                    Ref = table.Column<string>(type: "text", nullable: false),
                    ScheduledAuthor = table.Column<string>(type: "text", nullable: true),
                    ScheduledBody = table.Column<string>(type: "text", nullable: true),
                    ScheduledCreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ScheduledSendAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Source = table.Column<string>(type: "text", nullable: false),
                    Status = table.Column<string>(type: "text", nullable: false),
                    Subject = table.Column<string>(type: "text", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: true)
                },
                constraints: table =>
                {
                    // CompanyId gets no foreign key or index here, so the database does not check
                    // its value against any table.
                    table.PrimaryKey("PK_SupportTickets", x => x.Id);
                    // No onDelete is given, so these keys use NoAction: the database refuses to
                    // delete an organization or user that a ticket still references, rather than
                    // cascading or setting the column to null. Both columns are nullable, so a
                    // ticket can have neither.
                    table.ForeignKey(
                        name: "FK_SupportTickets_Organizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "Organizations",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_SupportTickets_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id");
                });

            // Created after SupportTickets because its TicketId foreign key needs that table to
            // exist first.
            migrationBuilder.CreateTable(
                name: "SupportMessages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Author = table.Column<string>(type: "text", nullable: false),
                    AuthorEmail = table.Column<string>(type: "text", nullable: true),
                    Body = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    EmailedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Internal = table.Column<bool>(type: "boolean", nullable: false),
                    TicketId = table.Column<Guid>(type: "uuid", nullable: false),
                    Via = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SupportMessages", x => x.Id);
                    // TicketId is required, so every message belongs to a ticket. With NoAction on
                    // delete, a ticket that still has messages cannot be deleted until those
                    // messages are removed.
                    table.ForeignKey(
                        name: "FK_SupportMessages_SupportTickets_TicketId",
                        column: x => x.TicketId,
                        principalTable: "SupportTickets",
                        principalColumn: "Id");
                });

            // PostgreSQL does not index foreign-key columns by itself. These indexes serve lookups
            // by ticket, organization or user, and the reference checks run when a referenced row
            // is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_SupportMessages_TicketId",
                table: "SupportMessages",
                column: "TicketId");

            migrationBuilder.CreateIndex(
                name: "IX_SupportTickets_OrganizationId",
                table: "SupportTickets",
                column: "OrganizationId");

            migrationBuilder.CreateIndex(
                name: "IX_SupportTickets_UserId",
                table: "SupportTickets",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Messages are dropped first because their foreign key depends on SupportTickets, and
            // dropping the parent first would fail while that constraint exists. Dropping each
            // table also removes its keys and indexes.
            migrationBuilder.DropTable(
                name: "SupportMessages");

            migrationBuilder.DropTable(
                name: "SupportTickets");
        }
    }
}
