/*
 * Covers four things, each on a new database file: exporting a copy of the database and importing
 * it back through the dashboard; refusing a file that is not a database; migrating a version-1
 * file on import; and seeding the default services only once. After each step the tests check the
 * repositories and, where a window is open, what the main window shows.
 */
using Microsoft.Data.Sqlite;
using ScolarBudget.Data;
using ScolarBudget.UI.Controls;
using ScolarBudget.UI.Views;

namespace ScolarBudget.Tests;

public class DatabaseTests : DbTest
{
    [Fact]
    public void AnExportedCopyImportedBackReplacesTheDataAndReloadsTheSession()
    {
        var etab = Etablissement();
        Exercice(etab.Id, 2026);
        var copy = Path.Combine(Dir, "copie.db");
        // The copy is taken before the second établissement exists, so importing it back must
        // leave only the first one and its 2026 year.
        Database.Export(copy);
        Etablissement("Autre collège");
        using var form = Start();
        // Before the import, the session holds the établissement added after the export.
        Assert.StartsWith("Autre collège", Find<DarkComboBox>(form).Text);

        Find<DashboardView>(form).Importer(copy);

        // The import replaces the data: the établissement added after the export is gone.
        Assert.Equal(new[] { etab.Id }, EtablissementRepository.GetAll().Select(e => e.Id));
        Assert.Equal("Collège Les Tilleuls — 0123456A", Find<DarkComboBox>(form).Text);
        Assert.NotNull(Label(Find<DashboardView>(form), "Services de l'année 2026"));
        // After a successful import, the backup file written beside the database must no longer
        // exist.
        Assert.False(File.Exists(Database.DbPath + ".importbak"));
    }

    [Fact]
    public void AFileThatIsNotADatabaseIsRefusedAndThePreviousFileStays()
    {
        var etab = Etablissement();
        var bad = Path.Combine(Dir, "notes.txt");
        File.WriteAllText(bad, "Ceci n'est pas une base de données, mais un texte assez long pour en avoir l'air.");
        using var form = Start();

        // The dashboard reports the refusal in a message box. Reply(OK) closes it, and Answering
        // fails if no such window opened.
        Answering(() => Find<DashboardView>(form).Importer(bad), Reply(DialogResult.OK));

        Assert.Equal(etab.Id, Assert.Single(EtablissementRepository.GetAll()).Id);
        // Called directly, Import lets the SQLite error out. The next assertion checks that the
        // current database still holds its one établissement.
        Assert.Throws<SqliteException>(() => Database.Import(bad));
        Assert.Single(EtablissementRepository.GetAll());
        Assert.False(File.Exists(Database.DbPath + ".importbak"));
    }

    [Fact]
    public void AnOlderFileIsMigratedOnImportAndStoresTheTripColumnsAddedSince()
    {
        var old = Path.Combine(Dir, "ancienne.db");
        using (var cnx = new SqliteConnection("Data Source=" + old))
        {
            cnx.Open();
            using var cmd = cnx.CreateCommand();
            // The private SchemaV1 script is read by reflection and run with user_version set to
            // 1, giving a file at schema version 1 to import.
            cmd.CommandText = (string)typeof(Database).GetField("SchemaV1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!
                + "PRAGMA user_version = 1;";
            cmd.ExecuteNonQuery();
        }
        // Clears the connection pool so that no pooled connection keeps the built file open when
        // Import opens it.
        SqliteConnection.ClearAllPools();

        Database.Import(old);

        var x = Exercice(Etablissement().Id);
        // CodeActivite and CompteComptable must read back after migration, so the migrated schema
        // has to store them.
        VoyageRepository.Insert(new Voyage { ExerciceId = x.Id, Intitule = "Rome", CodeActivite = "VOY", CompteComptable = "7067" });
        var voyage = Assert.Single(VoyageRepository.GetByExercice(x.Id));
        Assert.Equal(("VOY", "7067"), (voyage.CodeActivite, voyage.CompteComptable));
    }

    [Fact]
    public void DefaultServicesAreSeededOnceSoADeletedOneDoesNotComeBack()
    {
        var x = Exercice(Etablissement().Id);
        ServiceRepository.Delete(Service(x.Id, "SRH").Id);

        // SRH was deleted before this call, and a second EnsureSeeded must not add it back.
        ServiceDefaults.EnsureSeeded(x.Id);

        // The expected list holds the remaining default services in their stored order.
        Assert.Equal(new[] { "AP", "VE", "ALO", "OPC" }, ServiceRepository.GetByExercice(x.Id).Select(s => s.Abreviation));
    }
}
