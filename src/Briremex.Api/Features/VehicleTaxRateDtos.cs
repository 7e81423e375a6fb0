/*
 * Carries vehicle tax rate rows keyed by kind, axle count and upper bound, as input and as output
 * with Id and SortOrder, plus one computed tax component.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public record VehicleTaxRateInput(VehicleTaxKind Kind, int Axles, decimal UpTo, decimal AnnualRate);
public record VehicleTaxRatesInput(List<VehicleTaxRateInput> Rates);

public record VehicleTaxRateDto(Guid Id, VehicleTaxKind Kind, int Axles, decimal UpTo,
    decimal AnnualRate, int SortOrder);

public record VehicleTaxPart(decimal Coefficient, int Months, decimal AdjustedRate,
    decimal ReducedRate, decimal Tax);
