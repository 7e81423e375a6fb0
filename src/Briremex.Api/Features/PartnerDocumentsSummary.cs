/*
 * Records for a partner's document figures: each bucket pairs a document count with a decimal
 * total, five buckets split them by payment and due state, and deletion reports one Deactivated
 * flag.
 */
namespace Briremex.Api.Features;

public sealed record PartnerDocumentsBucket(int Count, decimal Total);

public sealed record PartnerDocumentsSummary(
    PartnerDocumentsBucket All,
    PartnerDocumentsBucket Paid,
    PartnerDocumentsBucket Unpaid,
    PartnerDocumentsBucket InDue,
    PartnerDocumentsBucket Overdue);

public sealed record PartnerDeleteResult(bool Deactivated);
