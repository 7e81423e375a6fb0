/*
 * Renders a contract revision as a PDF and returns its bytes. The header shows the revision's
 * effective date and version. The body is a two-column label/value list of employer, worker and
 * contract fields, split by rules. The footer shows "page X of Y", and the list can flow onto
 * further pages. The ContractTerms record is declared here but is not used by the renderer.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Payroll;

public static class PayrollContractPdf
{
    /// <summary>
    /// Fixing the Slovak culture keeps dates and amounts formatted the same whatever the server
    /// culture is, for example with a comma as the decimal separator in the wage and hours.
    /// </summary>
    private static readonly CultureInfo Sk = CultureInfo.GetCultureInfo("sk-SK");
    /// <summary>
    /// Pads day and month to two digits, joined with dots and followed by the four-digit year.
    /// </summary>
    private static string Date(DateOnly date) => date.ToString("dd.MM.yyyy", Sk);

    /// <summary>
    /// Each call builds the whole document in memory from the three arguments and shares no state
    /// between calls.
    /// </summary>
    public static byte[] Render(Company company, Employee person, PayrollContractRevision row) =>
        QuestPDF.Fluent.Document.Create(document =>
        {
            document.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(42);
                page.DefaultTextStyle(style => style.FontSize(11).FontColor(Colors.Grey.Darken3));

                page.Header().PaddingBottom(18).Column(col =>
                {
                    col.Item().Text("Evidenčná karta pracovného pomeru").FontSize(21).SemiBold();
                    col.Item().PaddingTop(5).Text($"Zmluvné podmienky účinné od {Date(row.EffectiveFrom)} · verzia {row.Version}");
                });

                page.Content().Column(col =>
                {
                    col.Spacing(7);
                    Row("Zamestnávateľ", company.Name);
                    Row("IČO", company.Ico);
                    Row("Pracovník", $"{person.Name} ({person.Code})");
                    col.Item().PaddingVertical(8).LineHorizontal(1).LineColor(Colors.Grey.Lighten2);
                    Row("Pracovná pozícia", row.Position);
                    Row("Nástup do zamestnania", Date(row.StartsOn));
                    // A null FixedUntil means an open-ended contract. Otherwise the fixed-term
                    // wording is printed with that date.
                    Row("Trvanie podľa zmluvy", row.FixedUntil is { } until ? $"Doba určitá do {Date(until)}" : "Doba neurčitá");
                    Row("Evidované skončenie", row.EndedOn is { } ended ? Date(ended) : "Bez zápisu");
                    Row("Dohodnutá hrubá mzda", row.MonthlyGross.ToString("N2", Sk) + " € / mesiac");
                    // "0.##" drops trailing zeros, so 40 prints as "40" and 37.5 as "37,5".
                    Row("Týždenný úväzok", row.WeeklyHours.ToString("0.##", Sk) + " h");
                    col.Item().PaddingVertical(8).LineHorizontal(1).LineColor(Colors.Grey.Lighten2);
                    // A null or empty Reason is printed as the starting entry label.
                    Row("Dôvod zápisu", string.IsNullOrEmpty(row.Reason) ? "Nástup" : row.Reason);
                    Row("Zaznamenal", row.RecordedBy);
                    // The timestamp is formatted as stored, with no time-zone conversion, which is
                    // why the label names UTC.
                    Row("Čas zápisu (UTC)", row.RecordedAtUtc.ToString("dd.MM.yyyy HH:mm", Sk));

                    // A local function may be called before its declaration. Each row gives the
                    // label a fixed 163-point column, and the value fills the remaining width.
                    void Row(string title, string value) => col.Item().Row(r =>
                    {
                        r.ConstantItem(163).Text(title).FontColor(Colors.Grey.Darken1);
                        r.RelativeItem().Text(value);
                    });
                });

                page.Footer().AlignRight().Text(t =>
                {
                    t.Span("Strana ");
                    t.CurrentPageNumber();
                    t.Span(" z ");
                    t.TotalPages();
                });
            });
        }).GeneratePdf();
}

/// <summary>
/// Positional record holding the same fields a revision prints, plus EmployeeId and
/// ExpectedVersion.
/// </summary>
public record ContractTerms(
    Guid EmployeeId, DateOnly StartsOn, DateOnly EffectiveFrom, DateOnly? FixedUntil, DateOnly? EndedOn,
    string Position, decimal MonthlyGross, decimal WeeklyHours, string Reason, int ExpectedVersion);
