/*
 * Reads, inserts and deletes the Service rows of an exercise. All reads map rows through Read,
 * which takes seven columns by position, so every SELECT here lists them in the same order.
 * Abbreviations are matched without regard to case, like ServiceDefaults.BaseAbr. Delete does not
 * call HasData, so callers check HasData themselves before deleting a service that may hold data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class ServiceRepository
{
    public static List<Service> GetByExercice(long exerciceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // Sorted by ordre and then by abbreviation ignoring case, so the seeded services come in
        // order 1 to 5 and services with the same ordre sort alphabetically.
        cmd.CommandText = @"SELECT id, exercice_id, abreviation, intitule, section, type, ordre
  FROM Service WHERE exercice_id = $e
 ORDER BY ordre, abreviation COLLATE NOCASE;";
        cmd.Parameters.AddWithValue("$e", exerciceId);
        using var r = cmd.ExecuteReader();
        var list = new List<Service>();
        while (r.Read())
            list.Add(Read(r));
        return list;
    }

    public static Service? FindByAbreviation(long exerciceId, string abreviation)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // With COLLATE NOCASE, "ap" finds "AP"; only the first row is read if several match.
        cmd.CommandText = @"SELECT id, exercice_id, abreviation, intitule, section, type, ordre
  FROM Service WHERE exercice_id = $e AND abreviation = $a COLLATE NOCASE;";
        cmd.Parameters.AddWithValue("$e", exerciceId);
        cmd.Parameters.AddWithValue("$a", abreviation);
        using var r = cmd.ExecuteReader();
        return r.Read() ? Read(r) : null;
    }

    public static int Count(long exerciceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM Service WHERE exercice_id = $e;";
        cmd.Parameters.AddWithValue("$e", exerciceId);
        // COUNT comes back as a 64-bit value and is narrowed to int.
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public static long Insert(Service s)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = @"INSERT INTO Service (exercice_id, abreviation, intitule, section, type, ordre)
VALUES ($e, $a, $i, $s, $t, $o);
SELECT last_insert_rowid();";
        cmd.Parameters.AddWithValue("$e", s.ExerciceId);
        cmd.Parameters.AddWithValue("$a", s.Abreviation);
        cmd.Parameters.AddWithValue("$i", s.Intitule);
        cmd.Parameters.AddWithValue("$s", s.Section);
        cmd.Parameters.AddWithValue("$t", s.Type);
        cmd.Parameters.AddWithValue("$o", s.Ordre);
        // last_insert_rowid runs in the same command, so it returns the id of this insert.
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    public static void Delete(long id)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText = "DELETE FROM Service WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    /// Vrai si des données (dépenses, recettes, ventilations) sont rattachées au service.
    public static bool HasData(long serviceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // The three counts are added up, so a use in any one table is enough; e.g. 0 expenses, 2
        // receipts and 0 splits give 2, which returns true.
        cmd.CommandText = @"SELECT
  (SELECT COUNT(*) FROM Depense WHERE service_id = $id)
+ (SELECT COUNT(*) FROM Recette WHERE service_id = $id)
+ (SELECT COUNT(*) FROM RecetteVentilation WHERE service_id = $id);";
        cmd.Parameters.AddWithValue("$id", serviceId);
        return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
    }

    /// <summary>
    /// Column positions 0 to 6 must match the SELECT lists in GetByExercice and FindByAbreviation.
    /// </summary>
    private static Service Read(SqliteDataReader r) => new()
    {
        Id = r.GetInt64(0), ExerciceId = r.GetInt64(1), Abreviation = r.GetString(2),
        Intitule = r.GetString(3), Section = r.GetString(4), Type = r.GetString(5), Ordre = r.GetInt32(6),
    };
}
