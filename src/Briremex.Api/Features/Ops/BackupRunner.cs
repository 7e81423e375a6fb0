/*
 * Runs one backup end to end: it checks the configuration, streams the dump into a temporary file,
 * hashes it, then uploads the file and a sha256sum-style checksum object. It then prunes old
 * objects and records the outcome in the shared BackupState. Pruning happens only after a new
 * backup has been stored. Any failure other than caller cancellation is logged and stored as
 * LastRunError instead of being thrown.
 */
using System.Security.Cryptography;
using System.Text;

namespace Briremex.Api.Features.Ops;

/// <summary>Jedna záloha: dump (pg_dump, voliteľne cez age) do dočasného súboru, nahratie do úložiska spolu
/// s <c>.sha256</c>, potom preriedenie podľa <see cref="BackupRetention"/>. Spúšťa ju <c>--backup</c>
/// (úloha App Platform) alebo <see cref="BackupScheduleJob"/>; výsledok zapíše do <see cref="BackupState"/>.</summary>
public sealed class BackupRunner(
    BackupOptions options,
    IDumpProducer producer,
    IBackupStore store,
    BackupState state,
    TimeProvider clock,
    ILogger<BackupRunner> log)
{
    /// <summary>Záloha z príkazového riadka; true pri úspechu (kód 0).</summary>
    public Task<bool> RunCliAsync(CancellationToken ct) => RunAsync(ct);

    public async Task<bool> RunAsync(CancellationToken ct)
    {
        // Declared outside the try so the failure log and state can name the object; it stays null
        // when a configuration check fails first.
        string? key = null;
        try
        {
            if (!options.Enabled)
                throw new InvalidOperationException("Backup:Enabled = false");
            if (!options.HasStore)
                throw new InvalidOperationException("Backup:Spaces:{Endpoint,Bucket,Key,Secret} incomplete");
            if (!producer.Encrypted && !options.AllowUnencrypted)
                throw new InvalidOperationException("Backup:AgeRecipient is not set and Backup:AllowUnencrypted = false");

            var started = clock.GetUtcNow();
            key = BackupObjectName.Build(options.Prefix, options.NamePrefix, started, producer.Encrypted);
            var dir = string.IsNullOrWhiteSpace(options.TempDir) ? Path.GetTempPath() : options.TempDir;
            var file = Path.Combine(dir, "briremex-backup-" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // A zero or negative TimeoutMinutes still gives one minute. The timeout token
                    // is linked to ct, and a timeout ends up as a reported failure because ct
                    // itself is not cancelled.
                    timeout.CancelAfter(TimeSpan.FromMinutes(Math.Max(1, options.TimeoutMinutes)));
                    await using var output = File.Create(file);
                    await producer.ProduceAsync(output, timeout.Token);
                }
                string sha;
                long length;
                await using (var read = File.OpenRead(file))
                {
                    // The dump file is read twice, once for its length and hash and once for the
                    // upload, because the hashing pass consumes the stream.
                    length = read.Length;
                    sha = Convert.ToHexStringLower(await SHA256.HashDataAsync(read, ct));
                }
                await using (var upload = File.OpenRead(file))
                    await store.PutAsync(key, upload, length, sha, "application/octet-stream", ct);

                // The two spaces between hash and file name follow the sha256sum line format.
                var checksum = Encoding.UTF8.GetBytes(sha + "  " + BackupObjectName.FileName(key) + "\n");
                using (var sum = new MemoryStream(checksum))
                    await store.PutAsync(key + BackupObjectName.ChecksumSuffix, sum, checksum.Length,
                        Convert.ToHexStringLower(SHA256.HashData(checksum)), "text/plain", ct);
                log.LogInformation("Backup {Key} stored ({Bytes} B, sha256 {Sha})", key, length, sha);
            }
            finally
            {
                try { File.Delete(file); } catch (IOException) { }
            }

            var objects = await store.ListAsync(options.Prefix, ct);
            foreach (var d in BackupRetention.Decide(objects.Select(o => o.Key), clock.GetUtcNow(), options.Retention).Where(d => !d.Keep))
            {
                await store.DeleteAsync(d.Key, ct);
                log.LogInformation("Backup {Key} pruned ({Reason})", d.Key, d.Reason);
            }

            var now = clock.GetUtcNow();
            // Latest is the start time of this run, not its finish; on failure below, only the
            // LastRun fields change and Health keeps its previous value.
            state.Update(s => s with
            {
                Health = BackupHealth.Ok, Latest = started, CheckedAt = now, Message = null,
                LastRunAt = now, LastRunKey = key, LastRunError = null,
            });
            return true;
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            log.LogError(e, "Backup {Key} failed", key);
            state.Update(s => s with { LastRunAt = clock.GetUtcNow(), LastRunKey = key, LastRunError = e.Message });
            return false;
        }
    }
}
