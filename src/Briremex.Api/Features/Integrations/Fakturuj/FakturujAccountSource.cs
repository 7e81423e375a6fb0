namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>Where the account of an imported item came from (an index into the counters of <see cref="FakturujAccounts"/>).</summary>
public enum FakturujAccountSource
{
    /// <summary>
    /// Declaration order sets each value's counter index, so reordering or inserting values shifts
    /// which counter is used.
    /// </summary>
    Partner,
    Category,
    Default,
}
