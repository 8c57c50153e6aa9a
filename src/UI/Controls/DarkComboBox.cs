/*
 * Draws each list entry itself in the sidebar's dark theme colours. The constructor turns on
 * fixed-height owner drawing, which makes OnDrawItem run for each entry. OnDrawItem fills the
 * entry with the accent colour when it is selected and otherwise with the sidebar colour, then
 * writes its text in white.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ScolarBudget.UI.Controls;

/// <summary>
/// Liste déroulante de la barre latérale, dessinée par le propriétaire
/// (<see cref="DrawMode"/>) aux couleurs sombres du thème.
/// </summary>
internal sealed class DarkComboBox : ComboBox
{
    public DarkComboBox()
    {
        DropDownStyle = ComboBoxStyle.DropDownList;
        FlatStyle = FlatStyle.Flat;
        DrawMode = DrawMode.OwnerDrawFixed;
        BackColor = Theme.Sidebar2;
        ForeColor = Color.White;
        Font = Theme.Base;
        ItemHeight = 20;
    }

    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        // A negative index means there is no list entry to draw, so only the default background is
        // painted and Items is never indexed.
        if (e.Index < 0)
        {
            e.DrawBackground();
            return;
        }
        var selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
        using (var bg = new SolidBrush(selected ? Theme.Accent : Theme.Sidebar2))
        {
            e.Graphics.FillRectangle(bg, e.Bounds);
        }
        var text = GetItemText(Items[e.Index]);
        // The text is inset 4 px on each side (width minus 8) and vertically centred, so it does
        // not touch the item edges.
        TextRenderer.DrawText(e.Graphics, text, Font,
            new Rectangle(e.Bounds.X + 4, e.Bounds.Y, e.Bounds.Width - 8, e.Bounds.Height),
            Color.White,
            TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }
}
