using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace ScolarBudget.UI.Controls;

/// <summary>
/// Entrée de la barre de navigation latérale — contrôle propriétaire
/// affichant un badge de progression, l'entrée active restant identifiée
/// par l'accent. Le texte du badge est porté par <see cref="StatusText"/>.
/// </summary>
internal sealed class NavItem : Control
{
    private bool _hover;
    private bool _active;
    private bool _locked;
    private NavStatus _status;
    private string _statusText = "";

    public string Number { get; init; } = "";
    public string LabelText { get; init; } = "";

    public NavStatus Status
    {
        get => _status;
        set
        {
            if (_status != value)
            {
                _status = value;
                Invalidate();
            }
        }
    }

    /// <summary>Texte du badge de progression (pas de badge s'il est vide).</summary>
    public string StatusText
    {
        get => _statusText;
        set
        {
            if (_statusText != value)
            {
                _statusText = value;
                Invalidate();
            }
        }
    }

    public bool Active
    {
        get => _active;
        set
        {
            if (_active != value)
            {
                _active = value;
                Invalidate();
            }
        }
    }

    /// <summary>
    /// Unlike the other setters this one always repaints, and it also switches the cursor so a
    /// locked entry no longer looks clickable.
    /// </summary>
    public bool Locked
    {
        get => _locked;
        set
        {
            _locked = value;
            Cursor = value ? Cursors.Default : Cursors.Hand;
            Invalidate();
        }
    }

    /// <summary>
    /// UserPaint with double buffering and AllPaintingInWmPaint lets OnPaint draw everything
    /// without flicker; ResizeRedraw repaints the whole item on width changes.
    /// </summary>
    public NavItem()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        Height = 36;
        Margin = Padding.Empty;
        Cursor = Cursors.Hand;
        Font = Theme.Base;
        ForeColor = Theme.SidebarText;
        BackColor = Theme.Sidebar;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        _hover = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        _hover = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        var r = ClientRectangle;

        // Entrée active = surface haute ; sinon, au survol, plan doux.
        var bg = Theme.Sidebar;
        if (_active)
        {
            bg = Theme.Sidebar2;
        }
        else if (_hover && !_locked)
        {
            // The hover shade is skipped on locked entries so they give no feedback, in line with
            // OnClick ignoring them.
            bg = Color.FromArgb(38, 52, 68);
        }
        using (var brush = new SolidBrush(bg))
        {
            g.FillRectangle(brush, r);
        }

        // Bande d'accent à gauche de l'entrée active.
        if (_active)
        {
            using var accent = new SolidBrush(Theme.Accent);
            g.FillRectangle(accent, 0, 0, 3, r.Height);
        }

        // Entrée verrouillée : couleurs estompées vers le fond.
        var alpha = _locked ? 0.38f : 1f;
        var fore = _active ? Color.White : Theme.SidebarText;
        // Blending toward the sidebar colour fakes transparency: at 0.38 a locked label is 38%
        // text colour and 62% background.
        fore = Blend(Theme.Sidebar, fore, alpha);

        // Numéro dans un carré fin.
        int x = 16;
        g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
        if (!string.IsNullOrEmpty(Number))
        {
            var box = new Rectangle(x, (r.Height - 19) / 2, 19, 19);
            using (var pen = new Pen(Blend(Theme.Sidebar, _active ? Color.FromArgb(127, 168, 196) : Color.FromArgb(74, 91, 110), alpha)))
            {
                g.DrawRectangle(pen, box);
            }
            TextRenderer.DrawText(g, Number, Theme.Small, box, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // The 19 px box plus a 9 px gap; the label starts after it, or at 16 px when there is
            // no number.
            x += 28;
        }

        // Badge de progression à droite : le texte du badge porte le sens,
        // la couleur n'en est qu'une indication.
        int badgeW = 0;
        // No badge is drawn for None or for empty text, and badgeW then stays 0 so the label
        // takes the full width.
        if (Status != NavStatus.None && !string.IsNullOrEmpty(StatusText))
        {
            var size = TextRenderer.MeasureText(StatusText, Theme.Small);
            badgeW = size.Width + 14;
            // Right-aligned 12 px from the edge; width is the measured text plus 7 px each side,
            // e.g. 40 px text gives a 54 px badge.
            var badge = new Rectangle(r.Width - badgeW - 12, (r.Height - 18) / 2, badgeW, 18);
            var color = Status switch
            {
                NavStatus.Done => Color.FromArgb(125, 187, 140),
                NavStatus.Wip => Color.FromArgb(214, 178, 90),
                _ => Color.FromArgb(124, 138, 152),
            };
            // The frame is fainter than the badge text: 0.7 of the current alpha, so 0.266 on a
            // locked entry.
            using (var pen = new Pen(Blend(Theme.Sidebar, color, alpha * 0.7f)))
            {
                g.DrawRectangle(pen, badge);
            }
            TextRenderer.DrawText(g, StatusText, Theme.Small, badge, Blend(Theme.Sidebar, color, alpha),
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }

        // Libellé.
        var labelRect = new Rectangle(x, 0, r.Width - x - badgeW - 18, r.Height);
        TextRenderer.DrawText(g, LabelText, Theme.Base, labelRect, fore,
            TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
    }

    /// <summary>
    /// Locked entries swallow the click so Click handlers never fire for them.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
        if (_locked)
        {
            return;
        }
        base.OnClick(e);
    }

    /// <summary>Mélange <paramref name="fg"/> sur <paramref name="bg"/> selon l'opacité donnée.</summary>
    private static Color Blend(Color bg, Color fg, float alpha)
    {
        // Clamping keeps each channel within 0–255 so Color.FromArgb cannot throw on out-of-range
        // alpha.
        alpha = Math.Clamp(alpha, 0f, 1f);
        return Color.FromArgb(
            (int)(fg.R * alpha + bg.R * (1f - alpha)),
            (int)(fg.G * alpha + bg.G * (1f - alpha)),
            (int)(fg.B * alpha + bg.B * (1f - alpha)));
    }
}
