// Stand-in for OleDbLegacySourceFactory (Microsoft ACE OLEDB, Windows only): opens the legacy program's database read-only
// as a SQLite file that holds the legacy tables (T020_Partner, T031_UctovnyRozvrh, T228_Faktury, …) under their own names.
using System.Data.Common;
using Briremex.Api.Features;
using Microsoft.Data.Sqlite;

namespace StandIn.Legacy;

public sealed class SqliteLegacySourceFactory : ILegacySourceFactory
{
    public bool IsAvailable => true;

    public DbConnection Open(string fullPath)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = fullPath,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false
        }.ToString());
        connection.Open();
        return connection;
    }
}
