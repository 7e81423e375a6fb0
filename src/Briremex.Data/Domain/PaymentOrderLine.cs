/*
 * One payee line of a payment order, linked by PaymentOrderId and ordered by LineNo, holding
 * amount, payee name and IBAN, optional BIC, message and payment symbols, and an optional source
 * document.
 */
namespace Briremex.Api.Domain;

public class PaymentOrderLine
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public string? Bic { get; set; }
    public string? ConstantSymbol { get; set; }
    public Guid? DocumentId { get; set; }
    public string? DocumentNumber { get; set; }
    public string Iban { get; set; } = "";
    public int LineNo { get; set; }
    public string? Message { get; set; }
    public string PartnerName { get; set; } = "";
    public Guid PaymentOrderId { get; set; }
    public string? SpecificSymbol { get; set; }
    public string? VariableSymbol { get; set; }
}
