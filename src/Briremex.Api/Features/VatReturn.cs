namespace Briremex.Api.Features;

/// <summary>
/// Detailný riadok priznania.
/// </summary>
public record VatReturnLine(
    string Code,
    string Label,
    decimal? Base,
    decimal? Tax);

/// <summary>
/// Súhrn DPH priznania za obdobie.
/// </summary>
public record VatReturn(
    DateOnly From,
    DateOnly To,
    List<VatReturnLine> Lines,
    decimal OutputTax,
    decimal InputTax,
    decimal Result,
    string ResultLabel,
    int Documents,
    string Kind = "riadne",
    bool NoLiability = false,
    List<VatReturnLine>? Previous = null,
    List<VatReturnLine>? Differences = null,
    int? PreviousClosingNo = null,
    DateTime? PreviousCancelledAt = null,
    decimal Coefficient = 1m,
    string? Registration = null);
