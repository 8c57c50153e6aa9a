// Stand-in for QuestPDF, which no registry here serves: only what PdfReport.cs calls.
namespace QuestPDF.Helpers;

/// <summary>Page size in points.</summary>
public readonly struct PageSize
{
    public PageSize(float width, float height) { Width = width; Height = height; }
    public float Width { get; }
    public float Height { get; }

    /// <summary>The same size with its longer side across.</summary>
    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    public static PageSize A4 => new(595.4f, 842f);
}
