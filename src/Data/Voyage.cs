/*
 * In-memory row of the Voyage table with four amounts; Total returns ParticipationFamilles alone,
 * so 800 from families with 200 in dons gives 800.
 */
namespace ScolarBudget.Data;

internal sealed class Voyage
{
    public long Id { get; set; }
    public long ExerciceId { get; set; }
    public string Intitule { get; set; } = "";
    public string? CodeActivite { get; set; }
    public string? CompteComptable { get; set; }
    public long? ServiceId { get; set; }
    public double PartDgf { get; set; }
    public double ParticipationFamilles { get; set; }
    public double Dons { get; set; }
    public double Subventions { get; set; }

    /// <summary>Total retenu = participation des familles.</summary>
    public double Total => ParticipationFamilles;
}
