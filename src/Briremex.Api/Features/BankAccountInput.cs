/*
 * Immutable request record for creating or editing a bank account; it requires seven values, and
 * its optional identifiers default to null.
 */
using System.Security.Claims;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;
/// <summary>
/// An omitted Type becomes Current and an omitted IsActive becomes true.
/// </summary>
public record BankAccountInput(
    string Name, string Iban, string Bic, string Currency,
    string AccountNumber, bool IsDefault, decimal OpeningBalance,
    string? Code = null, string? BankName = null, string? BankCode = null,
    string? Branch = null, string? Swift = null, string? AccountNumberLegacy = null,
    BankAccountType Type = BankAccountType.Current, bool IsActive = true,
    string? StatementPrefix = null);
