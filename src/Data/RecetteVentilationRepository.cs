/*
 * Stores how a receipt is split across services in RecetteVentilation, with one row per (recette,
 * service) pair. If a row exists, the service is activated for the receipt; its montant stays NULL
 * until an amount is set. Activate adds the row and leaves any existing amount alone. SetMontant
 * adds the row or overwrites its amount, ClearMontant resets the amount while keeping the row, and
 * Deactivate removes the row. Both ON CONFLICT clauses need a unique constraint on (recette_id,
 * service_id).
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class RecetteVentilationRepository
{
    /// <summary>
    /// True as soon as the pair has a row, whether or not an amount is set.
    /// </summary>
    public static bool IsActivated(long recetteId, long serviceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText =
            "SELECT COUNT(*) FROM RecetteVentilation WHERE recette_id = $r AND service_id = $s;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.Parameters.AddWithValue("$s", serviceId);
        return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
    }

    /// <summary>
    /// A null Montant marks a service that is activated but has no amount yet. There is no ORDER
    /// BY, so the order of the rows is not fixed.
    /// </summary>
    public static List<(long ServiceId, double? Montant)> GetAll(long recetteId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText =
            "SELECT service_id, montant FROM RecetteVentilation WHERE recette_id = $r;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        using var rdr = cmd.ExecuteReader();
        var list = new List<(long, double?)>();
        while (rdr.Read())
            list.Add((rdr.GetInt64(0), rdr.IsDBNull(1) ? null : rdr.GetDouble(1)));
        return list;
    }

    public static List<long> GetServiceIds(long recetteId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText =
            "SELECT service_id FROM RecetteVentilation WHERE recette_id = $r;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        using var rdr = cmd.ExecuteReader();
        var list = new List<long>();
        while (rdr.Read())
            list.Add(rdr.GetInt64(0));
        return list;
    }

    /// <summary>
    /// Returns null both when there is no row (ExecuteScalar gives null) and when the row has a
    /// NULL amount (DBNull); IsActivated tells the two cases apart.
    /// </summary>
    public static double? GetMontant(long recetteId, long serviceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText =
            "SELECT montant FROM RecetteVentilation WHERE recette_id = $r AND service_id = $s;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.Parameters.AddWithValue("$s", serviceId);
        var val = cmd.ExecuteScalar();
        return val is null || val is DBNull ? null : Convert.ToDouble(val);
    }

    public static double SommeRepartie(long recetteId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // SUM skips NULL amounts, and COALESCE turns the empty case into 0. For example, amounts
        // 100, NULL and 50.5 give 150.5, and no rows give 0.
        cmd.CommandText = "SELECT COALESCE(SUM(montant), 0) FROM RecetteVentilation WHERE recette_id = $r;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        return Convert.ToDouble(cmd.ExecuteScalar());
    }

    public static void Activate(long recetteId, long serviceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // DO NOTHING keeps the row and amount that already exist, so activating twice changes
        // nothing.
        cmd.CommandText = @"INSERT INTO RecetteVentilation (recette_id, service_id, montant)
VALUES ($r, $s, NULL)
ON CONFLICT(recette_id, service_id) DO NOTHING;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.Parameters.AddWithValue("$s", serviceId);
        cmd.ExecuteNonQuery();
    }

    public static void Deactivate(long recetteId, long serviceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText =
            "DELETE FROM RecetteVentilation WHERE recette_id = $r AND service_id = $s;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.Parameters.AddWithValue("$s", serviceId);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Removes every service split of the receipt at once, amounts included.
    /// </summary>
    public static void DeactivateAll(long recetteId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        cmd.CommandText =
            "DELETE FROM RecetteVentilation WHERE recette_id = $r;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.ExecuteNonQuery();
    }

    public static void SetMontant(long recetteId, long serviceId, double montant)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // This is an upsert: a missing pair is created already holding the amount, and an existing
        // one gets excluded.montant, the value this INSERT proposed.
        cmd.CommandText = @"INSERT INTO RecetteVentilation (recette_id, service_id, montant)
VALUES ($r, $s, $m)
ON CONFLICT(recette_id, service_id) DO UPDATE SET montant = excluded.montant;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.Parameters.AddWithValue("$s", serviceId);
        cmd.Parameters.AddWithValue("$m", montant);
        cmd.ExecuteNonQuery();
    }

    public static void ClearMontant(long recetteId, long serviceId)
    {
        using var con = Database.Open();
        using var cmd = con.CreateCommand();
        // Has no effect when the pair has no row, so it never activates a service.
        cmd.CommandText =
            "UPDATE RecetteVentilation SET montant = NULL WHERE recette_id = $r AND service_id = $s;";
        cmd.Parameters.AddWithValue("$r", recetteId);
        cmd.Parameters.AddWithValue("$s", serviceId);
        cmd.ExecuteNonQuery();
    }
}
