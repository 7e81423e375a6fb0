/*
 * One year's tax and accounting depreciation with residuals and posting state; TaxApplied defaults
 * to false.
 */
namespace Briremex.Api.Features;

public record DepreciationRowDto(
    int Year,
    decimal TaxAmount,
    decimal AccountingAmount,
    decimal ResidualAfter,
    bool Posted,
    Guid? JournalEntryId,
    decimal TaxResidualAfter,
    bool TaxApplied = false);
