/*
 * Migrates a throwaway PostgreSQL database from empty and compares what the catalog holds with EF
 * Core's relational model: the tables, then for each table its columns with store type and
 * nullability, its non-primary indexes and its foreign keys. The server comes from an environment
 * variable. The test creates a database with a random name, runs the migrations against it, and
 * drops it in a finally block even when an assertion fails. Strings, the one query helper,
 * flattens every row to values joined by '|' so each catalog row compares with a string built the
 * same way from the model.
 */
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql;

namespace Briremex.Tests.Data;

public sealed class PostgresMigrationTests
{
    // A connection string or postgres:// URL of a PostgreSQL server where the test may create a database (.ci/run starts one).
    private const string Server = "BRIREMEX_TEST_POSTGRES";

    private sealed class NoCompany : ICompanyContext
    {
        public Guid CompanyId => Guid.Empty;
        public Guid RequireCompany() => Guid.Empty;
    }

    /// <summary>
    /// Opens a connection for each call, so it works against either the admin database or the one
    /// under test; a null value becomes an empty field in the joined row.
    /// </summary>
    private static List<string> Strings(string connectionString, string sql, string? table = null)
    {
        using var c = new NpgsqlConnection(connectionString);
        c.Open();
        using var cmd = new NpgsqlCommand(sql, c);
        // The parameter t is always bound, with an empty string when no table is given, so the
        // per-table queries can refer to it as @t.
        cmd.Parameters.AddWithValue("t", table ?? "");
        using var r = cmd.ExecuteReader();
        var list = new List<string>();
        while (r.Read()) list.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.GetValue(i)?.ToString())));
        return list;
    }

    [Fact]
    public void AnEmptyDatabaseGetsTheWholeModel()
    {
        var server = Environment.GetEnvironmentVariable(Server);
        // An unset variable fails the test instead of skipping it.
        Assert.False(string.IsNullOrWhiteSpace(server), $"{Server} is not set: point it at a PostgreSQL server (.ci/run starts one)");
        // Pooling is off for the admin connection so no idle session stays attached after CREATE
        // or DROP DATABASE.
        var admin = new NpgsqlConnectionStringBuilder(DbProviders.ToNpgsqlConnectionString(server)) { Pooling = false }.ConnectionString;
        // A GUID in "N" form has no dashes, so the name is a valid identifier and unique to this
        // run.
        var name = "briremex_test_" + Guid.NewGuid().ToString("N");
        var target = new NpgsqlConnectionStringBuilder(admin) { Database = name }.ConnectionString;
        Strings(admin, $"CREATE DATABASE \"{name}\"");
        try
        {
            var options = new DbContextOptionsBuilder<AppDbContext>();
            DbProviders.Configure(options, "Postgres", target);
            using var db = new AppDbContext(options.Options, new NoCompany());

            db.Database.Migrate();

            Assert.Empty(db.Database.GetPendingMigrations());
            Assert.False(db.Database.HasPendingModelChanges());
            var model = db.GetService<IDesignTimeModel>().Model.GetRelationalModel();
            // The migrations history table is left out because the model has no such table.
            var tables = Strings(target, "SELECT table_name FROM information_schema.tables WHERE table_schema = 'public' AND table_type = 'BASE TABLE' AND table_name <> '__EFMigrationsHistory'");
            Assert.Equal(model.Tables.Select(t => t.Name).Order(), tables.Order());
            foreach (var table in model.Tables)
            {
                // NOT attnotnull reads back as a bool, which becomes "True" or "False" in the row,
                // the same text that interpolating IsNullable produces on the model side.
                var columns = Strings(target, "SELECT a.attname, format_type(a.atttypid, a.atttypmod), NOT a.attnotnull FROM pg_attribute a WHERE a.attrelid = ('public.\"' || @t || '\"')::regclass AND a.attnum > 0 AND NOT a.attisdropped", table.Name);
                Assert.Equal(table.Columns.Select(c => $"{c.Name}|{c.StoreType}|{c.IsNullable}").Order(), columns.Order());
                // Primary keys are excluded here because the model's Indexes hold no primary key.
                var indexes = Strings(target, "SELECT i.indexname, x.indisunique FROM pg_indexes i JOIN pg_index x ON x.indexrelid = ('public.\"' || i.indexname || '\"')::regclass WHERE i.schemaname = 'public' AND i.tablename = @t AND NOT x.indisprimary", table.Name);
                Assert.Equal(table.Indexes.Select(i => $"{i.Name}|{i.IsUnique}").Order(), indexes.Order());
                // Only the first column of each key is compared (conkey[1] against Columns[0]).
                var keys = Strings(target, "SELECT k.conname, a.attname, p.relname, k.confdeltype FROM pg_constraint k JOIN pg_class p ON p.oid = k.confrelid JOIN pg_attribute a ON a.attrelid = k.conrelid AND a.attnum = k.conkey[1] WHERE k.contype = 'f' AND k.conrelid = ('public.\"' || @t || '\"')::regclass", table.Name);
                Assert.Equal(table.ForeignKeyConstraints.Select(f => $"{f.Name}|{f.Columns[0].Name}|{f.PrincipalTable.Name}|{Action(f.OnDeleteAction)}").Order(), keys.Order());
            }
        }
        finally
        {
            // Clearing the pools closes the migrating context's pooled connections before the
            // drop.
            NpgsqlConnection.ClearAllPools();
            // WITH (FORCE) ends any session still connected, so the drop succeeds even after a
            // failed test.
            Strings(admin, $"DROP DATABASE IF EXISTS \"{name}\" WITH (FORCE)");
        }
    }

    /// <summary>
    /// Maps an EF Core delete action to the one-letter code that pg_constraint.confdeltype holds,
    /// so a row such as "FK_x|Col|Parent|c" matches a cascading key.
    /// </summary>
    private static string Action(ReferentialAction a) => a switch
    {
        ReferentialAction.Cascade => "c",
        ReferentialAction.SetNull => "n",
        ReferentialAction.Restrict => "r",
        ReferentialAction.SetDefault => "d",
        _ => "a",
    };
}
