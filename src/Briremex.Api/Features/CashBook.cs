using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Stav pokladnice k jednému dňu.</summary>
public sealed record CashBookDay(DateOnly Date, decimal Balance, string LastDocumentNumber);

/// <summary>
/// Pokladničná kniha — čisto z dokladov pokladnice (KV a PD), bez vlastnej tabuľky.
/// IssueDate je ich dátum, takže kniha je vždy aktuálna a nedá sa rozísť.
/// Záporný stav (PD bez pokrytia) sa hlási ako výstraha.
/// </summary>
public static class CashBook
{
    public const string NegativeBalanceCode = "cash_negative_balance";

    private static readonly System.Globalization.CultureInfo Sk =
        System.Globalization.CultureInfo.GetCultureInfo("sk-SK");

    /// <summary>
    /// Only posted or paid cash receipts and expenses count. Drafts and cancelled documents never
    /// reach the book.
    /// </summary>
    public static bool IsBookDocument(Document d) =>
        d.Type is DocumentType.CashReceipt or DocumentType.CashExpense &&
            d.Status is DocumentStatus.Posted or DocumentStatus.Paid;

    /// <summary>Pokladnica dokladu — zo samotného dokladu, inak predvolená pokladnica v mene dokladu.</summary>
    public static Guid? RegisterOf(Document d, IReadOnlyList<CashRegister> registers) =>
        d.CashRegisterId ?? registers.FirstOrDefault(r => r.IsDefault && r.Currency == d.Currency)?.Id;

    /// <summary>Doklady jednej pokladnice; null = všetky doklady.</summary>
    public static IEnumerable<Document> OfRegister(IEnumerable<Document> docs,
        IReadOnlyList<CashRegister> registers, Guid? registerId) =>
        registerId is { } id ? docs.Where(d => RegisterOf(d, registers) == id) : docs;

    /// <summary>Zostatky po dňoch v poradí (IssueDate, Number). register určuje menu knihy
    /// (null = doklady bez pokladnice ako jedna kniha v EUR): kniha v cudzej mene sa zostavuje
    /// bez prepočtu, inak sa sumy prepočítajú na EUR.</summary>
    public static List<CashBookDay> Days(IEnumerable<Document> docs, CashRegister? register)
    {
        // A null register means documents without a register, kept as a single EUR book.
        var inEUR = register is null || register.Currency == "EUR";
        decimal balance = 0;
        var days = new List<CashBookDay>();
        // Sorting by Number ordinally gives a stable order within a day. The balance runs across
        // all days.
        foreach (var day in docs.OrderBy(d => d.IssueDate).ThenBy(d => d.Number, StringComparer.Ordinal)
            .GroupBy(d => d.IssueDate))
        {
            // This holds the day's last document number in that ordinal order.
            string last = "";
            foreach (var d in day)
            {
                // EUR books convert each document. A foreign-currency book adds TotalGross as it
                // stands.
                var amount = inEUR ? Money.ToEur(d.TotalGross, d.Currency, d.ExchangeRate) : d.TotalGross;
                // Days does not filter by type, so every type other than CashReceipt is
                // subtracted.
                balance += d.Type == DocumentType.CashReceipt ? amount : -amount;
                last = d.Number;
            }
            // Only the reported value is rounded; the running balance keeps the unrounded sum.
            days.Add(new CashBookDay(day.Key, Money.R2(balance), last));
        }
        return days;
    }

    /// <summary>Prvý deň od <paramref name="from"/> so záporným stavom, inak null; dni pred
    /// <paramref name="from"/> sa do zostatku rátajú, len sa nehlásia.</summary>
    public static CashBookDay? FirstNegativeDay(IEnumerable<Document> docs, CashRegister? register,
        DateOnly from) =>
        Days(docs, register).FirstOrDefault(x => x.Date >= from && x.Balance < 0);

    /// <summary>Názov knihy pre hlásenia: Pokladnica CODE Názov; null = doklady bez pokladnice.</summary>
    public static string Label(CashRegister? register)
    {
        if (register is null)
            return "Pokladnica (doklady bez pokladnice)";
        return $"Pokladnica {register.Code} {register.Name}";
    }

    /// <summary>Suma pre hlásenia v mene pokladnice — € pre eurové knihy a doklady bez pokladnice.</summary>
    public static string Format(decimal amount, CashRegister? register) =>
        register is null || register.Currency == "EUR"
            ? $"{amount.ToString("N2", Sk)} €"
            : $"{amount.ToString("N2", Sk)} {register.Currency}";

    /// <summary>
    /// Slovak short form with no leading zeros, such as "5. 3." followed by the four-digit year.
    /// </summary>
    public static string FormatDate(DateOnly d) => d.ToString("d. M. yyyy", Sk);
}
