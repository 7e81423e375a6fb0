/*
 * Immutable records for a fixed-asset disposal preview, holding depreciation and residual amounts
 * plus a list of debit/credit lines.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Each line names an account with its debit, credit and text.
/// </summary>
public record DisposalLineDto(string Account, decimal Debit, decimal Credit, string Text);

public record DisposalPreviewDto(
    DateOnly Date,
    string Reason,
    decimal AcquisitionPrice,
    decimal DepreciatedBefore,
    decimal ProRataDepreciation,
    decimal DepreciatedToDate,
    decimal ResidualValue,
    string ResidualAccount,
    decimal? Proceeds,
    decimal TaxProRataDepreciation,
    List<DisposalLineDto> Lines);
