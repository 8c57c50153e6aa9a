/*
 * Builds one of three dashboard screens from the session. With no establishment it shows a hint;
 * with no year, a hint and a "Nouvelle année" button; otherwise, the year's services and a bar of
 * actions. The buttons lead to BudgetPdf, Exporter, Importer and to the year step in creation
 * mode. Importer, when it succeeds, reloads the session, sidebar and screen the way startup does.
 */
using ScolarBudget.Data;
using ScolarBudget.Reporting;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.UI.Views;

/// <summary>Tableau de bord : services de l'année, budget PDF, export et import de la base.</summary>
internal sealed class DashboardView : UserControl
{
    private readonly ShellContext _ctx;

    public DashboardView(ShellContext ctx)
    {
        _ctx = ctx;
        Dock = DockStyle.Fill;
        BackColor = Theme.Background;
        DoubleBuffered = true;

        Etablissement? etab = ctx.Session.CurrentEtablissement;
        if (etab is null)
        {
            Controls.Add(Ui.VStack(20, Hint("Renseignez d'abord un établissement (étape 1).")));
            return;
        }

        var nouvelle = Ui.PrimaryButton("Nouvelle année");
        // newMode true makes the year view create a year instead of editing the current one.
        nouvelle.Click += (_, _) => ctx.Navigate("annee", true);
        if (ctx.Session.CurrentExercice is not { } exercice)
        {
            Controls.Add(Ui.VStack(20,
                Hint($"Aucune année de budget pour {etab.Intitule} : créez-en une (étape 2)."), nouvelle));
            return;
        }

        // One line per service of the year, joined with line breaks; a year without services gives
        // an empty label.
        var services = Hint(string.Join("\n", ServiceRepository.GetByExercice(exercice.Id)
            .Select(s => $"{s.Abreviation} — {s.Intitule}   ·   {s.SectionLibelle}   ·   {s.TypeLibelle}")));
        services.ForeColor = Theme.Text;

        var pdf = Ui.SecondaryButton("Budget PDF");
        pdf.Click += (_, _) => BudgetPdf(exercice, etab);
        var export = Ui.SecondaryButton("Exporter la base");
        export.Click += (_, _) => Exporter();
        var import = Ui.SecondaryButton("Importer une base");
        import.Click += (_, _) =>
        {
            using var dlg = new OpenFileDialog { Filter = BaseFilter };
            if (dlg.ShowDialog(this) == DialogResult.OK) Importer(dlg.FileName);
        };
        // PanelBox hands back its button bar through the out parameter, and the four actions are
        // placed in it.
        Control actions = Ui.PanelBox($"Budget {exercice.Annee} — {etab.Intitule}", 760,
            Hint("Budget prévisionnel en PDF, copie de la base de données."), out FlowLayoutPanel bar);
        bar.Controls.AddRange(new Control[] { nouvelle, pdf, export, import });

        Controls.Add(Ui.VStack(20, Ui.InfoBox($"Services de l'année {exercice.Annee}", 760, services), actions));
    }

    private const string BaseFilter = "Base Scolar Budget (*.db)|*.db|Tous les fichiers (*.*)|*.*";

    private static Label Hint(string text) => new()
    {
        Text = text, AutoSize = true, MaximumSize = new Size(720, 0), Font = Theme.Base, ForeColor = Theme.Muted,
    };

    private void BudgetPdf(Exercice exercice, Etablissement etab)
    {
        using var dlg = new SaveFileDialog
        {
            Filter = "PDF (*.pdf)|*.pdf", FileName = $"Budget {exercice.Annee} - {etab.Intitule}.pdf",
        };
        // Cancelling the dialog writes nothing and shows no message.
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        PdfReport.Generate(exercice.Id, dlg.FileName);
        MessageBox.Show($"Budget enregistré dans {dlg.FileName}.", "Scolar Budget",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void Exporter()
    {
        using var dlg = new SaveFileDialog { Filter = BaseFilter, FileName = "scolarbudget.db" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        Database.Export(dlg.FileName);
        MessageBox.Show($"Base exportée dans {dlg.FileName}.", "Scolar Budget",
            MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Remplace la base par le fichier choisi, puis recharge la session comme au démarrage ; en cas
    /// d'échec, Import a déjà remis la base précédente en place.
    /// </summary>
    internal void Importer(string path)
    {
        // On failure this returns before touching the session, so the current screen and selection
        // stay as they were.
        try
        {
            Database.Import(path);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Import impossible : " + ex.Message, "Scolar Budget",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        // The previous establishment id may not exist in the imported base, so the first one is
        // taken, as at startup. Load comes first so RefreshShell and the new dashboard both read
        // the new session; Navigate then replaces this view.
        _ctx.Session.Load(EtablissementRepository.GetAll().FirstOrDefault());
        _ctx.RefreshShell();
        _ctx.Navigate("dashboard", false);
    }
}
