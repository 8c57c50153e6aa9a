/*
 * Checks the main window's state right after Start: on an empty database, and on a database with
 * two établissements and two years. It covers the sidebar combo box, which navigation entry is
 * active and which steps are locked, and which view is shown.
 */
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;
using ScolarBudget.UI.Views;

namespace ScolarBudget.Tests;

public class StartTests : DbTest
{
    [Fact]
    public void OnAnEmptyDatabaseTheEtablissementStepOpensAndTheNextStepsAreLocked()
    {
        using var form = Start();

        Assert.Equal("Scolar Budget", form.Text);
        Assert.Single(All(form).OfType<EtablissementView>());
        Assert.Empty(Find<DarkComboBox>(form).Items);
        Assert.True(Nav(form, "Établissement").Active);
        Assert.Equal((NavStatus.Todo, "À faire"), (Nav(form, "Établissement").Status, Nav(form, "Établissement").StatusText));
        Assert.True(Nav(form, "Année du budget").Locked);
        Assert.True(Nav(form, "Voyages scolaires").Locked);
    }

    [Fact]
    public void OnAFilledDatabaseTheDashboardShowsTheFirstEtablissementAndItsLatestYear()
    {
        // The lycée, with no UAI, is inserted first, yet the combo box is expected to list it
        // second, and without a UAI suffix.
        var second = Etablissement("Lycée Victor Hugo", null);
        var first = Etablissement("Collège Les Tilleuls");
        Exercice(first.Id, 2025);
        Exercice(first.Id, 2026);

        using var form = Start();

        var combo = Find<DarkComboBox>(form);
        Assert.Equal(new[] { "Collège Les Tilleuls — 0123456A", "Lycée Victor Hugo" },
            combo.Items.Cast<object>().Select(combo.GetItemText));
        // The first établissement in the list is selected at start.
        Assert.Equal(first.Id, ((Etablissement)combo.SelectedItem).Id);
        var dashboard = Find<DashboardView>(form);
        // Of the years 2025 and 2026, the dashboard opens on the latest one.
        Assert.NotNull(Label(dashboard, "Services de l'année 2026"));
        Assert.NotNull(Label(dashboard, "AP — Activités pédagogiques"));
        Assert.True(Nav(form, "Tableau de bord").Active);
        // The year step is marked Done, with the year as its status text.
        Assert.Equal((NavStatus.Done, "2026"), (Nav(form, "Année du budget").Status, Nav(form, "Année du budget").StatusText));
        Assert.False(Nav(form, "Voyages scolaires").Locked);

        // Another établissement picked in the sidebar: it has no year yet.
        combo.SelectedIndex = 1;
        Assert.NotNull(Label(Find<DashboardView>(form), "Aucune année de budget pour Lycée Victor Hugo"));
        Assert.True(Nav(form, "Voyages scolaires").Locked);
    }
}
