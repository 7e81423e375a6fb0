/*
 * Creates the SQLite tables for support tickets and their messages, and removes them again on
 * rollback. Up builds SupportTickets first, then SupportMessages, whose TicketId refers to it, and
 * then indexes each foreign-key column; Down drops the two tables in reverse order. Guids and
 * DateTimes are stored as TEXT and bools as INTEGER 0 or 1. The Organizations and Users tables
 * must already exist with an Id column, or the ticket foreign keys cannot be created.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261102165033_SupportTickets")]
public partial class SupportTickets : Migration
{

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Each ticket holds its draft reply and its scheduled reply inline, as nullable Draft and
        // Scheduled columns rather than child rows. OrganizationId, UserId and CompanyId are
        // nullable, so a ticket can exist with no owner.
        migrationBuilder.CreateTable(
            name: "SupportTickets",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Category = table.Column<string>(type: "TEXT", nullable: false),
                ClosedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                CompanyId = table.Column<Guid>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                DoNotContact = table.Column<bool>(type: "INTEGER", nullable: false),
                DraftAuthor = table.Column<string>(type: "TEXT", nullable: true),
                DraftBody = table.Column<string>(type: "TEXT", nullable: true),
                DraftUpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                Email = table.Column<string>(type: "TEXT", nullable: false),
                FromName = table.Column<string>(type: "TEXT", nullable: true),
                LastMessageAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                OrganizationId = table.Column<Guid>(type: "TEXT", nullable: true),
                Ref = table.Column<string>(type: "TEXT", nullable: false),
                ScheduledAuthor = table.Column<string>(type: "TEXT", nullable: true),
                ScheduledBody = table.Column<string>(type: "TEXT", nullable: true),
                ScheduledCreatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                ScheduledSendAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                Source = table.Column<string>(type: "TEXT", nullable: false),
                Status = table.Column<string>(type: "TEXT", nullable: false),
                Subject = table.Column<string>(type: "TEXT", nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                UserId = table.Column<Guid>(type: "TEXT", nullable: true)
            },
            constraints: table =>
            {
                // SQLite does not generate Guid keys, so each row's Id must be set by the
                // application before insert.
                table.PrimaryKey("PK_SupportTickets", x => x.Id);
                // No onDelete action is given for either ticket key, so nothing cascades from
                // Organizations or Users to their tickets.
                table.ForeignKey(
                    name: "FK_SupportTickets_Organizations_OrganizationId",
                    column: x => x.OrganizationId,
                    principalTable: "Organizations",
                    principalColumn: "Id");
                // A null UserId is not checked against Users, so a ticket can be stored with no
                // linked user.
                table.ForeignKey(
                    name: "FK_SupportTickets_Users_UserId",
                    column: x => x.UserId,
                    principalTable: "Users",
                    principalColumn: "Id");
            });

        // This table is created after SupportTickets because its foreign key must name a table
        // that already exists.
        migrationBuilder.CreateTable(
            name: "SupportMessages",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Author = table.Column<string>(type: "TEXT", nullable: false),
                AuthorEmail = table.Column<string>(type: "TEXT", nullable: true),
                Body = table.Column<string>(type: "TEXT", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                EmailedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                Internal = table.Column<bool>(type: "INTEGER", nullable: false),
                TicketId = table.Column<Guid>(type: "TEXT", nullable: false),
                Via = table.Column<string>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_SupportMessages", x => x.Id);
                // TicketId is not nullable, so every message must belong to a ticket. With no
                // cascade action, a ticket's messages have to be deleted before the ticket itself
                // wherever SQLite enforces foreign keys.
                table.ForeignKey(
                    name: "FK_SupportMessages_SupportTickets_TicketId",
                    column: x => x.TicketId,
                    principalTable: "SupportTickets",
                    principalColumn: "Id");
            });

        // SQLite does not index foreign-key columns on its own, so this index keeps loading a
        // ticket's messages from scanning the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_SupportMessages_TicketId",
            table: "SupportMessages",
            column: "TicketId");

        // This index serves lookups of tickets by organization.
        migrationBuilder.CreateIndex(
            name: "IX_SupportTickets_OrganizationId",
            table: "SupportTickets",
            column: "OrganizationId");

        // This index serves lookups of tickets by user.
        migrationBuilder.CreateIndex(
            name: "IX_SupportTickets_UserId",
            table: "SupportTickets",
            column: "UserId");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Messages are dropped first because they reference SupportTickets. Dropping the tickets
        // table first would leave their foreign key pointing at a missing table.
        migrationBuilder.DropTable(
            name: "SupportMessages");

        // The tickets table goes last, once nothing references it.
        migrationBuilder.DropTable(
            name: "SupportTickets");
    }
}
