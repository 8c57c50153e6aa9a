/*
 * Lists the text values already used in one exercice so free-entry combo boxes can offer them.
 * Each method opens its own connection, binds the exercice id as $e and returns a list sorted
 * without regard to case; NULL and empty strings are filtered out in SQL, so GetString never meets
 * a NULL.
 */
using Microsoft.Data.Sqlite;
namespace ScolarBudget.Data;

/// <summary>Combobox de saisie libre : listes de valeurs déjà utilisées dans l'exercice.</summary>
static class Suggestions
{
    public static List<string> Domaines(long exerciceId)
    {
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        // UNION merges domains from Recette and Depense and drops duplicates, but only exact
        // matches: "Voyage" and "VOYAGE" both stay, just sorted next to each other.
        cmd.CommandText = @"SELECT domaine FROM Recette WHERE exercice_id = $e AND domaine IS NOT NULL AND domaine <> ''
UNION
SELECT domaine FROM Depense WHERE exercice_id = $e AND domaine IS NOT NULL AND domaine <> ''
ORDER BY domaine COLLATE NOCASE;";
        cmd.Parameters.AddWithValue("$e", exerciceId);
        using var reader = cmd.ExecuteReader();
        var list = new List<string>();
        while (reader.Read()) list.Add(reader.GetString(0));
        return list;
    }

    public static List<string> Comptes(long exerciceId)
    {
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        // Account suggestions come from Recette alone, since the Depense rows built from trips
        // carry no account.
        cmd.CommandText = @"SELECT DISTINCT compte_comptable FROM Recette
 WHERE exercice_id = $e AND compte_comptable IS NOT NULL AND compte_comptable <> ''
 ORDER BY compte_comptable COLLATE NOCASE;";
        cmd.Parameters.AddWithValue("$e", exerciceId);
        using var reader = cmd.ExecuteReader();
        var list = new List<string>();
        while (reader.Read()) list.Add(reader.GetString(0));
        return list;
    }
}
