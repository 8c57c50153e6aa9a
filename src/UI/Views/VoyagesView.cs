/*
 * Lists the trips of the session's current year and edits them through dialogs. Each of Ajouter,
 * Modifier, Financement and Supprimer saves through VoyageRepository and then calls Changed.
 * Changed regenerates the derived revenue and expense lines, rereads the list and refreshes the
 * sidebar's trip badge. A help box shows text stored under Question; until the help texts are
 * frozen it offers buttons to edit or freeze them. Without a year, only a hint is shown, and none
 * of the list or its buttons exist.
 */
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>
/// Étape 3 : voyages scolaires de l'année et leur financement. Après chaque changement, les
/// recettes « Participation des familles » et leurs dépenses miroir sont recalculées.
/// </summary>
internal sealed class VoyagesView : UserControl
{
    /// <summary>Clé de la question : celle des lignes que VoyageRecetteBuilder recalcule.</summary>
    private const string Question = "q07_voyages_fin";
    private const string AideDefaut =
        "Indiquez chaque voyage scolaire de l'année et le service qui le porte, puis son financement. "
        + "La participation des familles devient une recette de ce service, avec la dépense correspondante, "
        + "par code activité et compte comptable.";

    private readonly ShellContext _ctx;
    /// <summary>
    /// Left null on the hint screen. The methods that use it are only wired to buttons created
    /// after a year was found.
    /// </summary>
    private readonly Exercice _exercice = null!;
    /// <summary>
    /// Read once when the view is built, then used both by the dialogs and for the service labels
    /// in the list.
    /// </summary>
    private readonly List<Service> _services = new();
    private readonly ListView _list = null!;

    public VoyagesView(ShellContext ctx)
    {
        _ctx = ctx;
        Dock = DockStyle.Fill;
        BackColor = Theme.Background;
        DoubleBuffered = true;

        if (ctx.Session.CurrentExercice is not { } exercice)
        {
            Controls.Add(Ui.VStack(20, new Label
            {
                Text = "Créez d'abord l'année du budget (étape 2).",
                AutoSize = true, Font = Theme.Base, ForeColor = Theme.Muted,
            }));
            return;
        }
        _exercice = exercice;
        _services = ServiceRepository.GetByExercice(exercice.Id);

        var aide = new Label
        {
            Text = Aides.Texte(Question, AideDefaut),
            AutoSize = true, MaximumSize = new Size(720, 0), Font = Theme.Base, ForeColor = Theme.Text,
        };
        Control aideBox;
        // Once frozen, the help is shown read-only, with no buttons.
        if (Aides.Figees)
        {
            aideBox = Ui.InfoBox("Aide", 760, aide);
        }
        else
        {
            aideBox = Ui.PanelBox("Aide", 760, aide, out FlowLayoutPanel aideActions);
            var modifier = Ui.SecondaryButton("Modifier l'aide");
            modifier.Click += (_, _) =>
            {
                using var dlg = new AideDialog("Aide — voyages scolaires", aide.Text);
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                Aides.SetTexte(Question, dlg.Result);
                // The label is updated directly after saving, so the view is not rebuilt.
                aide.Text = dlg.Result;
            };
            var figer = Ui.SecondaryButton("Figer les aides");
            figer.Click += (_, _) =>
            {
                if (MessageBox.Show("Figer les aides ? Elles ne pourront plus être modifiées.", "Scolar Budget",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                Aides.Figer();
                // Rebuilding this view shows the help without its edit buttons.
                _ctx.Navigate("voyages", false);
            };
            aideActions.Controls.Add(figer);
            aideActions.Controls.Add(modifier);
        }

        _list = new ListView
        {
            View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false,
            HeaderStyle = ColumnHeaderStyle.Nonclickable, BorderStyle = BorderStyle.FixedSingle,
            Font = Theme.Base, ForeColor = Theme.Text, Height = 260,
        };
        _list.Columns.Add("Intitulé", 170);
        _list.Columns.Add("Service", 180);
        _list.Columns.Add("Participation des familles", 160, HorizontalAlignment.Right);
        _list.Columns.Add("Code activité", 90);
        _list.Columns.Add("Compte comptable", 110);

        Control box = Ui.PanelBox($"Voyages scolaires {exercice.Annee}", 760, _list, out FlowLayoutPanel actions);
        var ajouter = Ui.PrimaryButton("Ajouter");
        ajouter.Click += (_, _) => Ajouter();
        var modifierVoyage = Ui.SecondaryButton("Modifier");
        modifierVoyage.Click += (_, _) => Modifier();
        var financement = Ui.SecondaryButton("Financement");
        financement.Click += (_, _) => Financement();
        var supprimer = Ui.DangerButton("Supprimer");
        supprimer.Click += (_, _) => Supprimer();
        actions.Controls.AddRange(new Control[] { ajouter, modifierVoyage, financement, supprimer });

        Controls.Add(Ui.VStack(20, aideBox, box));
        Reload();
    }

    /// <summary>
    /// The Tag is the Voyage that Reload stored. With nothing selected this is null, and each
    /// action below then returns without doing anything.
    /// </summary>
    private Voyage? Selected => _list.SelectedItems.Count > 0 ? (Voyage)_list.SelectedItems[0].Tag : null;

    /// <summary>
    /// Gives "—" when no service of the year has the trip's ServiceId.
    /// </summary>
    private string ServiceLabel(Voyage v) =>
        _services.FirstOrDefault(s => s.Id == v.ServiceId) is { } s ? s.Abreviation + " — " + s.Intitule : "—";

    private void Ajouter()
    {
        using var dlg = new VoyageDialog(_services);
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // The year is set here on the dialog's result before the insert.
        dlg.Result.ExerciceId = _exercice.Id;
        VoyageRepository.Insert(dlg.Result);
        Changed();
    }

    private void Modifier()
    {
        if (Selected is not { } v) return;
        using var dlg = new VoyageDialog(_services, v);
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Only the name and service are copied from the dialog. The financing fields of v are left
        // as they were; they change through Financement.
        v.Intitule = dlg.Result.Intitule;
        v.ServiceId = dlg.Result.ServiceId;
        VoyageRepository.Update(v);
        Changed();
    }

    private void Financement()
    {
        if (Selected is not { } v) return;
        using var dlg = new VoyageFinanceDialog(v, ServiceLabel(v), Suggestions.Comptes(_exercice.Id));
        // This dialog reports success through its Saved flag rather than through the dialog
        // result.
        dlg.ShowDialog(this);
        if (!dlg.Saved) return;
        v.ParticipationFamilles = dlg.Familles;
        v.CodeActivite = dlg.CodeActivite;
        v.CompteComptable = dlg.CompteComptable;
        VoyageRepository.Update(v);
        Changed();
    }

    private void Supprimer()
    {
        if (Selected is not { } v) return;
        if (MessageBox.Show($"Supprimer le voyage « {v.Intitule} » ?", "Scolar Budget",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        // Changed runs after the delete, so the regenerated lines no longer include this trip.
        VoyageRepository.Delete(v.Id);
        Changed();
    }

    /// <summary>Recalcule les recettes et dépenses des voyages, puis la liste et la barre latérale.</summary>
    private void Changed()
    {
        // The regeneration runs first; the callback turns a revenue id into an HTML colour from
        // the theme. Reload then shows the saved trips, and RefreshShell updates the trips badge.
        VoyageRecetteBuilder.Regenerate(_exercice.Id, id => ColorTranslator.ToHtml(Theme.CouleurRecette(id)));
        Reload();
        _ctx.RefreshShell();
    }

    private void Reload()
    {
        _list.Items.Clear();
        foreach (var v in VoyageRepository.GetByExercice(_exercice.Id))
        {
            // Null codes show as empty cells, and the amount is formatted by Money.Format.
            _list.Items.Add(new ListViewItem(new[]
            {
                v.Intitule, ServiceLabel(v), Money.Format(v.ParticipationFamilles),
                v.CodeActivite ?? "", v.CompteComptable ?? "",
            }) { Tag = v });
        }
    }
}
