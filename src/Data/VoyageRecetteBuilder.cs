/*
 * Rebuilds the income and expense rows that trips produce in one exercice. It first deletes every
 * Recette tagged with the question source q07_voyages_fin, together with its linked Depense rows.
 * It then inserts one Recette and one mirror Depense for each group of trips. Running it again
 * replaces these rows rather than duplicating them, because the first step removes everything
 * tagged by the previous run.
 */
namespace ScolarBudget.Data;

/// <summary>
/// Recalcule les lignes système issues des voyages, gérées intégralement par l'application :
/// pour chaque service, code activité et compte, une recette « Participation des familles » et la dépense miroir
/// correspondante.
/// </summary>
static class VoyageRecetteBuilder
{
    public static void Regenerate(long exerciceId, Func<long, string> couleurHex)
    {
        // Depense rows are removed before their Recette so that none is left pointing at a deleted
        // RecetteId.
        foreach (var r in RecetteRepository.GetByQuestion(exerciceId, "q07_voyages_fin"))
        {
            DepenseRepository.DeleteByRecette(r.Id);
            RecetteRepository.Delete(r.Id);
        }

        // Trips with no service or no positive family share are skipped. A null code becomes "" in
        // the key, so null and empty codes fall into the same group.
        foreach (var g in VoyageRepository.GetByExercice(exerciceId)
                     .Where(v => v.ServiceId != null && v.ParticipationFamilles > 0)
                     .GroupBy(v => (serviceId: v.ServiceId!.Value,
                                    ca: v.CodeActivite ?? "",
                                    cc: v.CompteComptable ?? "")))
        {
            // For example, trips Rome (1200) and Londres (800) with the same service, code and
            // account give one Recette of 2000 with "Voyages : Rome, Londres".
            double total = g.Sum(v => v.ParticipationFamilles);
            string noms = string.Join(", ", g.Select(v => v.Intitule));
            // The "" used for grouping is turned back into null, so the column is stored as NULL.
            string? ca = g.Key.ca.Length == 0 ? null : g.Key.ca;
            string? cc = g.Key.cc.Length == 0 ? null : g.Key.cc;

            long recetteId = RecetteRepository.Insert(new Recette
            {
                ExerciceId = exerciceId,
                Origine = "Participation des familles",
                Domaine = "VOYAGE",
                CodeActivite = ca,
                CompteComptable = cc,
                MontantTotal = total,
                Mode = "affectee",
                ServiceId = g.Key.serviceId,
                Information = "Voyages : " + noms,
                QuestionSource = "q07_voyages_fin"
            });
            // The colour is set after the insert because the callback needs the new id.
            RecetteRepository.SetCouleur(recetteId, couleurHex(recetteId));

            DepenseRepository.Insert(new Depense
            {
                ExerciceId = exerciceId,
                ServiceId = g.Key.serviceId,
                Domaine = "VOYAGE",
                CodeActivite = ca,
                Montant = total,
                Information = "Voyages : " + noms,
                RecetteId = recetteId
            });
        }
    }
}
