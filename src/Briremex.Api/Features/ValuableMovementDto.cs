/*
 * Carries one valuable movement as a value-equal record, repeating the type's code and name beside
 * its id.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record ValuableMovementDto(
	Guid Id,
	int Number,
	DateOnly Date,
	Guid TypeId,
	string TypeCode,
	string TypeName,
	ValuableDirection Direction,
	decimal Quantity,
	decimal UnitValue,
	decimal Total,
	string Text,
	Guid? PartnerId,
	string? PartnerName,
	string? EmployeeName,
	string CounterAccount,
	Guid? JournalEntryId,
	bool IsPosted);
