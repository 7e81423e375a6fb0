/*
 * Immutable positional record with value equality; names, income and expenses may be null.
 */
namespace Briremex.Api.Features.Filing;

public record TradeTaxInput(
    string Snapshot,
    bool Confirmed,
    string? FirstName,
    string? LastName,
    string Nace,
    bool OnlyTrade,
    decimal? Income,
    decimal? Expenses,
    TradePremiums DomesticPremiums);
