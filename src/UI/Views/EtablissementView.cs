/*
 * Edits an establishment's fields in one card. In creation mode the form starts from a blank
 * Etablissement and Save inserts it; otherwise the form is prefilled from the session's current
 * establishment and Save updates it. After saving, the view puts the record into the session,
 * refreshes the sidebar and goes to the dashboard. Only the name is required; empty optional
 * fields are saved as null.
 */
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>Étape 1 : création ou modification de l'établissement.</summary>
internal sealed class EtablissementView : UserControl
{
    private readonly ShellContext _ctx;
    /// <summary>L'établissement modifié ; null en création.</summary>
    private readonly Etablissement? _editing;
    private readonly ComboBox _nature;
    private readonly TextBox _uai;
    private readonly TextBox _intitule;
    private readonly TextBox _adresse;
    private readonly TextBox _ordonnateur;
    private readonly TextBox _secretaire;

    public EtablissementView(ShellContext ctx, bool newMode)
    {
        _ctx = ctx;
        Dock = DockStyle.Fill;
        BackColor = Theme.Background;
        DoubleBuffered = true;

        // Edit mode without a current establishment also leaves _editing null, so the view then
        // behaves as creation.
        _editing = newMode ? null : ctx.Session.CurrentEtablissement;
        // A fresh Etablissement supplies the blank starting values of every field in creation
        // mode.
        var etab = _editing ?? new Etablissement();
        _nature = Ui.SuggestField(new[] { "Collège", "Lycée" }, etab.Nature);
        _uai = Ui.UpperTextField(etab.Uai);
        _intitule = Ui.TextField(etab.Intitule);
        _adresse = Ui.TextField(etab.Adresse);
        _ordonnateur = Ui.TextField(etab.Ordonnateur);
        _secretaire = Ui.TextField(etab.SecretaireGeneral);

        var grid = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Margin = Padding.Empty };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        grid.Controls.Add(Ui.Field("Nature", _nature), 0, 0);
        grid.Controls.Add(Ui.Field("UAI", _uai), 0, 1);
        grid.Controls.Add(Ui.Field("Intitulé", _intitule), 0, 2);
        grid.Controls.Add(Ui.Field("Adresse", _adresse), 0, 3);
        grid.Controls.Add(Ui.Field("Ordonnateur", _ordonnateur), 0, 4);
        grid.Controls.Add(Ui.Field("Secrétaire général", _secretaire), 0, 5);

        Control card = Ui.PanelBox(_editing is null ? "Nouvel établissement" : "Établissement", 460, grid,
            out FlowLayoutPanel actions);
        Button save = Ui.PrimaryButton("Enregistrer");
        save.Click += (_, _) => Save();
        actions.Controls.Add(save);
        if (_editing is not null)
        {
            Button nouveau = Ui.SecondaryButton("Nouvel établissement");
            nouveau.Click += (_, _) => _ctx.Navigate("etablissement", true);
            actions.Controls.Add(nouveau);
        }

        Controls.Add(Ui.VStack(20, card));
    }

    private void Save()
    {
        // The name is the only required field; a name made only of spaces counts as empty.
        string intitule = _intitule.Text.Trim();
        if (intitule.Length == 0)
        {
            MessageBox.Show("Indiquez l'intitulé de l'établissement.", "Scolar Budget",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // A new object is built rather than changing _editing in place. Id 0 stands for a record
        // that is not yet inserted.
        var etab = new Etablissement
        {
            Id = _editing?.Id ?? 0,
            Nature = _nature.Text.Trim(),
            Uai = Optional(_uai)?.ToUpperInvariant(),
            Intitule = intitule,
            Adresse = Optional(_adresse),
            Ordonnateur = Optional(_ordonnateur),
            SecretaireGeneral = Optional(_secretaire),
        };
        if (_editing is null)
        {
            // The id returned by Insert is kept so that RefreshShell can find and select this
            // establishment by id.
            etab.Id = EtablissementRepository.Insert(etab);
            // Un nouvel établissement n'a pas encore d'année.
            _ctx.Session.CurrentExercice = null;
        }
        else
        {
            EtablissementRepository.Update(etab);
        }
        // The session is updated before RefreshShell, which selects the picker entry by this id
        // and recomputes the badges.
        _ctx.Session.CurrentEtablissement = etab;

        _ctx.RefreshShell();
        _ctx.Navigate("dashboard", false);
    }

    /// <summary>Champ facultatif : vide, il est enregistré NULL.</summary>
    private static string? Optional(Control field) =>
        string.IsNullOrWhiteSpace(field.Text) ? null : field.Text.Trim();
}
