/*
 * Defines immutable record shapes for e-kasa receipt data: one row per document, plus per-register
 * totals nested inside an overall summary.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// The e-kasa fields at the end are nullable, so a row can describe a document that has none of
/// them set.
/// </summary>
public record EkasaReceiptDto(
    Guid DocumentId,
    DocumentType Type,
    string TypeName,
    string Number,
    DocumentStatus Status,
    DateOnly IssueDate,
    string PartnerName,
    PaymentMethod PaymentMethod,
    string Currency,
    decimal TotalNet,
    decimal TotalVat,
    decimal TotalGross,
    Guid? CashRegisterId,
    bool IsEkasaSummary,
    bool IsLocked,
    Guid? EkasaRegisterId,
    string? EkasaRegisterCode,
    string? EkasaRegisterName,
    string? EkasaReceiptId,
    EkasaPaidBy? EkasaPaidBy,
    DateTime? EkasaSentAt);

/// <summary>
/// EkasaRegisterId is nullable while Code and Name are not, so a totals row can exist without a
/// register id.
/// </summary>
public record EkasaRegisterTotalDto(
    Guid? EkasaRegisterId,
    string Code,
    string Name,
    int Count,
    int Missing,
    decimal TotalGross);

/// <summary>
/// ByRegister nests the per-register rows under the overall counts and gross total.
/// </summary>
public record EkasaReceiptSummaryDto(
    int Total,
    int WithReceiptId,
    int Missing,
    decimal TotalGross,
    List<EkasaRegisterTotalDto> ByRegister);
