/*
 * Builds the default Slovak subject lines, plain-text bodies and PDF attachment names for e-mails
 * that carry a document or a payment reminder, next to the records used for the e-mail form and
 * send log. Subject and Body combine a label from TypeName or ReminderTitle with the number, and
 * bodies format dates and amounts through D and M in sk-SK culture.
 */
using System.Globalization;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Vstup na manuálne (znovu)odoslanie e-mailu s dokladom.</summary>
public record EmailInput(string To, string? Cc, string? Subject, string? Body);

/// <summary>Predvyplnenie formulára e-mailu pre doklad.</summary>
public record EmailDraftDto(string To, string Subject, string Body, string AttachmentName, bool Configured);

/// <summary>Záznam v logu odoslaných e-mailov.</summary>
public record EmailLogDto(Guid Id, DateTime SentAt, string To, string? Cc, string Subject,
                          string? AttachmentName, string Status, string? Error);

/// <summary>
/// Predvolené šablóny e-mailov k dokladom a upomienkam a názvy príloh (PDF).
/// </summary>
public static class EmailTemplates
{
    private static readonly CultureInfo Sk = CultureInfo.GetCultureInfo("sk-SK");

    private static string D(DateOnly d) => d.ToString("d. M. yyyy", Sk);

    /// <summary>
    /// Two decimals with a decimal comma, no-break spaces turned into plain spaces; EUR gets a
    /// trailing € sign and other currencies their code, so 12.5 EUR gives "12,50 €".
    /// </summary>
    private static string M(decimal v, string currency) =>
        v.ToString("N2", Sk).Replace('\u00A0', ' ') + (currency == "EUR" ? " €" : " " + currency);

    /// <summary>
    /// Types without their own label here fall back to DocumentService.TypeName.
    /// </summary>
    public static string TypeName(DocumentType t) => t switch
    {
        DocumentType.Quote => "Cenová ponuka",
        DocumentType.OrderIssued or DocumentType.OrderReceived => "Objednávka",
        DocumentType.DeliveryNote => "Dodací list",
        _ => DocumentService.TypeName(t),
    };

    public static string AttachmentName(Document d) => d.Number + ".pdf";
    public static string AttachmentName(Reminder r) => r.Number + ".pdf";

    public static string Subject(Document d) => TypeName(d.Type) + " " + d.Number;
    public static string Subject(Reminder r) => ReminderTitle(r.Level) + " č. " + r.Number;

    /// <summary>
    /// Any level other than 1 or 2, including 0, is titled as a penalty.
    /// </summary>
    public static string ReminderTitle(int level) => level switch
    {
        1 => "Upomienka",
        2 => "Druhá upomienka",
        _ => "Penalizácia",
    };

    public static string Body(Document d, Company company)
    {
        var lines = new List<string>
        {
            "Dobrý deň,",
            "",
            $"v prílohe Vám zasielame doklad {TypeName(d.Type)} č. {d.Number} zo dňa {D(d.IssueDate)}.",
        };
        // The shown total includes the rounding amount, rounded to two decimals.
        var total = Money.R2(d.TotalGross + d.Rounding);
        if (d.Type is DocumentType.IssuedInvoice or DocumentType.IssuedProforma)
        {
            var toPay = Money.R2(total - d.PaidAmount);
            // When nothing is outstanding (paid 100 of 100, or overpaid), the full total is shown
            // instead; paid 40 of 100 shows 60.
            string line = "Suma na úhradu: " + M(toPay > 0 ? toPay : total, d.Currency);
            if (d.DueDate is { } due) line += ", splatnosť " + D(due);
            // Without a variable symbol, the digits of the number are used, so "FA-17" gives "17";
            // a number with no digits adds no symbol.
            var vs = d.VariableSymbol
                     ?? new string(d.Number.Where(char.IsDigit).ToArray());
            if (vs.Length > 0) line += ", variabilný symbol " + vs;
            if (!string.IsNullOrWhiteSpace(company.Iban)) line += ", IBAN " + company.Iban;
            lines.Add(line + ".");
        }
        else
        {
            string line = "Celková suma: " + M(total, d.Currency);
            if (d.DueDate is { } date)
            {
                // The date's label depends on the type: validity for quotes, delivery term for
                // orders and delivery notes, otherwise due date.
                string dueLabel = d.Type switch
                {
                    DocumentType.Quote => "platnosť do",
                    DocumentType.OrderIssued or DocumentType.OrderReceived or DocumentType.DeliveryNote => "termín dodania",
                    _ => "splatnosť",
                };
                line += ", " + dueLabel + " " + D(date);
            }
            lines.Add(line + ".");
        }
        lines.Add("");
        lines.Add("S pozdravom");
        lines.Add(company.Name);
        // Blank phone or e-mail is skipped; with both blank, no contact line is added.
        var contact = new[] { company.Phone, company.Email }.Where(x => !string.IsNullOrWhiteSpace(x));
        var contactLine = string.Join(" · ", contact);
        if (contactLine.Length > 0) lines.Add(contactLine);
        return string.Join("\n", lines);
    }

    public static string Body(Reminder r, Company company)
    {
        // Reminder amounts are always formatted as EUR, and the interest clause appears only when
        // interest is positive.
        var lines = new List<string>
        {
            "Dobrý deň,",
            "",
            $"v prílohe Vám zasielame {ReminderTitle(r.Level).ToLower(Sk)} č. {r.Number} zo dňa {D(r.Date)} k neuhradeným faktúram po splatnosti.",
            "Neuhradené spolu: " + M(r.Total, "EUR")
            + (r.Interest > 0 ? ", úrok z omeškania " + M(r.Interest, "EUR") : "")
            + (r.DueDate is { } due ? ". Prosíme o úhradu do " + D(due) : "")
            + (string.IsNullOrWhiteSpace(company.Iban) ? "." : " na účet " + company.Iban + "."),
            "",
            "S pozdravom",
            company.Name,
        };
        return string.Join("\n", lines);
    }
}
