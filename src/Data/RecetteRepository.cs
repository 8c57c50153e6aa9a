/*
 * Maps Recette rows to and from SQLite. Every read goes through Query, which joins one fixed
 * column list with a WHERE/ORDER clause given by the caller and reads the columns by position.
 * Insert and Update both go through Bind, so the two statements share one set of parameter names.
 * Nullable properties are written as SQL NULL and read back as C# null. Each call opens and
 * disposes its own connection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class RecetteRepository
{
    /// <summary>
    /// Ordered by ascending id, so the receipts of an exercise come back in the order their rows
    /// were created.
    /// </summary>
    public static List<Recette> GetByExercice(long exerciceId) =>
        Query("WHERE exercice_id = $e ORDER BY id",
            ("$e", exerciceId));

    public static List<Recette> GetByQuestion(long exerciceId, string questionSource) =>
        Query("WHERE exercice_id = $e AND question_source = $q ORDER BY id",
            ("$e", exerciceId), ("$q", questionSource));

    public static List<Recette> GetByVoyage(long voyageId) =>
        Query("WHERE voyage_id = $v ORDER BY id",
            ("$v", voyageId));

    /// <summary>
    /// Only rows in mode 'affectee' that point straight at the service are returned; receipts in
    /// mode 'ventilee' are not included here.
    /// </summary>
    public static List<Recette> GetAffecteesByService(long serviceId) =>
        Query("WHERE service_id = $s AND mode = 'affectee' ORDER BY id",
            ("$s", serviceId));

    public static List<Recette> GetVentilees(long exerciceId) =>
        Query("WHERE exercice_id = $e AND mode = 'ventilee' ORDER BY id",
            ("$e", exerciceId));

    public static Recette? GetById(long id)
    {
        // Reuses Query with a filter on id, so the result holds at most one row; null is returned
        // when no row has that id.
        var list = Query("WHERE id = $id", ("$id", id));
        return list.Count > 0 ? list[0] : null;
    }

    public static long Insert(Recette r)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // Bind supplies every placeholder of this statement; last_insert_rowid runs on the same
        // connection and returns the new id.
        cmd.CommandText = @"INSERT INTO Recette (exercice_id, origine, domaine, code_activite, compte_comptable,
                     montant_total, mode, service_id, information, couleur, question_source, voyage_id)
VALUES ($e, $o, $d, $ca, $cc, $m, $mode, $s, $info, $col, $q, $v);
SELECT last_insert_rowid();";
        Bind(cmd, r);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    public static void Update(Recette r)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // exercice_id is not in the SET list, so Update cannot move a receipt to another exercise;
        // every other column is overwritten from r, including the nulls.
        cmd.CommandText = @"UPDATE Recette SET origine=$o, domaine=$d, code_activite=$ca, compte_comptable=$cc,
       montant_total=$m, mode=$mode, service_id=$s, information=$info, couleur=$col,
       question_source=$q, voyage_id=$v
 WHERE id=$id;";
        Bind(cmd, r);
        // $id is added after Bind because Bind is shared with Insert, whose statement has no id.
        cmd.Parameters.AddWithValue("$id", r.Id);
        cmd.ExecuteNonQuery();
    }

    public static void SetCouleur(long id, string? hex)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "UPDATE Recette SET couleur = $c WHERE id = $id;";
        // A null hex writes NULL, which clears the colour.
        cmd.Parameters.AddWithValue("$c", (object?)hex ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    public static void Delete(long id)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "DELETE FROM Recette WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Origine, MontantTotal and Mode are bound as they are, while each nullable property is
    /// replaced by DBNull.Value when null, because that is the value Microsoft.Data.Sqlite binds as
    /// SQL NULL.
    /// </summary>
    private static void Bind(SqliteCommand cmd, Recette r)
    {
        cmd.Parameters.AddWithValue("$e", r.ExerciceId);
        cmd.Parameters.AddWithValue("$o", r.Origine);
        cmd.Parameters.AddWithValue("$d", (object?)r.Domaine ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$ca", (object?)r.CodeActivite ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$cc", (object?)r.CompteComptable ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$m", r.MontantTotal);
        cmd.Parameters.AddWithValue("$mode", r.Mode);
        cmd.Parameters.AddWithValue("$s", (object?)r.ServiceId ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$info", (object?)r.Information ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$col", (object?)r.Couleur ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$q", (object?)r.QuestionSource ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$v", (object?)r.VoyageId ?? DBNull.Value);
    }

    /// <summary>
    /// The clause text is inserted into the SQL as it is, and values are bound from ps, so each
    /// name in ps must match a placeholder in the clause. Columns 0 to 12 are read by position and
    /// must follow the SELECT order.
    /// </summary>
    private static List<Recette> Query(string whereOrder, params (string, object)[] ps)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = @"SELECT id, exercice_id, origine, domaine, code_activite, compte_comptable,
       montant_total, mode, service_id, information, couleur, question_source, voyage_id
  FROM Recette " + whereOrder + ";";
        foreach (var (name, value) in ps)
            cmd.Parameters.AddWithValue(name, value);
        using var r = cmd.ExecuteReader();
        var list = new List<Recette>();
        while (r.Read())
        {
            // Each nullable column is checked with IsDBNull before it is read, so that NULL
            // becomes a C# null; montant_total is read as a double.
            list.Add(new Recette
            {
                Id = r.GetInt64(0), ExerciceId = r.GetInt64(1), Origine = r.GetString(2),
                Domaine = r.IsDBNull(3) ? null : r.GetString(3),
                CodeActivite = r.IsDBNull(4) ? null : r.GetString(4),
                CompteComptable = r.IsDBNull(5) ? null : r.GetString(5),
                MontantTotal = r.GetDouble(6), Mode = r.GetString(7),
                ServiceId = r.IsDBNull(8) ? null : r.GetInt64(8),
                Information = r.IsDBNull(9) ? null : r.GetString(9),
                Couleur = r.IsDBNull(10) ? null : r.GetString(10),
                QuestionSource = r.IsDBNull(11) ? null : r.GetString(11),
                VoyageId = r.IsDBNull(12) ? null : r.GetInt64(12),
            });
        }
        return list;
    }
}
