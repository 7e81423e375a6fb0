/*
 * Adds support-ticket storage to the SQL Server schema, with one table for tickets and one for
 * their messages. Up creates SupportTickets first, because SupportMessages holds a foreign key to
 * it. It then indexes each foreign-key column. Down drops the two tables in reverse order. The
 * migration depends on the Organizations and Users tables already existing, since tickets
 * reference both.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261102165048_SupportTickets")]
public partial class SupportTickets : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Only the key, the text fields Category, Email, Ref, Source, Status and Subject, the
        // DoNotContact flag, and the CreatedAt, LastMessageAt and UpdatedAt timestamps are
        // required. Every draft and scheduled column is nullable, as are ClosedAt, FromName and
        // the three owner ids, so a new ticket row needs none of them. CompanyId gets no foreign
        // key or index here, so the database does not check its values against any table.
        migrationBuilder.CreateTable(
            name: "SupportTickets",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ClosedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                DoNotContact = table.Column<bool>(type: "bit", nullable: false),
                DraftAuthor = table.Column<string>(type: "nvarchar(max)", nullable: true),
                DraftBody = table.Column<string>(type: "nvarchar(max)", nullable: true),
                DraftUpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Email = table.Column<string>(type: "nvarchar(max)", nullable: false),
                FromName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                LastMessageAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                OrganizationId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                Ref = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ScheduledAuthor = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ScheduledBody = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ScheduledCreatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                ScheduledSendAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Source = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Status = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Subject = table.Column<string>(type: "nvarchar(max)", nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
            },
            constraints: table =>
            {
                // The Guid Id is the clustered primary key by SQL Server's default, and nothing
                // here makes the database generate it, so each insert must supply a value.
                table.PrimaryKey("PK_SupportTickets", x => x.Id);
                // OrganizationId is nullable, so a ticket may have no organization. No onDelete
                // argument is passed, so the builder's default referential action governs deletes
                // of a referenced organization.
                table.ForeignKey(
                    name: "FK_SupportTickets_Organizations_OrganizationId",
                    column: x => x.OrganizationId,
                    principalTable: "Organizations",
                    principalColumn: "Id");
                // As with the organization link, UserId may be null, and the database rejects any
                // non-null value that has no matching row in Users.
                table.ForeignKey(
                    name: "FK_SupportTickets_Users_UserId",
                    column: x => x.UserId,
                    principalTable: "Users",
                    principalColumn: "Id");
            });

        // SupportTickets must already exist at this point because the TicketId foreign key below
        // points at it. Moving this table ahead of the ticket table would make the migration fail.
        migrationBuilder.CreateTable(
            name: "SupportMessages",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Author = table.Column<string>(type: "nvarchar(max)", nullable: false),
                AuthorEmail = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Body = table.Column<string>(type: "nvarchar(max)", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                EmailedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Internal = table.Column<bool>(type: "bit", nullable: false),
                TicketId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Via = table.Column<string>(type: "nvarchar(max)", nullable: false)
            },
            constraints: table =>
            {
                // Messages have their own Guid key, so a ticket can hold any number of messages.
                table.PrimaryKey("PK_SupportMessages", x => x.Id);
                // TicketId is non-nullable, so every message must belong to an existing ticket.
                table.ForeignKey(
                    name: "FK_SupportMessages_SupportTickets_TicketId",
                    column: x => x.TicketId,
                    principalTable: "SupportTickets",
                    principalColumn: "Id");
            });

        // This index lets the database find a ticket's messages without scanning the whole
        // SupportMessages table.
        migrationBuilder.CreateIndex(
            name: "IX_SupportMessages_TicketId",
            table: "SupportMessages",
            column: "TicketId");

        // This index supports lookups of tickets by organization, one of the two foreign keys on
        // the ticket table.
        migrationBuilder.CreateIndex(
            name: "IX_SupportTickets_OrganizationId",
            table: "SupportTickets",
            column: "OrganizationId");

        // Each of the three foreign-key columns gets an index, and this one covers the user link.
        migrationBuilder.CreateIndex(
            name: "IX_SupportTickets_UserId",
            table: "SupportTickets",
            column: "UserId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // SupportMessages is dropped first because its foreign key references SupportTickets.
        // Dropping the tickets first would fail while that constraint still exists.
        migrationBuilder.DropTable(
            name: "SupportMessages");

        // Dropping the ticket table also removes its indexes and its foreign keys to Organizations
        // and Users, so no separate drop steps are needed for them.
        migrationBuilder.DropTable(
            name: "SupportTickets");
    }
}
