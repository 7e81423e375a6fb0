/*
 * Declares the CashRegisterYearEndFx migration with an explicit public constructor that adds
 * nothing beyond the base Migration setup.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class CashRegisterYearEndFx : Migration
    {
        /// <summary>
        /// The body is empty, so construction only runs the implicit base Migration constructor.
        /// </summary>
        public CashRegisterYearEndFx()
        {
        }
    }
}
