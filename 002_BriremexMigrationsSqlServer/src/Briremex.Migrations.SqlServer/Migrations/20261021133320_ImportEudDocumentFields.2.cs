using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261021133320_ImportEudDocumentFields")]
    public partial class ImportEudDocumentFields : Migration
    {
    }
}
