/*
 * Immutable records describe a payment order and its lines; the order record nests its lines
 * alongside status, total and export time.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Data;

namespace Briremex.Api.Features;

/// <summary>
/// Id and DocumentId are nullable, so a line can lack an identifier or a linked document.
/// </summary>
public record PaymentOrderLineDto(
    Guid? Id, int LineNo, Guid? DocumentId, string? DocumentNumber,
    string PartnerName, string Iban, string? Bic, decimal Amount,
    string? VariableSymbol, string? ConstantSymbol, string? SpecificSymbol,
    string? Message);

/// <summary>
/// Warnings defaults to null when omitted from the constructor.
/// </summary>
public record PaymentOrderDto(
    Guid Id, string Number,
    Guid BankAccountId, string BankAccountName,
    DateOnly Date, DateOnly DueDate,
    PaymentOrderStatus Status,
    List<PaymentOrderLineDto> Lines,
    decimal Total,
    DateTime? ExportedAt,
    string? Note,
    List<string>? Warnings = null);
