namespace Briremex.Api.Features;

using Briremex.Api.Domain;

/// <summary>
/// One item of a split key: the cost center and its percentage share.
/// </summary>
public record SplitKeyItem(Guid CostCenterId, decimal Percent);

/// <summary>
/// Splits the postings of the given accounts in the given scope by the split key.
/// </summary>
public record SplitInput(JournalScope Scope, List<string> Accounts, List<SplitKeyItem> Key);

/// <summary>
/// Settles small remaining balances of documents at month end.
/// Differences up to MaxDifference are moved to the expense or revenue account.
/// </summary>
public record SettleInput(
    DateOnly Date,
    decimal MaxDifference = 0.05m,
    string ExpenseAccount = "548.000",
    string RevenueAccount = "648.000",
    Guid? PartnerId = null);

/// <summary>
/// One row per journal entry created by the settlement; the partner fields may be null.
/// </summary>
public record SettleResultEntry(
    Guid EntryId,
    int EntryNumber,
    Guid? PartnerId,
    string? PartnerName,
    int Documents,
    decimal Amount);

/// <summary>
/// Summary of a settlement run: counts and a total, with the per-entry rows in Items.
/// </summary>
public record SettleResultDto(int Entries, int Documents, decimal Total, List<SettleResultEntry> Items);

/// <summary>Bulk payment of multiple documents.</summary>
public record PayDocumentsInput(
    List<Guid> DocumentIds,
    DateOnly Date,
    PaymentMethod Method = PaymentMethod.Transfer);

/// <summary>Bulk payment failure (by document).</summary>
public record PayFailure(Guid Id, string Number, string Error);
