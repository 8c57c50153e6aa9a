using ScolarBudget.Data;

namespace ScolarBudget.UI;

/// <summary>Exercice et établissement courants.</summary>
internal sealed class Session
{
    public Etablissement? CurrentEtablissement { get; set; }
    public Exercice? CurrentExercice { get; set; }

    /// <summary>
    /// True once an establishment is chosen; screens that need one check this first.
    /// </summary>
    public bool HasEtablissement => CurrentEtablissement is not null;
    public bool HasExercice => CurrentExercice is not null;

    /// <summary>Prend l'établissement et son exercice le plus récent (aucun sans établissement).</summary>
    public void Load(Etablissement? etablissement)
    {
        CurrentEtablissement = etablissement;
        CurrentExercice = etablissement is null
            ? null
            : ExerciceRepository.GetByEtablissement(etablissement.Id).FirstOrDefault();
    }
}
