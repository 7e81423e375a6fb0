/*
 * Renders a VAT return form into an A4 PDF document in three page sections and returns the PDF
 * bytes. Render computes shared values once (Slovak culture, period text, kind label), and its
 * local functions capture them. Common draws the same header and footer on every page, Section
 * turns layout section lists into five-column tables whose amounts come from f.Row by row code,
 * and Field draws a labelled, underlined value. Page 1 is built directly from header fields. Pages
 * 2 and 3 come from VatReturnFormLayout lists, and the supplementary table is added to page 3 only
 * when the kind is Dodatocne.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Features.Filing.Models;

namespace Briremex.Api.Features.Filing.Pdf;

public static class VatReturnFormPdf
{
    public static byte[] Render(VatReturnForm f)
    {
        // The sk-SK culture is passed to every number and date formatter here, so amounts print
        // with a comma as the decimal separator.
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        var h = f.Header;
        // Quarter wins over Month: Quarter 2 with Year 2025 gives "2. štvrťrok 2025", otherwise
        // Month 3 gives "03/2025". If both are null, the null Month interpolates as empty and the
        // text is "/2025".
        var period = h.Quarter is { } q ? $"{q}. štvrťrok {h.Year}" : $"{h.Month:00}/{h.Year}";
        // Any kind other than Opravne or Dodatocne falls through to "riadne".
        var kindLabel = h.Kind switch
        {
            VatReturnKind.Opravne => "opravné",
            VatReturnKind.Dodatocne => "dodatočné",
            _ => "riadne",
        };
        // Zero prints as an empty cell rather than 0,00, so unused rows stay blank. Other values
        // get two decimals, for example 1234.5 becomes 1 234,50.
        static string cell(decimal v, CultureInfo sk) => v == 0 ? "" : v.ToString("N2", sk);
        // A null date yields an empty string. Otherwise the date is day, month and year with no
        // leading zeros.
        static string date(DateOnly? d, CultureInfo sk) => d?.ToString("d. M. yyyy", sk) ?? "";

        // Document.Create only records the layout callbacks. GeneratePdf at the end runs them,
        // calling Common, Section and Field, and produces the bytes.
        return Document.Create(doc =>
        {
            // Page 1 takes everything from the header: identifiers on the left, kind, period and
            // person-type checkboxes on the right.
            doc.Page(page => { Common(page, "Strana 1 – identifikácia osoby podávajúcej daňové priznanie"); page.Content().PaddingTop(10).Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(c =>
                    {
                        // Country code and number are concatenated without a separator, the same
                        // way as in the page header.
                        Field(c, "Identifikačné číslo pre daň z pridanej hodnoty", h.CountryCode + h.VatNumber);
                        Field(c, "Daňové identifikačné číslo / Rodné číslo", h.Dic);
                        Field(c, "Daňový úrad", h.TaxOffice);
                        c.Item().PaddingTop(4).Text($"{Checkbox(h.NoLiability)} V zdaňovacom období nevznikla daňová povinnosť ani nárok na odpočítanie dane").FontSize(8.5f);
                    });
                    row.ConstantItem(16);
                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("Druh priznania").FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                        // Each box compares Kind with one value, so at most one of the three boxes
                        // is marked.
                        c.Item().Text($"{Checkbox(h.Kind == VatReturnKind.Riadne)} riadne   {Checkbox(h.Kind == VatReturnKind.Opravne)} opravné   {Checkbox(h.Kind == VatReturnKind.Dodatocne)} dodatočné");
                        c.Item().PaddingBottom(5).Text("Dátum zistenia skutočnosti na podanie dodatočného daňového priznania: " + date(h.DdpFoundOn, sk)).FontSize(8.5f);
                        c.Item().Text("Zdaňovacie obdobie").FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                        // Month is zero-padded, and a missing month or quarter shows a dash.
                        c.Item().PaddingBottom(5).Text($"Mesiac: {h.Month?.ToString("00") ?? "–"}   Štvrťrok: {(h.Quarter?.ToString() ?? "–")}   Rok: {h.Year}");
                        c.Item().Text("Osoba podávajúca priznanie (vyznačí sa x)").FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                        // Each person box tests Person against a single enum value, so at most one
                        // of these six boxes is marked.
                        c.Item().Text($"{Checkbox(h.Person == VatReturnPerson.Platitel)} Platiteľ dane").FontSize(8.5f);
                        c.Item().Text($"{Checkbox(h.Person == VatReturnPerson.Registrovana)} Iná osoba registrovaná pre daň").FontSize(8.5f);
                        c.Item().Text($"{Checkbox(h.Person == VatReturnPerson.InaPovinna)} Osoba povinná podať daňové priznanie podľa § 78 ods. 3 a 4 zákona").FontSize(8.5f);
                        c.Item().Text($"{Checkbox(h.Person == VatReturnPerson.Zdanitelna)} Zdaniteľná osoba podľa § 3 ods. 5 zákona uplatňujúca odpočítanie dane").FontSize(8.5f);
                        c.Item().Text($"{Checkbox(h.Person == VatReturnPerson.Zastupca)} Daňový zástupca podľa § 69a zákona").FontSize(8.5f);
                        c.Item().Text($"{Checkbox(h.Person == VatReturnPerson.Zastupca69aa)} Daňový zástupca podľa § 69aa zákona").FontSize(8.5f);
                    });
                });
                col.Item().PaddingTop(8);
                // Null, empty or whitespace name lines are dropped before joining, so gaps do not
                // leave doubled spaces.
                Field(col, "Názov alebo obchodné meno právnickej osoby alebo meno a priezvisko fyzickej osoby",
                    string.Join(" ", h.NameLines.Where(l => !string.IsNullOrWhiteSpace(l))));
                col.Item().Text("Adresa sídla alebo trvalého pobytu").FontSize(8.5f).SemiBold();
                col.Item().Row(row =>
                {
                    row.RelativeItem(3).Column(c => Field(c, "Ulica", h.Street));
                    row.ConstantItem(10);
                    row.RelativeItem().Column(c => Field(c, "Číslo", h.HouseNumber));
                });
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(c => Field(c, "PSČ", h.Zip));
                    row.ConstantItem(10);
                    row.RelativeItem(3).Column(c => Field(c, "Obec", h.City));
                });
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(c => Field(c, "Telefónne číslo", h.Phone));
                    row.ConstantItem(10);
                    row.RelativeItem().Column(c => Field(c, "Emailová adresa", h.Email));
                });
                col.Item().PaddingTop(6);
                Field(col, "Meno a priezvisko osoby oprávnenej na podanie daňového priznania za osobu podávajúcu daňové priznanie", h.AuthorizedPerson);
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(c => Field(c, "Telefónne číslo", h.AuthorizedPhone));
                    row.ConstantItem(10);
                    row.RelativeItem().Column(c => Field(c, "Emailová adresa", h.AuthorizedEmail));
                });
                col.Item().PaddingTop(14).Row(row =>
                {
                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("Vyhlasujem, že uvedené údaje sú správne a úplné.").FontSize(8.5f);
                        c.Item().PaddingTop(4).Text("Dátum: " + date(h.DeclaredOn, sk));
                    });
                    row.RelativeItem().AlignRight().AlignBottom().Text("Odtlačok pečiatky a podpis: ______________________").FontSize(8.5f);
                });
            }); });

            // Page 2 consists only of the Page2 layout table.
            doc.Page(page => { Common(page, "Strana 2 – daňová povinnosť"); page.Content().PaddingTop(10).Column(col => Section(col, VatReturnFormLayout.Page2)); });
            doc.Page(page =>
            {
                // The subtitle gains the supplementary suffix under the same condition that adds
                // the Supplementary table below.
                Common(page, $"Strana 3 – odpočítanie dane, výsledok{(h.Kind == VatReturnKind.Dodatocne ? ", údaje dodatočného priznania" : "")}");
                page.Content().PaddingTop(10).Column(col =>
                {
                    Section(col, VatReturnFormLayout.Page3);
                    // ConditionsMet is read from the form itself, not from the header.
                    col.Item().PaddingTop(6).Text(Checkbox(f.ConditionsMet) + " Splnenie podmienok podľa § 79 ods. 2 zákona (k r. 33)").FontSize(8.5f);
                    // Supplementary sections pass withBase false, which blanks only the base
                    // column heading. Rows with a BaseCode still show their base amount.
                    if (h.Kind == VatReturnKind.Dodatocne)
                    { col.Item().PaddingTop(10); Section(col, VatReturnFormLayout.Supplementary, withBase: false); }
                });
            });
        }).GeneratePdf();

        // Common is called first in every page callback and sets the page size, margin, default
        // font, header and footer. Because it reads h, period and kindLabel, each page repeats the
        // identification.
        void Common(PageDescriptor page, string subtitle)
        {
            page.Size(PageSizes.A4);
            page.Margin(32);
            page.DefaultTextStyle(t => t.FontSize(9).FontFamily("Lato"));
            page.Header().BorderBottom(1).PaddingBottom(6).Row(row =>
            {
                row.RelativeItem().Column(c =>
                {
                    c.Item().Text("DAŇOVÉ PRIZNANIE – DAŇ Z PRIDANEJ HODNOTY").FontSize(13).Bold();
                    c.Item().Text(subtitle).FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                });
                row.ConstantItem(230).AlignRight().Column(c =>
                {
                    c.Item().Text("IČ DPH: " + h.CountryCode + h.VatNumber).SemiBold();
                    c.Item().Text("DIČ: " + h.Dic);
                    c.Item().Text("Zdaňovacie obdobie: " + period + " · " + kindLabel);
                });
            });
            page.Footer().Row(row =>
            {
                row.RelativeItem().Text("Vzor MF/007833/2025-731 (DPHv25). Podklad vygenerovaný z účtovníctva – pred podaním skontrolujte v eDane.").FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                // CurrentPageNumber and TotalPages are resolved at generation time, so the
                // numbering counts every page actually produced, including any overflow from a
                // long table.
                row.ConstantItem(80).AlignRight().Text(t => { t.Span("Strana ").FontSize(7.5f); t.CurrentPageNumber().FontSize(7.5f); t.Span(" / ").FontSize(7.5f); t.TotalPages().FontSize(7.5f); });
            });
        }

        // QuestPDF places cells without explicit positions left to right, row by row. Every row
        // must therefore add exactly five cells in this order: label, base code, base amount, tax
        // code, tax amount.
        void Section(ColumnDescriptor col, IReadOnlyList<VatReturnFormLayout.Section> sections, bool withBase = true)
        {
            col.Item().Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.RelativeColumn(1f);
                    cd.ConstantColumn(34);
                    cd.ConstantColumn(96);
                    cd.ConstantColumn(34);
                    cd.ConstantColumn(96);
                });
                // A table header is repeated when the table breaks onto another page.
                t.Header(hd =>
                {
                    static void head(IContainer c, string s) => c.Background(Colors.Grey.Lighten3).BorderBottom(0.75f).Padding(4).Text(s).FontSize(8).SemiBold();
                    head(hd.Cell(), "Údaj");
                    head(hd.Cell(), "r.");
                    head(hd.Cell(), withBase ? "Základ dane v eurách" : "");
                    head(hd.Cell(), "r.");
                    head(hd.Cell(), "Daň v eurách");
                });
                static IContainer Cell(ref TableDescriptor t) => t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2.5f).PaddingHorizontal(4);
                foreach (var sec in sections)
                {
                    // A section with one row and an empty label is title-only. It gets no title
                    // band, and its single row shows the section title in semibold. For example,
                    // one row with an empty Label and TaxCode "31" gives one line with the title
                    // and the row 31 amount.
                    var titleOnly = sec.Rows.Count == 1 && sec.Rows[0].Label.Length == 0;
                    // The title band spans all five columns, so it fills one whole table row and
                    // keeps the five-cell rhythm intact.
                    if (!titleOnly)
                        t.Cell().ColumnSpan(5).Background(Colors.Grey.Lighten4).BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).PaddingHorizontal(4)
                            .Text(sec.Title).SemiBold().FontSize(8.5f);
                    foreach (var r in sec.Rows)
                    {
                        // An empty label prints a single space so the cell keeps a line height.
                        // Sub-rows are indented 14 instead of 4.
                        var lab = Cell(ref t).PaddingLeft(r.SubRow ? 14 : 4).Text(titleOnly ? sec.Title : (r.Label.Length == 0 ? " " : r.Label)).FontSize(8.5f);
                        if (r.Bold || titleOnly) lab.SemiBold();
                        Cell(ref t).AlignCenter().Text(r.BaseCode ?? "").FontSize(8).FontColor(Colors.Grey.Darken2);
                        // f.Row is called only when the code is not null. A null code leaves the
                        // cell blank with no lookup.
                        var bv = Cell(ref t).AlignRight().Text(r.BaseCode == null ? "" : cell(f.Row(r.BaseCode), sk));
                        if (r.Bold) bv.Bold();
                        Cell(ref t).AlignCenter().Text(r.TaxCode ?? "").FontSize(8).FontColor(Colors.Grey.Darken2);
                        var tv = Cell(ref t).AlignRight().Text(r.TaxCode == null ? "" : cell(f.Row(r.TaxCode), sk));
                        if (r.Bold) tv.Bold();
                    }
                }
            });
        }

        // Returns "[X]" when true and "[ ]" otherwise.
        static string Checkbox(bool on) => on ? "[X]" : "[ ]";

        // A null or empty value is replaced by a space, so the underlined box still holds one line
        // of text and its border sits where a filled field's would.
        static void Field(ColumnDescriptor col, string label, string value)
        {
            col.Item().PaddingBottom(5).Column(c =>
            {
                c.Item().Text(label).FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                c.Item().PaddingBottom(2).BorderBottom(0.5f).BorderColor(Colors.Grey.Medium).Text(string.IsNullOrEmpty(value) ? " " : value).FontSize(10);
            });
        }
    }
}
