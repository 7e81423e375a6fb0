/*
 * Declares three immutable positional records that only carry demo seed data, with no behavior;
 * trailing parameters have defaults, so callers can omit them.
 */
namespace Briremex.Api.Features.Demo;

/// <summary>
/// Only the first six values are required; Kind defaults to Monthly and Chance to 1.0.
/// </summary>
public sealed record DemoSupplyDef(
    int Supplier,
    string Text,
    decimal Min,
    decimal Max,
    string Vat,
    string Account,
    DemoSupplyKind Kind = DemoSupplyKind.Monthly,
    double Chance = 1.0,
    bool Seasonal = false,
    bool StockLines = false,
    bool LatePayer = false,
    string? SumType = null,
    bool SplitPayment = false);

/// <summary>
/// Stock stays null unless given, and WholeQty defaults to true.
/// </summary>
public sealed record DemoRevenueDef(
    string Text,
    string Unit,
    decimal PriceMin,
    decimal PriceMax,
    decimal QtyMin,
    decimal QtyMax,
    string Vat,
    string Account,
    int? Stock = null,
    bool DomesticOnly = false,
    bool ReverseCharge = false,
    bool WholeQty = true);

public sealed record DemoStockDef(
    string Code,
    string Name,
    string Unit,
    decimal Purchase,
    decimal Sale,
    string Vat,
    bool Material = false);
