/*
 * Reads a JSON response root and, only when meta.audit.calisiyor is the JSON literal true and
 * meta.audit.not holds non-blank text, builds a bordered card with an icon and the wrapped
 * message. It then inserts that card as the first child of the given panel. Colors come from
 * application resources for the panel's theme, with fixed hex colors as fallback.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// meta.audit.calisiyor doğruysa meta.audit.not metnini
/// hedef panelin en üstüne bilgi bandı olarak ekler.
/// </summary>
public static class AuditBanner
{
    public static void EkleUstune(Panel hedef, JsonElement kokYanit)
    {
        if (!kokYanit.TryGetProperty("meta", out var meta)) return;
        if (!meta.TryGetProperty("audit", out var audit)) return;
        // Only a JSON true passes, so a string "true" or the number 1 shows no banner.
        if (!audit.TryGetProperty("calisiyor", out var c) || c.ValueKind != JsonValueKind.True) return;
        // A missing "not" property or a JSON null yields an empty message, which the next check
        // rejects.
        var mesaj = audit.TryGetProperty("not", out var n) ? n.GetString() ?? "" : "";
        if (string.IsNullOrWhiteSpace(mesaj)) return;

        var tema = hedef?.ActualThemeVariant;
        var arkaPlan = Firca("BrAnaSis", tema) ?? new SolidColorBrush(Color.Parse("#EEF2FF"));
        var kenar = Firca("BrAna", tema) ?? new SolidColorBrush(Color.Parse("#4F46E5"));
        var metin = Firca("BrMetin", tema) ?? new SolidColorBrush(Color.Parse("#0F172A"));

        var simge = new TextBlock { Text = "📡", FontSize = 18, VerticalAlignment = VerticalAlignment.Top,
            Margin = new Avalonia.Thickness(0, 0, 10, 0) };
        Grid.SetColumn(simge, 0);
        var metinEt = new TextBlock
        {
            Text = mesaj, Foreground = metin, FontSize = 12.5, LineHeight = 18, TextWrapping = TextWrapping.Wrap
        };
        Grid.SetColumn(metinEt, 1);

        var izgara = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        izgara.Children.Add(simge);
        izgara.Children.Add(metinEt);

        var kart = new Border
        {
            Background = arkaPlan, BorderBrush = kenar, BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(10), Padding = new Avalonia.Thickness(14, 10),
            Margin = new Avalonia.Thickness(0, 0, 0, 10), Child = izgara
        };
        // Index 0 puts the card above existing children, and each call adds another card.
        hedef.Children.Insert(0, kart);
    }

    /// <summary>
    /// Yields null when there is no current application, the key is absent or the resource is not a
    /// brush, so the caller's fallback applies.
    /// </summary>
    private static IBrush? Firca(string anahtar, ThemeVariant? tema) =>
        Application.Current is { } app
        && app.TryFindResource(anahtar, tema, out var obj)
        && obj is IBrush fr ? fr : null;
}
