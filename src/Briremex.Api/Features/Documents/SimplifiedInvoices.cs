using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// Zjednodušená faktúra: dobropis a opravná faktúra sa za ňu považujú vždy;
/// pri <see cref="DocumentType.CashReceipt"/>
/// do <see cref="InvoiceLimit"/> vždy, do <see cref="CashRegisterLimit"/> len pri platbe v hotovosti alebo kartou;
/// ostatné typy sa nikdy neodvodzujú.
/// </summary>
public static class SimplifiedInvoices
{
    /// <summary>
    /// Both limits are inclusive and compared with the absolute EUR total, so a total of -100 EUR
    /// counts the same as 100 EUR.
    /// </summary>
    public const decimal InvoiceLimit = 100m;
    public const decimal CashRegisterLimit = 400m;

    /// <summary>
    /// Only these two types honour a stored IsSimplifiedInvoice. For every other type the flag is
    /// ignored and IsDefault decides, so a credit note is always simplified.
    /// </summary>
    public static bool CanOverride(DocumentType t) =>
        t is DocumentType.Invoice
           or DocumentType.CashReceipt;

    /// <summary>Čo systém odvodí z dokladu, ak <see cref="Document.IsSimplifiedInvoice"/> nie je zadané.</summary>
    public static bool IsDefault(Document d) => d.Type switch
    {
        // dobropis a opravná faktúra vždy
        DocumentType.IssuedCreditNote => true,

        // do 100 € vždy, do 400 € len pri platbe v hotovosti alebo kartou
        // (suma prepočítaná na EUR)
        DocumentType.CashReceipt =>
            Math.Abs(Money.ToEur(d.TotalGross, d.Currency, d.ExchangeRate)) is var eur
            && (eur <= InvoiceLimit
                || (eur <= CashRegisterLimit && d.PaymentMethod is PaymentMethod.Cash or PaymentMethod.Card)),

        _ => false
    };

    /// <summary>Efektívna hodnota: explicitný override pre typy, kde dáva zmysel, inak derivácia.</summary>
    public static bool IsSimplified(Document d) =>
        CanOverride(d.Type) && d.IsSimplifiedInvoice is { } s ? s : IsDefault(d);

    /// <summary>Či je hodnota automatická (odvodená), nie manuálne nastavená.</summary>
    public static bool IsAutomatic(Document d) =>
        !(CanOverride(d.Type) && d.IsSimplifiedInvoice.HasValue);
}
