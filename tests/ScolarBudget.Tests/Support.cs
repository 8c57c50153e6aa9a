using ScolarBudget.Data;
using ScolarBudget.UI;
using ScolarBudget.UI.Controls;

namespace ScolarBudget.Tests;

/// <summary>Each test works on a new database file of its own.</summary>
public abstract class DbTest : IDisposable
{
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "sb-" + Guid.NewGuid().ToString("N"));

    protected DbTest()
    {
        Directory.CreateDirectory(Dir);
        Database.InitializeAt(Path.Combine(Dir, "scolarbudget.db"));
    }

    public void Dispose()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    internal static Etablissement Etablissement(string intitule = "Collège Les Tilleuls", string? uai = "0123456A")
    {
        var e = new Etablissement { Intitule = intitule, Uai = uai };
        e.Id = EtablissementRepository.Insert(e);
        return e;
    }

    /// <summary>A year with the default services, as AnneeView creates a blank one.</summary>
    internal static Exercice Exercice(long etablissementId, int annee = 2026)
    {
        var x = new Exercice { EtablissementId = etablissementId, Annee = annee };
        x.Id = ExerciceRepository.Insert(x);
        ServiceDefaults.EnsureSeeded(x.Id);
        return x;
    }

    internal static Service Service(long exerciceId, string abr) =>
        ServiceRepository.FindByAbreviation(exerciceId, abr)!;

    /// <summary>The main window as Program starts it, shown so that its buttons can be clicked.</summary>
    internal static MainForm Start()
    {
        var form = new MainForm();
        form.Show();
        return form;
    }

    internal static IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => All(c).Prepend(c));

    internal static T Find<T>(Control root) where T : Control => All(root).OfType<T>().Single();

    internal static NavItem Nav(Form form, string label) => All(form).OfType<NavItem>().Single(n => n.LabelText == label);

    internal static void Click(Control root, string text) =>
        All(root).OfType<Button>().Single(b => b.Text == text && b.Visible).PerformClick();

    internal static Label Label(Control root, string start) =>
        All(root).OfType<Label>().First(l => l.Text.StartsWith(start));

    /// <summary>
    /// Runs <paramref name="action"/> while answering the modal windows it opens, one responder
    /// each, in order: what a user would type and click in them.
    /// </summary>
    internal static void Answering(Action action, params Action<Form>[] responders)
    {
        var queue = new Queue<Action<Form>>(responders);
        Form? last = null;
        var deadline = DateTime.Now.AddSeconds(20);
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            // A window is answered again when it is back on top after another one closed.
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            // A window nobody answers is closed in the end, so that a failing test does not hang.
            if (top is not null && DateTime.Now > deadline) top.DialogResult = DialogResult.Cancel;
            if (top is null || top == last || queue.Count == 0) return;
            last = top;
            // Run from the window's message loop rather than inside Tick, so that a window it
            // opens in turn is answered too.
            var respond = queue.Dequeue();
            top.BeginInvoke(new Action(() => respond(top)));
        };
        timer.Start();
        action();
        Assert.Empty(queue);
    }

    /// <summary>Closes a message box with the given answer.</summary>
    internal static Action<Form> Reply(DialogResult result) => box => box.DialogResult = result;

    /// <summary>The input under the field label <paramref name="label"/> (Ui.Field).</summary>
    internal static Control Input(Control root, string label)
    {
        var l = All(root).OfType<Label>().First(x => x.Text == label);
        return l.Parent!.Controls.Cast<Control>().Single(c => c != l);
    }

    /// <summary>A click on a sidebar entry, as the mouse gives it.</summary>
    internal static void ClickNav(Form form, string label) =>
        typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(Nav(form, label), new object[] { EventArgs.Empty });
}
