using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Briremex.Api.Data;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Single-run lock for background work. <c>pg_advisory_lock</c> is taken on its own connection
/// held for the whole run, so a second scheduler tick — or a second container over-lapping a
/// rolling deploy — backs off instead of running the same work twice.
/// </summary>
public static partial class InstanceLock
{
    /// <summary>
    /// Postgres permits only two 32-bit keys for <c>pg_advisory_lock(k1, k2)</c>. The first
    /// is a stable job-class tag, and the second an independent key scoped to that class.
    /// </summary>
    private const int JobClass = 0x5543544A; // "UCTJ"

    /// <summary>
    /// XORed into the company key so it differs from the raw Guid half.
    /// </summary>
    private const long CompanySalt = 0x46414B5455525553; // "FAKTURUS"

    /// <summary>
    /// Second lock key for each job. Keep these stable and distinct: renumbering lets old and new
    /// containers lock different keys and run the same job at once.
    /// </summary>
    public const int DemoAccounts = 1;
    public const int EcbRates = 2;
    public const int CompanyPurge = 3;

    /// <summary>Acquires the lock for a job of this class, with a key stable across containers using the same database.</summary>
    public static Task<IAsyncDisposable> TryAcquireAsync(
        IServiceScopeFactory scopes, int job, CancellationToken ct = default) =>
        TryAcquireAsync(
            scopes,
            string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{JobClass}, {job}"),
            ct);

    /// <summary>
    /// A per-company lock key derived from the permanent public company identity, with a salt to
    /// separate it from other lock keys. Never use the process-local <c>GetHashCode</c>:
    /// concurrent containers/revisions can compute different values and would not be blocked on
    /// the same session lock.
    /// </summary>
    public static Task<IAsyncDisposable> TryAcquireForCompanyAsync(
        IServiceScopeFactory scopes, Guid companyId, CancellationToken ct = default) =>
        TryAcquireAsync(
            scopes,
            (BitConverter.ToInt64(companyId.ToByteArray(), 8) ^ CompanySalt)
                .ToString(System.Globalization.CultureInfo.InvariantCulture),
            ct);

    /// <summary>
    /// Returns a handle the caller must dispose, null when another session holds the key, or a
    /// no-op handle when the database is not Postgres. The key is spliced into SQL, so it must be
    /// numeric text as built above.
    /// </summary>
    private static async Task<IAsyncDisposable> TryAcquireAsync(
        IServiceScopeFactory scopes,
        string key,
        CancellationToken ct)
    {
        // On success this scope and context pass to Held, which disposes them. Every other path
        // disposes them here.
        var lockScope = scopes.CreateAsyncScope();
        AppDbContext? db = null;
        try
        {
            // Built directly rather than resolved, so this connection serves only the lock and not
            // the job's own context.
            db = new AppDbContext(
                lockScope.ServiceProvider.GetRequiredService<DbContextOptions<AppDbContext>>(),
                new NoCompany(),
                null,
                null);
            // Other providers have no advisory locks, so the job runs unguarded.
            if (!db.Database.IsNpgsql())
            {
                await db.DisposeAsync();
                await lockScope.DisposeAsync();
                return NotNeeded.Instance;
            }

            // Opened directly (not through EF Core's retrying execution strategy): a lost
            // connection must surface as an ordinary failure for this tick, not a replay of
            // the whole job under remapped exceptions.
            await db.Database.OpenConnectionAsync(ct);
            // The try form returns at once instead of waiting. Anything but true, including null,
            // counts as not acquired.
            if (await ScalarAsync(db, $"SELECT pg_try_advisory_lock({key})", ct) is true)
                return new Held(lockScope, db, key);

            await db.DisposeAsync();
            await lockScope.DisposeAsync();
            // Null tells the caller another run holds the key and this tick should be skipped.
            return null;
        }
        catch (Exception)
        {
            // Held only exists once the lock is actually taken, so anything thrown above must
            // give the connection back here.
            if (db is not null) await db.DisposeAsync();
            await lockScope.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    /// Runs on the context's open connection, so lock and unlock hit the same session.
    /// </summary>
    private static async Task<object?> ScalarAsync(AppDbContext db, string sql, CancellationToken ct)
    {
        await using var cmd = db.Database.GetDbConnection().CreateCommand();
        cmd.CommandText = sql;
        return await cmd.ExecuteScalarAsync(ct);
    }

    /// <summary>
    /// Keeps the connection open for the run, because closing it would drop the session lock early.
    /// </summary>
    private sealed class Held(AsyncServiceScope scope, AppDbContext db, string key) : IAsyncDisposable
    {
        private int _released;

        public async ValueTask DisposeAsync()
        {
            // A second dispose does nothing, so the unlock is sent only once.
            if (Interlocked.Exchange(ref _released, 1) != 0) return;
            // Unlock on the same connection (the lock belongs to the session), then always
            // dispose the context and the scope, even when the unlock fails.
            try
            {
                // Not cancellable, so a cancelled job still releases its key.
                await ScalarAsync(db, $"SELECT pg_advisory_unlock({key})", CancellationToken.None);
            }
            catch (Exception)
            {
            }

            try
            {
                await db.DisposeAsync();
            }
            catch (Exception)
            {
                // A failure while disposing never escapes the caller's using block.
            }

            try
            {
                await scope.DisposeAsync();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Stateless, so one shared instance serves every caller.
    /// </summary>
    private sealed class NotNeeded : IAsyncDisposable
    {
        public static readonly NotNeeded Instance = new();

        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
