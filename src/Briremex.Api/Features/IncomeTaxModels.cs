/*
 * Immutable records carrying income tax loss and credit figures, with amounts applied, remaining
 * and expiry years, grouped into a yearly register, plus account rows and labelled output lines.
 */
namespace Briremex.Api.Features;

public record IncomeTaxLossDto(
    Guid Id,
    int Year,
    decimal Amount,
    string Note,
    decimal Applied,
    decimal Remaining,
    int DeductibleUntil,
    bool Expired);

public record IncomeTaxCreditDto(
    int OriginYear,
    decimal Amount,
    decimal Remaining,
    int UsableUntil,
    bool Expired);

public record IncomeTaxLossRegister(
    int Year,
    List<IncomeTaxLossDto> Losses,
    List<IncomeTaxCreditDto> Credits);

public record IncomeTaxCarries(
    List<LossCarry> Losses,
    List<CreditCarry> Credits);

/// <summary>
/// Callers that omit Line and Source get these fixed default strings.
/// </summary>
public record IncomeTaxAccountRow(
    string Account,
    string Name,
    decimal Amount,
    string Line = "130",
    string Source = "predpona");

/// <summary>
/// Detail is optional and stays null unless supplied.
/// </summary>
public record IncomeTaxLine(
    string Code,
    string Label,
    decimal Amount,
    string? Detail = null);
