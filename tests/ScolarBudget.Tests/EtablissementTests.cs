/*
 * Drives the établissement screen of a started main window. The first test creates an
 * établissement, edits it through the sidebar and adds a second one. The second test checks that a
 * blank intitulé is refused. After each save, the tests check the stored record, the sidebar combo
 * box and which steps are locked.
 */
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;
using ScolarBudget.UI.Views;

namespace ScolarBudget.Tests;

public class EtablissementTests : DbTest
{
    [Fact]
    public void AnEtablissementIsCreatedThenEditedFromItsScreen()
    {
        using var form = Start();
        var view = Find<EtablissementView>(form);
        Input(view, "UAI").Text = "0123456a";
        Input(view, "Intitulé").Text = "Collège Les Tilleuls";
        Input(view, "Ordonnateur").Text = "M. Martin";
        Click(view, "Enregistrer");

        var etab = Assert.Single(EtablissementRepository.GetAll());
        // Nature was never typed, yet the stored value is expected to be "Collège".
        Assert.Equal(("Collège", "0123456A", "M. Martin"), (etab.Nature, etab.Uai, etab.Ordonnateur));
        // An address left empty is stored as null, not as an empty string.
        Assert.Null(etab.Adresse);
        Assert.Single(All(form).OfType<DashboardView>());
        Assert.Equal("Collège Les Tilleuls — 0123456A", Find<DarkComboBox>(form).Text);
        // Once an établissement is saved, the year step unlocks.
        Assert.False(Nav(form, "Année du budget").Locked);

        ClickNav(form, "Établissement");
        view = Find<EtablissementView>(form);
        Assert.Equal("M. Martin", Input(view, "Ordonnateur").Text);
        Input(view, "Nature").Text = "Lycée";
        // An Ordonnateur of a single space is expected to be stored as null.
        Input(view, "Ordonnateur").Text = " ";
        Click(view, "Enregistrer");

        etab = Assert.Single(EtablissementRepository.GetAll());
        Assert.Equal(("Lycée", (string?)null), (etab.Nature, etab.Ordonnateur));

        // "Nouvel établissement" adds a second one, which the session then holds.
        ClickNav(form, "Établissement");
        Click(Find<EtablissementView>(form), "Nouvel établissement");
        view = Find<EtablissementView>(form);
        Input(view, "Intitulé").Text = "Annexe";
        Click(view, "Enregistrer");
        Assert.Equal(2, EtablissementRepository.GetAll().Count);
        Assert.Equal("Annexe", Find<DarkComboBox>(form).Text);
        // The new établissement has no year yet, so the trips step locks again.
        Assert.True(Nav(form, "Voyages scolaires").Locked);
    }

    [Fact]
    public void AnEmptyIntituleIsRefusedAndNothingIsSaved()
    {
        using var form = Start();
        var view = Find<EtablissementView>(form);
        Input(view, "Intitulé").Text = "   ";

        // The refusal arrives as a message box, which Reply(OK) closes.
        Answering(() => Click(view, "Enregistrer"), Reply(DialogResult.OK));

        Assert.Empty(EtablissementRepository.GetAll());
        // The same view instance stays on screen: a refused save does not navigate away.
        Assert.Same(view, Find<EtablissementView>(form));
    }
}
