namespace ScolarBudget.Data;

/// <summary>
/// Textes d'aide, un par question, conservés dans la table des paramètres
/// (une valeur par défaut est rendue tant qu'aucun texte n'a été saisi).
///
/// Les aides peuvent être «&#160;figées&#160;»&#160;: un indicateur dans les
/// paramètres le signale.
/// </summary>
internal static class Aides
{
    /// <summary>
    /// Only the exact string "1" counts as frozen; a missing key or any other value reads as not
    /// frozen.
    /// </summary>
    public static bool Figees => Database.GetParametre("aides_figees") == "1";

    public static void Figer() => Database.SetParametre("aides_figees", "1");

    /// <summary>
    /// A stored text always wins over the default, even when it is empty, since only a missing key
    /// or NULL falls back.
    /// </summary>
    public static string Texte(string questionKey, string defaut) =>
        Database.GetParametre("aide_" + questionKey) ?? defaut;

    public static void SetTexte(string questionKey, string texte) =>
        Database.SetParametre("aide_" + questionKey, texte);
}
