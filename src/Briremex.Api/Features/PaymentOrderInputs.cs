/*
 * Input records for a payment order: a header with bank account, issue and due dates, note, and
 * lines giving payee, IBAN/BIC, amount, payment symbols, message, and an optional document id.
 */
namespace Briremex.Api.Features;

public record PaymentOrderLineInput(
    Guid? DocumentId,
    string PartnerName,
    string Iban,
    string Bic,
    decimal Amount,
    string VariableSymbol,
    string ConstantSymbol,
    string SpecificSymbol,
    string Message);

public record PaymentOrderInput(
    Guid BankAccountId,
    DateOnly Date,
    DateOnly DueDate,
    string Note,
    List<PaymentOrderLineInput> Lines);
