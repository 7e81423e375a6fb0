using Briremex.Api.Data;
using Briremex.Api.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Tests.Data;

public sealed class SqliteMigrationTests
{
    private sealed class NoCompany : ICompanyContext
    {
        public Guid CompanyId => Guid.Empty;
        public Guid RequireCompany() => Guid.Empty;
    }

    private static List<string> Strings(SqliteConnection c, string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        using var r = cmd.ExecuteReader();
        var list = new List<string>();
        while (r.Read()) list.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i)?.ToString())));
        return list;
    }

    [Fact]
    public void AnEmptyDatabaseGetsTheWholeModel()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        var options = new DbContextOptionsBuilder<AppDbContext>();
        DbProviders.ConfigureSqlite(options, connection);
        using var db = new AppDbContext(options.Options, new NoCompany());

        db.Database.Migrate();

        Assert.Empty(db.Database.GetPendingMigrations());
        Assert.False(db.Database.HasPendingModelChanges());
        var model = db.GetService<Microsoft.EntityFrameworkCore.Metadata.IDesignTimeModel>().Model.GetRelationalModel();
        // Internal sqlite_ tables and the migrations history are excluded because the model has
        // neither.
        var tables = Strings(connection, "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__EFMigrations%'");
        Assert.Equal(model.Tables.Select(t => t.Name).Order(), tables.Order());
        foreach (var table in model.Tables)
        {
            // Table names from the model are placed into the SQL text in single quotes; notnull is
            // 1 or 0, so nullability is rendered as 0 for nullable and 1 otherwise to match.
            var columns = Strings(connection, $"SELECT name, \"notnull\" FROM pragma_table_info('{table.Name}')");
            Assert.Equal(table.Columns.Select(c => $"{c.Name}|{(c.IsNullable ? 0 : 1)}").Order(), columns.Order());
            // Origin 'c' keeps only indexes made by CREATE INDEX, leaving out those SQLite makes
            // for primary keys and UNIQUE constraints.
            var indexes = Strings(connection, $"SELECT name, \"unique\" FROM pragma_index_list('{table.Name}') WHERE origin = 'c'");
            Assert.Equal(table.Indexes.Select(i => $"{i.Name}|{(i.IsUnique ? 1 : 0)}").Order(), indexes.Order());
            // Only the from-column is compared, which matches the first column of each model key.
            var keys = Strings(connection, $"SELECT \"from\", \"table\", on_delete FROM pragma_foreign_key_list('{table.Name}')");
            Assert.Equal(table.ForeignKeyConstraints.Select(f => $"{f.Columns[0].Name}|{f.PrincipalTable.Name}|{Action(f.OnDeleteAction)}").Order(), keys.Order());
        }
    }

    [Fact]
    public void ComplaintsStoredBeforeTheirNumberingGetDistinctSequencesPerCompany()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        var options = new DbContextOptionsBuilder<AppDbContext>();
        DbProviders.ConfigureSqlite(options, connection);
        using var db = new AppDbContext(options.Options, new NoCompany());
        // Migrating to this target applies the chain only up to and including that migration, so
        // the insert below uses the table as it stood then, without a Sequence column.
        db.GetService<IMigrator>().Migrate("20261026231458_Complaints");
        var company = Guid.NewGuid();
        foreach (var number in new[] { "R1", "R2" })
            Strings(connection, "INSERT INTO Complaints (Id, DeadlineAt, ItemDescription, Number, PartnerName, Quantity, Reason, ReceivedAt, Status, CompanyId) " +
                $"VALUES ('{Guid.NewGuid()}', '2026-10-30', 'x', '{number}', 'P', '1', 'r', '2026-10-01', 0, '{company}')");

        // The later migrations assign Sequence within the company in Number order, so R1 gets 1
        // and R2 gets 2.
        db.Database.Migrate();

        Assert.Equal(["R1|1", "R2|2"], Strings(connection, "SELECT Number, Sequence FROM Complaints ORDER BY Number"));
    }

    private static string Action(ReferentialAction a) => a switch
    {
        ReferentialAction.Cascade => "CASCADE",
        ReferentialAction.SetNull => "SET NULL",
        ReferentialAction.Restrict => "RESTRICT",
        _ => "NO ACTION",
    };
}
