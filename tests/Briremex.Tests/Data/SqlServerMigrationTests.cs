/*
 * Checks, without a server, that the SQL Server migration chain builds the same schema as a direct
 * create script, and that no two cascading foreign-key paths meet in one table. Schema replays a
 * generated script statement by statement into a map of "Table.column" or "Table.constraint" keys
 * to their definitions, applying creates, alters and drops in order. The test parses both the
 * script from all migrations and the model's create script, then asserts that their maps match key
 * by key. It then walks the model's cascading keys to count the delete paths between each pair of
 * tables.
 */
using System.Text.RegularExpressions;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Tests.Data;

public sealed class SqlServerMigrationTests
{
    private sealed class NoCompany : ICompanyContext
    {
        public Guid CompanyId => Guid.Empty;
        public Guid RequireCompany() => Guid.Empty;
    }

    // What a script leaves behind, statement by statement: "T.column" -> definition, "T.IX_/FK_/PK_name" -> definition.
    private static Dictionary<string, string> Schema(string script)
    {
        var schema = new Dictionary<string, string>();
        // Statements are split at a semicolon ending a line or at a blank line, and a leading GO
        // batch separator is stripped from each.
        foreach (var raw in Regex.Split(script, @";\r?\n|\r?\n\s*\r?\n"))
        {
            var s = Regex.Replace(raw.Trim(), @"^(GO\s*)+", "");
            Match m;
            if ((m = Regex.Match(s, @"^CREATE TABLE \[(\w+)\] \((.*)\)$", RegexOptions.Singleline)).Success)
            {
                // Each body line is either a column or a named constraint; only one of the two
                // name groups matches, so the key joins the table with whichever name is present.
                foreach (Match c in Regex.Matches(m.Groups[2].Value, @"^\s*(?:\[(\w+)\]|CONSTRAINT \[(\w+)\]) (.*?),?\r?$", RegexOptions.Multiline))
                    schema[$"{m.Groups[1].Value}.{c.Groups[1].Value}{c.Groups[2].Value}"] = c.Groups[3].Value;
            }
            else if ((m = Regex.Match(s, @"^ALTER TABLE \[(\w+)\] (?:ADD|ALTER COLUMN) \[(\w+)\] (.*?)(?: DEFAULT .*)?$", RegexOptions.Singleline)).Success)
                schema[$"{m.Groups[1].Value}.{m.Groups[2].Value}"] = m.Groups[3].Value; // a DEFAULT only fills existing rows
            else if ((m = Regex.Match(s, @"^ALTER TABLE \[(\w+)\] ADD CONSTRAINT \[(\w+)\] (.*)$", RegexOptions.Singleline)).Success)
                schema[$"{m.Groups[1].Value}.{m.Groups[2].Value}"] = Regex.Replace(m.Groups[3].Value, @"\s+", " ");
            else if ((m = Regex.Match(s, @"^ALTER TABLE \[(\w+)\] DROP (?:COLUMN|CONSTRAINT) \[(\w+)\]$")).Success)
                schema.Remove($"{m.Groups[1].Value}.{m.Groups[2].Value}");
            else if ((m = Regex.Match(s, @"^CREATE (?:UNIQUE )?INDEX \[(\w+)\] ON \[(\w+)\]")).Success)
                schema[$"{m.Groups[2].Value}.{m.Groups[1].Value}"] = s;
            else if ((m = Regex.Match(s, @"^DROP INDEX \[(\w+)\] ON \[(\w+)\]$")).Success)
                schema.Remove($"{m.Groups[2].Value}.{m.Groups[1].Value}");
        }
        // The history table comes from the migration script only, so it is removed to keep the two
        // maps comparable.
        schema.Keys.Where(k => k.StartsWith("__EFMigrationsHistory.")).ToList().ForEach(k => schema.Remove(k));
        return schema;
    }

    [Fact]
    public void TheScriptFromAnEmptyDatabaseBuildsTheWholeModel()
    {
        var options = new DbContextOptionsBuilder<AppDbContext>();
        // Generating a script never connects, so this connection string is never used.
        DbProviders.Configure(options, "SqlServer", "Server=(local);Database=unused"); // scripts need no server
        using var db = new AppDbContext(options.Options, new NoCompany());

        Assert.False(db.Database.HasPendingModelChanges());
        var chain = Schema(db.GetService<IMigrator>().GenerateScript());
        var model = Schema(db.Database.GenerateCreateScript());

        var tables = db.GetService<IDesignTimeModel>().Model.GetRelationalModel().Tables.ToList();
        // This proves the parser picks up every model column from the create script, so an empty
        // or partial parse cannot make the comparison below pass by itself.
        Assert.All(tables.SelectMany(t => t.Columns.Select(c => $"{t.Name}.{c.Name}")), key => Assert.Contains(key, model.Keys));
        var differences = model.Keys.Union(chain.Keys).Where(k => model.GetValueOrDefault(k) != chain.GetValueOrDefault(k))
            .Select(k => $"{k}: chain '{chain.GetValueOrDefault(k)}', model '{model.GetValueOrDefault(k)}'");
        Assert.Empty(differences);

        // SQL Server refuses a foreign key that opens a second cascading path (CASCADE / SET NULL) into a table (error 1785).
        var cascading = tables.SelectMany(t => t.ForeignKeyConstraints)
            .Where(f => f.OnDeleteAction is ReferentialAction.Cascade or ReferentialAction.SetNull).ToList();
        // Counts the distinct cascading routes from one table down to another: a key ending at the
        // target counts one, and any other key recurses from its dependent table. If A cascades
        // into B and C and both of them cascade into D, Paths("A", "D") is 2 and the pair is
        // reported.
        int Paths(string from, string to) => cascading.Where(f => f.PrincipalTable.Name == from)
            .Sum(f => f.Table.Name == to ? 1 : Paths(f.Table.Name, to));
        Assert.Empty(from t in tables from u in tables where Paths(t.Name, u.Name) > 1 select $"{t.Name} -> {u.Name}");
    }
}
