/*
 * Holds one document planned by a text import: header fields, totals, item and payment plans,
 * posting previews, status and issues.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Import;

/// <summary>
/// As a positional record, equality compares members by value, but the lists compare by reference,
/// not by contents.
/// </summary>
public record TextImportDocumentPlan(
    int LineNo,
    string ImportKey,
    DocumentType Type,
    string Number,
    string? ExternalNumber,
    string? Kind,
    string? PartnerName,
    string? PartnerIco,
    string? PartnerIcDph,
    DateOnly? IssueDate,
    DateOnly? TaxDate,
    decimal TotalNet,
    decimal TotalVat,
    decimal TotalGross,
    string? CounterAccount,
    bool Post,
    List<TextImportItemPlan> Items,
    List<TextImportPaymentPlan> Payments,
    List<JournalLinePreview> ExpectedPosting,
    List<JournalLinePreview> OurPosting,
    decimal PostingDifference,
    string Status,
    List<ImportIssue> Issues);
