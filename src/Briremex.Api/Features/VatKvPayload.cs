/*
 * Immutable positional records that carry VAT payload rows and totals; they compare by value and
 * hold no logic or validation.
 */
namespace Briremex.Api.Features;

public record KvCreditRow(
    string PartnerIcDph,
    string PartnerName,
    string DocumentNumber,
    string OriginalNumber,
    DateOnly Date,
    decimal Rate,
    decimal Base,
    decimal Tax);

public record KvA2Row(
    string PartnerIcDph,
    string PartnerName,
    string DocumentNumber,
    DateOnly Date,
    decimal Base,
    string Code,
    decimal Quantity,
    string Unit);

/// <summary>
/// Reduced defaults to false when omitted.
/// </summary>
public record KvSumRow(decimal Rate, decimal Base, decimal Tax, bool Reduced = false);

/// <summary>
/// PartnerDic stays null unless supplied.
/// </summary>
public record KvSupplierRow(
    string PartnerIcDph,
    string PartnerName,
    decimal Base,
    decimal Tax,
    string? PartnerDic = null);

/// <summary>
/// Totals are stored as given, and nothing here checks them.
/// </summary>
public record KvDTotals(
    decimal Turnover,
    decimal StandardBase,
    decimal StandardTax,
    decimal ReducedBase,
    decimal ReducedTax);
