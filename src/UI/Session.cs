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
}
