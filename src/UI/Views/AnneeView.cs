/*
 * Screen that creates or edits the year of a budget exercice for the session's current
 * establishment. In creation mode the new year can start either blank, seeded with default
 * services, or as a copy of an existing year's budget. Saving writes through ExerciceRepository,
 * updates the session's current exercice, refreshes the shell and then navigates to the dashboard.
 */
using System.Linq;
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

internal sealed class AnneeView : UserControl
{
    private readonly ShellContext _ctx;
    private readonly long _editingId;
    private readonly NumericUpDown _annee;
    private ComboBox? _dupSource;
    private List<Exercice> _dupExercices = new();

    public AnneeView(ShellContext ctx, bool newMode)
    {
        _ctx = ctx;
        Dock = DockStyle.Fill;
        BackColor = Theme.Background;
        DoubleBuffered = true;

        Etablissement? etab = ctx.Session.CurrentEtablissement;
        // Without an establishment only a hint is shown and no save button is built, so Save can
        // never run.
        if (etab is null)
        {
            Controls.Add(Ui.VStack(20,
                new Label { Text = "Renseignez d'abord un établissement (étape 1).",
                    AutoSize = true, Font = Theme.Base, ForeColor = Theme.Muted }));
            return;
        }

        // An _editingId of 0 marks creation mode; otherwise the session's current exercice is
        // edited.
        Exercice? editing = newMode ? null : ctx.Session.CurrentExercice;
        _editingId = editing?.Id ?? 0;

        List<Exercice> exercices = ExerciceRepository.GetByEtablissement(etab.Id);
        string existing = exercices.Count > 0
            ? "Années déjà créées : " + string.Join(", ", exercices.Select(x => x.Annee))
            : "Aucune année encore créée pour cet établissement.";

        var hint = new Label
        {
            Text = $"Choisissez l'année du budget à préparer pour {etab.Intitule}.\n{existing}",
            AutoSize = true, MaximumSize = new Size(620, 0),
            Font = Theme.Base, ForeColor = Theme.Muted,
        };

        _annee = new NumericUpDown
        {
            Minimum = 2000, Maximum = 2100, Value = editing?.Annee ?? DateTime.Now.Year,
            Font = Theme.Base, Width = 120, BorderStyle = BorderStyle.FixedSingle,
            Anchor = AnchorStyles.Top | AnchorStyles.Left, TextAlign = HorizontalAlignment.Left,
        };

        var grid = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Margin = Padding.Empty };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        grid.Controls.Add(Ui.Field("Année de l'exercice", _annee), 0, 0);

        // The duplication choice appears only when creating and at least one year already exists.
        if (_editingId == 0 && exercices.Count > 0)
        {
            // Newest year first. Combo item 0 is the blank budget, and item i maps to
            // _dupExercices[i - 1]: with years 2023 and 2024 the list is [2024, 2023], so picking
            // "Dupliquer le budget 2023" (index 2) copies _dupExercices[1].
            _dupExercices = exercices.OrderByDescending(x => x.Annee).ToList();
            _dupSource = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat,
                Font = Theme.Base, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Margin = Padding.Empty,
            };
            _dupSource.Items.Add("— Budget vierge —");
            foreach (Exercice x in _dupExercices) _dupSource.Items.Add($"Dupliquer le budget {x.Annee}");
            _dupSource.SelectedIndex = 0;
            grid.Controls.Add(Ui.Field("Point de départ", _dupSource), 0, 1);
        }

        Control card = Ui.PanelBox(_editingId == 0 ? "Nouvelle année" : "Année du budget", 460, grid,
            out FlowLayoutPanel actions);

        Button save = Ui.PrimaryButton("Enregistrer");
        save.Click += (_, _) => Save(etab.Id);
        actions.Controls.Add(save);

        Controls.Add(Ui.VStack(20, hint, card));
    }

    private void Save(long etablissementId)
    {
        int annee = (int)_annee.Value;
        // The id being edited is passed along (0 when creating), and a duplicate year stops the
        // save before anything is written.
        if (ExerciceRepository.Exists(etablissementId, annee, _editingId))
        {
            MessageBox.Show($"L'année {annee} existe déjà pour cet établissement.", "Scolar Budget",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        if (_editingId == 0)
        {
            long id = ExerciceRepository.Insert(new Exercice { EtablissementId = etablissementId, Annee = annee });
            // Copies from the chosen source year into the new id; otherwise the blank budget gets
            // the default services.
            if (_dupSource is not null && _dupSource.SelectedIndex > 0)
                BudgetDuplicator.Duplicate(_dupExercices[_dupSource.SelectedIndex - 1].Id, id);
            else
                ServiceDefaults.EnsureSeeded(id);          // modèle de services proposé par défaut
            // Reloads the stored row so the session holds the saved exercice, including its new
            // id.
            _ctx.Session.CurrentExercice = ExerciceRepository.GetById(id);
        }
        else
        {
            ExerciceRepository.UpdateAnnee(_editingId, annee);
            // The session object is patched in place so the shell shows the new year without
            // reloading it.
            if (_ctx.Session.CurrentExercice is not null) _ctx.Session.CurrentExercice.Annee = annee;
        }

        // The shell is refreshed before navigation so the dashboard opens with the updated
        // session.
        _ctx.RefreshShell();
        _ctx.Navigate("dashboard", false);
    }
}
