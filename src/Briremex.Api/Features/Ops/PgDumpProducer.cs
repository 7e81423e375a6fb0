using System.Diagnostics;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Ops;

/// <summary>
/// Streams a custom-format pg_dump into the caller's stream, piped through age when a recipient is
/// configured.
/// </summary>
public sealed class PgDumpProducer : IDumpProducer
{
    private readonly BackupOptions options;
    private readonly string? provider;
    private readonly string? connectionString;
    private readonly ILogger<PgDumpProducer> log;

    public PgDumpProducer(BackupOptions options, string? provider, string? connectionString, ILogger<PgDumpProducer> log)
    {
        this.options = options;
        this.provider = provider;
        this.connectionString = connectionString;
        this.log = log;
    }

    /// <summary>
    /// Encryption is on whenever an age recipient is set.
    /// </summary>
    public bool Encrypted => !string.IsNullOrWhiteSpace(this.options.AgeRecipient);

    public async Task ProduceAsync(Stream output, CancellationToken ct)
    {
        // These checks throw before any process is started.
        if (!DbProviders.IsPostgres(this.provider))
            throw new InvalidOperationException("backups support only PostgreSQL (Database:Provider = " + (this.provider ?? "Sqlite") + ")");
        if (string.IsNullOrWhiteSpace(this.connectionString))
            throw new InvalidOperationException("Database:ConnectionString is empty");

        var info = LibpqConnInfo.From(this.connectionString);
        var args = new ProcessStartInfo(this.options.PgDumpPath)
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        // a URI DSN would be passed whole as the database name – connection string is always the keyword/value form
        foreach (var a in new[] { "--format=custom", "--no-owner", "--no-privileges", "--dbname=" + info.ConnInfo })
            args.ArgumentList.Add(a);
        // The password travels in libpq's PGPASSWORD variable, so it is kept off the command line.
        if (info.Password is not null)
            args.Environment["PGPASSWORD"] = info.Password;

        using var pg = Start(args, "pg_dump (install postgresql-client-17)");
        var pgErr = pg.StandardError.ReadToEndAsync(ct);   // drain STDERR concurrently – a full pipe would deadlock the dump

        Process? age = null;
        Task<string>? ageErr = null;
        try
        {
            Stream source = pg.StandardOutput.BaseStream;
            Task? pump = null;
            if (this.Encrypted)
            {
                var enc = new ProcessStartInfo(this.options.AgePath)
                {
                    RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
                };
                enc.ArgumentList.Add("-r"); enc.ArgumentList.Add(this.options.AgeRecipient!.Trim());
                age = Start(enc, "age (install age)");
                // age's STDERR is drained concurrently for the same reason as pg_dump's.
                ageErr = age.StandardError.ReadToEndAsync(ct);

                // pg_dump → age MUST be pumped CONCURRENTLY: copying the whole dump into an age pipe that nobody
                // is reading yet deadlocks as soon as the dump is bigger than the pipe buffer, and the producer
                // would then just hang until its timeout (classic pipeline backup bug)
                var pgOut = pg.StandardOutput.BaseStream;
                var ageIn = age.StandardInput.BaseStream;
                pump = Task.Run(async () =>
                {
                    try { await pgOut.CopyToAsync(ageIn, ct); }
                    finally { ageIn.Close(); }              // age must see EOF once the dump is over
                }, ct);
                source = age.StandardOutput.BaseStream;
            }
            // Reading age's output while the pump feeds its input keeps both pipes moving.
            await source.CopyToAsync(output, ct);
            if (pump is not null)
            {
                try { await pump; }
                catch (IOException) { } // EPIPE after age aborts on a corrupt stdin – the dump error is the real diagnostic
            }

            // Exit codes are read only after all output was copied. An age failure is reported
            // ahead of pg_dump's.
            await pg.WaitForExitAsync(ct);
            if (age is not null) await age.WaitForExitAsync(ct);
            if (age is not null && age.ExitCode != 0)
                throw new InvalidOperationException($"age exited with {age.ExitCode}: {Tail((await ageErr!).Trim())}");

            var errText = (await pgErr).Trim();
            if (pg.ExitCode != 0)
                throw new InvalidOperationException($"pg_dump exited with {pg.ExitCode}: {Tail(errText)}");
            if (errText.Length > 0)
                this.log.LogWarning("pg_dump: {Stderr}", Tail(errText)); // non-fatal notices must reach the log, not vanish
        }
        catch
        {
            // Any failure, cancellation included, kills both process trees so neither is left
            // blocked on a pipe.
            TryKill(pg);
            if (age is not null) TryKill(age);
            throw;
        }
        finally
        {
            // pg is disposed by its using declaration. age is created conditionally, so it is
            // disposed here.
            age?.Dispose();
        }
    }

    private static Process Start(ProcessStartInfo info, string what)
    {
        try
        {
            // A null result and a missing executable both become InvalidOperationException naming
            // the package to install.
            return Process.Start(info) ?? throw new InvalidOperationException("could not start " + what);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            throw new InvalidOperationException("could not start " + what + ": " + e.Message, e);
        }
    }

    private static void TryKill(Process p)
    {
        try
        {
            // Errors from a process that exits meanwhile are ignored.
            if (!p.HasExited) p.Kill(true);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Keeps the last 600 characters. A 1000-character stderr becomes "…" plus its final 600.
    /// </summary>
    private static string Tail(string s) =>
        s.Length > 600 ? "…" + s.Substring(s.Length - 600) : s;
}
