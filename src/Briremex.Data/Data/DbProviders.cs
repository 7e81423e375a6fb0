using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Data;

public static class DbProviders
{
    public const string SqliteMigrations = "Briremex.Migrations.Sqlite";
    public const string SqlServerMigrations = "Briremex.Migrations.SqlServer";
    public const string PostgresMigrations = "Briremex.Migrations.Postgres";
    /// <summary>
    /// With SingleQuery, each LINQ query with includes runs as one joined SQL statement instead of
    /// being split into several.
    /// </summary>
    public const QuerySplittingBehavior Splitting = QuerySplittingBehavior.SingleQuery;
    public const int DefaultMaxPoolSize = 10;
    /// <summary>
    /// If a connection string already contains either spelling, it counts as having a pool size
    /// set.
    /// </summary>
    private static readonly string[] MaxPoolSizeKeys = ["Maximum Pool Size", "MaxPoolSize"];
    public static bool IsSqlServer(string provider) => string.Equals(provider, "SqlServer", StringComparison.OrdinalIgnoreCase);

    public static bool IsPostgres(string provider) => string.Equals(provider, "Postgres", StringComparison.OrdinalIgnoreCase)
        || string.Equals(provider, "PostgreSQL", StringComparison.OrdinalIgnoreCase)
        || string.Equals(provider, "Npgsql", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A static constructor runs before any member of this class is used, so the Npgsql switch is
    /// already set when Configure runs.
    /// </summary>
    static DbProviders()
        => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

    /// <summary>
    /// durableSqlite only affects SQLite and maxPoolSize only affects Postgres. A null or unmatched
    /// provider name selects SQLite.
    /// </summary>
    public static void Configure(DbContextOptionsBuilder o, string provider, string connectionString, bool durableSqlite = false, int? maxPoolSize = null)
    {
        if (IsSqlServer(provider))
        {
            o.UseSqlServer(connectionString, x => x.MigrationsAssembly(SqlServerMigrations).UseQuerySplittingBehavior(Splitting));
            return;
        }
        if (IsPostgres(provider))
        {
            o.UseNpgsql(ToNpgsqlConnectionString(connectionString, maxPoolSize), x => x.MigrationsAssembly(PostgresMigrations).UseQuerySplittingBehavior(Splitting));
            return;
        }
        o.UseSqlite(connectionString, x => x.MigrationsAssembly(SqliteMigrations).UseQuerySplittingBehavior(Splitting))
            .AddInterceptors(durableSqlite ? SqlitePragmaInterceptor.Durable : SqlitePragmaInterceptor.Instance);
    }

    public static void ConfigureSqlite(DbContextOptionsBuilder o, System.Data.Common.DbConnection connection)
        => o.UseSqlite(connection, x => x.MigrationsAssembly(SqliteMigrations).UseQuerySplittingBehavior(Splitting));

    public static string ToNpgsqlConnectionString(string value, int? maxPoolSize = null)
        => WithMaxPoolSize(ToNpgsql(value.Trim()), maxPoolSize);

    private static string WithMaxPoolSize(string connectionString, int? maxPoolSize)
    {
        var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
        // A pool size written in the string wins over the maxPoolSize argument, and the string is
        // then returned unchanged.
        if (MaxPoolSizeKeys.Any(builder.ContainsKey))
            return connectionString;
        // A null, zero or negative argument falls back to 10. For example, 25 gives 25 and -3
        // gives 10.
        return new Npgsql.NpgsqlConnectionStringBuilder(connectionString)
        {
            MaxPoolSize = maxPoolSize is > 0 ? maxPoolSize.Value : DefaultMaxPoolSize,
        }.ConnectionString;
    }

    private static string ToNpgsql(string value)
    {
        // Only URL-form strings are converted; key/value strings pass through as they are.
        if (!value.StartsWith("postgres://", StringComparison.OrdinalIgnoreCase) &&
            !value.StartsWith("postgresql://", StringComparison.OrdinalIgnoreCase))
            return value;

        var uri = new Uri(value);
        // The user info is split only at the first colon, so the password may contain colons.
        var userInfo = uri.UserInfo.Split(':', 2);
        var builder = new Npgsql.NpgsqlConnectionStringBuilder
        {
            Host = uri.Host,
            Port = uri.IsDefaultPort ? 5432 : uri.Port,
            Database = uri.AbsolutePath.Trim('/'),
            Username = Uri.UnescapeDataString(userInfo[0]),
            Password = userInfo.Length > 1 ? Uri.UnescapeDataString(userInfo[1]) : null,
        };
        // Each query parameter becomes a connection-string key. A parameter without "=" gets an
        // empty value, and an empty key is skipped.
        foreach (var pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            var key = Uri.UnescapeDataString(parts[0]);
            var val = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            // sslmode is matched to SslMode without regard to case. For example, "disable" gives
            // Disable, and an unknown value such as "foo" gives Require.
            if (key.Equals("sslmode", StringComparison.OrdinalIgnoreCase))
                builder.SslMode = Enum.TryParse<Npgsql.SslMode>(val, true, out var mode) ? mode : Npgsql.SslMode.Require;
            else if (!string.IsNullOrEmpty(key))
                builder[key] = val;
        }
        return builder.ConnectionString;
    }
}

public sealed class SqlitePragmaInterceptor(bool durable = false) : Microsoft.EntityFrameworkCore.Diagnostics.DbConnectionInterceptor
{
    private readonly bool _durable = durable;
    public static readonly SqlitePragmaInterceptor Instance = new();
    public static readonly SqlitePragmaInterceptor Durable = new(durable: true);

    public override void ConnectionOpened(System.Data.Common.DbConnection connection, Microsoft.EntityFrameworkCore.Diagnostics.ConnectionEndEventData eventData)
        => Apply(connection);

    /// <summary>
    /// Apply runs synchronously here, and the method returns a task that has already completed.
    /// </summary>
    public override Task ConnectionOpenedAsync(System.Data.Common.DbConnection connection, Microsoft.EntityFrameworkCore.Diagnostics.ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
    {
        Apply(connection);
        return Task.CompletedTask;
    }

    private void Apply(System.Data.Common.DbConnection connection)
    {
        if (connection is not Microsoft.Data.Sqlite.SqliteConnection c)
            return;
        // A read-only connection cannot set these pragmas.
        if (new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(c.ConnectionString).Mode == Microsoft.Data.Sqlite.SqliteOpenMode.ReadOnly)
            return;
        // In-memory databases and connections with no data source are skipped.
        var source = c.DataSource ?? "";
        if (source.Length == 0 || source.Contains(":memory:", StringComparison.OrdinalIgnoreCase) ||
            c.ConnectionString.Contains("Mode=Memory", StringComparison.OrdinalIgnoreCase))
            return;
        using var cmd = c.CreateCommand();
        // Every connection gets WAL journaling and a 30-second busy timeout. Durable mode adds
        // synchronous=FULL and keeps temp storage in memory; otherwise synchronous is NORMAL.
        cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=30000;" +
                          (_durable ? " PRAGMA synchronous=FULL; PRAGMA temp_store=MEMORY;" : " PRAGMA synchronous=NORMAL;");
        cmd.ExecuteNonQuery();
    }
}
