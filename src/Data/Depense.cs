/*
 * In-memory row of the Depense table; RecetteId null means no linked recette, and
 * EstPrelevementFdr maps the 0/1 est_prelevement_fdr column.
 */
namespace ScolarBudget.Data;

internal sealed class Depense
{
    public long Id { get; set; }
    public long ExerciceId { get; set; }
    public long ServiceId { get; set; }
    public string? Domaine { get; set; }
    public string? CodeActivite { get; set; }
    public double Montant { get; set; }
    public string? Information { get; set; }
    public long? RecetteId { get; set; }
    public bool EstPrelevementFdr { get; set; }
}
