/*
 * Builds styled WinForms controls for form screens: section panels, labelled fields, text and
 * combo inputs, bordered hosts, vertical stacks and buttons. PanelBox and InfoBox both go through
 * Build, which lays out a one-column BorderedTable with a fixed-height HeaderBar row, an
 * auto-sized body row and, for PanelBox only, a fixed-height ActionBar row whose Flow is handed
 * back so the caller can add buttons. Field puts an input under a FieldLabel. The three button
 * factories share StyleButton, so they get the same flat border, height and minimum width. All
 * members are static, and the only shared state is the read-only font, color, padding and height
 * values declared at the top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ScolarBudget.UI.Controls;

internal static class Ui
{
    private static readonly Font LabelFont = new(Theme.FontFamily, 8.25f, FontStyle.Bold);
    private static readonly Color LabelColor = ColorTranslator.FromHtml("#33414f");
    /// <summary>
    /// Becomes the body content's Margin in Build: 18 px left and right, 16 px above, 14 px below,
    /// inside the section.
    /// </summary>
    private static readonly Padding BodyPad = new(18, 16, 18, 14);
    /// <summary>
    /// Pixel heights of the header row and of the optional action row built in Build.
    /// </summary>
    private const int HeaderH = 39;
    private const int ActionsH = 53;

    /// <summary>
    /// Panneau-section style « Saisie » : en-tête clair (HeaderBar) + corps + rangée
    /// d'actions. Retourne le conteneur.
    /// </summary>
    public static Control PanelBox(string header, int width, Control content, out FlowLayoutPanel actions)
        => Build(header, width, content, true, out actions);

    /// <summary>Panneau-section style « Affectations » : en-tête + corps, sans actions.</summary>
    public static Control InfoBox(string header, int width, Control content)
        => Build(header, width, content, false, out _);

    /// <summary>
    /// When withActions is true, actions receives the ActionBar's Flow panel. When it is false, no
    /// third row is added and actions is set to null, which InfoBox discards.
    /// </summary>
    private static Control Build(string header, int width, Control content,
        bool withActions, out FlowLayoutPanel? actions)
    {
        var box = new BorderedTable
        {
            Width = width,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 1,
            BackColor = Theme.Panel,
            Margin = Padding.Empty,
        };
        // An absolute column of the same width pins the box horizontally, so GrowAndShrink only
        // lets its height follow the content.
        box.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width));

        // En-tête
        box.RowStyles.Add(new RowStyle(SizeType.Absolute, HeaderH));
        box.Controls.Add(new HeaderBar(header) { Dock = DockStyle.Fill, Margin = Padding.Empty }, 0, 0);

        // Corps
        box.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // The caller's Dock and Margin on content are overwritten here, so any values set before
        // the call are lost.
        content.Dock = DockStyle.Top;
        content.Margin = BodyPad;
        box.Controls.Add(content, 0, 1);

        // Actions (optionnel) — ligne fixe pour correspondre aux autres colonnes
        ActionBar? ab = null;
        if (withActions)
        {
            box.RowStyles.Add(new RowStyle(SizeType.Absolute, ActionsH));
            ab = new ActionBar { Dock = DockStyle.Fill, Margin = Padding.Empty };
            box.Controls.Add(ab, 0, 2);
        }
        actions = ab?.Flow;
        return box;
    }

    /// <summary>Label de champ, au-dessus du contrôle.</summary>
    public static Label FieldLabel(string text) => new()
    {
        Text = text,
        AutoSize = true,
        Font = LabelFont,
        ForeColor = LabelColor,
        Anchor = AnchorStyles.Left,
        Margin = new Padding(0, 0, 0, 3),
    };

    /// <summary>TextBox standard (bordure simple), pleine largeur.</summary>
    public static TextBox TextField(string? value = null) => new()
    {
        Text = value ?? "",
        BorderStyle = BorderStyle.FixedSingle,
        Font = Theme.Base,
        Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        Margin = Padding.Empty,
    };

    /// <summary>Champ en majuscules (forçage à la saisie, valeurs nulles tolérées).</summary>
    public static TextBox UpperTextField(string? value = null)
    {
        var tb = TextField(value);
        tb.CharacterCasing = CharacterCasing.Upper;
        return tb;
    }

    /// <summary>
    /// Héritage (<c>suggestField</c>) : menu de suggestions mais saisie libre
    /// (DropDown, pas DropDownList).
    /// </summary>
    public static ComboBox SuggestField(IEnumerable<string> suggestions, string? value = null,
        bool upper = false)
    {
        var cb = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDown,
            FlatStyle = FlatStyle.Flat,
            Font = Theme.Base,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Margin = Padding.Empty,
            AutoCompleteMode = AutoCompleteMode.SuggestAppend,
            AutoCompleteSource = AutoCompleteSource.ListItems,
        };
        // The uppercase mapping is lazy and is only applied when the items are enumerated below.
        var items = suggestions;
        if (upper)
        {
            items = items.Select(s => s.ToUpperInvariant());
        }
        // Duplicates are removed without regard to case, and the first spelling is kept: "Paris"
        // followed by "PARIS" adds only "Paris" when upper is false.
        foreach (var s in items.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            cb.Items.Add(s);
        }
        if (value != null)
        {
            // The initial text is uppercased like the items, so it can match an entry in the list.
            cb.Text = upper ? value.ToUpperInvariant() : value;
        }
        if (upper)
        {
            // Majuscules dès la saisie : champ éditable (DropDown) sans CharacterCasing.
            cb.KeyPress += (_, e) =>
            {
                // Control characters such as backspace pass through unchanged; only printable keys
                // are converted.
                if (!char.IsControl(e.KeyChar))
                {
                    e.KeyChar = char.ToUpperInvariant(e.KeyChar);
                }
            };
        }
        return cb;
    }

    /// <summary>Héritage (<c>comboField</c>) : liste fermée (DropDownList).</summary>
    public static ComboBox ComboField(IEnumerable<string> items)
    {
        var cb = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            FlatStyle = FlatStyle.Flat,
            Font = Theme.Base,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Margin = Padding.Empty,
        };
        foreach (var i in items)
        {
            cb.Items.Add(i);
        }
        // An empty list leaves the combo with no selection; otherwise the first item is
        // preselected.
        if (cb.Items.Count > 0)
        {
            cb.SelectedIndex = 0;
        }
        return cb;
    }

    /// <summary>Label + contrôle empilés. Retourne un conteneur (utilisé en largeur fixe).</summary>
    public static Control Field(string label, Control input)
    {
        // Two auto-sized rows stack the label over the input, and the 100 % column stretches both
        // to the panel width. The 12 px bottom margin separates consecutive fields.
        var panel = new TableLayoutPanel
        {
            ColumnCount = 1,
            RowCount = 2,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            Margin = new Padding(0, 0, 0, 12),
        };
        panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // With the input's margin cleared, the only gap between label and input is the label's 3
        // px bottom margin.
        input.Margin = Padding.Empty;
        panel.Controls.Add(FieldLabel(label), 0, 0);
        panel.Controls.Add(input, 0, 1);
        return panel;
    }

    /// <summary>
    /// Cadre 1 px autour du contrôle : un conteneur de la couleur du cadre
    /// entoure le contrôle d'1 px de padding.
    /// </summary>
    public static Control BorderedHost(Control inner, Color border)
    {
        var host = new TableLayoutPanel
        {
            ColumnCount = 1,
            RowCount = 1,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            BackColor = border,
            Padding = new Padding(1),
            Dock = DockStyle.Top,
            Margin = Padding.Empty,
        };
        host.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        host.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // inner is docked to the top with no margin, so the host's 1 px padding is the only space
        // around it and shows the border color on all four sides.
        inner.Dock = DockStyle.Top;
        inner.Margin = Padding.Empty;
        host.Controls.Add(inner, 0, 0);
        return host;
    }

    /// <summary>Empile des champs verticalement avec un espacement constant.</summary>
    public static FlowLayoutPanel VStack(int padding, params Control[] items)
    {
        // The padding argument applies to all four sides. Contents flow in one column without
        // wrapping, and the panel scrolls when they overflow.
        var flow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.TopDown,
            WrapContents = false,
            AutoScroll = true,
            Padding = new Padding(padding),
            BackColor = Theme.Background,
        };
        foreach (var i in items)
        {
            // Each item's Margin is overwritten with a 14 px bottom gap, so margins set earlier,
            // such as the 12 px from Field, are replaced.
            i.Margin = new Padding(0, 0, 0, 14);
            flow.Controls.Add(i);
        }
        return flow;
    }

    /// <summary>Bouton accent (.btn.accent).</summary>
    public static Button PrimaryButton(string text)
        => StyleButton(new Button { Text = text, BackColor = Theme.Accent, ForeColor = Color.White },
            Theme.AccentDark);

    /// <summary>Bouton neutre (fond légèrement grisé, bordure standard).</summary>
    public static Button SecondaryButton(string text) => StyleButton(
        new Button { Text = text, BackColor = ColorTranslator.FromHtml("#f7f8fa"), ForeColor = Theme.Text },
        Theme.Border);

    /// <summary>Bouton de suppression — rouge au repos (Theme.Red).</summary>
    public static Button DangerButton(string text) => StyleButton(
        new Button { Text = text, BackColor = ColorTranslator.FromHtml("#f7f8fa"), ForeColor = Theme.Red },
        Theme.Border);

    /// <summary>
    /// Shared by all three button factories; the border color is the only style that differs
    /// between them.
    /// </summary>
    private static Button StyleButton(Button b, Color border)
    {
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderColor = border;
        b.FlatAppearance.BorderSize = 1;
        b.Font = Theme.Base;
        b.AutoSize = false;
        b.Height = 30;
        // Width is the measured text plus 28 px of horizontal room, with a minimum of 96 px: text
        // measuring 50 px gives 78, which is raised to 96, and text measuring 100 px gives 128.
        b.Width = Math.Max(96, TextRenderer.MeasureText(b.Text, Theme.Base).Width + 28);
        // The 8 px left margin spaces buttons that sit side by side, for example in an action row.
        b.Margin = new Padding(8, 0, 0, 0);
        b.Cursor = Cursors.Hand;
        return b;
    }
}
