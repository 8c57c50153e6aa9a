using ScolarBudget.Data;
using ScolarBudget.UI;

namespace ScolarBudget;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        // Data/scolarbudget.db à côté de l'exécutable, créé ou mis à jour au démarrage.
        Database.Initialize();
        Application.Run(new MainForm());
    }
}
