// Part of the QuestPDF stand-in: Document.GeneratePdf. Each page set's content flows over pages, between its
// header and footer (laid out again on every page, with that page's number); a continuous page is as high as its
// content. A first pass counts the pages so that TotalPages is known when the second pass draws them with PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Fluent;

namespace QuestPDF.Engine;

internal static class PageRenderer
{
    public static byte[] Render(IReadOnlyList<PageDescriptor> pageSets)
    {
        using var context = new RenderContext();
        int total = Paginate(context, pageSets, 0, null);
        using var pdf = new PdfDocument();
        Paginate(context, pageSets, total, pdf);
        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>Lays out every page (drawing them into <paramref name="pdf"/> when given); returns the page count.</summary>
    private static int Paginate(RenderContext context, IReadOnlyList<PageDescriptor> pageSets, int total, PdfDocument? pdf)
    {
        int number = 0;
        foreach (var set in pageSets)
        {
            float width = Math.Max(0, set.Width - set.MarginLeft - set.MarginRight);
            Element? content = set.ContentSlot;
            while (content is not null)
            {
                number++;
                var env = new Env(context, number, total > 0 ? total : number, set.TextStyle, HAlign.Left);
                var header = set.HeaderSlot.Layout(env, width, Element.Unbounded).Done ?? new EmptyFragment();
                var footer = set.FooterSlot.Layout(env, width, Element.Unbounded).Done ?? new EmptyFragment();
                float pageHeight;
                Layout body;
                if (set.Continuous)
                {
                    body = content.Layout(env, width, Element.Unbounded);
                    pageHeight = set.MarginTop + header.Height + (body.Done?.Height ?? 0) + footer.Height + set.MarginBottom;
                }
                else
                {
                    pageHeight = set.Height;
                    float room = Math.Max(0, pageHeight - set.MarginTop - set.MarginBottom - header.Height - footer.Height);
                    // When content does not fit even on an empty page, QuestPDF throws a
                    // DocumentLayoutException. This stub instead draws that content whole, running
                    // past the page bottom.
                    body = content.Layout(env, width, room);
                    // something higher than a whole page can't move on: it is drawn whole and runs off the page
                    if (body.Done is null || (body.Done.Height <= Element.Epsilon && body.Rest is not null))
                        body = content.Layout(env, width, Element.Unbounded);
                }
                if (pdf is not null)
                    Draw(pdf, set, pageHeight, width, header, body.Done, footer);
                content = body.Rest;
            }
        }
        return number;
    }

    private static void Draw(PdfDocument pdf, PageDescriptor set, float pageHeight, float width, Fragment header, Fragment? body, Fragment footer)
    {
        var page = pdf.AddPage();
        page.Width = XUnit.FromPoint(set.Width);
        page.Height = XUnit.FromPoint(pageHeight);
        using var canvas = new Canvas(page);
        header.Draw(canvas, set.MarginLeft, set.MarginTop, width, header.Height);
        body?.Draw(canvas, set.MarginLeft, set.MarginTop + header.Height, width, body.Height);
        footer.Draw(canvas, set.MarginLeft, pageHeight - set.MarginBottom - footer.Height, width, footer.Height);
    }
}
