/*
 * Checks the data context against one in-memory SQLite database: the per-company query filter and
 * the audit entries written on save. The constructor opens a shared connection, creates the schema
 * and seeds two companies that each own a partner coded P1. Every context from Open runs over that
 * connection with a Scope fixing the company and the user e-mail, so a test can write as one
 * author and read back as another. xUnit builds a new instance per test, so each test starts from
 * the freshly seeded pair.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Tests.Data;

public sealed class DataModelTests : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database lives only while this connection stays open, so it is opened
    /// once here and closed in Dispose, and every context shares it.
    /// </summary>
    private readonly SqliteConnection connection = new("Data Source=:memory:");
    private readonly Guid first = Guid.NewGuid();
    private readonly Guid second = Guid.NewGuid();

    public DataModelTests()
    {
        connection.Open();
        // The seeding context has no user, so by the rule that NoAuditWithoutAnAuthor checks,
        // these saves leave no audit entry behind.
        using var db = Open(Guid.Empty, null);
        db.Database.EnsureCreated();
        db.Companies.AddRange(new Company { Id = first, Name = "Prvá" }, new Company { Id = second, Name = "Druhá" });
        db.Partners.AddRange(
            new Partner { CompanyId = first, Code = "P1", Name = "Odberateľ prvej" },
            new Partner { CompanyId = second, Code = "P1", Name = "Odberateľ druhej" });
        db.SaveChanges();
    }

    public void Dispose() => connection.Dispose();

    private AppDbContext Open(Guid company, string? user)
    {
        var options = new DbContextOptionsBuilder<AppDbContext>();
        DbProviders.ConfigureSqlite(options, connection);
        return new AppDbContext(options.Options, new Scope(company, user));
    }

    private sealed class Scope(Guid company, string? user) : ICompanyContext
    {
        public Guid CompanyId => company;
        public Guid RequireCompany() => company;
        public string? UserEmail => user;
    }

    [Fact]
    public void CompanyFilterHidesAnotherCompanysRows()
    {
        using var db = Open(first, "uctovnik@briremex.example");

        var names = db.Partners.Select(p => p.Name).ToList();

        Assert.Equal(["Odberateľ prvej"], names);
        // Both partners share code P1, so the count of two shows that the filter, not a missing
        // row, hid the second company's partner.
        Assert.Equal(2, db.Partners.IgnoreQueryFilters().Count());
    }

    [Fact]
    public void SavingAChangeWritesItsAuditEntry()
    {
        using (var db = Open(first, "uctovnik@briremex.example"))
        {
            db.Partners.Single().Name = "Nový názov";
            db.SaveChanges();
        }

        // Reading back with no user keeps this context from writing audit entries of its own.
        using var check = Open(first, null);
        var entry = check.AuditEntries.Single();
        Assert.Equal(("Partner", "Modified", "uctovnik@briremex.example", first), (entry.Entity, entry.Action, entry.User, entry.CompanyId));
        Assert.Contains("\"Name\":[\"Odberateľ prvej\",\"Nový názov\"]", System.Text.RegularExpressions.Regex.Unescape(entry.Changes));
    }

    [Fact]
    public void NoAuditWithoutAnAuthor()
    {
        using (var db = Open(first, null))
        {
            db.Partners.Single().Name = "Bez autora";
            db.SaveChanges();
        }

        using var check = Open(first, null);
        Assert.Empty(check.AuditEntries);
    }
}
