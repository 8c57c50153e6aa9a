/*
 * Copies one exercice's services, voyages, recettes with their ventilation, and dépenses into
 * another exercice, in that order, because each later kind points at ids created by an earlier
 * one. Each pass inserts new rows and records old id to new id in a dictionary, and Remap uses
 * those dictionaries to rewrite the foreign keys of the next pass. References that cannot be
 * remapped become null, or the row is skipped. At the end a parameter marks the target's services
 * as already seeded.
 */
namespace ScolarBudget.Data;

/// <summary>
/// Clone la structure d'un exercice (services, voyages, recettes,
/// dépenses) vers un exercice nouvellement créé, en rattachant chaque élément
/// aux nouveaux identifiants.
/// </summary>
internal static class BudgetDuplicator
{
    /// <summary>Clone services, voyages, recettes (avec leur ventilation)
    /// et dépenses depuis un exercice.</summary>
    public static void Duplicate(long sourceExerciceId, long targetExerciceId)
    {
        // Filled before any other pass, since voyages, recettes, ventilation lines and dépenses
        // all look up their service here. Example: source service 7 inserted as 15 gives
        // serviceMap[7] = 15.
        var serviceMap = new Dictionary<long, long>(); // ancien id → nouvel id
        foreach (var s in ServiceRepository.GetByExercice(sourceExerciceId))
        {
            serviceMap[s.Id] = ServiceRepository.Insert(new Service
            {
                ExerciceId = targetExerciceId,
                Abreviation = s.Abreviation,
                Intitule = s.Intitule,
                Section = s.Section,
                Type = s.Type,
                Ordre = s.Ordre
            });
        }

        var voyageMap = new Dictionary<long, long>();
        foreach (var v in VoyageRepository.GetByExercice(sourceExerciceId))
        {
            voyageMap[v.Id] = VoyageRepository.Insert(new Voyage
            {
                ExerciceId = targetExerciceId,
                Intitule = v.Intitule,
                CodeActivite = v.CodeActivite,
                CompteComptable = v.CompteComptable,
                ServiceId = Remap(serviceMap, v.ServiceId),
                PartDgf = v.PartDgf,
                ParticipationFamilles = v.ParticipationFamilles,
                Dons = v.Dons,
                Subventions = v.Subventions
            });
        }

        // Kept so that dépenses, copied last, can point at the new copy of their recette.
        var recetteMap = new Dictionary<long, long>();
        foreach (var r in RecetteRepository.GetByExercice(sourceExerciceId))
        {
            var newId = RecetteRepository.Insert(new Recette
            {
                ExerciceId = targetExerciceId,
                Origine = r.Origine,
                Domaine = r.Domaine,
                CodeActivite = r.CodeActivite,
                CompteComptable = r.CompteComptable,
                MontantTotal = r.MontantTotal,
                Mode = r.Mode,
                ServiceId = Remap(serviceMap, r.ServiceId),
                Information = r.Information,
                QuestionSource = r.QuestionSource,
                VoyageId = Remap(voyageMap, r.VoyageId)
            });
            // The copy handed to Insert carries no Couleur, so a non-empty colour is applied to
            // the new row afterwards.
            if (!string.IsNullOrEmpty(r.Couleur))
                RecetteRepository.SetCouleur(newId, r.Couleur);
            recetteMap[r.Id] = newId;

            // Recette ventilée — attributions et montants de répartition.
            foreach (var (serviceId, montantAlloue) in RecetteVentilationRepository.GetAll(r.Id))
            {
                // A ventilation line whose service is not among the copied services is dropped
                // instead of being given a null service, which the NOT NULL service_id of
                // RecetteVentilation would not accept.
                if (!serviceMap.TryGetValue(serviceId, out var newServiceId)) continue;
                RecetteVentilationRepository.Activate(newId, newServiceId);
                // A null allocated amount leaves the line activated with no montant set.
                if (montantAlloue is { } montant)
                    RecetteVentilationRepository.SetMontant(newId, newServiceId, montant);
            }
        }

        foreach (var d in DepenseRepository.GetByExercice(sourceExerciceId))
        {
            // service_id is NOT NULL on Depense, so a dépense whose service has no copy is skipped
            // rather than remapped to null.
            if (!serviceMap.TryGetValue(d.ServiceId, out var newServiceId)) continue;
            DepenseRepository.Insert(new Depense
            {
                ExerciceId = targetExerciceId,
                ServiceId = newServiceId,
                Domaine = d.Domaine,
                CodeActivite = d.CodeActivite,
                Montant = d.Montant,
                Information = d.Information,
                RecetteId = Remap(recetteMap, d.RecetteId),
                EstPrelevementFdr = d.EstPrelevementFdr
            });
        }

        // Les services viennent d'être copiés depuis l'exercice précédent, les
        // défauts ne doivent donc pas être ré-appliqués sur celui-ci.
        Database.SetParametre("services_seeded_" + targetExerciceId, "1");
    }

    /// <summary>
    /// Returns the new id for a mapped old id, and null when the id is null or absent from the map;
    /// with map {7→15}, 7 gives 15 and 9 gives null.
    /// </summary>
    private static long? Remap(Dictionary<long, long> map, long? id)
        => id is { } v && map.TryGetValue(v, out var n) ? n : null;
}
