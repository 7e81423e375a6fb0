using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// One partner row of the recapitulative statement.
/// </summary>
public record SummaryStatementRow(
    string Country,
    string IcDph,
    string PartnerName,
    int Code,
    decimal Amount,
    int Documents);

/// <summary>
/// One document contributing to a summary statement row.
/// </summary>
public record SummaryStatementDocument(
    Guid DocumentId,
    string Number,
    DocumentType Type,
    DateOnly VatDate,
    string PartnerName,
    string Country,
    string IcDph,
    int Code,
    decimal Amount);

/// <summary>
/// Difference of one row between this summary and the previous one.
/// </summary>
public record SummaryStatementChange(
    string Country,
    string IcDph,
    string PartnerName,
    int Code,
    decimal Previous,
    decimal Current,
    decimal Difference);

/// <summary>
/// Recapitulative statement for the From–To period with its rows and contributing documents.
/// PreviousClosingNo, Previous and Changes default to null when omitted, so readers must treat null
/// as "no comparison" rather than expecting empty lists.
/// </summary>
public record SummaryStatement(
    DateOnly From,
    DateOnly To,
    string Kind,
    List<SummaryStatementRow> Rows,
    List<SummaryStatementDocument> Documents,
    decimal Total,
    int? PreviousClosingNo = null,
    List<SummaryStatementRow>? Previous = null,
    List<SummaryStatementChange>? Changes = null);
