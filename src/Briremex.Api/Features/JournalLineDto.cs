/*
 * Carries one journal line's account, debit and credit amounts, partner, text and VAT code, plus
 * optional dimension ids and codes, as an immutable positional record.
 */
namespace Briremex.Api.Features;

/// <summary>
/// Parameters from CostCenterId onward default to null, so callers may omit them.
/// </summary>
public record JournalLineDto(
    Guid? Id,
    string AccountNumber,
    string AccountName,
    decimal Debit,
    decimal Credit,
    Guid? PartnerId, 
    string? Text,
    string? VatRateCode,
    Guid? CostCenterId = null,
    Guid? ProjectId = null,
    Guid? ActivityId = null,
    Guid? EmployeeId = null,
    string? CostCenterCode = null,
    string? ProjectCode = null,
    string? ActivityCode = null,
    string? EmployeeCode = null,
    string? VatSumType = null,
    string? KvSection = null
);
