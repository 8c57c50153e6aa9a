namespace ScolarBudget.UI;

/// <summary>Point de couture unique entre la fenêtre principale et les écrans.</summary>
internal sealed class ShellContext
{
    /// <summary>
    /// All three members are required, so a context cannot be built without session, refresh and
    /// navigation.
    /// </summary>
    public required Session Session { get; init; }
    public required Action RefreshShell { get; init; }
    public required Action<string, bool> Navigate { get; init; }
}
