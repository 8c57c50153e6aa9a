// Stand-in for QuestPDF, which no registry here serves: only what PdfReport.cs calls,
// laid out by Layout.cs and drawn with PDFsharp.
namespace QuestPDF.Infrastructure;

/// <summary>A slot of the document that one element fills.</summary>
public interface IContainer { }

/// <summary>The document being described, page by page.</summary>
public interface IDocumentContainer { }

/// <summary>Text style; a value left null falls back to the page's default style, then to 12 pt black.</summary>
public sealed class TextStyle
{
    public static TextStyle Default { get; } = new();

    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal string? Family { get; init; }
    internal bool? IsBold { get; init; }

    internal TextStyle Over(TextStyle parent) => new()
    {
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Family = Family ?? parent.Family,
        IsBold = IsBold ?? parent.IsBold,
    };
}
