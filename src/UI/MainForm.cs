/*
 * Builds the main window: a left sidebar with an establishment picker and four step items, and a
 * content panel on the right whose single view Navigate replaces. The Session holds the current
 * establishment and year, and ShellContext hands that session plus the RefreshShell and Navigate
 * callbacks to every view, so a view can save data, refresh the sidebar and change screen itself.
 * RefreshShell refills the picker from the repository and recomputes each step's badge. The
 * _loading flag keeps the picker's change handler from reacting while it is being refilled.
 */
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;
using ScolarBudget.UI.Views;

namespace ScolarBudget.UI;

/// <summary>
/// Fenêtre principale : barre latérale (établissement courant et étapes), écran courant à droite.
/// </summary>
internal sealed class MainForm : Form
{
    private const int SidebarWidth = 280;
    private readonly Session _session = new();
    private readonly ShellContext _ctx;
    private readonly DarkComboBox _etablissements = new() { Dock = DockStyle.Top };
    private readonly Panel _content = new() { Dock = DockStyle.Fill, BackColor = Theme.Background };
    private readonly Dictionary<string, NavItem> _nav = new();
    /// <summary>Vrai pendant le rechargement de la liste, pour ne pas changer d'établissement.</summary>
    private bool _loading;

    public MainForm()
    {
        Text = "Scolar Budget";
        Font = Theme.Base;
        BackColor = Theme.Background;
        ClientSize = new Size(1100, 720);
        StartPosition = FormStartPosition.CenterScreen;
        // The context must exist before any Navigate call, because every view built by Navigate
        // receives it.
        _ctx = new ShellContext { Session = _session, RefreshShell = RefreshShell, Navigate = Navigate };

        var nav = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false,
            BackColor = Theme.Sidebar, Padding = new Padding(0, 12, 0, 0),
        };
        foreach (var (key, number, label) in new[]
        {
            ("dashboard", "", "Tableau de bord"),
            ("etablissement", "1", "Établissement"),
            ("annee", "2", "Année du budget"),
            ("voyages", "3", "Voyages scolaires"),
        })
        {
            var item = new NavItem { Number = number, LabelText = label, Width = SidebarWidth };
            // Each loop pass gets its own key, so each item navigates to its own step. Sidebar
            // clicks always pass newMode false, so steps open on the current record.
            item.Click += (_, _) => Navigate(key, false);
            _nav[key] = item;
            nav.Controls.Add(item);
        }

        _etablissements.DisplayMember = nameof(Etablissement.Libelle);
        _etablissements.SelectedIndexChanged += (_, _) =>
        {
            // Setting SelectedItem inside RefreshShell raises this event. Without the guard, it
            // would reload the session and call RefreshShell again from inside itself.
            if (_loading || _etablissements.SelectedItem is not Etablissement etab) return;
            _session.Load(etab);
            RefreshShell();
            Navigate("dashboard", false);
        };
        var head = new Label
        {
            Text = "ÉTABLISSEMENT", Dock = DockStyle.Top, Height = 32, Font = Theme.Small,
            ForeColor = Theme.SidebarHead, TextAlign = ContentAlignment.BottomLeft,
        };
        var sidebar = new Panel { Dock = DockStyle.Left, Width = SidebarWidth, BackColor = Theme.Sidebar };
        var top = new Panel { Dock = DockStyle.Top, Height = 72, BackColor = Theme.Sidebar, Padding = new Padding(12, 0, 12, 8) };
        // WinForms docks the last-added control first, so the heading label, added after the
        // picker, sits above it.
        top.Controls.Add(_etablissements);
        top.Controls.Add(head);
        sidebar.Controls.Add(nav);
        sidebar.Controls.Add(top);

        // The content panel is added before the sidebar, so the sidebar takes the left edge and
        // Fill gets the remaining space.
        Controls.Add(_content);
        Controls.Add(sidebar);

        // FirstOrDefault gives null on an empty base; HasEtablissement then decides which screen
        // opens below.
        _session.Load(EtablissementRepository.GetAll().FirstOrDefault());
        RefreshShell();
        // Sur une base sans établissement, l'étape 1 s'ouvre d'emblée.
        if (_session.HasEtablissement) Navigate("dashboard", false);
        else Navigate("etablissement", true);
    }

    /// <summary>
    /// Each call builds a new view, so a view reads the session as it is at that moment. An unknown
    /// key falls back to the dashboard, and newMode matters only to the establishment and year
    /// views.
    /// </summary>
    private void Navigate(string key, bool newMode)
    {
        Control view = key switch
        {
            "etablissement" => new EtablissementView(_ctx, newMode),
            "annee" => new AnneeView(_ctx, newMode),
            "voyages" => new VoyagesView(_ctx),
            _ => new DashboardView(_ctx),
        };
        _content.Controls.Clear();
        _content.Controls.Add(view);
        // Only the item whose key matches is highlighted. Dashboard has an entry too, so it
        // highlights as well.
        foreach (var entry in _nav) entry.Value.Active = entry.Key == key;
    }

    private void RefreshShell()
    {
        _loading = true;
        _etablissements.Items.Clear();
        foreach (var etab in EtablissementRepository.GetAll())
        {
            _etablissements.Items.Add(etab);
            // The match is by Id, not by reference, so the current establishment is reselected
            // among the freshly read objects.
            if (etab.Id == _session.CurrentEtablissement?.Id) _etablissements.SelectedItem = etab;
        }
        _loading = false;

        var etablissement = _session.CurrentEtablissement;
        var exercice = _session.CurrentExercice;
        // The trip count is only read when a year exists; otherwise it is 0.
        int voyages = exercice is null ? 0 : VoyageRepository.GetByExercice(exercice.Id).Count;
        SetStep("etablissement", false, etablissement?.Nature);
        // The year step is locked without an establishment, and the trips step without a year; the
        // establishment step is never locked. Trip badges: 1 gives "1 voyage", 3 gives "3
        // voyages", 0 gives "À faire".
        SetStep("annee", etablissement is null, exercice?.Annee.ToString());
        SetStep("voyages", exercice is null, voyages > 0 ? voyages + (voyages > 1 ? " voyages" : " voyage") : null);
    }

    /// <summary>Étape faite (badge <paramref name="done"/>) ou « À faire ».</summary>
    private void SetStep(string key, bool locked, string? done)
    {
        var item = _nav[key];
        item.Locked = locked;
        // A null done text marks the step as to do, and the label falls back to "À faire".
        item.Status = done is null ? NavStatus.Todo : NavStatus.Done;
        item.StatusText = done ?? "À faire";
    }
}
