/*
 * Modal dialog that edits a single block of multi-line text. The caller reads DialogResult, and on
 * OK it reads Result, which holds the trimmed text.
 */
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>Dialogue à un seul champ texte.</summary>
internal sealed class AideDialog : Form
{
    private readonly TextBox _texte;
    public string Result { get; private set; } = "";

    public AideDialog(string titre, string texte)
    {
        _texte = Ui.TextField(texte);
        _texte.Multiline = true;
        _texte.AcceptsReturn = true;
        _texte.ScrollBars = ScrollBars.Vertical;
        _texte.Dock = DockStyle.Fill;

        Text = titre;
        Font = Theme.Base;
        BackColor = Theme.Background;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(520, 260);
        Padding = new Padding(16);

        var ok = Ui.PrimaryButton("Enregistrer");
        ok.Click += OkClick;
        var cancel = Ui.SecondaryButton("Annuler");
        cancel.Click += AnnulerClick;
        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            AutoSize = true,
            Padding = new Padding(0, 12, 0, 0),
        };
        // With right-to-left flow the first button added, Enregistrer, ends up rightmost and
        // Annuler sits to its left.
        buttons.Controls.Add(ok);
        buttons.Controls.Add(cancel);

        // The text fills what the bottom-docked buttons leave, so it is added first.
        Controls.Add(_texte);
        Controls.Add(buttons);
        // Escape triggers the Annuler button, which closes with DialogResult.Cancel.
        CancelButton = cancel;
    }

    private void OkClick(object? _, EventArgs __)
    {
        // Result is set only here, so after a cancel it keeps its initial empty string.
        Result = _texte.Text.Trim();
        DialogResult = DialogResult.OK;
        Close();
    }

    private void AnnulerClick(object? _, EventArgs __)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }
}
