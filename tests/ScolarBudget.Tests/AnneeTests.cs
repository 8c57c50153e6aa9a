/*
 * Tests the year step end to end through the DbTest helpers. Each test seeds data with the
 * repositories, opens the main form, clicks buttons by caption, and then checks the repositories
 * and the sidebar badges. The tests cover three cases: a blank year gets the default services; a
 * duplicated year copies services, trips, revenues, splits and expenses onto the new ids; and a
 * duplicate year is refused, while editing a year may keep or change its own year.
 */
using ScolarBudget.Data;
using ScolarBudget.UI.Views;

namespace ScolarBudget.Tests;

public class AnneeTests : DbTest
{
    [Fact]
    public void ABlankYearCreatedFromTheDashboardGetsTheDefaultServices()
    {
        // The establishment exists before Start, so the form loads it and opens the dashboard,
        // where the "Nouvelle année" button is.
        var etab = Etablissement();
        using var form = Start();
        Click(Find<DashboardView>(form), "Nouvelle année");
        Find<NumericUpDown>(form).Value = 2027;
        Click(Find<AnneeView>(form), "Enregistrer");

        var exercice = Assert.Single(ExerciceRepository.GetByEtablissement(etab.Id));
        Assert.Equal(2027, exercice.Annee);
        // A blank year gets these five default services, in this order.
        Assert.Equal(new[] { "AP", "VE", "ALO", "SRH", "OPC" },
            ServiceRepository.GetByExercice(exercice.Id).Select(s => s.Abreviation));
        Assert.NotNull(Label(Find<DashboardView>(form), "Services de l'année 2027"));
        // The step badge shows the saved year as text.
        Assert.Equal("2027", Nav(form, "Année du budget").StatusText);
    }

    [Fact]
    public void AYearDuplicatedFromAnotherCopiesItsServicesAndLinesOntoTheNewIds()
    {
        var etab = Etablissement();
        var source = Exercice(etab.Id, 2025);
        var ap = Service(source.Id, "AP");
        var ve = Service(source.Id, "VE");
        // A default service the user removed stays removed in the copy.
        ServiceRepository.Delete(Service(source.Id, "OPC").Id);
        var voyageId = VoyageRepository.Insert(new Voyage { ExerciceId = source.Id, Intitule = "Londres", ServiceId = ap.Id, ParticipationFamilles = 300 });
        var dgf = RecetteRepository.Insert(new Recette { ExerciceId = source.Id, Origine = "DGF", Mode = "ventilee", MontantTotal = 1000, Couleur = "#1f5fbf" });
        RecetteVentilationRepository.SetMontant(dgf, ap.Id, 600);
        // A split activated without an amount is expected to be copied with a null amount.
        RecetteVentilationRepository.Activate(dgf, ve.Id);
        RecetteRepository.Insert(new Recette { ExerciceId = source.Id, Origine = "Familles", ServiceId = ap.Id, VoyageId = voyageId, MontantTotal = 300 });
        DepenseRepository.Insert(new Depense { ExerciceId = source.Id, ServiceId = ve.Id, Montant = 250, RecetteId = dgf });

        using var form = Start();
        Click(Find<DashboardView>(form), "Nouvelle année");
        var annee = Find<AnneeView>(form);
        Find<NumericUpDown>(annee).Value = 2026;
        ((ComboBox)Input(annee, "Point de départ")).SelectedIndex = 1;
        Click(annee, "Enregistrer");

        var copy = ExerciceRepository.GetByEtablissement(etab.Id).Single(x => x.Annee == 2026);
        var services = ServiceRepository.GetByExercice(copy.Id);
        Assert.Equal(new[] { "AP", "VE", "ALO", "SRH" }, services.Select(s => s.Abreviation));
        // The new ids are taken by position, so this relies on AP being listed before VE.
        var newAp = services[0].Id;
        var newVe = services[1].Id;
        var voyage = Assert.Single(VoyageRepository.GetByExercice(copy.Id));
        Assert.Equal(newAp, voyage.ServiceId);
        var recettes = RecetteRepository.GetByExercice(copy.Id);
        var newDgf = recettes.Single(r => r.Origine == "DGF");
        Assert.Equal("#1f5fbf", newDgf.Couleur);
        // Sorting by ServiceId makes the check independent of storage order; it expects the new AP
        // id to be lower than the new VE id.
        Assert.Equal(new (long, double?)[] { (newAp, 600), (newVe, null) },
            RecetteVentilationRepository.GetAll(newDgf.Id).OrderBy(v => v.ServiceId));
        // The family revenue must point at the copied AP service and at the copied trip, not at
        // the source ones.
        Assert.Equal((newAp, (long?)voyage.Id), (recettes.Single(r => r.Origine == "Familles").ServiceId!.Value, recettes.Single(r => r.Origine == "Familles").VoyageId));
        var depense = Assert.Single(DepenseRepository.GetByExercice(copy.Id));
        // The copied expense keeps its service, its link to the copied DGF revenue, and its 250
        // amount.
        Assert.Equal((newVe, (long?)newDgf.Id, 250d), (depense.ServiceId, depense.RecetteId, depense.Montant));
        // The source year is left as it was.
        Assert.Equal(4, ServiceRepository.Count(source.Id));
    }

    [Fact]
    public void AYearThatAlreadyExistsIsRefusedWhileEditingAYearKeepsItsOwn()
    {
        var etab = Etablissement();
        Exercice(etab.Id, 2025);
        var current = Exercice(etab.Id, 2026);
        using var form = Start();

        Click(Find<DashboardView>(form), "Nouvelle année");
        Find<NumericUpDown>(form).Value = 2025;
        // The reply of OK closes the refusal message, and the count staying at 2 shows that no
        // third year was created.
        Answering(() => Click(Find<AnneeView>(form), "Enregistrer"), Reply(DialogResult.OK));
        Assert.Equal(2, ExerciceRepository.GetByEtablissement(etab.Id).Count);

        // Saving the current year unchanged is no clash with itself; a new value renames it.
        ClickNav(form, "Année du budget");
        // Saving 2026 unchanged must not clash with the year being edited.
        Click(Find<AnneeView>(form), "Enregistrer");
        ClickNav(form, "Année du budget");
        Find<NumericUpDown>(form).Value = 2030;
        Click(Find<AnneeView>(form), "Enregistrer");
        // Changing the value renames the same record: the same id now holds 2030.
        Assert.Equal(2030, ExerciceRepository.GetById(current.Id)!.Annee);
        Assert.Equal("2030", Nav(form, "Année du budget").StatusText);
    }
}
