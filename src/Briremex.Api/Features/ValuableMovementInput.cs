/*
 * Holds the movement fields a caller supplies, without an id, number or total.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// UnitValue may be null, and Post is false unless given.
/// </summary>
public record ValuableMovementInput(
	DateOnly Date,
	Guid TypeId,
	ValuableDirection Direction,
	decimal Quantity,
	decimal? UnitValue,
	string Text,
	Guid? PartnerId,
	string? EmployeeName,
	string CounterAccount,
	bool Post = false);
