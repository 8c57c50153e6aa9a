// Stand-in for QuestPDF, which no registry here serves: lays the element tree out on pages
// and draws it with PDFsharp. Every font family resolves to DejaVu Sans (fonts-dejavu-core).
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>The page being drawn: its number and the document's page count.</summary>
internal sealed class PageInfo
{
    public XGraphics Graphics = null!;
    public int Number;
    public int Total;
}

/// <summary>
/// What an element places in the room it is given: its height, how to draw it, and what is left
/// for the next page. Placed is false when nothing of it fits below what the page already holds.
/// </summary>
internal readonly struct Slice
{
    public Slice(double height, Action<PageInfo, XRect>? draw, Element? rest)
    {
        Height = height; Draw = draw; Rest = rest; Placed = true;
    }

    public double Height { get; }
    public Action<PageInfo, XRect>? Draw { get; }
    public Element? Rest { get; }
    public bool Placed { get; }

    public static Slice Nothing => default;
}

internal abstract class Element
{
    /// <summary>
    /// Lays the element out in <paramref name="width"/> and at most <paramref name="room"/>.
    /// At the top of a page (<paramref name="top"/>) it must place something, even if it overflows.
    /// </summary>
    public abstract Slice Fit(double width, double room, bool top);
}

/// <summary>Padding, border, background, alignment and ShowEntire around one child.</summary>
internal sealed class Box : Element, IContainer
{
    public Element? Child;
    public double PadL, PadT, PadR, PadB;
    public double BorderL, BorderT, BorderR, BorderB;
    public string? BorderColor;
    public string? Fill;
    public bool Right;
    public bool Entire;

    public bool HasBorder => BorderL + BorderT + BorderR + BorderB > 0;

    public override Slice Fit(double width, double room, bool top)
    {
        var inner = Child?.Fit(width - PadL - PadR, room - PadT - PadB, top) ?? new Slice(0, null, null);
        if (!inner.Placed || (Entire && !top && inner.Rest is not null)) return Slice.Nothing;
        Box? rest = null;
        if (inner.Rest is not null)
        {
            rest = (Box)MemberwiseClone();
            rest.Child = inner.Rest;
        }
        return new Slice(inner.Height + PadT + PadB, (page, r) =>
        {
            var g = page.Graphics;
            if (Fill is not null) g.DrawRectangle(new XSolidBrush(Layout.Color(Fill)), r);
            inner.Draw?.Invoke(page, new XRect(r.X + PadL, r.Y + PadT, r.Width - PadL - PadR, r.Height - PadT - PadB));
            var color = Layout.Color(BorderColor ?? "#000000");
            if (BorderT > 0) g.DrawLine(new XPen(color, BorderT), r.Left, r.Top + BorderT / 2, r.Right, r.Top + BorderT / 2);
            if (BorderB > 0) g.DrawLine(new XPen(color, BorderB), r.Left, r.Bottom - BorderB / 2, r.Right, r.Bottom - BorderB / 2);
            if (BorderL > 0) g.DrawLine(new XPen(color, BorderL), r.Left + BorderL / 2, r.Top, r.Left + BorderL / 2, r.Bottom);
            if (BorderR > 0) g.DrawLine(new XPen(color, BorderR), r.Right - BorderR / 2, r.Top, r.Right - BorderR / 2, r.Bottom);
        }, rest);
    }
}

internal sealed class PageBreakElement : Element
{
    /// <summary>At the top of a page it is spent; elsewhere it ends the page.</summary>
    public override Slice Fit(double width, double room, bool top) =>
        new(0, null, top ? null : new Box());
}

/// <summary>Items one below the other, with spacing between them, flowing onto the next pages.</summary>
internal sealed class ColumnElement : Element
{
    public List<Element> Items = new();
    public double Spacing;

    public override Slice Fit(double width, double room, bool top)
    {
        var placed = new List<(double Y, Slice Slice)>();
        double y = 0;
        ColumnElement? rest = null;
        for (int i = 0; i < Items.Count; i++)
        {
            double gap = y > 0 ? Spacing : 0;
            var s = Items[i].Fit(width, room - y - gap, top && y == 0);
            if (!s.Placed)
            {
                rest = new ColumnElement { Spacing = Spacing, Items = Items.Skip(i).ToList() };
                break;
            }
            if (s.Height > 0 || s.Draw is not null) y += gap;
            placed.Add((y, s));
            y += s.Height;
            if (s.Rest is not null)
            {
                rest = new ColumnElement { Spacing = Spacing, Items = Items.Skip(i + 1).Prepend(s.Rest).ToList() };
                break;
            }
        }
        if (placed.Count == 0 && Items.Count > 0) return Slice.Nothing;
        return new Slice(y, (page, r) =>
        {
            foreach (var (top0, s) in placed)
                s.Draw?.Invoke(page, new XRect(r.X, r.Y + top0, r.Width, s.Height));
        }, rest);
    }
}

/// <summary>Items side by side: constant widths first, the rest shared by relative weights.</summary>
internal sealed class RowElement : Element
{
    public List<(Element Item, float Constant, float Relative)> Items = new();
    public double Spacing;

    public override Slice Fit(double width, double room, bool top)
    {
        double free = width - Spacing * Math.Max(0, Items.Count - 1) - Items.Sum(i => i.Constant);
        double weights = Items.Sum(i => i.Relative);
        var slices = new List<(double X, double W, Slice S)>();
        double x = 0;
        foreach (var (item, constant, relative) in Items)
        {
            double w = relative > 0 ? free * relative / weights : constant;
            var s = item.Fit(w, room, top);
            if (!s.Placed) return Slice.Nothing;
            slices.Add((x, w, s));
            x += w + Spacing;
        }
        double height = slices.Count == 0 ? 0 : slices.Max(s => s.S.Height);
        RowElement? rest = null;
        if (slices.Any(s => s.S.Rest is not null))
        {
            rest = new RowElement { Spacing = Spacing };
            for (int i = 0; i < Items.Count; i++)
                rest.Items.Add((slices[i].S.Rest ?? new Box(), Items[i].Constant, Items[i].Relative));
        }
        return new Slice(height, (page, r) =>
        {
            foreach (var (sx, w, s) in slices)
                s.Draw?.Invoke(page, new XRect(r.X + sx, r.Y, w, r.Height));
        }, rest);
    }
}

/// <summary>Relative columns filled cell by cell; rows are kept whole and the header repeats on each page.</summary>
internal sealed class TableElement : Element
{
    public List<float> Columns = new();
    public List<Box> Header = new();
    public List<Box> Cells = new();
    private int _firstRow;

    public override Slice Fit(double width, double room, bool top)
    {
        int n = Math.Max(1, Columns.Count);
        double total = Columns.Sum();
        var widths = Columns.Select(c => width * c / total).ToList();
        var rows = new List<(double H, List<Slice> Cells)>();
        double y = 0;
        if (Header.Count > 0)
        {
            rows.Add(Measure(Header, 0, widths));
            y = rows[0].H;
        }
        int rowCount = (Cells.Count + n - 1) / n;
        int next = _firstRow;
        for (; next < rowCount; next++)
        {
            var row = Measure(Cells, next * n, widths);
            bool first = next == _firstRow;
            if (y + row.H > room && !(top && first)) break;
            rows.Add(row);
            y += row.H;
        }
        if (next == _firstRow && rowCount > _firstRow) return Slice.Nothing;
        if (y > room && !top) return Slice.Nothing;
        TableElement? rest = null;
        if (next < rowCount)
        {
            rest = (TableElement)MemberwiseClone();
            rest._firstRow = next;
        }
        return new Slice(y, (page, r) =>
        {
            double ry = r.Y;
            foreach (var (h, cells) in rows)
            {
                double cx = r.X;
                for (int c = 0; c < cells.Count; c++)
                {
                    cells[c].Draw?.Invoke(page, new XRect(cx, ry, widths[c], h));
                    cx += widths[c];
                }
                ry += h;
            }
        }, rest);
    }

    private static (double H, List<Slice> Cells) Measure(List<Box> cells, int start, List<double> widths)
    {
        var slices = new List<Slice>();
        for (int c = 0; c < widths.Count; c++)
            slices.Add(start + c < cells.Count ? cells[start + c].Fit(widths[c], double.MaxValue, true) : new Slice(0, null, null));
        return (slices.Max(s => s.Height), slices);
    }
}

internal sealed class TextSpan
{
    public Func<PageInfo, string> Text = _ => "";
    /// <summary>Page number or page count, known only when the page is drawn.</summary>
    public bool Dynamic;
    public TextStyle Style = TextStyle.Default;
}

/// <summary>Spans wrapped word by word to the width; lines that do not fit go to the next page.</summary>
internal sealed class TextElement : Element
{
    public List<TextSpan> Spans = new();
    public bool Right;
    private int _firstLine;

    /// <summary>Page numbers are not known while laying out: a two-digit stand-in takes their place.</summary>
    private static readonly PageInfo Measuring = new() { Number = 99, Total = 99 };

    public override Slice Fit(double width, double room, bool top)
    {
        var lines = Wrap(width);
        var placed = new List<(double H, List<(TextSpan Span, string Word)> Words)>();
        double y = 0;
        for (int i = _firstLine; i < lines.Count; i++)
        {
            if (y + lines[i].H > room && !(top && placed.Count == 0)) break;
            placed.Add(lines[i]);
            y += lines[i].H;
        }
        if (placed.Count == 0) return Slice.Nothing;
        TextElement? rest = null;
        if (_firstLine + placed.Count < lines.Count)
        {
            rest = (TextElement)MemberwiseClone();
            rest._firstLine = _firstLine + placed.Count;
        }
        return new Slice(y, (page, r) =>
        {
            double ly = r.Y;
            foreach (var (h, words) in placed)
            {
                // A page number is written once the page count is known; a line's last space is dropped.
                var texts = words.Select((w, i) => w.Span.Dynamic ? w.Span.Text(page) : i == words.Count - 1 ? w.Word.TrimEnd() : w.Word).ToList();
                double lineWidth = texts.Select((t, i) => Layout.Measure(t, Font(words[i].Span))).Sum();
                double x = Right ? r.Right - lineWidth : r.X;
                for (int i = 0; i < words.Count; i++)
                {
                    var font = Font(words[i].Span);
                    page.Graphics.DrawString(texts[i], font, new XSolidBrush(Layout.Color(Style(words[i].Span).Color ?? "#000000")),
                        x, ly + h - font.GetHeight(), XStringFormats.TopLeft);
                    x += Layout.Measure(texts[i], font);
                }
                ly += h;
            }
        }, rest);
    }

    /// <summary>Lines of (span, word) pairs; a word keeps its trailing space, a span's text its own words.</summary>
    private List<(double H, List<(TextSpan Span, string Word)> Words)> Wrap(double width)
    {
        var lines = new List<(double H, List<(TextSpan, string)> Words)>();
        var line = new List<(TextSpan, string)>();
        double x = 0, h = 0;
        foreach (var span in Spans)
        {
            var font = Font(span);
            var text = span.Text(Measuring);
            var words = text.Length == 0 || span.Dynamic ? new[] { text } : System.Text.RegularExpressions.Regex.Split(text, @"(?<= )").Where(w => w.Length > 0);
            foreach (var word in words)
            {
                double w = Layout.Measure(word.TrimEnd(), font);
                if (line.Count > 0 && x + w > width)
                {
                    lines.Add((h, line));
                    line = new List<(TextSpan, string)>();
                    x = 0; h = 0;
                }
                line.Add((span, word));
                x += Layout.Measure(word, font);
                h = Math.Max(h, font.GetHeight());
            }
        }
        if (line.Count > 0) lines.Add((h, line));
        return lines;
    }

    private static TextStyle Style(TextSpan span) => span.Style.Over(Layout.PageStyle);

    private static XFont Font(TextSpan span)
    {
        var style = Style(span);
        return Layout.Font(style.Family ?? "DejaVu Sans", style.Size ?? 12, style.IsBold ?? false);
    }
}

internal static class Layout
{
    /// <summary>The default text style of the page being laid out.</summary>
    [ThreadStatic] public static TextStyle PageStyle = TextStyle.Default;

    private static readonly Dictionary<(string, double, bool), XFont> Fonts = new();
    private static XGraphics? _measure;

    public static XFont Font(string family, double size, bool bold)
    {
        lock (Fonts)
        {
            if (!Fonts.TryGetValue((family, size, bold), out var font))
                Fonts[(family, size, bold)] = font = new XFont(family, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            return font;
        }
    }

    public static double Measure(string text, XFont font)
    {
        lock (Fonts)
        {
            _measure ??= XGraphics.CreateMeasureContext(new XSize(10000, 10000), XGraphicsUnit.Point, XPageDirection.Downwards);
            return text.Length == 0 ? 0 : _measure.MeasureString(text, font).Width;
        }
    }

    /// <summary>"#rrggbb" to a PDFsharp colour.</summary>
    public static XColor Color(string hex)
    {
        // Only six hex digits are read as the colour; QuestPDF also accepts forms such as
        // #aarrggbb, whose alpha this stub does not read.
        var v = Convert.ToInt32(hex.TrimStart('#'), 16);
        return XColor.FromArgb((v >> 16) & 0xff, (v >> 8) & 0xff, v & 0xff);
    }

    public static void Render(List<PageDescriptor> descriptors, string path)
    {
        GlobalFontSettings.FontResolver ??= new DejaVuFonts();
        var pages = new List<(PageDescriptor Page, List<(Slice S, XRect R)> Parts)>();
        foreach (var d in descriptors)
        {
            PageStyle = d.Style;
            double m = d.MarginSize, w = d.PageSize.Width - 2 * m, h = d.PageSize.Height - 2 * m;
            Element? content = d.ContentBox;
            while (content is not null)
            {
                var header = d.HeaderBox.Fit(w, h, true);
                var footer = d.FooterBox.Fit(w, h, true);
                double room = h - header.Height - footer.Height;
                // Content too tall even for an empty page is placed anyway and drawn past its
                // area, whereas QuestPDF stops with a layout exception.
                var body = content.Fit(w, room, true);
                pages.Add((d, new List<(Slice, XRect)>
                {
                    (header, new XRect(m, m, w, header.Height)),
                    (body, new XRect(m, m + header.Height, w, body.Height)),
                    (footer, new XRect(m, m + h - footer.Height, w, footer.Height)),
                }));
                content = body.Rest;
            }
        }

        using var pdf = new PdfDocument();
        for (int i = 0; i < pages.Count; i++)
        {
            var (d, parts) = pages[i];
            PageStyle = d.Style;
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(d.PageSize.Width);
            page.Height = XUnit.FromPoint(d.PageSize.Height);
            using var g = XGraphics.FromPdfPage(page);
            var info = new PageInfo { Graphics = g, Number = i + 1, Total = pages.Count };
            foreach (var (s, r) in parts) s.Draw?.Invoke(info, r);
        }
        pdf.Save(path);
    }

    /// <summary>Every family to DejaVu Sans, regular or bold, as Debian's fonts-dejavu-core installs it.</summary>
    private sealed class DejaVuFonts : IFontResolver
    {
        /// <summary>
        /// Italic is ignored as well as the family name, so italic text comes out upright here,
        /// unlike in QuestPDF.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new(bold ? "DejaVuSans-Bold" : "DejaVuSans");

        public byte[] GetFont(string faceName) =>
            File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/" + faceName + ".ttf");
    }
}
