/*
 * Generates the budget PDF for a test year and reads each page back as text with PdfPig. The tests
 * then check the header, the footer page numbers, the synthesis figures, the split table, one page
 * per service with lines, and how long tables flow across pages. Generate writes the file into the
 * test directory and returns one string per page, in page order. Text rebuilds readable phrases
 * from the positioned letters, so that assertions can look for whole sentences.
 */
using ScolarBudget.Data;
using ScolarBudget.Reporting;
using UglyToad.PdfPig;

namespace ScolarBudget.Tests;

public class PdfReportTests : DbTest
{
    private List<string> Generate(long exerciceId)
    {
        var path = Path.Combine(Dir, "budget.pdf");
        PdfReport.Generate(exerciceId, path);
        // When SB_KEEP_PDF is set, the PDF is copied to that path, overwriting any file there, so
        // it can be opened by hand.
        if (Environment.GetEnvironmentVariable("SB_KEEP_PDF") is { } keep) File.Copy(path, keep, true);
        using var pdf = PdfDocument.Open(path);
        return pdf.GetPages().Select(Text).ToList();
    }

    /// <summary>The page's letters in drawing order, a space wherever the pen jumps.</summary>
    private static string Text(UglyToad.PdfPig.Content.Page page)
    {
        var text = new System.Text.StringBuilder();
        UglyToad.PdfPig.Content.Letter? prev = null;
        foreach (var l in page.Letters)
        {
            // A letter starting more than one unit away from where the previous one ended, across
            // or down, gets a space before it. Examples are a new line or the gap between two
            // table cells.
            if (prev is not null && (Math.Abs(l.StartBaseLine.Y - prev.EndBaseLine.Y) > 1 || Math.Abs(l.StartBaseLine.X - prev.EndBaseLine.X) > 1))
                text.Append(' ');
            text.Append(l.Value);
            prev = l;
        }
        // Runs of whitespace, both the PDF's own and the spaces inserted above, collapse to one
        // space, so that assertions can use single-spaced phrases.
        return System.Text.RegularExpressions.Regex.Replace(text.ToString(), @"\s+", " ");
    }

    [Fact]
    public void TheBudgetShowsItsHeaderSynthesisAndOnePagePerServiceWithLines()
    {
        var etab = new Etablissement { Intitule = "Collège Les Tilleuls", Uai = "0123456A", Adresse = "1 rue des Écoles", Ordonnateur = "M. Martin" };
        etab.Id = EtablissementRepository.Insert(etab);
        var x = Exercice(etab.Id);
        var ap = Service(x.Id, "AP");
        var ve = Service(x.Id, "VE");
        // A 400 € recette tied to AP, fully spent by the next line's 400 € dépense.
        var etat = RecetteRepository.Insert(new Recette { ExerciceId = x.Id, Origine = "Subvention État", Domaine = "SORTIES", ServiceId = ap.Id, MontantTotal = 400 });
        DepenseRepository.Insert(new Depense { ExerciceId = x.Id, ServiceId = ap.Id, Domaine = "SORTIES", Montant = 400, RecetteId = etat });
        // A ventilated recette of 900, of which only 600 is split: 300 stays to split.
        var dgf = RecetteRepository.Insert(new Recette { ExerciceId = x.Id, Origine = "DGF", Mode = "ventilee", MontantTotal = 900 });
        // Splits 100 to AP and 500 to VE, so 600 of the 900 € DGF is split and 300 is left.
        RecetteVentilationRepository.SetMontant(dgf, ap.Id, 100);
        RecetteVentilationRepository.SetMontant(dgf, ve.Id, 500);
        // VE spends 700 on the DGF, more than the 500 split to it, which makes it unbalanced.
        DepenseRepository.Insert(new Depense { ExerciceId = x.Id, ServiceId = ve.Id, Domaine = "FOURNITURES", Montant = 700, RecetteId = dgf });

        var pages = Generate(x.Id);

        int n = pages.Count;
        Assert.All(pages, p => Assert.Contains("Budget prévisionnel 2026 Collège Les Tilleuls Collège · UAI 0123456A · 1 rue des Écoles", p));
        Assert.All(pages, p => Assert.Contains("Ordonnateur : M. Martin", p));
        // Each page ends with "Page i / n", numbered in order.
        Assert.Equal(Enumerable.Range(1, n).Select(i => $"Page {i} / {n}"),
            pages.Select(p => System.Text.RegularExpressions.Regex.Match(p, @"Page \d+ / \d+").Value));
        // All pages but the last two, which are the service pages for AP and VE.
        var synthese = string.Join(" ", pages.Take(n - 2));
        Assert.Contains("⚠ Recettes non intégralement réparties — 300,00 € restant à répartir", pages[0]);
        Assert.Contains("• DGF : reste à répartir 300,00 € sur 900,00 €", pages[0]);
        Assert.Contains("Aides de l'État 400,00 €", synthese);
        Assert.Contains("Aides de la collectivité 600,00 €", synthese);
        // The DGF's 600 is 60 % of all recettes, 400 + 600 = 1 000. The percentage is formatted
        // the same way as in the report, so the decimal separator matches.
        Assert.Contains($"DGF 600,00 € {60.0:0.0} %", synthese);
        // AP receives 400 + 100 = 500 but spends 400; VE receives 500 but spends 700.
        Assert.Contains("AP — Activités pédagogiques 500,00 € 400,00 € déséquilibré", synthese);
        Assert.Contains("VE — Vie de l'élève 500,00 € 700,00 € déséquilibré", synthese);
        Assert.Contains("ALO — Administration et logistique 0,00 € 0,00 € équilibré", synthese);
        // ShowEntire keeps the split table whole, on one page.
        var split = Assert.Single(pages, p => p.Contains("Répartition de la DGF dans le budget"));
        // 600 split out of the DGF's 900 gives 66.7 %.
        Assert.Contains($"Total réparti 600,00 € {66.7:0.0} %", split);

        // One page per service that has lines, after the synthesis.
        Assert.Contains("AP — Activités pédagogiques Recettes 500,00 € · Dépenses 400,00 €", pages[n - 2]);
        // AP's share of the ventilated DGF is listed among its lines, marked "(v.)".
        Assert.Contains("— — DGF (v.) — 100,00 €", pages[n - 2]);
        Assert.Contains("SORTIES — Subvention État — 400,00 €", pages[n - 2]);
        Assert.Contains("VE — Vie de l'élève Recettes 500,00 € · Dépenses 700,00 €", pages[n - 1]);
        Assert.Contains("FOURNITURES — DGF 700,00 €", pages[n - 1]);
        // ALO has no lines, so it gets no service page.
        Assert.DoesNotContain("ALO — Administration", pages[n - 2] + pages[n - 1]);
    }

    [Fact]
    public void AWorkingCapitalDrawBalancesAServiceAndIsNamedUnderItsLines()
    {
        var x = Exercice(Etablissement().Id);
        var alo = Service(x.Id, "ALO");
        RecetteRepository.Insert(new Recette { ExerciceId = x.Id, Origine = "Collectivité", ServiceId = alo.Id, MontantTotal = 900 });
        DepenseRepository.Insert(new Depense { ExerciceId = x.Id, ServiceId = alo.Id, Montant = 900 });
        // This 100 € draw on working capital brings dépenses to 1 000 against 900 of recettes, yet
        // the synthesis must not show ALO as unbalanced.
        DepenseRepository.Insert(new Depense { ExerciceId = x.Id, ServiceId = alo.Id, Domaine = "TRAVAUX", Montant = 100, EstPrelevementFdr = true });

        var pages = Generate(x.Id);

        Assert.DoesNotContain("Recettes non intégralement réparties", pages[0]);
        // The dépenses column is matched only up to its leading digit.
        Assert.Contains("ALO — Administration et logistique 900,00 € 1", pages[0]);
        Assert.DoesNotContain("déséquilibré", pages[0]);
        Assert.Contains("Dont prélèvement sur fonds de roulement : 100,00 € (budget équilibré).", pages[1]);
    }

    [Fact]
    public void LinesThatDoNotFitOnAPageFlowOntoTheNextUnderTheirTableHeader()
    {
        var x = Exercice(Etablissement().Id);
        var ap = Service(x.Id, "AP");
        // Sixty dépenses D01 to D60 with amounts 1 to 60, totalling 1 830 €, which is too many
        // rows for one page.
        for (int i = 1; i <= 60; i++)
            DepenseRepository.Insert(new Depense { ExerciceId = x.Id, ServiceId = ap.Id, Domaine = $"D{i:00}", Montant = i });

        var pages = Generate(x.Id);

        // At least three pages: the synthesis plus at least two pages for AP.
        Assert.True(pages.Count >= 3);
        var service = pages.Skip(1).ToList();
        // Every AP page repeats the table header.
        Assert.All(service, p => Assert.Contains("Domaine Activité Financée par Montant", p));
        // D01 to D60 each appear once, in order, across the pages, so no row is lost or repeated
        // at a page break.
        Assert.Equal(Enumerable.Range(1, 60).Select(i => $"D{i:00}"),
            service.SelectMany(p => System.Text.RegularExpressions.Regex.Matches(p, @"\bD\d\d\b").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value)));
        // The total of 1 830,00 € is matched by its first digit, on the last page.
        Assert.Contains("Total 1", service.Last());
    }
}
