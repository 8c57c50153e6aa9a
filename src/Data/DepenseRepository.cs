/*
 * Reads and writes rows of the Depense table, each method opening its own connection through
 * Database.Open. The two list methods share Query, which appends a WHERE/ORDER clause to a fixed
 * column list and maps each row to a Depense by column position. SumByRecette totals the amounts
 * tied to one recette, and the delete methods remove rows by id or by recette.
 */
using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class DepenseRepository
{
    public static List<Depense> GetByExercice(long exerciceId) =>
        Query("WHERE exercice_id = $e ORDER BY id",
              ("$e", exerciceId));

    public static List<Depense> GetByService(long serviceId) =>
        Query("WHERE service_id = $s ORDER BY id",
              ("$s", serviceId));

    public static double SumByRecette(long recetteId)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        // SUM over no rows is NULL, so COALESCE turns it into 0: a recette with no dépenses sums
        // to 0 instead of failing the conversion.
        cmd.CommandText = "SELECT COALESCE(SUM(montant), 0) FROM Depense WHERE recette_id = $r;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        return Convert.ToDouble(cmd.ExecuteScalar());
    }

    public static long Insert(Depense d)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        // last_insert_rowid runs in the same command and connection as the INSERT, so
        // ExecuteScalar returns the new row's id.
        cmd.CommandText = @"INSERT INTO Depense (exercice_id, service_id, domaine, code_activite, montant,
                     information, recette_id, est_prelevement_fdr)
VALUES ($e, $s, $d, $ca, $m, $info, $r, $fdr);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$e", d.ExerciceId);
        cmd.Parameters.AddWithValue("$s", d.ServiceId);
        // Null optional fields are sent as DBNull so the columns store NULL.
        cmd.Parameters.AddWithValue("$d", (object?)d.Domaine ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$ca", (object?)d.CodeActivite ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$m", d.Montant);
        cmd.Parameters.AddWithValue("$info", (object?)d.Information ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$r", (object?)d.RecetteId ?? DBNull.Value);
        // Stored as 0 or 1, matching the != 0 test in Query.
        cmd.Parameters.AddWithValue("$fdr", d.EstPrelevementFdr ? 1 : 0);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    public static void Delete(long id)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = "DELETE FROM Depense WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>Supprime toutes les dépenses rattachées à une recette.</summary>
    public static void DeleteByRecette(long recetteId)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = "DELETE FROM Depense WHERE recette_id = $r;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.ExecuteNonQuery();
    }

    private static List<Depense> Query(string whereOrder,
        params (string Ph, object Val)[] ps)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        // The clause text is inlined while values go through named parameters; the column order
        // here fixes the reader indexes used below.
        cmd.CommandText = $@"SELECT id, exercice_id, service_id, domaine, code_activite, montant,
       information, recette_id, est_prelevement_fdr
  FROM Depense {whereOrder};";
        foreach (var (name, val) in ps) cmd.Parameters.AddWithValue(name, val);

        using var r = cmd.ExecuteReader();
        var list = new List<Depense>();
        while (r.Read())
        {
            list.Add(new Depense
            {
                Id = r.GetInt64(0),
                ExerciceId = r.GetInt64(1),
                ServiceId = r.GetInt64(2),
                Domaine = r.IsDBNull(3) ? null : r.GetString(3),
                CodeActivite = r.IsDBNull(4) ? null : r.GetString(4),
                Montant = r.GetDouble(5),
                Information = r.IsDBNull(6) ? null : r.GetString(6),
                RecetteId = r.IsDBNull(7) ? null : r.GetInt64(7),
                EstPrelevementFdr = r.GetInt32(8) != 0
            });
        }
        return list;
    }
}
