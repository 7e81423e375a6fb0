/*
 * Immutable result of an import: the stored document, its partner, whether that partner was
 * created, totals, currency and warnings.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.EInvoice;

/// <summary>
/// Record equality compares all twelve values, but Warnings is compared by list reference rather
/// than by its contents.
/// </summary>
public sealed record UblImportResult(
    Guid DocumentId,
    string Number,
    DocumentType Type,
    string? SupplierDocumentNumber,
    Guid PartnerId,
    string? PartnerName,
    bool PartnerCreated,
    decimal TotalNet,
    decimal TotalVat,
    decimal TotalGross,
    string Currency,
    IReadOnlyList<string> Warnings);
