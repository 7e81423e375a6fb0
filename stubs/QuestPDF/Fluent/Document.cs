// Stands in for QuestPDF.Fluent's Document (Create, GeneratePdf), IDocumentContainer (Page) and PageDescriptor
// (size or continuous width, margins, default text style, header/content/footer), as the API's PDF files call them.
using QuestPDF.Engine;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document
{
    private readonly DocumentContainer _container = new();

    private Document()
    {
    }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var document = new Document();
        handler(document._container);
        return document;
    }

    /// <summary>Lays the pages out and returns the PDF file.</summary>
    public byte[] GeneratePdf() => PageRenderer.Render(_container.Pages);

    private sealed class DocumentContainer : IDocumentContainer
    {
        public List<PageDescriptor> Pages { get; } = new();

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            Pages.Add(page);
        }
    }
}

public interface IDocumentContainer
{
    /// <summary>A page set: its content flows over as many pages as it needs.</summary>
    void Page(Action<PageDescriptor> handler);
}

public sealed class PageDescriptor
{
    internal PageDescriptor()
    {
    }

    internal float Width { get; private set; } = PageSizes.A4.Width;
    internal float Height { get; private set; } = PageSizes.A4.Height;
    /// <summary>One page whose height follows the content (a receipt roll).</summary>
    internal bool Continuous { get; private set; }
    internal float MarginLeft { get; private set; }
    internal float MarginRight { get; private set; }
    internal float MarginTop { get; private set; }
    internal float MarginBottom { get; private set; }
    internal TextStyle TextStyle { get; private set; } = TextStyle.Default;
    internal Slot HeaderSlot { get; } = new();
    internal Slot ContentSlot { get; } = new();
    internal Slot FooterSlot { get; } = new();

    public void Size(PageSize size)
    {
        Width = size.Width;
        Height = size.Height;
        Continuous = false;
    }

    public void ContinuousSize(float width, Unit unit)
    {
        Width = Units.ToPoints(width, unit);
        Continuous = true;
    }

    public void Margin(float value)
    {
        MarginLeft = MarginRight = MarginTop = MarginBottom = value;
    }

    public void MarginHorizontal(float value, Unit unit)
    {
        MarginLeft = MarginRight = Units.ToPoints(value, unit);
    }

    public void MarginVertical(float value, Unit unit)
    {
        MarginTop = MarginBottom = Units.ToPoints(value, unit);
    }

    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler)
    {
        TextStyle = handler(TextStyle.Default);
    }

    /// <summary>Repeated at the top of every page of this set.</summary>
    public IContainer Header() => HeaderSlot;

    public IContainer Content() => ContentSlot;

    /// <summary>Repeated at the bottom of every page of this set.</summary>
    public IContainer Footer() => FooterSlot;
}
