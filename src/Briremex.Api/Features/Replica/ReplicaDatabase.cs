/*
 * Maps two replica tables onto the application's SQLite database through a second EF context: a
 * singleton checkout row and an outbox of documents keyed by sequence number, each carrying a
 * method, path and body. Join builds that context on the app context's own connection and enlists
 * it in any open app transaction, so writes through both contexts commit or roll back together.
 * InitializeAsync checks that the encryption extension answers, migrates the app schema, then
 * creates the replica tables from this model when ReplicaCheckout is missing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Replica;

// One-or-zero rows: the checkout this device currently owns. `Id` is always 1 so ordinary SQL
// upserts behave as singleton updates.
internal sealed class Checkout
{
    public int Id { get; set; } = 1;
    public Guid UserId { get; set; }
    public Guid CompanyId { get; set; }
    public Guid DeviceId { get; set; }
    public Guid LeaseId { get; set; }
    public DateTime ExpiresAt { get; set; }
    public long LastSeq { get; set; }
    public bool SyncEnabled { get; set; }
    public bool Released { get; set; }
    public string? LastError { get; set; }
}

internal sealed class OutgoingDocument
{
    public long Seq { get; set; }
    public Guid CommandId { get; set; }
    public string Method { get; set; } = "";
    public string Path { get; set; } = "";
    public byte[] Body { get; set; } = [];
    public DateTime OccurredAt { get; set; }
    public string? Conflict { get; set; }
    public string? BaseVersion { get; set; }
    public string? ConflictCode { get; set; }
}

internal sealed class ReplicaDatabase(DbContextOptions<ReplicaDatabase> options) : DbContext(options)
{
    public DbSet<Checkout> Checkout => Set<Checkout>();
    public DbSet<OutgoingDocument> Outbox => Set<OutgoingDocument>();

    protected override void OnModelCreating(ModelBuilder model)
    {
        model.Entity<Checkout>().ToTable("ReplicaCheckout").HasKey(s => s.Id);
        model.Entity<OutgoingDocument>().ToTable("ReplicaDocumentOutbox").HasKey(c => c.Seq);
        // The database never generates Seq, so callers must assign each outbox row its number
        // before saving; a repeated Seq fails on the primary key.
        model.Entity<OutgoingDocument>().Property(c => c.Seq).ValueGeneratedNever();
        // A second row with an existing CommandId fails on save.
        model.Entity<OutgoingDocument>().HasIndex(c => c.CommandId).IsUnique();
    }

    // EF's SQLite provider exposes its shared connection so the replica rides the same session.
    public static async Task<ReplicaDatabase> Join(AppDbContext app, CancellationToken ct)
    {
        var options = new DbContextOptionsBuilder<ReplicaDatabase>().UseSqlite(app.Database.GetDbConnection()).Options;
        var replica = new ReplicaDatabase(options);
        // The replica's commands join the app's open transaction instead of running outside it on
        // the shared connection.
        if (app.Database.CurrentTransaction is { } tx) await replica.Database.UseTransactionAsync(tx.GetDbTransaction(), ct);
        return replica;
    }

    public static async Task InitializeAsync(AppDbContext app)
    {
        // The probe opens its own connection from the connection string and is disposed before
        // migration begins.
        await using (var probe = new Microsoft.Data.Sqlite.SqliteConnection(app.Database.GetConnectionString()))
        {
            await probe.OpenAsync();
            await using var cipher = probe.CreateCommand();
            cipher.CommandText = "SELECT sqlite3mc_version()";
            // A null, DBNull or empty result stops startup before any schema change.
            if (await cipher.ExecuteScalarAsync() is not string { Length: > 0 })
                throw new InvalidOperationException("Šifrovaná databáza nie je dostupná.");
        }
        await app.Database.MigrateAsync();
        // An explicitly opened connection stays open, so the check below and later Join calls
        // reuse this one session.
        await app.Database.OpenConnectionAsync();
        await using var check = app.Database.GetDbConnection().CreateCommand();
        check.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='ReplicaCheckout'";
        // The create script covers both replica tables, but only ReplicaCheckout's presence
        // decides whether it runs.
        if (Convert.ToInt32(await check.ExecuteScalarAsync()) == 0)
        {
            // This context exists only to generate the DDL, which then runs through the app
            // context on the same connection.
            await using var db = await Join(app, default);
            await app.Database.ExecuteSqlRawAsync(db.Database.GenerateCreateScript());
        }
    }
}
