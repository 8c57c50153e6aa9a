/*
 * Reads and writes Exercice rows, one budget year for one establishment, in SQLite. Each method
 * opens its own connection through Database.Open and disposes it at the end of the method, and
 * every value travels as a $-named parameter. No state is kept between calls. Insert and
 * UpdateAnnee do not check whether the year already exists for the establishment, so callers use
 * Exists first when a year must stay unique.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class ExerciceRepository
{
    public static List<Exercice> GetByEtablissement(long etablissementId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // Sorted by year descending, so the most recent exercise comes first, e.g. 2025 before
        // 2024.
        cmd.CommandText = "SELECT id, etablissement_id, annee FROM Exercice WHERE etablissement_id = $e ORDER BY annee DESC;";
        cmd.Parameters.AddWithValue("$e", etablissementId);
        using var r = cmd.ExecuteReader();
        var list = new List<Exercice>();
        while (r.Read())
            list.Add(new Exercice { Id = r.GetInt64(0), EtablissementId = r.GetInt64(1), Annee = r.GetInt32(2) });
        return list;
    }

    public static Exercice? GetById(long id)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "SELECT id, etablissement_id, annee FROM Exercice WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        using var r = cmd.ExecuteReader();
        if (!r.Read()) return null;
        return new Exercice { Id = r.GetInt64(0), EtablissementId = r.GetInt64(1), Annee = r.GetInt32(2) };
    }

    /// <summary>
    /// exceptId leaves one row out of the count, so an edited exercise can test its new year
    /// without matching itself; with the default 0, a row is left out only if its id is 0.
    /// </summary>
    public static bool Exists(long etablissementId, int annee, long exceptId = 0)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM Exercice WHERE etablissement_id = $e AND annee = $a AND id <> $x;";
        cmd.Parameters.AddWithValue("$e", etablissementId);
        cmd.Parameters.AddWithValue("$a", annee);
        cmd.Parameters.AddWithValue("$x", exceptId);
        return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
    }

    public static long Insert(Exercice e)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // Both statements run in one command on the same connection, so last_insert_rowid gives
        // the id of this insert, and ExecuteScalar returns it as the first result value.
        cmd.CommandText = @"INSERT INTO Exercice (etablissement_id, annee) VALUES ($e, $a);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$e", e.EtablissementId);
        cmd.Parameters.AddWithValue("$a", e.Annee);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    public static void UpdateAnnee(long id, int annee)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "UPDATE Exercice SET annee = $a WHERE id = $id;";
        cmd.Parameters.AddWithValue("$a", annee);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    public static void Delete(long id)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "DELETE FROM Exercice WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }
}
