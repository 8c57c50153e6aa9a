/*
 * Edits the financing of one trip (the family contribution, an activity code and an accounting
 * account), pre-filled from the Voyage passed in. The dialog never writes to that Voyage. After
 * validation it sets Saved and exposes the cleaned values through Familles, CodeActivite and
 * CompteComptable. Amount formats the stored contribution for the text field, and Read parses it
 * back, treating a blank field as zero.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>
/// Saisie du financement d'un voyage pour un onglet de budgétisation
/// (participation des familles, code activité, compte comptable).
/// </summary>
internal sealed class VoyageFinanceDialog : Form
{
    private readonly TextBox _familles = Ui.TextField();
    private readonly TextBox _activite = Ui.UpperTextField();

    /// <summary>
    /// Compte comptable, saisi librement ou choisi parmi les suggestions.
    /// </summary>
    private readonly ComboBox _compte;

    /// <summary>Valeurs saisies si la boîte a été validée.</summary>
    public bool Saved { get; private set; }
    public double Familles { get; private set; }
    public string? CodeActivite { get; private set; }
    public string? CompteComptable { get; private set; }

    public VoyageFinanceDialog(Voyage v, string serviceLabel,
        List<string>? compteSuggestions = null)
    {
        // A null suggestion list becomes an empty sequence, so the field is still built and still
        // accepts free entry.
        _compte = Ui.SuggestField(compteSuggestions ?? Enumerable.Empty<string>());
        Text = "Financement du voyage";
        Font = Theme.Base;
        BackColor = Theme.Background;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(500, 250);
        Padding = new Padding(16);

        // A contribution of zero or less shows as an empty field, which Read turns back into 0 on
        // validation.
        _familles.Text = Amount(v.ParticipationFamilles);
        _activite.Text = v.CodeActivite ?? "";
        _compte.Text = v.CompteComptable ?? "";

        var ok = Ui.PrimaryButton("Enregistrer");
        ok.Click += (_, _) => TryAccept();
        var cancel = Ui.SecondaryButton("Annuler");
        cancel.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };

        var buttons = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = false,
            AutoSize = true,
            Margin = Padding.Empty,
        };
        buttons.Controls.Add(ok);
        buttons.Controls.Add(cancel);

        // Participation et code activité côte à côte, le compte comptable
        // sur la ligne du dessous.
        var grid = new TableLayoutPanel
        {
            ColumnCount = 3,
            AutoSize = true,
            Dock = DockStyle.Top,
            Margin = Padding.Empty,
        };
        // There are two equal half-width columns with an 18 px gap column between them. The header
        // spans all three columns, and the account field sits under the left column.
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 18));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        var header = new Label
        {
            Text = "Voyage : " + v.Intitule + " — " + serviceLabel,
            AutoSize = true,
            MaximumSize = new Size(500, 0),
            ForeColor = Theme.Muted,
            Font = Theme.Base,
            Margin = new Padding(0, 0, 0, 10),
        };
        grid.Controls.Add(header, 0, 0);
        // The span plus the 500 px maximum width let a long trip title wrap across the whole
        // dialog instead of widening the first column.
        grid.SetColumnSpan(header, 3);
        grid.Controls.Add(Ui.Field("Participation des familles", _familles), 0, 1);
        grid.Controls.Add(Ui.Field("Code activité", _activite), 2, 1);
        grid.Controls.Add(Ui.Field("Compte comptable", _compte), 0, 2);

        Controls.Add(grid);
        Controls.Add(buttons);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    /// <summary>Montant à afficher dans le champ (vide s'il n'est pas renseigné).</summary>
    private static string Amount(double v) =>
        v > 0 ? Money.Format(v).Replace(" €", "") : "";

    private void TryAccept()
    {
        // If the amount does not parse, nothing is assigned, so Familles keeps its old value,
        // Saved stays false and the dialog stays open.
        if (!Read(_familles, out var familles))
        {
            MessageBox.Show("Le montant doit être un nombre (laissez vide pour zéro).", "Scolar Budget", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        Familles = familles;
        // Blank text is stored as null; otherwise it is trimmed and upper-cased, so " ab12 "
        // becomes "AB12".
        CodeActivite = string.IsNullOrWhiteSpace(_activite.Text) ? null : _activite.Text.Trim().ToUpperInvariant();
        // The account is trimmed but its case is kept, unlike the activity code.
        CompteComptable = string.IsNullOrWhiteSpace(_compte.Text) ? null : _compte.Text.Trim();
        Saved = true;
        DialogResult = DialogResult.OK;
        Close();
    }

    /// <summary>Champ vide = zéro (sans objet) ; sinon un montant positif attendu.</summary>
    private static bool Read(TextBox box, out double value)
    {
        // The out value must be assigned before any return, so a blank or whitespace-only field
        // yields true with 0.
        value = 0;
        if (string.IsNullOrWhiteSpace(box.Text))
        {
            return true;
        }
        // A negative amount is rejected even when it parses: "-5" returns false, and TryAccept
        // then shows the warning.
        return Money.TryParse(box.Text, out value) && value >= 0;
    }
}
