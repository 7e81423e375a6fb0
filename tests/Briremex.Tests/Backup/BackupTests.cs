/*
 * Tests the backup path. The --backup mode of Program.Main dumps a PostgreSQL database, encrypts
 * it with age, uploads it to an S3-style bucket and prunes old dumps, and a background check job
 * reports into /api/health. Storage comes from a local server started by StandIn.Server for each
 * test through IAsyncLifetime, and SpacesStore instances aimed at it seed and list buckets
 * directly. PostgresFactAttribute skips a test when no server connection is configured. Its nested
 * Database type gives each test a throwaway database.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Features.Ops;
using Briremex.Tests.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Npgsql;

namespace Briremex.Tests.Backup;

/// <summary>A test that needs the PostgreSQL server named in BRIREMEX_TEST_POSTGRES (.ci/run starts one); skipped without it.</summary>
public sealed class PostgresFactAttribute : FactAttribute
{
    /// <summary>
    /// The check runs when xunit constructs the attribute, so a missing or blank variable marks the
    /// test as skipped instead of failing it.
    /// </summary>
    public PostgresFactAttribute()
    {
        if (string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("BRIREMEX_TEST_POSTGRES")))
            Skip = "BRIREMEX_TEST_POSTGRES is not set";
    }

    /// <summary>A new empty database on that server, dropped when disposed.</summary>
    public sealed class Database : IAsyncDisposable
    {
        /// <summary>
        /// Connection string to the server's default database, used for CREATE and DROP. With
        /// pooling off, each Execute really closes its connection when done, so none stays attached
        /// to the server.
        /// </summary>
        private readonly string admin = new NpgsqlConnectionStringBuilder(DbProviders.ToNpgsqlConnectionString(
            Environment.GetEnvironmentVariable("BRIREMEX_TEST_POSTGRES")!)) { Pooling = false }.ConnectionString;
        /// <summary>
        /// The GUID suffix gives each instance its own database, so tests never share data.
        /// </summary>
        public readonly string Name = "briremex_test_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Returns a new builder on each read, pointing the admin credentials at this database.
        /// </summary>
        public NpgsqlConnectionStringBuilder Builder => new(admin) { Database = Name };

        /// <summary>
        /// The database is created synchronously, so it exists as soon as the object does.
        /// </summary>
        public Database() => Execute(admin, $"CREATE DATABASE \"{Name}\"");

        /// <summary>
        /// Runs one non-query command on a fresh connection. The backup test sends two
        /// semicolon-separated statements through it in one call.
        /// </summary>
        public static void Execute(string connectionString, string sql)
        {
            using var c = new NpgsqlConnection(connectionString);
            c.Open();
            new NpgsqlCommand(sql, c).ExecuteNonQuery();
        }

        /// <summary>
        /// WITH (FORCE) drops the database even while a connection to it is still open.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            Execute(admin, $"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)");
            return ValueTask.CompletedTask;
        }
    }
}

/// <summary>Backups to the Spaces stand-in: <c>--backup</c> (pg_dump, age, upload, retention), the check job and the
/// backup part of /api/health.</summary>
[Collection("api")]
public sealed class BackupTests(ApiFixture api) : IAsyncLifetime
{
    /// <summary>
    /// Assigned in InitializeAsync before any test method runs.
    /// </summary>
    private WebApplication standIn = null!;
    /// <summary>
    /// The first URL the local server listens on plus /spaces. Both the stores and the backup
    /// arguments use this same endpoint.
    /// </summary>
    private string Endpoint => standIn.Urls.First() + "/spaces";

    public async Task InitializeAsync() => standIn = await StandIn.Server.StartAsync();

    public async Task DisposeAsync() => await standIn.DisposeAsync();

    /// <summary>
    /// Uses the bucket, key and secret that BackupArgs passes, so objects seeded here are the ones
    /// the backup run sees.
    /// </summary>
    private SpacesStore Store(string bucket) => new(new BackupOptions.SpacesOptions
    {
        Endpoint = Endpoint, Bucket = bucket, Key = "standin-key", Secret = "standin-secret",
    }, new Factory(), TimeProvider.System);

    /// <summary>
    /// Returns a new HttpClient for any name.
    /// </summary>
    private sealed class Factory : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new();
    }

    /// <summary>
    /// Uploads text together with its byte length and lowercase hex SHA-256, as PutAsync takes
    /// them.
    /// </summary>
    private static async Task PutAsync(SpacesStore store, string key, string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        await store.PutAsync(key, new MemoryStream(bytes), bytes.Length, Convert.ToHexStringLower(SHA256.HashData(bytes)), "text/plain", default);
    }

    /// <summary>
    /// Command line for one backup run. Extra settings in more come before --backup, which stays
    /// last.
    /// </summary>
    private string[] BackupArgs(string bucket, string database, params string[] more) =>
    [
        "--environment=Development", "--Database:Provider=Postgres", "--Database:ConnectionString=" + database,
        "--Backup:Enabled=true", "--Backup:Spaces:Endpoint=" + Endpoint, "--Backup:Spaces:Bucket=" + bucket,
        "--Backup:Spaces:Key=standin-key", "--Backup:Spaces:Secret=standin-secret", .. more, "--backup",
    ];

    /// <summary>
    /// Reads stdout to the end, then stderr, then waits for exit. A non-zero exit code fails the
    /// test with the tool's stderr.
    /// </summary>
    private static string Run(string file, params string[] args)
    {
        using var p = Process.Start(new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        var output = p.StandardOutput.ReadToEnd();
        var error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, $"{file}: {error}");
        return output;
    }

    /// <summary>
    /// Besides the database, this needs age-keygen, age and pg_restore on PATH.
    /// </summary>
    [PostgresFact]
    public async Task PostgresBackupStoresAnAgeDumpThatPgRestoreReadsAndPrunesOldOnes()
    {
        await using var db = new PostgresFactAttribute.Database();
        var database = db.Builder.ConnectionString;
        PostgresFactAttribute.Database.Execute(database, "CREATE TABLE \"Companies\" (\"Name\" text); INSERT INTO \"Companies\" VALUES ('Záloha s.r.o.')");
        var keyFile = Path.Combine(api.Dir, "backup-age.key");
        Run("age-keygen", "-o", keyFile);
        // The recipient is the public key taken from the comment line that age-keygen writes into
        // the key file.
        var recipient = File.ReadLines(keyFile).First(l => l.StartsWith("# public key: ", StringComparison.Ordinal))["# public key: ".Length..];
        var store = Store("zalohy");
        // January 2020: the 15th is the first of its year (kept for ten years), the 20th and its checksum go.
        foreach (var key in new[] { "pg/briremex-20200115-000000.dump", "pg/briremex-20200120-000000.dump", "pg/briremex-20200120-000000.dump.sha256", "pg/notes.txt" })
            await PutAsync(store, key, "old");

        // The run must exit with 0 when a recipient is set.
        Assert.Equal(0, await Briremex.Api.Program.Main(BackupArgs("zalohy", database, "--Backup:AgeRecipient=" + recipient)));

        var keys = (await store.ListAsync("pg/", default)).Select(o => o.Key).ToList();
        var dump = Assert.Single(keys, k => k.EndsWith(".dump.age", StringComparison.Ordinal));
        // In ordinal order: the kept 2020 dump, the new dump, its .sha256, and notes.txt. The
        // 20200120 dump and its checksum are gone, and the file that does not follow the dump
        // naming stays.
        Assert.Equal(["pg/briremex-20200115-000000.dump", dump, dump + ".sha256", "pg/notes.txt"], keys.Order(StringComparer.Ordinal));
        using var get = new HttpRequestMessage(HttpMethod.Get, Endpoint + "/zalohy/" + dump);
        // The GET is signed by hand like any S3 request. It has no body, so the payload hash is
        // the SHA-256 of zero bytes.
        AwsV4Signer.Sign(get, "standin-key", "standin-secret", "fra1", "s3", DateTimeOffset.UtcNow, Convert.ToHexStringLower(SHA256.HashData([])));
        var encrypted = Path.Combine(api.Dir, "backup.dump.age");
        await File.WriteAllBytesAsync(encrypted, await (await new HttpClient().SendAsync(get)).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync());
        // Decrypting with the generated identity and listing the archive with pg_restore shows
        // that the upload is an age-encrypted archive dump holding the seeded table.
        Run("age", "-d", "-i", keyFile, "-o", Path.Combine(api.Dir, "backup.dump"), encrypted);
        Assert.Contains("TABLE DATA public Companies", Run("pg_restore", "--list", Path.Combine(api.Dir, "backup.dump")));
    }

    /// <summary>
    /// With no age recipient the run exits with 1 and the bucket stays empty, even with a
    /// connection string that points at no real database.
    /// </summary>
    [Fact]
    public async Task BackupRefusesAnUnencryptedDumpUnlessAllowed()
    {
        Assert.Equal(1, await Briremex.Api.Program.Main(BackupArgs("nesifrovane", "Host=127.0.0.1;Database=none")));
        Assert.Empty(await Store("nesifrovane").ListAsync("pg/", default));
    }

    [Fact]
    public async Task TheCheckJobReportsAStaleBackupInHealthWithItsAgeAndTheNextScheduledRun()
    {
        // The dump object is named by BackupObjectName.Build with a time 30 hours in the past.
        var stale = DateTimeOffset.UtcNow.AddHours(-30);
        await PutAsync(Store("stara"), BackupObjectName.Build("pg/", "briremex", stale, true), "dump");
        // A derived host with an admin token, backups enabled against bucket stara, a check job
        // with no initial delay, and a daily schedule at 02:30.
        await using var app = api.Factory.WithWebHostBuilder(b =>
        {
            b.UseSetting("Admin:Token", "backup-test-admin-token");
            b.UseSetting("Backup:Enabled", "true");
            b.UseSetting("Backup:Spaces:Endpoint", Endpoint);
            b.UseSetting("Backup:Spaces:Bucket", "stara");
            b.UseSetting("Backup:Spaces:Key", "standin-key");
            b.UseSetting("Backup:Spaces:Secret", "standin-secret");
            b.UseSetting("Backup:Check:InitialDelaySeconds", "0");
            b.UseSetting("Backup:Schedule:Enabled", "true");
            b.UseSetting("Backup:Schedule:DailyAt", "02:30");
        });
        var c = app.CreateClient();
        c.DefaultRequestHeaders.Add("X-Admin-Token", "backup-test-admin-token");
        JsonElement health = default;
        // Polls up to 50 times, 100 ms apart (about five seconds), until the check reports a
        // status other than unknown.
        for (var i = 0; i < 50; i++)
        {
            health = await c.GetFromJsonAsync<JsonElement>("/api/health");
            if (health.GetProperty("backup").GetProperty("status").GetString() != "unknown") break;
            await Task.Delay(100);
        }
        var backup = health.GetProperty("backup");
        Assert.Equal("degraded", health.GetProperty("status").GetString());
        Assert.Equal("stale", backup.GetProperty("status").GetString());
        // Precision 0 compares the two values after rounding to whole hours.
        Assert.Equal(30, backup.GetProperty("ageHours").GetDouble(), 0);
        // Viewed at UTC+01:00, the next scheduled run must fall in hour 2.
        Assert.Equal(02, backup.GetProperty("nextRunAt").GetDateTimeOffset().ToOffset(TimeSpan.FromHours(1)).Hour);

        // A client without the admin token gets the backup status as hidden.
        var hidden = await app.CreateClient().GetFromJsonAsync<JsonElement>("/api/health");
        Assert.Equal("hidden", hidden.GetProperty("backup").GetProperty("status").GetString());
    }
}
