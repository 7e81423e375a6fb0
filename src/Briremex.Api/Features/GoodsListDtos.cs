/*
 * Declares positional records that carry delivery note candidates and goods lists, with their
 * lines and VAT summary, as plain data without any logic.
 */
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features;

// ---- DTO ----

public record DeliveryNoteCandidateDto(Guid Id, string Number, DateOnly IssueDate, DateOnly? DeliveryDate,
    DocumentStatus Status, string? OrderNumber, decimal TotalNet, decimal TotalVat, decimal TotalGross,
    int Items, string? GoodsListNumber);

/// <summary>
/// Record value equality compares the Lines and VatSummary lists by reference, so two instances
/// holding equal but separate lists are not equal.
/// </summary>
public record GoodsListDto(Guid Id, int Year, int Sequence, string Number, DateOnly Date, Guid PartnerId,
    string PartnerName, DateOnly? PeriodFrom, DateOnly? PeriodTo, string? Transport, string? Note,
    GoodsListStatus Status, Guid? InvoiceId, string? InvoiceNumber,
    decimal TotalNet, decimal TotalVat, decimal TotalGross, int LineCount,
    DateTime CreatedAt, DateTime UpdatedAt, List<GoodsListLineDto> Lines, List<VatLineDto> VatSummary);
