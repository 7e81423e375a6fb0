namespace Briremex.Api.Features;

/// <summary>
/// Otvára databázu starého účtovného programu (MDB) len na čítanie. V programe je to
/// <see cref="OleDbLegacySourceFactory"/> (Windows, ACE OLEDB); testy si dosadia vlastnú.
/// </summary>
public interface ILegacySourceFactory
{
    /// <summary>Či sa na tomto stroji dajú súbory otvoriť.</summary>
    bool IsAvailable { get; }

    /// <summary>Otvorené spojenie na súbor s cestou overenou cez <see cref="LegacyImportPolicy"/>.</summary>
    System.Data.Common.DbConnection Open(string fullPath);
}
