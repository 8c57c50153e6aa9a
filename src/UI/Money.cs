/*
 * Formats amounts as French two-decimal text with a euro sign, and parses typed amounts back in
 * either French or dot-decimal form.
 */
using System.Globalization;

namespace ScolarBudget.UI;

internal static class Money
{
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");

    public static string Format(double value) =>
        value.ToString("N2", Fr) + " €";

    public static bool TryParse(string? text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        string t = text.Replace("€", "").Replace(" ", "").Replace("\u00A0", "").Trim();
        if (double.TryParse(t, NumberStyles.Any, Fr, out value)) return true;
        // Text the French parse rejects is retried with commas turned into dots under invariant
        // culture, so 12.5 is accepted too.
        return double.TryParse(t.Replace(',', '.'), NumberStyles.Any,
            CultureInfo.InvariantCulture, out value);
    }
}
