/*
 * Gives the partial InitialCreate migration an explicit public parameterless constructor whose
 * body is empty.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class InitialCreate : Migration
    {
        public InitialCreate()
        {
        }
    }
}
