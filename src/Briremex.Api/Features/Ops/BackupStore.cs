namespace Briremex.Api.Features.Ops;

/// <summary>Úložisko záloh (S3-kompatibilné, <see cref="SpacesStore"/>).</summary>
public interface IBackupStore
{
    /// <summary>
    /// The returned keys are full keys, passed back unchanged to Parse and DeleteAsync.
    /// </summary>
    Task<IReadOnlyList<StoredObject>> ListAsync(string prefix, CancellationToken ct);

    /// <summary>
    /// Callers pass the exact byte length and the lowercase hex SHA-256 of the content.
    /// </summary>
    Task PutAsync(string key, Stream content, long length, string sha256Hex, string contentType, CancellationToken ct);

    Task DeleteAsync(string key, CancellationToken ct);
}

/// <summary>Zdroj dumpu databázy (<see cref="PgDumpProducer"/>); <see cref="Encrypted"/> pri šifrovaní cez age.</summary>
public interface IDumpProducer
{
    bool Encrypted { get; }

    Task ProduceAsync(Stream output, CancellationToken ct);
}
