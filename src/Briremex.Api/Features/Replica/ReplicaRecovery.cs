/*
 * Reads one JSON line from standard input and opens the encrypted SQLite replica it names,
 * read-only. It checks that a checkout row matches the given user, device and company, then counts
 * the queued outbox commands. Without export it prints that count. With export and a nonzero
 * count, it copies the checkout context and every outbox row, in Seq order, into a new encrypted
 * database. That database is built in a temporary file and then moved to the destination. Success
 * prints "BRIREMEX_OUTBOX <count>" and returns 0; any failure prints one generic message and
 * returns 1.
 */
using System.IO;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Briremex.Api.Features.Replica;

internal static class ReplicaRecovery
{
    /// <summary>
    /// Every exception is caught here, including a missing input line, bad JSON, non-hex keys and
    /// failed checks, so callers only ever see exit code 0 or 1.
    /// </summary>
    internal static int Run(bool export)
    {
        try
        {
            // The web defaults match property names case-insensitively and expect camelCase.
            var input = JsonSerializer.Deserialize<Input>(Console.ReadLine()!, JsonSerializerOptions.Web)
                ?? throw new InvalidDataException();
            Console.WriteLine("BRIREMEX_OUTBOX " + Read(input, export));
            return 0;
        }
        catch { Console.Error.WriteLine("Obnovu nebolo možné overiť alebo dokončiť."); return 1; }
    }

    internal static long Read(Input input, bool export)
    {
        // The key must be hex that decodes to 32 bytes, which means 64 hex characters. Non-hex
        // input throws a FormatException, which Run also catches.
        if (input.UserId == Guid.Empty || input.DeviceId == Guid.Empty || input.CompanyId == Guid.Empty
            || Convert.FromHexString(input.DatabaseKey).Length != 32) throw new InvalidDataException();
        using var connection = Open(input.DatabasePath, input.DatabaseKey.ToUpperInvariant(), SqliteOpenMode.ReadOnly);
        // Both SELECTs run inside one deferred transaction, so the checkout row and the outbox
        // count come from the same snapshot.
        using var tx = connection.BeginTransaction(deferred: true);
        using var read = connection.CreateCommand();
        read.Transaction = tx;
        // The checkout table holds the row with Id 1. A mismatch in any of the three ids returns
        // no row and aborts.
        read.CommandText = "SELECT LeaseId, LastSeq, Released FROM ReplicaCheckout WHERE Id = 1 AND UserId = $user AND DeviceId = $device AND CompanyId = $company";
        read.Parameters.AddWithValue("$user", input.UserId);
        read.Parameters.AddWithValue("$device", input.DeviceId);
        read.Parameters.AddWithValue("$company", input.CompanyId);
        using var reader = read.ExecuteReader();
        if (!reader.Read()) throw new InvalidDataException();
        var lease = reader.GetString(0); var last = reader.GetInt64(1); var released = reader.GetBoolean(2);
        // The reader must be closed before the same command is given new text and run again.
        reader.Close();
        read.CommandText = "SELECT COUNT(*) FROM ReplicaDocumentOutbox";
        var outstanding = (long)read.ExecuteScalar()!;
        // Without export, a checkout that is not released and has nothing queued is rejected. With
        // released true and zero rows, the call returns 0.
        if (!export && outstanding == 0 && !released) throw new InvalidDataException();
        // An export with nothing outstanding returns 0 and creates no file.
        if (!export || outstanding == 0) return outstanding;
        if (input.ExportPassword is null || Convert.FromHexString(input.ExportPassword).Length != 32
            || input.Destination is null || !Path.IsPathFullyQualified(input.Destination))
            throw new InvalidDataException();
        var destination = Path.GetFullPath(input.Destination);
        // The temporary file sits in the destination's directory, so the final move is a rename
        // within that directory.
        var temporary = Path.Combine(Path.GetDirectoryName(destination)!, ".briremex-" + Guid.NewGuid().ToString("N") + ".tmp");
        // CreateNew fails if the name exists. The empty file is needed because ReadWrite mode
        // opens a database but does not create one.
        using (new FileStream(temporary, FileMode.CreateNew, FileAccess.Write, FileShare.None)) { }
        try
        {
            using (var exportLocal = Open(temporary, input.ExportPassword!, SqliteOpenMode.ReadWrite))
            using (var tx2 = exportLocal.BeginTransaction())
            using (var w = exportLocal.CreateCommand())
            {
                w.Transaction = tx2;
                w.CommandText = """
                CREATE TABLE RecoveryContext (UserId TEXT, DeviceId TEXT, CompanyId TEXT, LeaseId TEXT, LastSeq INTEGER);
                CREATE TABLE OutstandingCommands (Seq INTEGER PRIMARY KEY, CommandId TEXT UNIQUE, Method TEXT, Path TEXT,
                    Body TEXT, OccurredAt TEXT, BaseVersion TEXT, Conflict TEXT, ConflictCode TEXT);
                INSERT INTO RecoveryContext VALUES ($user, $device, $company, $lease, $last);
                """;
                w.Parameters.AddWithValue("$user", input.UserId);
                w.Parameters.AddWithValue("$device", input.DeviceId);
                w.Parameters.AddWithValue("$company", input.CompanyId);
                w.Parameters.AddWithValue("$lease", lease);
                w.Parameters.AddWithValue("$last", last);
                w.ExecuteNonQuery();
                w.Parameters.Clear();
                // The read command still belongs to the read-only transaction, so the copied rows
                // come from the same snapshot as the count.
                read.CommandText = "SELECT Seq, CommandId, Method, Path, CAST(Body AS TEXT), OccurredAt, BaseVersion, Conflict, ConflictCode FROM ReplicaDocumentOutbox ORDER BY Seq";
                using var rows = read.ExecuteReader();
                w.CommandText = "INSERT INTO OutstandingCommands VALUES ($p0,$p1,$p2,$p3,$p4,$p5,$p6,$p7,$p8)";
                // Nine parameters are created once from the column count and refilled for each
                // row. A NULL column arrives as DBNull and binds as NULL.
                for (var i = 0; i < rows.FieldCount; i++) w.Parameters.Add(new SqliteParameter("$p" + i, DBNull.Value));
                while (rows.Read())
                {
                    for (var i = 0; i < rows.FieldCount; i++) ((SqliteParameter)w.Parameters[i]).Value = rows.GetValue(i);
                    w.ExecuteNonQuery();
                }
                // Nothing is committed until every row is copied. A failure earlier rolls back
                // when the transaction is disposed.
                tx2.Commit();
            }
            // This runs after the export connection is disposed, and pooling is off, so the file
            // is closed. An existing destination makes the move throw.
            File.Move(temporary, destination, overwrite: false);
            return outstanding;
        }
        finally { File.Delete(temporary); }
    }

    /// <summary>
    /// The path is turned into a file URI so the SQLite3 Multiple Ciphers parameters can be
    /// appended. The sqlite3mc_version probe rejects a connection where that function returns
    /// nothing. The connection is disposed on any failure before the exception is rethrown.
    /// </summary>
    internal static SqliteConnection Open(string path, string password, SqliteOpenMode mode)
    {
        if (!Path.IsPathFullyQualified(path)) throw new InvalidDataException();
        var uri = new UriBuilder { Scheme = Uri.UriSchemeFile, Host = "", Path = path }.Uri.AbsoluteUri;
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = uri + "?cipher=sqlcipher&legacy=4",
            Password = password, Mode = mode, Pooling = false
        };
        var connection = new SqliteConnection(builder.ToString());
        try
        {
            connection.Open();
            using var probe = connection.CreateCommand();
            probe.CommandText = "SELECT sqlite3mc_version()";
            if (probe.ExecuteScalar() as string is not { Length: > 0 }) throw new InvalidDataException();
            return connection;
        }
        catch
        {
            connection.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Destination and ExportPassword are checked only in export mode.
    /// </summary>
    internal sealed record Input(
        string DatabasePath, string DatabaseKey, Guid UserId, Guid DeviceId, Guid CompanyId,
        string? Destination, string? ExportPassword);
}
