/*
 * Builds an A4 landscape PDF of one exercice's forecast budget with QuestPDF. Generate reads the
 * exercice, its établissement, its services and its recettes from the repositories. BuildBloc
 * turns each service into a Bloc of sorted receipt and expense lines, and Generate sums the
 * receipts by origin. A single page template then stacks the unfinished-distribution alert, the
 * general synthesis, one distribution table per ventilated receipt, and one section per non-empty
 * service. The Cell, HCell, TCell and Align helpers give every table the same styling, and no
 * state is kept between calls.
 */
using ScolarBudget.Data;
using ScolarBudget.UI;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ScolarBudget.Reporting;

/// <summary>
/// Génération du budget prévisionnel en PDF (QuestPDF).
/// Document A4 paysage : alerte de répartition, synthèse détaillée (recettes par origine,
/// répartition par service), puis le budget de chaque service (recettes et dépenses).
/// </summary>
internal static class PdfReport
{
    /// <summary>
    /// Hex colour strings shared by all the drawing helpers; GreenCol and RedCol mark balanced and
    /// unbalanced services and the distribution alert.
    /// </summary>
    private const string Accent = "#15577d";
    private const string HeadBg = "#eef1f4";
    private const string BorderCol = "#c9d0d8";
    private const string Muted = "#5c6a78";
    private const string GreenCol = "#1e7d3a";
    private const string RedCol = "#b32020";

    /// <summary>
    /// Ventilee is true when the line is this service's share of a distributed receipt, and
    /// ServiceSection appends "(v.)" to its origin.
    /// </summary>
    private sealed record RecLine(string Domaine, string Activite, string Origine, string Compte, double Montant, bool Ventilee);
    /// <summary>
    /// Finance is an already-formatted funding label; Prelevement marks a draw on the working
    /// capital fund.
    /// </summary>
    private sealed record DepLine(string Domaine, string Activite, string Finance, double Montant, bool Prelevement);

    /// <summary>
    /// Groups one service with its lines; the totals are computed again by summing on every access,
    /// not cached.
    /// </summary>
    private sealed class Bloc
    {
        public required Service Service { get; init; }
        public required List<RecLine> Recettes { get; init; }
        public required List<DepLine> Depenses { get; init; }
        public double TotalRec => Recettes.Sum(r => r.Montant);
        public double TotalDep => Depenses.Sum(d => d.Montant);
        public double Prelevement => Depenses.Where(d => d.Prelevement).Sum(d => d.Montant);
        /// <summary>
        /// Working-capital draws count as funding, so they are removed from expenses before
        /// comparing, within half a cent. Example: receipts 900, expenses 1000, of which 100 is a
        /// draw, gives 900 against 900, which is balanced.
        /// </summary>
        public bool Equilibre => Math.Abs(TotalRec - (TotalDep - Prelevement)) < 0.005;
    }

    public static void Generate(long exerciceId, string path)
    {
        // A missing exercice or établissement throws before any PDF is written.
        var exercice = ExerciceRepository.GetById(exerciceId) ?? throw new InvalidOperationException("Exercice introuvable.");
        var etab = EtablissementRepository.GetById(exercice.EtablissementId) ?? throw new InvalidOperationException("Établissement introuvable.");
        var services = ServiceRepository.GetByExercice(exerciceId);
        // Indexed by Id so BuildBloc can find the receipt that funds each expense; ToDictionary
        // throws if two receipts share an Id.
        var recettesById = RecetteRepository.GetByExercice(exerciceId).ToDictionary(r => r.Id);

        // BuildBloc queries the repositories for every service, so the number of queries grows
        // with the number of services.
        var blocs = services.Select(s => BuildBloc(s, recettesById)).ToList();
        // Sorted by origin, then domain, both ignoring case, with a null domain sorted as empty;
        // the same list feeds both the alert and the distribution tables.
        var ventilees = RecetteRepository.GetVentilees(exerciceId)
            .OrderBy(r => r.Origine, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.Domaine ?? "", StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Summed from the service lines, so a distributed receipt contributes only the shares
        // activated in services, not its full total. Keys use the dictionary's default
        // case-sensitive comparison.
        var parOrigine = new Dictionary<string, double>();
        foreach (var b in blocs)
            foreach (var r in b.Recettes)
                parOrigine[r.Origine] = parOrigine.GetValueOrDefault(r.Origine) + r.Montant;

        // Built from the same lines as parOrigine, so it equals the "Recettes par origine" total.
        var totalRec = blocs.Sum(b => b.TotalRec);
        var totalDep = blocs.Sum(b => b.TotalDep);
        // State aid is any origin whose label contains "État", ignoring case. Local-authority aid
        // is exactly "DGF" or any label containing "collectivité". An origin that matches both
        // rules is counted in both figures.
        double aidesEtat = parOrigine.Where(kv => kv.Key.Contains("État", StringComparison.OrdinalIgnoreCase)).Sum(kv => kv.Value);
        double aidesColl = parOrigine.Where(kv => kv.Key == "DGF" || kv.Key.Contains("collectivité", StringComparison.OrdinalIgnoreCase)).Sum(kv => kv.Value);

        // A single page template; QuestPDF flows the content column over as many pages as needed
        // and repeats the header and footer on each one.
        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(28);
                page.DefaultTextStyle(t => t.FontSize(9).FontColor("#1c2733").FontFamily("Segoe UI"));

                page.Header().Element(h => Header(h, etab, exercice));
                page.Footer().Element(Footer);

                page.Content().PaddingVertical(8).Column(col =>
                {
                    col.Spacing(16);
                    // Sections appear in this order: the alert first, then the synthesis, then the
                    // distribution tables, then the services.
                    AlerteRepartition(col, ventilees);
                    Synthese(col, totalRec, totalDep, aidesEtat, aidesColl, parOrigine, blocs);
                    VentileesParService(col, services, ventilees);
                    foreach (var b in blocs)
                    {
                        // A service with no lines gets no section of its own but still appears in
                        // the synthesis table.
                        if (b.Recettes.Count == 0 && b.Depenses.Count == 0) continue;
                        // Each service section starts on a new page.
                        col.Item().PageBreak();
                        ServiceSection(col, b);
                    }
                });
            });
        }).GeneratePdf(path);
    }

    /// <summary>
    /// Affected receipts count at their full amount. Each ventilated receipt of the exercice is
    /// added only when it is activated for this service, at the amount distributed to it, or 0 if
    /// none is recorded.
    /// </summary>
    private static Bloc BuildBloc(Service s, Dictionary<long, Recette> recettesById)
    {
        var recettes = new List<RecLine>();
        foreach (var r in RecetteRepository.GetAffecteesByService(s.Id))
            recettes.Add(new RecLine(r.Domaine ?? "", r.CodeActivite ?? "", r.Origine, r.CompteComptable ?? "", r.MontantTotal, false));
        // The exercice's ventilated receipts are fetched again for every service.
        foreach (var r in RecetteRepository.GetVentilees(s.ExerciceId))
        {
            if (!RecetteVentilationRepository.IsActivated(r.Id, s.Id)) continue;
            recettes.Add(new RecLine(r.Domaine ?? "", r.CodeActivite ?? "", r.Origine, r.CompteComptable ?? "",
                RecetteVentilationRepository.GetMontant(r.Id, s.Id) ?? 0, true));
        }

        var depenses = new List<DepLine>();
        foreach (var d in DepenseRepository.GetByService(s.Id))
        {
            // The funding label is the draw text for a working-capital draw. Otherwise it is the
            // linked receipt's origin, followed by " — domain" when a domain exists. It is an em
            // dash when there is no receipt Id or the Id is not among this exercice's receipts.
            string fin = d.EstPrelevementFdr
                ? "Prélèvement sur fonds de roulement"
                : (d.RecetteId.HasValue && recettesById.TryGetValue(d.RecetteId.Value, out var r)
                    ? r.Origine + (string.IsNullOrEmpty(r.Domaine) ? "" : " — " + r.Domaine)
                    : "—");
            depenses.Add(new DepLine(d.Domaine ?? "", d.CodeActivite ?? "", fin, d.Montant, d.EstPrelevementFdr));
        }

        // Both lists are sorted by domain, then activity, ignoring case. OrderBy is stable, so
        // tied receipts keep their insertion order, with affected receipts before ventilated ones.
        return new Bloc
        {
            Service = s,
            Recettes = recettes.OrderBy(r => r.Domaine, StringComparer.OrdinalIgnoreCase).ThenBy(r => r.Activite, StringComparer.OrdinalIgnoreCase).ToList(),
            Depenses = depenses.OrderBy(d => d.Domaine, StringComparer.OrdinalIgnoreCase).ThenBy(d => d.Activite, StringComparer.OrdinalIgnoreCase).ToList()
        };
    }

    private static void Header(IContainer c, Etablissement etab, Exercice ex)
    {
        c.BorderBottom(2).BorderColor(Accent).PaddingBottom(8).Row(row =>
        {
            row.RelativeItem().Column(col =>
            {
                col.Item().Text($"Budget prévisionnel {ex.Annee}").FontSize(17).Bold().FontColor(Accent);
                col.Item().Text(etab.Intitule).FontSize(11);
                // The UAI and the address are appended only when not blank, each after a
                // middle-dot separator.
                col.Item().Text(etab.Nature + (string.IsNullOrWhiteSpace(etab.Uai) ? "" : "  ·  UAI " + etab.Uai)
                    + (string.IsNullOrWhiteSpace(etab.Adresse) ? "" : "  ·  " + etab.Adresse))
                    .FontSize(8).FontColor(Muted);
            });
            // A fixed 180-point right-hand column that lists only the officers whose names are
            // filled in.
            row.ConstantItem(180).AlignRight().Column(col =>
            {
                if (!string.IsNullOrWhiteSpace(etab.Ordonnateur))
                    col.Item().Text("Ordonnateur : " + etab.Ordonnateur).FontSize(8).FontColor(Muted);
                if (!string.IsNullOrWhiteSpace(etab.SecretaireGeneral))
                    col.Item().Text("Secrétaire général : " + etab.SecretaireGeneral).FontSize(8).FontColor(Muted);
            });
        });
    }

    private static void Footer(IContainer c)
    {
        c.BorderTop(1).BorderColor(BorderCol).PaddingTop(4).Row(row =>
        {
            row.RelativeItem().Text("Scolar Budget — document préparatoire").FontSize(7).FontColor(Muted);
            // The current page and the page count are filled in by QuestPDF at layout time, which
            // gives "Page 2 / 5".
            row.RelativeItem().AlignRight().Text(t =>
            {
                t.Span("Page ").FontSize(7).FontColor(Muted);
                t.CurrentPageNumber().FontSize(7).FontColor(Muted);
                t.Span(" / ").FontSize(7).FontColor(Muted);
                t.TotalPages().FontSize(7).FontColor(Muted);
            });
        });
    }

    /// <summary>
    /// Renders the four headline figures, the receipt breakdown by origin and the balance status of
    /// every service.
    /// </summary>
    private static void Synthese(ColumnDescriptor col, double totalRec, double totalDep, double aidesEtat, double aidesColl,
        Dictionary<string, double> parOrigine, List<Bloc> blocs)
    {
        col.Item().Text("Synthèse générale").FontSize(13).Bold().FontColor(Accent);

        col.Item().Row(row =>
        {
            row.Spacing(10);
            // Each Stat call takes an equal share of the row width.
            Stat(row, "Total des recettes", Money.Format(totalRec));
            Stat(row, "Total des dépenses", Money.Format(totalDep));
            Stat(row, "Aides de l'État", Money.Format(aidesEtat));
            Stat(row, "Aides de la collectivité", Money.Format(aidesColl));
        });

        col.Item().PaddingTop(4).Text("Recettes par origine").Bold();
        col.Item().Table(t =>
        {
            t.ColumnsDefinition(c => { c.RelativeColumn(3); c.RelativeColumn(1); c.RelativeColumn(1); });
            t.Header(h =>
            {
                HCell(h.Cell(), "Origine");
                HCell(h.Cell(), "Montant", right: true);
                HCell(h.Cell(), "Part", right: true);
            });
            // Shares are taken against the sum of all origins. Example: 300 out of 1200 shows
            // "25.0 %".
            var total = parOrigine.Values.Sum();
            // Origins are listed from the largest amount down.
            foreach (var kv in parOrigine.OrderByDescending(kv => kv.Value))
            {
                Cell(t.Cell(), kv.Key);
                Cell(t.Cell(), Money.Format(kv.Value), right: true);
                // When the total is not positive, a dash is shown instead of dividing by zero.
                Cell(t.Cell(), total > 0 ? $"{kv.Value / total * 100:0.0} %" : "—", right: true);
            }
            TCell(t.Cell(), "Total des recettes");
            TCell(t.Cell(), Money.Format(total), right: true);
            TCell(t.Cell(), "100 %", right: true);
        });

        col.Item().PaddingTop(4).Text("Répartition par service").Bold();
        col.Item().Table(t =>
        {
            t.ColumnsDefinition(c => { c.RelativeColumn(3); c.RelativeColumn(1); c.RelativeColumn(1); c.RelativeColumn(1); });
            t.Header(h =>
            {
                HCell(h.Cell(), "Service");
                HCell(h.Cell(), "Recettes", right: true);
                HCell(h.Cell(), "Dépenses", right: true);
                HCell(h.Cell(), "Équilibre");
            });
            // Every service is listed, including those skipped later for having no lines.
            foreach (var b in blocs)
            {
                Cell(t.Cell(), b.Service.Abreviation + " — " + b.Service.Intitule);
                Cell(t.Cell(), Money.Format(b.TotalRec), right: true);
                Cell(t.Cell(), Money.Format(b.TotalDep), right: true);
                // Written inline instead of through Cell so the status text can be coloured green
                // or red.
                t.Cell().BorderBottom(1).BorderColor(BorderCol).Padding(4)
                    .Text(b.Equilibre ? "équilibré" : "déséquilibré").FontColor(b.Equilibre ? GreenCol : RedCol);
            }
        });
    }

    /// <summary>
    /// The amount left for each ventilated receipt is its total minus the amount already
    /// distributed. Example: 1000 with 750 distributed leaves 250. Only amounts above half a cent
    /// count, so fully distributed or over-distributed receipts are left out.
    /// </summary>
    private static void AlerteRepartition(ColumnDescriptor col, List<Recette> ventilees)
    {
        // Bilan d'équilibrage : recettes restant à répartir dans les services
        var manques = ventilees
            .Select(r => (Recette: r, Reste: r.MontantTotal - RecetteVentilationRepository.SommeRepartie(r.Id)))
            .Where(x => x.Reste > 0.005)
            .ToList();
        // Nothing is rendered when every receipt is fully distributed.
        if (manques.Count == 0) return;

        double total = manques.Sum(x => x.Reste);
        col.Item().Border(1.5f).BorderColor(RedCol).Background("#f6e7e7").Padding(10).Column(inner =>
        {
            inner.Item().Text($"⚠  Recettes non intégralement réparties — {Money.Format(total)} restant à répartir")
                .FontSize(11).Bold().FontColor(RedCol);
            inner.Item().PaddingTop(3).Text("Répartissez ces montants dans les services concernés avant de présenter le budget.")
                .FontSize(8.5f).FontColor(RedCol);
            // The tuple is deconstructed in the loop header; the domain is added in parentheses
            // only when it is present.
            foreach (var (manque, reste) in manques)
                inner.Item().PaddingTop(2).Text($"•  {manque.Origine}{(string.IsNullOrEmpty(manque.Domaine) ? "" : " (" + manque.Domaine + ")")} : "
                    + $"reste à répartir {Money.Format(reste)} sur {Money.Format(manque.MontantTotal)}").FontSize(8.5f).FontColor(RedCol);
        });
    }

    /// <summary>
    /// Draws one table per ventilated receipt, listing the services where it is activated with a
    /// positive amount.
    /// </summary>
    private static void VentileesParService(ColumnDescriptor col, List<Service> services, List<Recette> ventilees)
    {
        foreach (var v in ventilees)
        {
            var rows = services.Where(s => RecetteVentilationRepository.IsActivated(v.Id, s.Id))
                .Select(s => (Service: s, Montant: RecetteVentilationRepository.GetMontant(v.Id, s.Id) ?? 0))
                .Where(x => x.Montant > 0).ToList();
            // A receipt with no positive share in any service gets no table.
            if (rows.Count == 0) continue;

            double sum = rows.Sum(x => x.Montant);
            double total = v.MontantTotal;
            // ShowEntire keeps the title and its table together on one page.
            col.Item().PaddingTop(4).ShowEntire().Column(box =>
            {
                box.Item().Text("Répartition de la " + v.Origine + " dans le budget").Bold();
                box.Item().PaddingTop(4).Table(t =>
                {
                    t.ColumnsDefinition(c => { c.RelativeColumn(3); c.RelativeColumn(1); c.RelativeColumn(1); });
                    t.Header(h =>
                    {
                        HCell(h.Cell(), "Service");
                        HCell(h.Cell(), "Montant", right: true);
                        HCell(h.Cell(), "Part", right: true);
                    });
                    foreach (var r in rows)
                    {
                        Cell(t.Cell(), r.Service.Abreviation + " — " + r.Service.Intitule);
                        Cell(t.Cell(), Money.Format(r.Montant), right: true);
                        // Shares are taken against the receipt's full total, not against the
                        // distributed sum. Example: 600 of a 1000 receipt shows "60.0 %", and the
                        // total row stays under 100 % while part of the receipt is undistributed.
                        Cell(t.Cell(), total > 0 ? $"{r.Montant / total * 100:0.0} %" : "—", right: true);
                    }
                    TCell(t.Cell(), "Total réparti");
                    TCell(t.Cell(), Money.Format(sum), right: true);
                    TCell(t.Cell(), total > 0 ? $"{sum / total * 100:0.0} %" : "—", right: true);
                });
            });
        }
    }

    /// <summary>
    /// One boxed figure, with a small muted label above a large bold value.
    /// </summary>
    private static void Stat(RowDescriptor row, string label, string value)
    {
        row.RelativeItem().Border(1).BorderColor(BorderCol).Padding(8).Column(col =>
        {
            col.Item().Text(label).FontSize(7.5f).FontColor(Muted);
            col.Item().Text(value).FontSize(12).Bold();
        });
    }

    /// <summary>
    /// Renders one service: a title bar with its totals, the receipt and expense tables side by
    /// side, and an optional note on working-capital draws.
    /// </summary>
    private static void ServiceSection(ColumnDescriptor col, Bloc b)
    {
        col.Item().PaddingTop(6).Column(inner =>
        {
            inner.Item().Background(HeadBg).Border(1).BorderColor(BorderCol).Padding(6).Row(row =>
            {
                row.RelativeItem().Text(b.Service.Abreviation + " — " + b.Service.Intitule)
                    .FontSize(11).Bold().FontColor(Accent);
                // A fixed 260-point area keeps the totals right-aligned beside the title.
                row.ConstantItem(260).AlignRight().Text(t =>
                    t.Span("Recettes " + Money.Format(b.TotalRec) + "  ·  Dépenses " + Money.Format(b.TotalDep)).FontSize(8));
            });

            inner.Item().PaddingTop(6).Row(row =>
            {
                row.Spacing(10);
                // Receipts and expenses each take half of the row width.
                row.RelativeItem().Column(rc =>
                {
                    rc.Item().Text("Recettes").Bold().FontSize(9);
                    rc.Item().Table(t =>
                    {
                        t.ColumnsDefinition(c =>
                        {
                            c.RelativeColumn(1); c.RelativeColumn(1); c.RelativeColumn(1.5f); c.RelativeColumn(1); c.RelativeColumn(1.2f);
                        });
                        t.Header(h =>
                        {
                            HCell(h.Cell(), "Domaine"); HCell(h.Cell(), "Activité"); HCell(h.Cell(), "Origine");
                            HCell(h.Cell(), "Compte"); HCell(h.Cell(), "Montant", right: true);
                        });
                        // An empty table still gets a dash row; the 5 must match the number of
                        // columns defined above.
                        if (b.Recettes.Count == 0) EmptyRow(t, 5);
                        foreach (var r in b.Recettes)
                        {
                            Cell(t.Cell(), Dash(r.Domaine)); Cell(t.Cell(), Dash(r.Activite));
                            Cell(t.Cell(), r.Origine + (r.Ventilee ? " (v.)" : "")); Cell(t.Cell(), Dash(r.Compte));
                            Cell(t.Cell(), Money.Format(r.Montant), right: true);
                        }
                        // Blank total cells push the amount into the last column, so the number of
                        // cells must equal the column count.
                        TCell(t.Cell(), "Total"); TCell(t.Cell(), ""); TCell(t.Cell(), ""); TCell(t.Cell(), "");
                        TCell(t.Cell(), Money.Format(b.TotalRec), right: true);
                    });
                });

                row.RelativeItem().Column(dc =>
                {
                    dc.Item().Text("Dépenses").Bold().FontSize(9);
                    dc.Item().Table(t =>
                    {
                        t.ColumnsDefinition(c => { c.RelativeColumn(1); c.RelativeColumn(1); c.RelativeColumn(1.6f); c.RelativeColumn(1.4f); });
                        t.Header(h =>
                        {
                            HCell(h.Cell(), "Domaine"); HCell(h.Cell(), "Activité"); HCell(h.Cell(), "Financée par");
                            HCell(h.Cell(), "Montant", right: true);
                        });
                        // The 4 matches the four expense columns.
                        if (b.Depenses.Count == 0) EmptyRow(t, 4);
                        foreach (var d in b.Depenses)
                        {
                            Cell(t.Cell(), Dash(d.Domaine)); Cell(t.Cell(), Dash(d.Activite)); Cell(t.Cell(), d.Finance);
                            Cell(t.Cell(), Money.Format(d.Montant), right: true);
                        }
                        TCell(t.Cell(), "Total"); TCell(t.Cell(), ""); TCell(t.Cell(), ""); TCell(t.Cell(), Money.Format(b.TotalDep), right: true);
                    });
                });
            });

            // The note appears only when draws exceed half a cent, and it says "budget équilibré"
            // only when the Bloc is balanced.
            if (b.Prelevement > 0.005)
            {
                inner.Item().PaddingTop(3).Text("Dont prélèvement sur fonds de roulement : " + Money.Format(b.Prelevement)
                    + (b.Equilibre ? " (budget équilibré)." : ".")).FontSize(8).FontColor(Muted);
            }
        });
    }

    /// <summary>
    /// Header cell style: shaded background, muted bold text and a darker bottom rule.
    /// </summary>
    private static void HCell(IContainer c, string text, bool right = false) =>
        Align(c.Background(HeadBg).BorderBottom(1).BorderColor(BorderCol).Padding(4), right).Text(text).FontSize(8).Bold().FontColor(Muted);

    /// <summary>
    /// Body cell style: a light bottom rule between rows.
    /// </summary>
    private static void Cell(IContainer c, string text, bool right = false) =>
        Align(c.BorderBottom(1).BorderColor(HeadBg).Padding(4), right).Text(text).FontSize(8.5f);

    /// <summary>
    /// Total row style: a light grey background, a top rule and bold text.
    /// </summary>
    private static void TCell(IContainer c, string text, bool right = false) =>
        Align(c.Background("#f4f6f8").BorderTop(1).BorderColor(BorderCol).Padding(4), right).Text(text).FontSize(8.5f).Bold();

    /// <summary>
    /// Right alignment has to be applied to the container before Text is called; otherwise the
    /// container is returned unchanged.
    /// </summary>
    private static IContainer Align(IContainer c, bool right) => right ? c.AlignRight() : c;

    /// <summary>
    /// Fills one row with a dash in the first cell and blanks in the others; cols must equal the
    /// table's column count or the next rows shift.
    /// </summary>
    private static void EmptyRow(TableDescriptor t, int cols)
    {
        for (int i = 0; i < cols; i++)
            Cell(t.Cell(), i == 0 ? "—" : "");
    }

    /// <summary>
    /// Null, empty or whitespace values are shown as an em dash.
    /// </summary>
    private static string Dash(string s) => string.IsNullOrWhiteSpace(s) ? "—" : s;
}
