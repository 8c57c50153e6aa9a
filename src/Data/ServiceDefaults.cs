/*
 * Seeds each exercise with the standard services from Base, once only. EnsureSeeded reads a flag
 * for the exercise through Database.GetParametre, inserts through ServiceRepository each base
 * abbreviation that is still missing, and then sets the flag. After that, any services the user
 * deletes are not created again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScolarBudget.Data;

/// Les 5 services usuels d'un budget de collège (M9.6), amorcés une fois par exercice.
internal static class ServiceDefaults
{
    /// (abréviation, intitulé, section, type, ordre)
    public static readonly (string Abr, string Intitule, string Section, string Type, int Ordre)[] Base =
    {
        ("AP",  "Activités pédagogiques", "fonctionnement", "general", 1),
        ("VE",  "Vie de l'élève", "fonctionnement", "general", 2),
        ("ALO", "Administration et logistique", "fonctionnement", "general", 3),
        ("SRH", "Service de restauration et d'hébergement", "fonctionnement", "special", 4),
        ("OPC", "Opérations en capital", "investissement", "special", 5),
    };

    /// <summary>
    /// The set ignores case, in the same way as the NOCASE lookup in ServiceRepository, so "ap"
    /// counts as a base abbreviation.
    /// </summary>
    public static readonly HashSet<string> BaseAbr =
        new(Base.Select(b => b.Abr), StringComparer.OrdinalIgnoreCase);

    public static void EnsureSeeded(long exerciceId)
    {
        // The flag is kept per exercise, e.g. exercise 12 uses the key "services_seeded_12".
        var cle = "services_seeded_" + exerciceId;
        if (Database.GetParametre(cle) == "1")
            return;
        foreach (var b in Base)
        {
            // Each abbreviation is looked up first, so a run that stopped partway, or a service
            // the user already created with the same abbreviation, does not cause a duplicate.
            if (ServiceRepository.FindByAbreviation(exerciceId, b.Abr) == null)
                ServiceRepository.Insert(new Service
                {
                    ExerciceId = exerciceId,
                    Abreviation = b.Abr, Intitule = b.Intitule,
                    Section = b.Section, Type = b.Type, Ordre = b.Ordre,
                });
        }
        // The flag is set only after the loop. If an insert throws, the flag stays unset and the
        // next call tries again, skipping the services already inserted.
        Database.SetParametre(cle, "1");
    }
}
