using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>Dialogue à un seul champ texte.</summary>
internal sealed class AideDialog : Form
{
    private readonly TextBox _texte;
    public string Result { get; private set; } = "";

    private void OkClick(object? _, EventArgs __)
    {
        // Result stays empty unless OK is clicked; the text is trimmed on confirm.
        Result = _texte.Text.Trim();
        DialogResult = DialogResult.OK;
        Close();
    }

    private void AnnulerClick(object? _, EventArgs __)
    {
        // Closing without OK leaves Result as the empty string.
        DialogResult = DialogResult.Cancel;
        Close();
    }
}
