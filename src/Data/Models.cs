/*
 * Plain data classes that the repositories fill from and write back to the Etablissement, Exercice
 * and Service tables. Only the computed properties add logic, and they derive display labels from
 * the stored strings.
 */
using System;

namespace ScolarBudget.Data;

internal sealed class Etablissement
{
    public long Id { get; set; }
    /// <summary>
    /// A new establishment gets the nature "Collège" until it is set otherwise.
    /// </summary>
    public string Nature { get; set; } = "Collège";
    public string Intitule { get; set; } = "";
    public string? Uai { get; set; }
    public string? Adresse { get; set; }
    public string? Ordonnateur { get; set; }
    public string? SecretaireGeneral { get; set; }

    /// <summary>
    /// The UAI is appended only when it has text, e.g. Intitule "Collège A" and Uai "X1" give
    /// "Collège A — X1"; a null or blank Uai gives "Collège A" alone.
    /// </summary>
    public string Libelle =>
        string.IsNullOrWhiteSpace(Uai) ? Intitule : Intitule + " — " + Uai;
}

internal sealed class Exercice
{
    public long Id { get; set; }
    public long EtablissementId { get; set; }
    public int Annee { get; set; }
}

/// Service de ventilation. Par défaut : AP, VE, ALO (fonctionnement) et SRH
/// (service spécial), associés au service d'investissement OPC (section spéciale).
internal sealed class Service
{
    public long Id { get; set; }
    public long ExerciceId { get; set; }
    public string Abreviation { get; set; } = "";
    public string Intitule { get; set; } = "";
    /// « fonctionnement » ou « investissement » (section spéciale).
    public string Section { get; set; } = "fonctionnement";
    /// « general » ou « special ».
    public string Type { get; set; } = "general";
    public int Ordre { get; set; }

    /// <summary>
    /// These tests are exact and case-sensitive, so any Section other than "investissement" is
    /// labelled as fonctionnement and any Type other than "special" as general.
    /// </summary>
    public bool EstInvestissement => Section == "investissement";
    public bool EstSpecial => Type == "special";
    public string SectionLibelle =>
        EstInvestissement ? "Section d'investissement" : "Section de fonctionnement";
    public string TypeLibelle =>
        EstSpecial ? "Service spécial" : "Service général";
}
