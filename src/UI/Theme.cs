/*
 * Central palette and fonts shared by the inner screens, built once as static fields. Colours come
 * from hex strings through a helper. Recette colours are picked from a fixed palette by id, so a
 * given recette keeps the same colour wherever it is drawn.
 */
using System.Drawing;

namespace ScolarBudget.UI;

/// <summary>Palette de l'intérieur de l'application (écran à droite de la sidebar).</summary>
internal static class Theme
{
    /// <summary>
    /// Accepts hex with or without the leading '#', so "1e2a38" and "#1e2a38" give the same colour.
    /// </summary>
    private static Color Hex(string hex) =>
        ColorTranslator.FromHtml(hex.StartsWith('#') ? hex : "#" + hex);

    public static readonly Color Sidebar = Hex("#1e2a38");
    public static readonly Color Sidebar2 = Hex("#26364a");
    public static readonly Color SidebarText = Hex("#b7c2cf");
    public static readonly Color SidebarHead = Hex("#8a99a9");
    public static readonly Color SidebarBorder = Hex("#3f5064");
    public static readonly Color Accent = Hex("#15577d");
    public static readonly Color AccentDark = Hex("#0f4460");
    public static readonly Color Background = Hex("#eceef1");
    public static readonly Color Panel = Color.White;
    public static readonly Color Border = Hex("#c9d0d8");
    public static readonly Color BorderLight = Hex("#dce1e7");
    public static readonly Color Head = Hex("#eef1f4");
    public static readonly Color Text = Hex("#1c2733");
    public static readonly Color Muted = Hex("#5c6a78");
    public static readonly Color Green = Hex("#1e7d3a");
    public static readonly Color GreenBg = Hex("#e7f2ea");
    public static readonly Color Red = Hex("#b32020");
    public static readonly Color RedBg = Hex("#f6e7e7");
    public static readonly Color Amber = Hex("#8a6d00");

    // Palette des recettes (couleur stable par id).
    public static readonly Color[] RecettePalette =
    {
        Hex("#1f5fbf"), Hex("#0b7a52"), Hex("#a86412"), Hex("#6a3fb0"),
        Hex("#a8235e"), Hex("#0f7d8c"), Hex("#8a7400"), Hex("#2f6f2f"),
        Hex("#b5521a"), Hex("#7a2f8a"), Hex("#166b8a"), Hex("#8a5a00"),
    };

    public static readonly Color PrelevementFdr = Hex("#8f9daa");

    public static readonly string FontFamily = "Segoe UI";
    /// <summary>
    /// Fonts are created once and shared by every caller for the life of the application.
    /// </summary>
    public static Font Base { get; } = new Font(FontFamily, 9f);
    public static Font BaseBold { get; } = new Font(FontFamily, 9f, FontStyle.Bold);
    public static Font Title { get; } = new Font(FontFamily, 14f, FontStyle.Regular);
    public static Font Small { get; } = new Font(FontFamily, 8f);
    public static Font Stat { get; } = new Font(FontFamily, 16f, FontStyle.Bold);

    /// <summary>
    /// The palette index is (id - 1) modulo the palette length, corrected to stay non-negative
    /// because C# % keeps the sign of the dividend: id 1 gives index 0, id 13 wraps back to index
    /// 0, id 0 gives (-1 + 12) % 12 = 11, the last colour.
    /// </summary>
    public static Color CouleurRecette(long recetteId) =>
        RecettePalette[((recetteId - 1) % RecettePalette.Length + RecettePalette.Length) % RecettePalette.Length];
}
