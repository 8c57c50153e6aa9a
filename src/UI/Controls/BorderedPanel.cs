using System.Drawing;
using System.Windows.Forms;

namespace ScolarBudget.UI.Controls;

/// <summary>
/// Panneau à cadre 1 px (couleurs <see cref="Theme"/>) : base des
/// cartes et blocs de formulaire carrés.
/// </summary>
internal sealed class BorderedPanel : Panel
{
    public BorderedPanel()
    {
        DoubleBuffered = true;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        // The base paint runs first so the frame is drawn over the background and not erased by
        // it.
        base.OnPaint(e);
        using var pen = new Pen(Theme.Border);
        // Width - 1 and Height - 1 because DrawRectangle draws one pixel past its size; without it
        // the right and bottom edges fall outside the client area.
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }
}

/// <summary>
/// Conteneur tabulaire à cadre 1 px sur les bords extérieurs. Sert aux tableaux.
/// </summary>
internal sealed class BorderedTable : TableLayoutPanel
{
    public BorderedTable()
    {
        DoubleBuffered = true;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(Theme.Border);
        // Same -1 offset as BorderedPanel so all four edges of the frame are visible.
        e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }
}

/// <summary>
/// Ruban de tête de bloc : couleur de tête, libellé gras, filet 1 px en bas.
/// </summary>
internal sealed class HeaderBar : Panel
{
    public HeaderBar(string text)
    {
        Height = 39;
        BackColor = Theme.Head;
        DoubleBuffered = true;
        // The bottom padding keeps the label off the last row, where the rule is drawn.
        Padding = new Padding(0, 0, 0, 1);
        Controls.Add(new Label
        {
            Text = text,
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            Font = Theme.BaseBold,
            ForeColor = Theme.Text,
            Padding = new Padding(15, 0, 0, 1),
        });
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(Theme.Border);
        // The line sits on the last pixel row, Height - 1, so it stays inside the bar.
        e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
    }
}

/// <summary>
/// Barre d'actions de tableau : boutons alignés à droite dans
/// <see cref="Flow"/>, séparateur haut 1 px.
/// </summary>
internal sealed class ActionBar : Panel
{
    public FlowLayoutPanel Flow { get; }

    public ActionBar()
    {
        Height = 53;
        BackColor = ColorTranslator.FromHtml("#fafbfc");
        DoubleBuffered = true;
        // The top padding keeps Flow off row 0, where the separator is drawn.
        Padding = new Padding(0, 1, 0, 0);
        Flow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            Padding = new Padding(0, 10, 14, 0),
        };
        Controls.Add(Flow);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        using var pen = new Pen(Theme.Border);
        // Drawn on row 0 as a separator above the buttons; the panel's top padding keeps Flow
        // below that row.
        e.Graphics.DrawLine(pen, 0, 0, Width, 0);
    }
}
