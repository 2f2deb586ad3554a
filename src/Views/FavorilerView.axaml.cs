/*
 * Loads the favorites list from the API endpoint and shows each entry as a card in the left panel.
 * YukleAsync runs on Loaded and on the refresh click: it clears the panel, sets the status text,
 * builds one card per array element through KartYap and reports the count or the error. A shared
 * counter lets only the newest load touch the UI. KartYap picks the icon and text lines from "tur"
 * and the "bilgi" object, and wires a click to Govde.Yukle only for part entries with a positive
 * record id. Al resolves every brush from the current theme.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

/// <summary>Favoriler listesi — sol kayıt listesi + sağ "Parça Detay" gövdesi.</summary>
public partial class FavorilerView : UserControl
{
    /// <summary>
    /// Example: load 1 is still waiting when a refresh starts load 2; load 1 then returns with
    /// benim = 1 ≠ 2 and leaves the panel alone.
    /// </summary>
    private int _yuklemeNo;   // her yüklemede artar; eskimiş cevaplar atılır

    public FavorilerView()
    {
        InitializeComponent();
        Loaded += async (_, __) => await YukleAsync();
    }

    private IBrush Al(string anahtar)
    {
        // Looks the key up for the control's active theme variant, so colors follow the theme; a
        // missing key or a non-brush resource falls back to gray.
        if (Avalonia.Application.Current?.TryFindResource(anahtar, ActualThemeVariant, out var r) == true && r is IBrush b) return b;
        return Brushes.Gray;
    }

    private async Task YukleAsync()
    {
        // The number is taken before the panel is cleared, so this call owns every later UI change
        // until another load starts.
        var benim = ++_yuklemeNo;
        PnListe.Children.Clear();
        TxDurum.Text = "Yükleniyor…";
        TxDurum.Foreground = Al("BrMetin2");
        try
        {
            var j = await ApiClient.Instance.GetAsync("/v1/favori-liste");
            if (benim != _yuklemeNo) return; // bu arada liste yeniden istendi
            // A response without "sonuc" throws here and ends up in the catch as an error message.
            var arr = j.GetProperty("sonuc");
            int n = 0;
            foreach (var it in arr.EnumerateArray())
            {
                var tur = it.GetProperty("tur").GetString() ?? "";
                // A missing or non-numeric kayit_id becomes 0, which leaves the card without a
                // click handler.
                long kid = it.TryGetProperty("kayit_id", out var k) && k.ValueKind == JsonValueKind.Number ? k.GetInt64() : 0;
                string etiket = it.TryGetProperty("etiket", out var e) ? e.GetString() ?? "" : "";
                // Without "bilgi" the default element has kind Undefined, so KartYap keeps the "?"
                // title.
                var bilgi = it.TryGetProperty("bilgi", out var b) ? b : default;
                PnListe.Children.Add(KartYap(tur, kid, etiket, bilgi));
                n++;
            }
            TxDurum.Text = n == 0 ? "Henüz favori yok — parça detayında ⭐ ile ekleyin." : $"{n} kayıt";
        }
        catch (Exception ex)
        {
            // A stale failure is dropped as well, so it cannot overwrite a newer load's result.
            if (benim != _yuklemeNo) return;
            TxDurum.Text = "Hata: " + ex.Message;
            TxDurum.Foreground = Al("BrHata");
        }
    }

    /// <summary>
    /// async void is the event-handler form; YukleAsync catches fetch and parse errors itself.
    /// </summary>
    private async void YenileTikla(object? s, RoutedEventArgs e)
    {
        await YukleAsync();
    }

    /// <summary>Favori satırı için sol listede bir kart (ikon + başlık + alt satır).</summary>
    private Border KartYap(string tur, long kid, string etiket, JsonElement bilgi)
    {
        // varsayılan göstergeler
        string ikon = tur == "parca" ? "🔧" : tur == "arac" ? "🚗" : tur == "marka" ? "🏭" : "⭐";
        // "?" stays when "bilgi" is not an object or "tur" is none of the three known kinds.
        string ust = "?";
        string alt = "";
        if (bilgi.ValueKind == JsonValueKind.Object)
        {
            if (tur == "parca")
            {
                // A missing field becomes an empty string; e.g. only parca_no "123" gives the
                // title " 123".
                ust = (bilgi.TryGetProperty("marka", out var m) ? m.GetString() : "") + " " + (bilgi.TryGetProperty("parca_no", out var p) ? p.GetString() : "");
                alt = bilgi.TryGetProperty("ad", out var a) ? a.GetString() ?? "" : "";
            }
            else if (tur == "arac")
            {
                ust = bilgi.TryGetProperty("tam_ad", out var v) ? v.GetString() ?? "?" : "?";
            }
            else if (tur == "marka")
            {
                ust = bilgi.TryGetProperty("ad", out var v) ? v.GetString() ?? "?" : "?";
            }
        }

        var kart = new Border
        {
            Background = Al("BrYuzey"),
            BorderBrush = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(10),
            Padding = new Avalonia.Thickness(14, 12),
            Margin = new Avalonia.Thickness(0, 0, 0, 8),
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        // The Auto column holds the fixed 36-pixel icon box and the star column takes the
        // remaining width for the text.
        var sol = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        var ikonKutu = new Border
        {
            Background = Al("BrAnaSis"),
            CornerRadius = new Avalonia.CornerRadius(8),
            Width = 36,
            Height = 36,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Child = new TextBlock { Text = ikon, FontSize = 16, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
        };
        sol.Children.Add(ikonKutu);
        var metin = new StackPanel { [Grid.ColumnProperty] = 1, Margin = new Avalonia.Thickness(12, 0, 0, 0), Spacing = 2 };
        metin.Children.Add(
            new TextBlock { Text = ust, FontSize = 13.5, FontWeight = FontWeight.SemiBold, Foreground = Al("BrMetin"), }
        );
        // The subtitle and the label line are added only when they have text, so cards can have
        // one to three lines.
        if (!string.IsNullOrEmpty(alt)) metin.Children.Add(new TextBlock { Text = alt, FontSize = 11, Foreground = Al("BrMetin2"), TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
        if (!string.IsNullOrEmpty(etiket)) metin.Children.Add(new TextBlock { Text = "🏷 " + etiket, FontSize = 10.5, Foreground = Al("BrMetin3") });
        sol.Children.Add(metin);
        kart.Child = sol;

        // Parça kaydıysa detaya açılabilirlik
        if (tur == "parca" && kid > 0)
        {
            // Only this case makes the card clickable, and the hover background swap matches that.
            kart.PointerReleased += async (_, __) => await Govde.Yukle(kid);
            kart.PointerEntered += (_, __) => kart.Background = Al("BrYuzey2");
            kart.PointerExited += (_, __) => kart.Background = Al("BrYuzey");
        }
        return kart;
    }
}
