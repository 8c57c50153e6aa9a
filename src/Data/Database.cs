using Microsoft.Data.Sqlite;

namespace ScolarBudget.Data;

internal static class Database
{
    /// <summary>
    /// Empty until InitializeAt runs; Export and Import copy from and to this path.
    /// </summary>
    private static string _dbPath = "";
    private static string _connectionString = "";
    /// <summary>
    /// Version written to user_version at the end of Migrate; it equals the number of the last
    /// migration step, so a new step needs a matching increase.
    /// </summary>
    private const int SchemaVersion = 3;

    public static string DbPath => _dbPath;

    public static void Initialize()
    {
        // The file lives in a Data folder beside the application binaries, created if absent.
        var dataDir = Path.Combine(AppContext.BaseDirectory, "Data");
        Directory.CreateDirectory(dataDir);
        InitializeAt(Path.Combine(dataDir, "scolarbudget.db"));
    }

    /// <summary>Initialise la base sur un fichier explicite.</summary>
    public static void InitializeAt(string dbPath)
    {
        _dbPath = dbPath;
        // ReadWriteCreate creates the file when it does not exist, so a first run starts on an
        // empty database that Migrate then fills.
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = _dbPath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            ForeignKeys = true
        }.ToString();
        // Migrate opens a connection, so both fields above must be set before it runs.
        Migrate();
    }

    public static SqliteConnection Open()
    {
        var cnx = new SqliteConnection(_connectionString);
        cnx.Open();
        // Foreign key enforcement is a per-connection setting in SQLite, so each connection turns
        // it on; without it the ON DELETE CASCADE and SET NULL rules of the schema would not fire.
        using (var pragma = cnx.CreateCommand())
        {
            pragma.CommandText = "PRAGMA foreign_keys = ON;";
            pragma.ExecuteNonQuery();
        }
        return cnx;
    }

    private static void Migrate()
    {
        using var cnx = Open();
        var version = GetUserVersion(cnx);
        // A fresh file reads user_version 0 and runs all three steps in turn: the version-1
        // schema, then the two Voyage columns that schema does not declare. A file at version 2
        // only gets compte_comptable added.
        if (version < 1)
        {
            // The transaction keeps the multi-statement schema all-or-nothing: if a statement
            // throws, the uncommitted transaction is rolled back on dispose and no partial set of
            // tables remains.
            using var tx = cnx.BeginTransaction();
            using var cmd = cnx.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = SchemaV1;
            cmd.ExecuteNonQuery();
            tx.Commit();
        }
        if (version < 2)
        {
            using var cmd = cnx.CreateCommand();
            cmd.CommandText = "ALTER TABLE Voyage ADD COLUMN code_activite TEXT;";
            cmd.ExecuteNonQuery();
        }
        if (version < 3)
        {
            using var cmd = cnx.CreateCommand();
            cmd.CommandText = "ALTER TABLE Voyage ADD COLUMN compte_comptable TEXT;";
            cmd.ExecuteNonQuery();
        }
        // Runs after the steps whatever version was read, so the file ends at SchemaVersion.
        SetUserVersion(cnx, SchemaVersion);
    }

    /// <summary>Exporte une copie du fichier base de données.</summary>
    public static void Export(string targetPath)
    {
        // Copies the file as it is on disk; overwrite replaces an existing target.
        File.Copy(_dbPath, targetPath, overwrite: true);
    }

    /// <summary>Importe un fichier base de données.</summary>
    public static void Import(string sourcePath)
    {
        // Pooled connections keep the file open; they are closed before it is copied or replaced.
        SqliteConnection.ClearAllPools();
        // With the default path the backup is scolarbudget.db.importbak, next to the live file.
        var backup = _dbPath + ".importbak";
        File.Copy(_dbPath, backup, overwrite: true);
        try
        {
            File.Copy(sourcePath, _dbPath, overwrite: true);
            // Brings an older imported file up to the current schema before it is read.
            Migrate();
            // Smoke test : vérifie que les tables attendues sont lisibles.
            EtablissementRepository.GetAll();
        }
        catch
        {
            // Any failure, copy, migration or read, restores the previous file and rethrows to the
            // caller, once the connections the failed steps left in the pool are closed.
            SqliteConnection.ClearAllPools();
            File.Copy(backup, _dbPath, overwrite: true);
            throw;
        }
        finally
        {
            // Errors deleting the backup are discarded so they neither replace the exception being
            // rethrown nor fail an import that succeeded.
            try { File.Delete(backup); } catch { }
        }
    }

    // ----------------------------------------------------------
    // Paramètres (table Parametres) — accès centralisé
    // ----------------------------------------------------------
    public static string? GetParametre(string cle)
    {
        using var cnx = Open();
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = "SELECT valeur FROM Parametres WHERE cle = $c;";
        cmd.Parameters.AddWithValue("$c", cle);
        // Yields null when no row matches and DBNull when the row exists with a NULL valeur; both
        // are returned as null.
        var v = cmd.ExecuteScalar();
        return v is null || v is DBNull ? null : Convert.ToString(v);
    }

    public static void SetParametre(string cle, string? valeur)
    {
        using var cnx = Open();
        using var cmd = cnx.CreateCommand();
        // Upsert keyed on cle, the table's primary key: a new key inserts a row and an existing
        // one has its valeur replaced, so each key holds at most one value.
        cmd.CommandText = @"INSERT INTO Parametres (cle, valeur) VALUES ($c, $v)
ON CONFLICT(cle) DO UPDATE SET valeur = excluded.valeur;";
        cmd.Parameters.AddWithValue("$c", cle);
        cmd.Parameters.AddWithValue("$v", valeur);
        cmd.ExecuteNonQuery();
    }

    // --- PRAGMA user_version helpers ---
    private static int GetUserVersion(SqliteConnection cnx)
    {
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = "PRAGMA user_version;";
        var v = cmd.ExecuteScalar();
        // A file that has never been versioned reports 0, which makes Migrate apply every step.
        return v is null ? 0 : Convert.ToInt32(v);
    }

    private static void SetUserVersion(SqliteConnection cnx, int version)
    {
        using var cmd = cnx.CreateCommand();
        cmd.CommandText = $"PRAGMA user_version = {version};";
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Version-1 schema. Deleting an Etablissement cascades to its exercices and from there to
    /// their services, recettes, dépenses, voyages, assistant state and budget versions; deleting a
    /// service cascades to its dépenses and ventilation lines and nulls the service reference of
    /// recettes and voyages. The UNIQUE constraints allow one exercice per year per établissement
    /// and one ventilation line per recette and service.
    /// </summary>
    private const string SchemaV1 = @"CREATE TABLE Etablissement (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    nature              TEXT NOT NULL,
    uai                 TEXT,
    intitule            TEXT NOT NULL,
    adresse             TEXT,
    ordonnateur         TEXT,
    secretaire_general  TEXT,
    date_creation       TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE Exercice (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    etablissement_id    INTEGER NOT NULL REFERENCES Etablissement(id) ON DELETE CASCADE,
    annee               INTEGER NOT NULL,
    date_creation       TEXT NOT NULL DEFAULT (datetime('now')),
    UNIQUE (etablissement_id, annee)
);

CREATE TABLE Service (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    exercice_id         INTEGER NOT NULL REFERENCES Exercice(id) ON DELETE CASCADE,
    abreviation         TEXT NOT NULL,
    intitule            TEXT NOT NULL,
    section             TEXT NOT NULL,   -- 'fonctionnement' | 'investissement'
    type                TEXT NOT NULL,   -- 'general' | 'special'
    ordre               INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE Recette (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    exercice_id         INTEGER NOT NULL REFERENCES Exercice(id) ON DELETE CASCADE,
    origine             TEXT NOT NULL,
    domaine             TEXT,
    code_activite       TEXT,
    compte_comptable    TEXT,
    montant_total       REAL NOT NULL DEFAULT 0,
    mode                TEXT NOT NULL,   -- 'affectee' | 'ventilee'
    service_id          INTEGER REFERENCES Service(id) ON DELETE SET NULL,
    information         TEXT,
    couleur             TEXT,
    question_source     TEXT,
    voyage_id           INTEGER REFERENCES Voyage(id) ON DELETE SET NULL,
    date_creation       TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE RecetteVentilation (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    recette_id          INTEGER NOT NULL REFERENCES Recette(id) ON DELETE CASCADE,
    service_id          INTEGER NOT NULL REFERENCES Service(id) ON DELETE CASCADE,
    montant             REAL,
    UNIQUE (recette_id, service_id)
);

CREATE TABLE Depense (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    exercice_id         INTEGER NOT NULL REFERENCES Exercice(id) ON DELETE CASCADE,
    service_id          INTEGER NOT NULL REFERENCES Service(id) ON DELETE CASCADE,
    domaine             TEXT,
    code_activite       TEXT,
    montant             REAL NOT NULL DEFAULT 0,
    information         TEXT,
    recette_id          INTEGER REFERENCES Recette(id) ON DELETE SET NULL,
    est_prelevement_fdr INTEGER NOT NULL DEFAULT 0,
    date_creation       TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE Voyage (
    id                      INTEGER PRIMARY KEY AUTOINCREMENT,
    exercice_id             INTEGER NOT NULL REFERENCES Exercice(id) ON DELETE CASCADE,
    intitule                TEXT NOT NULL,
    service_id              INTEGER REFERENCES Service(id) ON DELETE SET NULL,
    part_dgf                REAL NOT NULL DEFAULT 0,
    participation_familles  REAL NOT NULL DEFAULT 0,
    dons                    REAL NOT NULL DEFAULT 0,
    subventions             REAL NOT NULL DEFAULT 0,
    date_creation           TEXT NOT NULL DEFAULT (datetime('now'))
);

CREATE TABLE EtatAssistant (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    exercice_id         INTEGER NOT NULL REFERENCES Exercice(id) ON DELETE CASCADE,
    etape               INTEGER NOT NULL,
    question            INTEGER NOT NULL,
    statut              TEXT NOT NULL DEFAULT 'a_faire',
    donnees_json        TEXT,
    UNIQUE (exercice_id, etape, question)
);

CREATE TABLE VersionBudget (
    id                  INTEGER PRIMARY KEY AUTOINCREMENT,
    exercice_id         INTEGER NOT NULL REFERENCES Exercice(id) ON DELETE CASCADE,
    numero              INTEGER NOT NULL,
    libelle             TEXT NOT NULL,
    date_figee          TEXT NOT NULL DEFAULT (datetime('now')),
    contenu_json        TEXT NOT NULL
);

CREATE TABLE Parametres (
    cle                 TEXT PRIMARY KEY,
    valeur              TEXT
);

CREATE INDEX idx_exercice_etab       ON Exercice(etablissement_id);
CREATE INDEX idx_service_exercice    ON Service(exercice_id);
CREATE INDEX idx_recette_exercice    ON Recette(exercice_id);
CREATE INDEX idx_depense_exercice    ON Depense(exercice_id);
CREATE INDEX idx_depense_service     ON Depense(service_id);
CREATE INDEX idx_depense_recette     ON Depense(recette_id);
CREATE INDEX idx_ventilation_recette ON RecetteVentilation(recette_id);";
}
