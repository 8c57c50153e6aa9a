using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

static class VoyageRepository
{
    /// <summary>
    /// Rows come back in id order, which is the order VoyageRecetteBuilder uses when it joins trip
    /// titles.
    /// </summary>
    public static List<Voyage> GetByExercice(long exerciceId)
    {
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"SELECT id, exercice_id, intitule, service_id, part_dgf,
       participation_familles, dons, subventions, code_activite, compte_comptable
  FROM Voyage WHERE exercice_id = $e ORDER BY id;";
        cmd.Parameters.AddWithValue("$e", exerciceId);
        using var reader = cmd.ExecuteReader();
        var list = new List<Voyage>();
        while (reader.Read())
        {
            // Only service_id, code_activite and compte_comptable are checked for NULL. A NULL in
            // any other column would make its typed getter throw.
            list.Add(new Voyage
            {
                Id = reader.GetInt64(0),
                ExerciceId = reader.GetInt64(1),
                Intitule = reader.GetString(2),
                ServiceId = reader.IsDBNull(3) ? null : reader.GetInt64(3),
                PartDgf = reader.GetDouble(4),
                ParticipationFamilles = reader.GetDouble(5),
                Dons = reader.GetDouble(6),
                Subventions = reader.GetDouble(7),
                CodeActivite = reader.IsDBNull(8) ? null : reader.GetString(8),
                CompteComptable = reader.IsDBNull(9) ? null : reader.GetString(9)
            });
        }
        return list;
    }

    /// <summary>
    /// last_insert_rowid runs in the same command and on the same connection as the INSERT, so it
    /// returns this row's id.
    /// </summary>
    public static long Insert(Voyage v)
    {
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"INSERT INTO Voyage (exercice_id, intitule, service_id, part_dgf, participation_familles, dons, subventions, code_activite, compte_comptable)
VALUES ($e, $i, $s, $p, $f, $d, $sub, $ca, $cc);
SELECT last_insert_rowid();";
        Bind(cmd, v);
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    public static void Update(Voyage v)
    {
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"UPDATE Voyage SET intitule=$i, service_id=$s, part_dgf=$p,
       participation_familles=$f, dons=$d, subventions=$sub, code_activite=$ca, compte_comptable=$cc
 WHERE id=$id;";
        Bind(cmd, v);
        // $id is added after Bind because the INSERT has no such placeholder; Update rewrites
        // every column except exercice_id.
        cmd.Parameters.AddWithValue("$id", v.Id);
        cmd.ExecuteNonQuery();
    }

    public static void Delete(long id)
    {
        using var conn = Database.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM Voyage WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Nullable fields are sent as DBNull, so the column stores NULL, which GetByExercice reads
    /// back as null.
    /// </summary>
    private static void Bind(SqliteCommand cmd, Voyage v)
    {
        cmd.Parameters.AddWithValue("$e", v.ExerciceId);
        cmd.Parameters.AddWithValue("$i", v.Intitule);
        cmd.Parameters.AddWithValue("$s", (object?)v.ServiceId ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$p", v.PartDgf);
        cmd.Parameters.AddWithValue("$f", v.ParticipationFamilles);
        cmd.Parameters.AddWithValue("$d", v.Dons);
        cmd.Parameters.AddWithValue("$sub", v.Subventions);
        cmd.Parameters.AddWithValue("$ca", (object?)v.CodeActivite ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$cc", (object?)v.CompteComptable ?? DBNull.Value);
    }
}
