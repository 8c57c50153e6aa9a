/*
 * In-memory row of the Recette table. Mode holds 'affectee' or 'ventilee'; EstVentilee is true
 * only for the exact string 'ventilee', and ServiceId is the service of an affectée recette.
 */
namespace ScolarBudget.Data;

internal sealed class Recette
{
    public long Id { get; set; }
    public long ExerciceId { get; set; }
    public string Origine { get; set; } = "";
    public string? Domaine { get; set; }
    public string? CodeActivite { get; set; }
    public string? CompteComptable { get; set; }
    public double MontantTotal { get; set; }
    public string Mode { get; set; } = "affectee"; // 'affectee' | 'ventilee'
    public long? ServiceId { get; set; }           // pivot si Affectee
    public string? Information { get; set; }
    public string? Couleur { get; set; }
    public string? QuestionSource { get; set; }
    public long? VoyageId { get; set; }

    public bool EstVentilee => Mode == "ventilee";
}
