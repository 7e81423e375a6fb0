/*
 * Record of one valuable type: nominal value, two account strings and an active flag.
 */
namespace Briremex.Api.Features;

public record ValuableTypeDto(
	Guid Id,
	string Code,
	string Name,
	decimal NominalValue,
	string Account,
	string ExpenseAccount,
	bool IsActive);
