/*
 * Builds an A4 PDF protocol for putting a long-term asset into use or disposing of it, and returns
 * the PDF bytes. Both public entry points call Render, and the disposal flag picks the title, the
 * date shown, an extra disposal section, the closing statement and one signature label.
 * DepreciatedTotal feeds the accumulated-depreciation and residual-value figures of the disposal
 * section. Section and Fields append to one shared content column, so their call order is the
 * order of the printed sections.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Assets;

/// <summary>
/// PDF protokolu o zaradení/vyradení majetku — komisiou potvrdzovaný doklad.
/// Hlavička: vľavo firma (názov + IČO/DIČ + IČ DPH + adresa), vpravo číslo protokolu a dátum;
/// tabuľky údajov, pätka stránkovania.
/// </summary>
public static class AssetProtocolPdf
{
    /// <summary>
    /// Commissioning has no movement or journal entry, so the date shown comes from the asset's
    /// in-service date.
    /// </summary>
    public static byte[] RenderCommissioning(Asset a, Company c)
        => Render(a, c, disposal: false, null, null);

    /// <summary>
    /// The movement supplies the fallback date, the reason and the document number. A null entry
    /// prints "nezaúčtované" and leaves out the posting table.
    /// </summary>
    public static byte[] RenderDisposal(Asset a, Company c, AssetMovement disposal, JournalEntry? entry)
        => Render(a, c, disposal: true, disposal, entry);

    /// <summary>
    /// Each plan line counts its PostedAmount when that is positive, otherwise its AccountingAmount
    /// only if the line is marked Posted, otherwise zero. Example: lines (100), (0, posted, 80) and
    /// (0, not posted, 80) give 100 + 80 + 0 = 180. An empty plan gives 0.
    /// </summary>
    public static decimal DepreciatedTotal(Asset a)
        => a.Plan.Sum(p => p.PostedAmount > 0 ? p.PostedAmount : (p.Posted ? p.AccountingAmount : 0m));

    private static byte[] Render(Asset a, Company c, bool disposal, AssetMovement? movement, JournalEntry? entry)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        var title = disposal ? "PROTOKOL O VYRADENÍ DLHODOBÉHO MAJETKU" : "PROTOKOL O ZARADENÍ DLHODOBÉHO MAJETKU DO UŽÍVANIA";
        // The asset's own disposal date wins over the movement date. If both are null, Date
        // renders an empty string.
        var date = disposal ? (a.DisposalDate ?? movement?.Date) : a.InServiceDate;
        var depreciated = DepreciatedTotal(a);
        // Every method other than Straight is labelled as accelerated.
        var method = a.Method == DepreciationMethod.Straight ? "rovnomerné" : "zrýchlené";

        // Two decimals with Slovak group and decimal separators, so 1234.5 prints roughly as "1
        // 234,50 €".
        string money(decimal v) => v.ToString("N2", sk) + " €";
        // This helper is static, so it cannot capture sk and looks the culture up itself. It
        // prints day, month and year without leading zeros, and null gives an empty string.
        static string Date(DateOnly? d) => d is { } v ? v.ToString("d. M. yyyy", CultureInfo.GetCultureInfo("sk-SK")) : "";

        var doc = QuestPDF.Fluent.Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(36);
                page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));
                // The header repeats on every page: company details on the left, and a fixed
                // 230-point right block whose protocol number is the inventory number.
                page.Header().BorderBottom(1).PaddingBottom(6).Row(row =>
                {
                    row.RelativeItem().Column(col =>
                    {
                        col.Item().Text(c.Name).SemiBold().FontSize(11);
                        // The VAT-ID part is appended only when IcDph is not blank, so companies
                        // without it get no dangling separator.
                        col.Item().Text($"IČO {c.Ico} · DIČ {c.Dic}{(string.IsNullOrWhiteSpace(c.IcDph) ? "" : " · IČ DPH " + c.IcDph)}").FontSize(8.5f);
                        col.Item().Text($"{c.Street}, {c.Zip} {c.City}").FontSize(8.5f);
                    });
                    row.ConstantItem(230).AlignRight().Column(col =>
                    {
                        col.Item().Text("Protokol č. " + a.InventoryNumber).SemiBold();
                        col.Item().Text("Dátum: " + Date(date));
                    });
                });
                // Prints "Strana current / total" using QuestPDF's page counters.
                page.Footer().AlignCenter().Text(t =>
                {
                    t.Span("Strana ").FontSize(7.5f);
                    t.CurrentPageNumber().FontSize(7.5f);
                    t.Span(" / ").FontSize(7.5f);
                    t.TotalPages().FontSize(7.5f);
                });
                page.Content().PaddingTop(14).Column(col =>
                {
                    // titulok
                    col.Item().PaddingBottom(10).Text(title).Bold().FontSize(14);

                    // Appends a heading to the enclosing column, so it lands after whatever was
                    // added before the call.
                    void Section(string text)
                    {
                        col.Item().PaddingTop(8).PaddingBottom(3).Text(text).FontSize(10).SemiBold();
                    }
                    // Lays the pairs out in four columns, two label/value pairs per row, filling
                    // cells left to right. An odd number of pairs leaves the last row half filled.
                    // An empty value is shown as a dash.
                    void Fields(IEnumerable<(string Label, string Value)> fields)
                    {
                        col.Item().Table(t =>
                        {
                            t.ColumnsDefinition(cd =>
                            {
                                cd.ConstantColumn(170);
                                cd.RelativeColumn();
                                cd.ConstantColumn(170);
                                cd.RelativeColumn();
                            });
                            foreach (var (label, value) in fields)
                            {
                                t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2)
                                    .PaddingVertical(3).PaddingRight(4)
                                    .Text(label).FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                                t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2)
                                    .PaddingVertical(3)
                                    .Text(value.Length == 0 ? "–" : value);
                            }
                        });
                    }

                    Section("Majetok");
                    // Optional asset fields are coalesced to an empty string so that Fields shows
                    // a dash instead of failing on a null value.
                    Fields(new[]
                    {
                        ("Inventárne číslo", a.InventoryNumber),
                        ("Názov", a.Name),
                        ("Výrobca", a.Manufacturer ?? ""),
                        ("Rok výroby", a.ProductionYear?.ToString(sk) ?? ""),
                        ("Výrobné číslo", a.SerialNumber ?? ""),
                        ("Klasifikácia produkcie (KP)", a.Kp ?? ""),
                        ("Umiestnenie", a.Location ?? ""),
                        ("Zodpovedná osoba", a.ResponsiblePerson ?? ""),
                    });

                    Section("Obstaranie a odpisovanie");
                    // The group number is formatted with the Slovak culture like the other
                    // numbers. The lease and personal-use flags print as yes/no words.
                    Fields(new[]
                    {
                        ("Dátum obstarania", Date(a.AcquisitionDate)),
                        ("Dátum zaradenia do užívania", Date(a.InServiceDate)),
                        ("Obstarávacia cena", money(a.AcquisitionPrice)),
                        ("Odpisová skupina", a.Group.ToString(sk)),
                        ("Spôsob odpisovania", method),
                        ("Doba odpisovania (daňová / účtovná)", $"{a.TaxYears} / {a.AccountingYears} rokov"),
                        ("Účet majetku", a.AssetAccount),
                        ("Účet oprávok", a.DepreciationAccount),
                        ("Účet odpisov", a.ExpenseAccount),
                        ("Položka daňového zoznamu", a.TaxClassItem ?? ""),
                        ("Prenajatý", a.IsLeasedOut ? "áno" : "nie"),
                        ("Používaný aj na osobnú potrebu", a.IsPersonalUse ? "áno" : "nie"),
                    });

                    if (disposal)
                    {
                        Section("Vyradenie");
                        // The residual value is clamped at zero. A price of 1000 with 400
                        // depreciated gives 600, while 1200 depreciated gives 0 instead of −200. A
                        // missing reason falls back to a generic "vyradenie".
                        Fields(new[]
                        {
                            ("Dátum vyradenia", Date(date)),
                            ("Dôvod vyradenia", movement?.Text ?? "vyradenie"),
                            ("Doklad", movement?.DocumentNumber ?? ""),
                            ("Oprávky ku dňu vyradenia", money(depreciated)),
                            ("Zostatková cena", money(Math.Max(0, a.AcquisitionPrice - depreciated))),
                            ("Účtovný zápis", entry is null ? "nezaúčtované" : $"č. {entry.Number} z {Date(entry.Date)}"),
                        });
                        // The posting table appears only for a posted entry that actually has
                        // lines, so its header never stands alone.
                        if (entry is not null && entry.Lines.Count > 0)
                        {
                            Section("Zaúčtovanie vyradenia");
                            col.Item().Table(t =>
                            {
                                // Account, text, debit (MD) and credit (D) columns. The amount
                                // columns are fixed width so the figures line up.
                                t.ColumnsDefinition(cd => { cd.ConstantColumn(70); cd.RelativeColumn(); cd.ConstantColumn(90); cd.ConstantColumn(90); });
                                // A table header in QuestPDF repeats when the table breaks across
                                // pages.
                                t.Header(h =>
                                {
                                    foreach (var hd in new[] { "Účet", "Text", "MD", "D" })
                                        h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f).Padding(3)
                                            .Text(hd).FontSize(8.5f).SemiBold();
                                });
                                // Rows follow LineNo rather than collection order. A zero amount
                                // prints blank, so each row shows only its debit or its credit
                                // side.
                                foreach (var l in entry.Lines.OrderBy(l => l.LineNo))
                                {
                                    t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3).Text(l.AccountNumber);
                                    t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3).Text(l.Text ?? "");
                                    t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3).AlignRight()
                                        .Text(l.Debit == 0 ? "" : money(l.Debit));
                                    t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3).AlignRight()
                                        .Text(l.Credit == 0 ? "" : money(l.Credit));
                                }
                            });
                        }
                        // The closing statement depends on the mode. This one states that the
                        // asset leaves the books at acquisition cost.
                        col.Item().PaddingTop(10).Text("Komisia preskúmala stav majetku a navrhuje jeho vyradenie z evidencie dlhodobého majetku z uvedeného dôvodu. Majetok sa vyraďuje v obstarávacej cene, zostatková cena sa účtuje podľa dôvodu vyradenia.").FontSize(8.5f);
                    }
                    else
                    {
                        // Repeats the in-service date inside the sentence and ties the start of
                        // depreciation to the month the asset was put into use.
                        col.Item().PaddingTop(10).Text("Komisia prevzala majetok, overila jeho úplnosť a spôsobilosť na používanie a zaraďuje ho do užívania dňom " + Date(a.InServiceDate) + ". Odpisovanie začína podľa odpisového plánu od mesiaca zaradenia.").FontSize(8.5f);
                    }

                    // A blank or whitespace-only note omits the whole section, including its
                    // heading.
                    if (!string.IsNullOrWhiteSpace(a.Note))
                    {
                        Section("Poznámka");
                        col.Item().Text(a.Note).FontSize(8.5f);
                    }

                    Section("Komisia");
                    // Three equal-width signature slots for the chair and two members. Each slot
                    // is a 28-point-high cell whose bottom border serves as the signature line.
                    col.Item().PaddingTop(16).Row(row =>
                    {
                        foreach (var role in new[] { "Predseda komisie", "Člen komisie", "Člen komisie" })
                        {
                            row.RelativeItem().PaddingRight(12).Column(cc =>
                            {
                                cc.Item().BorderBottom(0.5f).Height(28);
                                cc.Item().PaddingTop(2).Text(role).FontSize(8).FontColor(Colors.Grey.Darken1);
                            });
                        }
                    });
                    // A second row separates the approver's slot from the receiver's slot with a
                    // fixed 40-point gap. The receiver's label depends on the mode.
                    col.Item().PaddingTop(18).Row(row =>
                    {
                        row.RelativeItem().Column(cc =>
                        {
                            cc.Item().BorderBottom(0.5f).Height(28);
                            cc.Item().PaddingTop(2).Text("Schválil (štatutárny orgán) – dátum a podpis").FontSize(8).FontColor(Colors.Grey.Darken1);
                        });
                        row.ConstantItem(40);
                        row.RelativeItem().Column(cc =>
                        {
                            cc.Item().BorderBottom(0.5f).Height(28);
                            cc.Item().PaddingTop(2).Text(disposal
                                ? "Prevzal na likvidáciu / odberateľ"
                                : "Prevzal do užívania (zodpovedná osoba)").FontSize(8).FontColor(Colors.Grey.Darken1);
                        });
                    });
                });
            });
        });

        // Renders the composed document to an in-memory byte array. Nothing is written to disk
        // here.
        return doc.GeneratePdf();
    }
}
