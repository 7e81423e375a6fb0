namespace Briremex.Api.Features.Bank.Feed;

/// <summary>A provider of bank movements (e.g. the bank feed of fakturuj.si) that
/// <see cref="BankFeedImporter"/> writes into bank statements. <see cref="Name"/> marks the
/// statements and matches the source created.</summary>
public interface IBankFeedSource
{
    /// <summary>
    /// Marks the statements and matches created from this source.
    /// </summary>
    string Name { get; }

    /// <summary>All movements dated on or after <paramref name="from"/>.</summary>
    Task<IReadOnlyList<BankFeedLine>> ListAsync(DateOnly from, CancellationToken ct);
}
