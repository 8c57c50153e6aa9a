/*
 * Reads and writes rows of the Etablissement table, each call on its own connection. Insert and
 * Update share Bind for the six editable columns, with Update adding $id, and the read methods
 * share Read, which maps columns by position in the order of their SELECT lists.
 */
using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class EtablissementRepository
{
    public static List<Etablissement> GetAll()
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        // NOCASE ignores letter case for ASCII letters only; accented letters still compare by
        // their code.
        cmd.CommandText = @"SELECT id, nature, uai, intitule, adresse, ordonnateur, secretaire_general FROM Etablissement ORDER BY intitule COLLATE NOCASE;";
        using var r = cmd.ExecuteReader();
        var list = new List<Etablissement>();
        while (r.Read()) list.Add(Read(r));
        return list;
    }

    public static Etablissement? GetById(long id)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = @"SELECT id, nature, uai, intitule, adresse, ordonnateur, secretaire_general FROM Etablissement WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        using var r = cmd.ExecuteReader();
        // Null when no row has the id.
        return r.Read() ? Read(r) : null;
    }

    public static long Insert(Etablissement e)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = @"INSERT INTO Etablissement (nature, uai, intitule, adresse, ordonnateur, secretaire_general)
VALUES ($nature, $uai, $intitule, $adresse, $ordonnateur, $sg);
SELECT last_insert_rowid();";
        Bind(cmd, e);
        // Returns the new id from last_insert_rowid, read in the same command.
        return Convert.ToInt64(cmd.ExecuteScalar());
    }

    public static void Update(Etablissement e)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = @"UPDATE Etablissement
   SET nature = $nature, uai = $uai, intitule = $intitule, adresse = $adresse,
       ordonnateur = $ordonnateur, secretaire_general = $sg
 WHERE id = $id;";
        Bind(cmd, e);
        cmd.Parameters.AddWithValue("$id", e.Id);
        cmd.ExecuteNonQuery();
    }

    public static void Delete(long id)
    {
        using var cnx = Database.Open();
        using var cmd = cnx.CreateCommand();
        // With foreign keys on, this also removes the établissement's exercices and, through them,
        // every row that cascades from those.
        cmd.CommandText = "DELETE FROM Etablissement WHERE id = $id;";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    private static void Bind(SqliteCommand cmd, Etablissement e)
    {
        cmd.Parameters.AddWithValue("$nature", e.Nature);
        // Optional fields go through DBNull so that a null stores NULL; Nature and Intitule are
        // bound as they are, their columns being NOT NULL.
        cmd.Parameters.AddWithValue("$uai", (object?)e.Uai ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$intitule", e.Intitule);
        cmd.Parameters.AddWithValue("$adresse", (object?)e.Adresse ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$ordonnateur", (object?)e.Ordonnateur ?? DBNull.Value);
        cmd.Parameters.AddWithValue("$sg", (object?)e.SecretaireGeneral ?? DBNull.Value);
    }

    /// <summary>
    /// Column indexes follow the SELECT lists in GetAll and GetById, so both queries must keep that
    /// order.
    /// </summary>
    private static Etablissement Read(SqliteDataReader r) => new()
    {
        Id = r.GetInt64(0),
        Nature = r.GetString(1),
        Uai = r.IsDBNull(2) ? null : r.GetString(2),
        Intitule = r.GetString(3),
        Adresse = r.IsDBNull(4) ? null : r.GetString(4),
        Ordonnateur = r.IsDBNull(5) ? null : r.GetString(5),
        SecretaireGeneral = r.IsDBNull(6) ? null : r.GetString(6)
    };
}
