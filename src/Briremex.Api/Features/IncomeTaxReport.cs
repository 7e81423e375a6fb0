/*
 * Immutable positional record holding one year's income-tax report: the period, totals, tax lines,
 * tax figures, advance schedule, the input used, warnings and a note.
 */
using System.Text.Json.Serialization;

namespace Briremex.Api.Features;

/// <summary>
/// The final six parameters are optional, so when callers omit them the identification, posting and
/// both loss lists stay null and the two minimum-tax decimals are zero.
/// </summary>
public record IncomeTaxReport(
    int Year,
    DateOnly From,
    DateOnly To,
    decimal Revenues,
    decimal Expenses,
    decimal Profit,
    List<IncomeTaxAccountRow> NonDeductible,
    decimal AccountingDepreciation,
    decimal TaxDepreciation,
    List<IncomeTaxLine> Lines,
    decimal TaxBase,
    decimal LossDeductionApplied,
    decimal RatePercent,
    decimal Tax,
    decimal MinimumTax,
    decimal TaxDue,
    decimal Balance,
    IncomeTaxAdvances Advances,
    DateOnly ReturnDue,
    IncomeTaxInput Input,
    List<string> Warnings,
    string Note,
    IncomeTaxIdentification? Identification = null,
    IncomeTaxPosting? Posted = null,
    List<LossApplied>? LossDeductions = null,
    decimal MinimumTaxDifference = 0m,
    decimal MinimumTaxCredit = 0m,
    List<LossApplied>? MinimumTaxCredits = null
);
