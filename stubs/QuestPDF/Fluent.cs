// Stand-in for QuestPDF, which no registry here serves: only the calls PdfReport.cs makes.
// Each call builds the element tree that Layout.cs lays out and draws with PDFsharp.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document : IDocumentContainer
{
    private readonly List<PageDescriptor> _pages = new();

    private Document() { }

    public static Document Create(Action<IDocumentContainer> handler)
    {
        var doc = new Document();
        handler(doc);
        return doc;
    }

    internal void AddPage(PageDescriptor page) => _pages.Add(page);

    public void GeneratePdf(string path) => Layout.Render(_pages, path);
}

public static class DocumentExtensions
{
    public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)document).AddPage(page);
    }
}

public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    internal float MarginSize { get; private set; }
    internal TextStyle Style { get; private set; } = TextStyle.Default;
    internal Box HeaderBox { get; } = new();
    internal Box FooterBox { get; } = new();
    internal Box ContentBox { get; } = new();

    public void Size(PageSize size) => PageSize = size;
    public void Margin(float value) => MarginSize = value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(TextStyle.Default);
    public IContainer Header() => HeaderBox;
    public IContainer Footer() => FooterBox;
    public IContainer Content() => ContentBox;
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float value) => new TextStyle { Size = value }.Over(style);
    public static TextStyle FontColor(this TextStyle style, string color) => new TextStyle { Color = color }.Over(style);
    public static TextStyle FontFamily(this TextStyle style, string family) => new TextStyle { Family = family }.Over(style);
}

public sealed class ColumnDescriptor
{
    internal ColumnElement Element { get; } = new();
    private readonly bool _right;

    internal ColumnDescriptor(bool right) => _right = right;

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer Item()
    {
        var box = new Box { Right = _right };
        Element.Items.Add(box);
        return box;
    }
}

public sealed class RowDescriptor
{
    internal RowElement Element { get; } = new();
    private readonly bool _right;

    internal RowDescriptor(bool right) => _right = right;

    public void Spacing(float value) => Element.Spacing = value;

    public IContainer RelativeItem(float size = 1) => Add(0, size);

    public IContainer ConstantItem(float size) => Add(size, 0);

    private IContainer Add(float constant, float relative)
    {
        var box = new Box { Right = _right };
        Element.Items.Add((box, constant, relative));
        return box;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal List<float> Columns { get; } = new();

    public void RelativeColumn(float size = 1) => Columns.Add(size);
}

public sealed class TableCellDescriptor
{
    internal List<Box> Cells { get; } = new();
    private readonly bool _right;

    internal TableCellDescriptor(bool right) => _right = right;

    public IContainer Cell()
    {
        var box = new Box { Right = _right };
        Cells.Add(box);
        return box;
    }
}

public sealed class TableDescriptor
{
    internal TableElement Element { get; } = new();
    private readonly TableCellDescriptor _header;
    private readonly TableCellDescriptor _body;

    internal TableDescriptor(bool right)
    {
        _header = new TableCellDescriptor(right);
        _body = new TableCellDescriptor(right);
        Element.Header = _header.Cells;
        Element.Cells = _body.Cells;
    }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        var columns = new TableColumnsDefinitionDescriptor();
        handler(columns);
        Element.Columns.AddRange(columns.Columns);
    }

    /// <summary>Header cells, repeated at the top of each page the table runs over.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(_header);

    /// <summary>The next cell, filling the table row by row.</summary>
    public IContainer Cell() => _body.Cell();
}

public sealed class TextDescriptor
{
    internal TextElement Element { get; } = new();

    public TextSpanDescriptor Span(string text) => Add(new TextSpan { Text = _ => text });
    public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { Text = page => page.Number.ToString(), Dynamic = true });
    public TextSpanDescriptor TotalPages() => Add(new TextSpan { Text = page => page.Total.ToString(), Dynamic = true });

    private TextSpanDescriptor Add(TextSpan span)
    {
        Element.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public sealed class TextSpanDescriptor
{
    private readonly TextSpan _span;

    internal TextSpanDescriptor(TextSpan span) => _span = span;

    public TextSpanDescriptor FontSize(float value) => Set(new TextStyle { Size = value });
    public TextSpanDescriptor FontColor(string color) => Set(new TextStyle { Color = color });
    public TextSpanDescriptor Bold() => Set(new TextStyle { IsBold = true });

    private TextSpanDescriptor Set(TextStyle style)
    {
        _span.Style = style.Over(_span.Style);
        return this;
    }
}

public static class ContainerExtensions
{
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Padding(this IContainer c, float value) => Add(c, new Box { PadL = value, PadT = value, PadR = value, PadB = value });
    public static IContainer PaddingVertical(this IContainer c, float value) => Add(c, new Box { PadT = value, PadB = value });
    public static IContainer PaddingTop(this IContainer c, float value) => Add(c, new Box { PadT = value });
    public static IContainer PaddingBottom(this IContainer c, float value) => Add(c, new Box { PadB = value });

    public static IContainer Border(this IContainer c, float value) => Add(c, new Box { BorderL = value, BorderT = value, BorderR = value, BorderB = value });
    public static IContainer BorderTop(this IContainer c, float value) => Add(c, new Box { BorderT = value });
    public static IContainer BorderBottom(this IContainer c, float value) => Add(c, new Box { BorderB = value });

    /// <summary>Colours the border just added; on any other container it adds a border-less box.</summary>
    public static IContainer BorderColor(this IContainer c, string color)
    {
        var box = (Box)c;
        if (!box.HasBorder) box = Add(c, new Box());
        box.BorderColor = color;
        return box;
    }

    public static IContainer Background(this IContainer c, string color) => Add(c, new Box { Fill = color });
    /// <summary>
    /// Unlike QuestPDF's AlignRight, which places its child at the right of the free width, this
    /// only sets a Right flag. Add, and the descriptors for columns, rows, tables and text, then
    /// pass that flag down to everything nested inside.
    /// </summary>
    public static IContainer AlignRight(this IContainer c) => Add(c, new Box { Right = true });

    /// <summary>Keeps the element whole: if it does not fit below what the page holds, it moves to the next page.</summary>
    public static IContainer ShowEntire(this IContainer c) => Add(c, new Box { Entire = true });

    public static void PageBreak(this IContainer c) => ((Box)c).Child = new PageBreakElement();

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor(((Box)c).Right);
        handler(column);
        ((Box)c).Child = column.Element;
    }

    public static void Row(this IContainer c, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor(((Box)c).Right);
        handler(row);
        ((Box)c).Child = row.Element;
    }

    public static void Table(this IContainer c, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor(((Box)c).Right);
        handler(table);
        ((Box)c).Child = table.Element;
    }

    public static TextSpanDescriptor Text(this IContainer c, string text)
    {
        TextSpanDescriptor? span = null;
        c.Text(t => span = t.Span(text));
        return span!;
    }

    public static void Text(this IContainer c, Action<TextDescriptor> handler)
    {
        var text = new TextDescriptor();
        text.Element.Right = ((Box)c).Right;
        handler(text);
        ((Box)c).Child = text.Element;
    }

    /// <summary>
    /// Each wrapper becomes the parent's only child, and a later call on the same container
    /// silently replaces it. QuestPDF instead rejects a single-child container that is given a
    /// second child.
    /// </summary>
    private static Box Add(IContainer c, Box child)
    {
        var parent = (Box)c;
        child.Right |= parent.Right;
        parent.Child = child;
        return child;
    }
}
