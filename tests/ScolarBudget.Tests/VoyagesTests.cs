/*
 * Tests the school trips screen. Modal dialogs are driven through Answering with responders: Trip
 * fills the trip dialog, Finance fills the financing dialog, and Reply closes message boxes. The
 * tests check that a financed trip yields one recette under the trips question and a matching
 * dépense, which follow the trip when it is edited or deleted. They also check that the screen's
 * help text can be edited, persists and can be frozen. Last, they check how VoyageRecetteBuilder
 * groups trips into recettes and that regenerating gives the same lines.
 */
using ScolarBudget.Data;
using ScolarBudget.UI;
using ScolarBudget.UI.Views;

namespace ScolarBudget.Tests;

public class VoyagesTests : DbTest
{
    /// <summary>
    /// The question key that the trip recettes are filed under; GetByQuestion with it returns only
    /// those recettes.
    /// </summary>
    private const string Question = "q07_voyages_fin";

    private static Action<Form> Trip(string intitule, int service = 0) => dlg =>
    {
        Input(dlg, "Intitulé du voyage").Text = intitule;
        ((ComboBox)Input(dlg, "Service concerné")).SelectedIndex = service;
        // The trip dialog's confirm button reads "Ajouter" when its title is "Nouveau voyage" and
        // "Enregistrer" otherwise, so one responder serves both adding and editing.
        Click(dlg, dlg.Text == "Nouveau voyage" ? "Ajouter" : "Enregistrer");
    };

    private static Action<Form> Finance(string familles, string code = "", string compte = "") => dlg =>
    {
        Input(dlg, "Participation des familles").Text = familles;
        Input(dlg, "Code activité").Text = code;
        Input(dlg, "Compte comptable").Text = compte;
        Click(dlg, "Enregistrer");
    };

    /// <summary>
    /// Selecting a row is what the Modifier, Financement and Supprimer buttons act on.
    /// </summary>
    private static void Select(VoyagesView view, int index) => Find<ListView>(view).Items[index].Selected = true;

    [Fact]
    public void ATripAddedAndFinancedGivesItsRecetteAndDepense()
    {
        var x = Exercice(Etablissement().Id);
        using var form = Start();
        ClickNav(form, "Voyages scolaires");
        var view = Find<VoyagesView>(form);

        Answering(() => Click(view, "Ajouter"), Trip("Londres"));
        Select(view, 0);
        // The activity code is typed in lower case and is expected to be stored as "VOY".
        Answering(() => Click(view, "Financement"), Finance("300", "voy", "7067"));

        var voyage = Assert.Single(VoyageRepository.GetByExercice(x.Id));
        // Service index 0 in the dialog's combo box is AP.
        Assert.Equal(("Londres", Service(x.Id, "AP").Id, 300d, "VOY", "7067"),
            (voyage.Intitule, voyage.ServiceId!.Value, voyage.ParticipationFamilles, voyage.CodeActivite!, voyage.CompteComptable!));
        var recette = Assert.Single(RecetteRepository.GetByQuestion(x.Id, Question));
        Assert.Equal(("Participation des familles", 300d, "VOY", "7067", "Voyages : Londres"),
            (recette.Origine, recette.MontantTotal, recette.CodeActivite!, recette.CompteComptable!, recette.Information!));
        // The recette's colour is the HTML form of Theme.CouleurRecette for its id.
        Assert.Equal(ColorTranslator.ToHtml(Theme.CouleurRecette(recette.Id)), recette.Couleur);
        var depense = Assert.Single(DepenseRepository.GetByExercice(x.Id));
        // One dépense of the same 300 €, on the trip's service, is linked to the recette, so the
        // trip balances.
        Assert.Equal((recette.Id, 300d, voyage.ServiceId!.Value), (depense.RecetteId!.Value, depense.Montant, depense.ServiceId));
        Assert.Equal(new[] { "Londres", "AP — Activités pédagogiques", "300,00 €", "VOY", "7067" },
            Find<ListView>(view).Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        Assert.Equal("1 voyage", Nav(form, "Voyages scolaires").StatusText);

        // Editing the trip keeps its financing; moving it moves its lines.
        Select(view, 0);
        // Index 1 moves the trip to VE. The recette follows it and keeps its 300 € and an updated
        // label.
        Answering(() => Click(view, "Modifier"), Trip("Londres et Oxford", 1));
        recette = Assert.Single(RecetteRepository.GetByQuestion(x.Id, Question));
        Assert.Equal((Service(x.Id, "VE").Id, 300d, "Voyages : Londres et Oxford"),
            (recette.ServiceId!.Value, recette.MontantTotal, recette.Information!));

        Select(view, 0);
        // Answering No keeps everything. Answering Yes deletes the trip along with its recette and
        // dépense.
        Answering(() => Click(view, "Supprimer"), Reply(DialogResult.No));
        Assert.Single(VoyageRepository.GetByExercice(x.Id));
        Answering(() => Click(view, "Supprimer"), Reply(DialogResult.Yes));
        Assert.Empty(VoyageRepository.GetByExercice(x.Id));
        Assert.Empty(RecetteRepository.GetByExercice(x.Id));
        Assert.Empty(DepenseRepository.GetByExercice(x.Id));
        Assert.Empty(Find<ListView>(view).Items);
    }

    [Fact]
    public void TheDialogsRefuseAnEmptyIntituleAndANegativeAmountAndReadAFrenchOne()
    {
        var x = Exercice(Etablissement().Id);
        using var form = Start();
        ClickNav(form, "Voyages scolaires");
        var view = Find<VoyagesView>(form);

        // Three windows are answered in order: the dialog with a blank title, the refusal message
        // closed with OK, and then the dialog again, which is back on top and is cancelled.
        Answering(() => Click(view, "Ajouter"), Trip("  "), Reply(DialogResult.OK), dlg => Click(dlg, "Annuler"));
        Assert.Empty(VoyageRepository.GetByExercice(x.Id));

        Answering(() => Click(view, "Ajouter"), Trip("Rome"));
        Select(view, 0);
        // A negative amount is refused the same way, so the trip keeps 0 and gets no recette.
        Answering(() => Click(view, "Financement"), Finance("-5"), Reply(DialogResult.OK), dlg => Click(dlg, "Annuler"));
        Assert.Equal(0, VoyageRepository.GetByExercice(x.Id).Single().ParticipationFamilles);
        Assert.Empty(RecetteRepository.GetByQuestion(x.Id, Question));

        // "1 234,50 €" is read as 1234.5, with a space as group separator, a comma as decimal
        // separator and a trailing euro sign.
        Answering(() => Click(view, "Financement"), Finance("1 234,50 €"));
        Assert.Equal(1234.5, VoyageRepository.GetByExercice(x.Id).Single().ParticipationFamilles);
    }

    [Fact]
    public void AHelpTextEditedShowsAgainAfterARestartThenFrozenCanNoLongerBeEdited()
    {
        Exercice(Etablissement().Id);
        using (var form = Start())
        {
            ClickNav(form, "Voyages scolaires");
            var view = Find<VoyagesView>(form);
            Assert.NotNull(Label(view, "Indiquez chaque voyage scolaire"));
            Answering(() => Click(view, "Modifier l'aide"), dlg =>
            {
                Assert.StartsWith("Indiquez chaque voyage scolaire", Find<TextBox>(dlg).Text);
                // The surrounding spaces are expected to be trimmed when the text is saved.
                Find<TextBox>(dlg).Text = "  Un voyage, une ligne.  ";
                Click(dlg, "Enregistrer");
            });
            Assert.NotNull(Label(view, "Un voyage, une ligne."));
        }

        // A second main window stands in for a restart; the edited help text must still show.
        using (var form = Start())
        {
            ClickNav(form, "Voyages scolaires");
            var view = Find<VoyagesView>(form);
            Assert.Equal("Un voyage, une ligne.", Label(view, "Un voyage").Text);
            // Answering No leaves the help texts editable. Answering Yes freezes them through the
            // static Aides.Figees.
            Answering(() => Click(view, "Figer les aides"), Reply(DialogResult.No));
            Assert.False(Aides.Figees);
            Answering(() => Click(view, "Figer les aides"), Reply(DialogResult.Yes));

            Assert.True(Aides.Figees);
            // The view is looked up again so the assertions read the screen as it stands after
            // freezing.
            view = Find<VoyagesView>(form);
            Assert.NotNull(Label(view, "Un voyage, une ligne."));
            Assert.DoesNotContain(All(view).OfType<Button>(), b => b.Text is "Modifier l'aide" or "Figer les aides");
        }
    }

    [Fact]
    public void TripsAreGroupedByServiceCodeAndCompteAndRegeneratingAgainGivesTheSameLines()
    {
        var x = Exercice(Etablissement().Id);
        long ap = Service(x.Id, "AP").Id, ve = Service(x.Id, "VE").Id;
        // Inserts trips straight into the repository, without the dialogs.
        void Add(string intitule, long? service, double familles, string? code = "VOY", string? compte = "7067") =>
            VoyageRepository.Insert(new Voyage { ExerciceId = x.Id, Intitule = intitule, ServiceId = service, ParticipationFamilles = familles, CodeActivite = code, CompteComptable = compte });
        Add("Londres", ap, 300);
        Add("Oxford", ap, 450);
        // With no compte, Musée falls in a group of its own.
        Add("Musée", ap, 100, compte: null);
        Add("Rome", ve, 200);
        // A trip with no service, and one with a 0 € participation, are expected to produce no
        // recette.
        Add("Sans service", null, 500);
        Add("Gratuit", ap, 0);
        // An unrelated recette on AP that regeneration must leave alone.
        var autre = RecetteRepository.Insert(new Recette { ExerciceId = x.Id, Origine = "DGF", ServiceId = ap, MontantTotal = 50 });

        // Renders each trip recette with its linked dépenses as
        // service/code/compte/amount/information/dépenses, joined with " | ".
        string Lines() => string.Join(" | ", RecetteRepository.GetByQuestion(x.Id, Question).Select(r =>
            $"{r.ServiceId}/{r.CodeActivite}/{r.CompteComptable}/{r.MontantTotal}/{r.Information}/"
            + string.Join(",", DepenseRepository.GetByExercice(x.Id).Where(d => d.RecetteId == r.Id).Select(d => $"{d.ServiceId}/{d.CodeActivite}/{d.Montant}"))));

        VoyageRecetteBuilder.Regenerate(x.Id, _ => "#000000");
        var first = Lines();
        // Londres 300 + Oxford 450 = 750 on AP/VOY/7067. Musée stands alone with an empty compte,
        // and Rome is on VE.
        Assert.Equal($"{ap}/VOY/7067/750/Voyages : Londres, Oxford/{ap}/VOY/750 | {ap}/VOY//100/Voyages : Musée/{ap}/VOY/100 | {ve}/VOY/7067/200/Voyages : Rome/{ve}/VOY/200", first);

        VoyageRecetteBuilder.Regenerate(x.Id, _ => "#000000");
        Assert.Equal(first, Lines());
        // Three trip recettes plus the unrelated one make four, so regenerating replaces the lines
        // instead of adding to them.
        Assert.Equal(4, RecetteRepository.GetByExercice(x.Id).Count);
        Assert.NotNull(RecetteRepository.GetById(autre));

        VoyageRepository.Delete(VoyageRepository.GetByExercice(x.Id).Single(v => v.Intitule == "Oxford").Id);
        VoyageRecetteBuilder.Regenerate(x.Id, _ => "#000000");
        // With Oxford deleted, the AP group drops to Londres's 300.
        Assert.StartsWith($"{ap}/VOY/7067/300/Voyages : Londres/", Lines());
    }
}
