/*
 * Request records for bank statements: manual entry nests line records inside a statement, while
 * import carries a named file's raw text.
 */
using System.Security.Claims;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;
/// <summary>
/// ExchangeRate defaults to null when omitted; every other value must be given.
/// </summary>
public record BankLineInput(DateOnly Date, decimal Amount, string CounterpartyName, string CounterpartyIban, string VariableSymbol, string ConstantSymbol, string SpecificSymbol, string Message, decimal? ExchangeRate = null);
public record BankStatementInput(Guid BankAccountId, string Number, DateOnly StatementDate, decimal? OpeningBalance, List<BankLineInput> Lines);
public record BankImportInput(Guid BankAccountId, string FileName, string Content);
