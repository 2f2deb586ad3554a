/*
 * A quick-search panel: the user types a code, the search kind is picked or guessed, the shared
 * ApiClient is queried, and the replies become clickable cards in PnSonuc with a status line in
 * TxDurum. Both the Enter key and AraTikla go through AraAsync. AraAsync bumps a counter so that a
 * late reply from an older search is dropped. VIN searches use their own endpoint and build
 * vehicle cards in VinKart, whose double-tap opens AracParcaWindow. Other searches build part
 * cards in ParcaKart, whose click passes the part id to Govde.Yukle. Every colour comes from theme
 * resources through Al.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public partial class HizliAramaView : UserControl
{
    /// <summary>
    /// These strings are compared literally in AraAsync ("Otomatik", "OEM No", "VIN (Şase)"), so
    /// renaming an entry changes which endpoint is used. Index 0 is the default and means
    /// auto-detect.
    /// </summary>
    private static readonly string[] _turler = { "Otomatik", "Parça No", "OEM No", "VIN (Şase)" };
    private int _aramaNo;   // her aramada artar; eskimiş cevaplar atılır

    public HizliAramaView()
    {
        InitializeComponent();
        // AraAsync reads SelectedItem first and falls back to Text, so the default set here still
        // counts as "Otomatik".
        CbTur.ItemsSource = _turler;
        CbTur.Text = _turler[0];
        // Enter runs the same search as the button. AraAsync catches its own exceptions, so this
        // async lambda does not let API errors escape.
        TxArama.KeyDown += async (_, e) =>
        {
            if (e.Key == Avalonia.Input.Key.Enter) await AraAsync();
        };
    }

    /// <summary>
    /// Looks up a brush for the control's current theme variant. If there is no application, the
    /// key is absent or the resource is not a brush, it returns gray, so a wrong key never throws.
    /// </summary>
    private Avalonia.Media.IBrush Al(string anahtar)
    {
        if (Avalonia.Application.Current?.TryFindResource(anahtar, ActualThemeVariant, out var r) == true
            && r is Avalonia.Media.IBrush b) return b;
        return Avalonia.Media.Brushes.Gray;
    }

    private async void AraTikla(object? s, RoutedEventArgs e) => await AraAsync();

    private async System.Threading.Tasks.Task AraAsync()
    {
        var kod = TxArama.Text?.Trim() ?? "";
        // The counter is bumped before the length check, so even rejected input makes any search
        // still in flight stale. Its reply is then ignored at the checks after each await and in
        // the catch blocks.
        var benim = ++_aramaNo;
        PnSonuc.Children.Clear();
        // For example, "A" trims to length 1: the panel is cleared, the error text is shown and no
        // request is sent.
        if (kod.Length < 2)
        {
            TxDurum.Text = "En az 2 karakter girin.";
            TxDurum.Foreground = Al("BrHata");
            return;
        }

        // A null selection falls back to the combo text, then to "Otomatik".
        var tur = CbTur.SelectedItem as string ?? CbTur.Text ?? "Otomatik";
        // AlgilaTur returns "VIN", not "VIN (Şase)", which is why the VIN branch accepts both
        // spellings.
        if (string.IsNullOrWhiteSpace(tur) || tur == "Otomatik")
            tur = AlgilaTur(kod);

        TxDurum.Text = "Aranıyor…";
        TxDurum.Foreground = Al("BrMetin2");

        try
        {
            // VIN endpoint'i ayrı
            if (tur == "VIN (Şase)" || tur == "VIN")
            {
                // The trimmed text is sent as typed; the letters-and-digits form used for
                // detection is not sent. If the reply has no "sonuc" property, GetProperty throws,
                // and the general catch shows the message.
                var sonuc = await ApiClient.Instance.GetAsync($"/v1/vin?sasi={Uri.EscapeDataString(kod)}");
                if (benim != _aramaNo) return; // bu arada yeni arama başladı
                var sonEl = sonuc.GetProperty("sonuc");
                JsonElement liste;
                // "sonuc" may be an object holding an "araclar" array or the array itself. Any
                // other shape leaves say at 0 and shows "VIN eşleşmedi.".
                if (sonEl.ValueKind == System.Text.Json.JsonValueKind.Object && sonEl.TryGetProperty("araclar", out var v))
                    liste = v;
                else
                    liste = sonEl;
                int say = 0;
                if (liste.ValueKind == System.Text.Json.JsonValueKind.Array)
                    foreach (var e in liste.EnumerateArray())
                    {
                        PnSonuc.Children.Add(VinKart(e));
                        say++;
                    }
                TxDurum.Text = say == 0 ? "VIN eşleşmedi." : $"✓  {say} araç bulundu — çift tıkla uyan parça listesi";
                TxDurum.Foreground = say == 0 ? Al("BrMetin2") : Al("BrOk");
                return;
            }

            // Normal arama
            string ep = tur == "OEM No" ? "oem" : "ara";
            // Only "OEM No" goes to the oem endpoint. "Parça No", whether chosen or auto-detected,
            // uses ara.
            var r = await ApiClient.Instance.GetAsync($"/v1/{ep}?kod={Uri.EscapeDataString(kod)}");
            if (benim != _aramaNo) return; // bu arada yeni arama başladı
            var sonuc2 = r.GetProperty("sonuc");
            int toplam = 0;
            if (sonuc2.ValueKind == System.Text.Json.JsonValueKind.Array)
                foreach (var e in sonuc2.EnumerateArray())
                {
                    // Missing fields become 0 or an empty string. An id of 0 leaves the card
                    // without click or hover handlers in ParcaKart. A non-numeric id makes
                    // GetInt64 throw; cards added before it stay in the panel and the catch shows
                    // the error.
                    long id = e.TryGetProperty("id", out var i) ? i.GetInt64() : 0;
                    string marka = e.TryGetProperty("marka", out var m) ? (m.GetString() ?? "") : "";
                    string pno   = e.TryGetProperty("parca_no", out var p) ? (p.GetString() ?? "") : "";
                    string ad    = e.TryGetProperty("ad", out var a2) ? (a2.GetString() ?? "") : "";
                    string tipi  = e.TryGetProperty("urun_tipi", out var tt) ? (tt.GetString() ?? "") : "";
                    PnSonuc.Children.Add(ParcaKart(id, marka, pno, ad, tipi));
                    toplam++;
                }
            TxDurum.Text = toplam == 0 ? "Sonuç bulunamadı." : $"✓  {toplam} parça — çift tıkla detay";
            TxDurum.Foreground = toplam == 0 ? Al("BrMetin2") : Al("BrOk");
        }
        catch (ApiHata h)
        {
            // A stale search must not overwrite the status of a newer one, even on failure. A 404
            // is worded as "no results" but keeps the error colour.
            if (benim != _aramaNo) return;
            TxDurum.Text = h.HttpKod == 404 ? "Sonuç bulunamadı." : "✖  Hata: " + h.Message;
            TxDurum.Foreground = Al("BrHata");
        }
        catch (Exception ex)
        {
            if (benim != _aramaNo) return;
            TxDurum.Text = "✖  Hata: " + ex.Message;
            TxDurum.Foreground = Al("BrHata");
        }
    }

    /// <summary>
    /// Uppercases the input and keeps only letters and digits, then treats exactly 17 characters as
    /// a VIN. "ABC-123" becomes "ABC123" (6 characters) and is treated as a part number. Any
    /// 17-character part number is also routed to the VIN endpoint.
    /// </summary>
    private string AlgilaTur(string s)
    {
        var t = new string(s.ToUpperInvariant().Where(char.IsLetterOrDigit).ToArray());
        return t.Length == 17 ? "VIN" : "Parça No";
    }

    /// <summary>
    /// Builds one vehicle card from a JSON element: a name line, a brand and model line, a ktype
    /// badge and spec badges. A double-tap is attached only when ktype and arac_tip are usable.
    /// </summary>
    private Avalonia.Controls.Border VinKart(JsonElement a)
    {
        // Strings are returned as they are and numbers as their raw JSON text. Null, bool, object
        // and array values become "", which later hides the matching badge.
        string Str(string key)
        {
            if (!a.TryGetProperty(key, out var d)) return "";
            return d.ValueKind switch
            {
                System.Text.Json.JsonValueKind.String => d.GetString() ?? "",
                System.Text.Json.JsonValueKind.Number => d.ToString(),
                _ => ""
            };
        }

        // Prefers arac_adi, then tam_ad, then "?".
        string ad = !string.IsNullOrEmpty(Str("arac_adi")) ? Str("arac_adi") :
                    !string.IsNullOrEmpty(Str("tam_ad"))   ? Str("tam_ad")   : "?";
        // An absent or non-numeric ktype becomes 0. The badge still shows "ktype 0", but the
        // double-tap handler is not attached.
        long ktype = a.TryGetProperty("ktype", out var c) && c.ValueKind == System.Text.Json.JsonValueKind.Number ? c.GetInt64() : 0;
        string tip  = Str("arac_tip");

        // GÜÇ kW + HP gösterimi
        string gucMetin = "";
        string hacim   = a.TryGetProperty("hacim_cc", out var hc) && hc.ValueKind == System.Text.Json.JsonValueKind.Number ? hc.GetInt32().ToString() + " cc" : "";
        string gucHp   = a.TryGetProperty("guc_hp",   out var gh) && gh.ValueKind == System.Text.Json.JsonValueKind.Number ? gh.GetInt32().ToString() + " HP" : "";
        string gucKw   = a.TryGetProperty("guc_kw",   out var gk) && gk.ValueKind == System.Text.Json.JsonValueKind.Number ? gk.GetInt32().ToString() + " kW" : "";
        string yakit   = Str("yakit");
        string motor   = Str("motor_kodu");
        string kasa    = Str("kasa_tipi");
        string uretimBas = Str("uretim_bas");
        string uretimBit = Str("uretim_bit");
        string marka   = Str("marka_ad");
        string model   = Str("model_ad");

        // Keeps the first seven characters, so "2015-03-01" becomes "2015-03"; shorter strings
        // pass through unchanged. An empty end date shows as "güncel", giving "2015-03 → güncel".
        // With only an end date the text is " → 2019-06". With neither, the text is empty and no
        // badge appears.
        string Yk(string tarih) => tarih.Length >= 7 ? tarih[..7] : tarih;
        string uretimMetin = (!string.IsNullOrEmpty(uretimBas) || !string.IsNullOrEmpty(uretimBit))
            ? (Yk(uretimBas) + " → " + (string.IsNullOrEmpty(uretimBit) ? "güncel" : Yk(uretimBit))) : "";

        // HP + kW birleşik gösterim: "136 HP (100 kW)"
        if (!string.IsNullOrEmpty(gucHp) && !string.IsNullOrEmpty(gucKw))
            gucMetin = gucHp + " (" + gucKw + ")";
        else if (!string.IsNullOrEmpty(gucHp)) gucMetin = gucHp;
        else if (!string.IsNullOrEmpty(gucKw)) gucMetin = gucKw;

        var kart = new Avalonia.Controls.Border
        {
            Background      = Al("BrYuzey"),
            BorderBrush     = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius    = new Avalonia.CornerRadius(12),
            Padding         = new Avalonia.Thickness(16, 14),
            Margin          = new Avalonia.Thickness(0, 0, 0, 10),
            Cursor          = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
        };
        Avalonia.Controls.ToolTip.SetTip(kart, "Uyan parçaları görmek için çift tıkla");

        // Two rows and three columns: the icon sits in column 0 across both rows, the name block
        // in column 1 row 0, the ktype badge in column 2, and the spec badges in column 1 row 1.
        var grid = new Avalonia.Controls.Grid
        {
            RowDefinitions    = new Avalonia.Controls.RowDefinitions("Auto,Auto"),
            ColumnDefinitions = new Avalonia.Controls.ColumnDefinitions("Auto,*,Auto"),
        };

        // Araç ikonu
        var ikon = new Avalonia.Controls.Border
        {
            Background      = Al("BrAnaSis"),
            Width = 44, Height = 44,
            CornerRadius    = new Avalonia.CornerRadius(10),
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            [Avalonia.Controls.Grid.RowSpanProperty] = 2,
            Child = new Avalonia.Controls.TextBlock { Text = "🚗", FontSize = 20,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment   = Avalonia.Layout.VerticalAlignment.Center }
        };
        grid.Children.Add(ikon);

        // Araç adı + alt bilgi
        var altBilgi = new Avalonia.Controls.StackPanel { [Avalonia.Controls.Grid.ColumnProperty] = 1,
            Margin = new Avalonia.Thickness(14,0,0,0), Spacing = 2 };
        altBilgi.Children.Add(new Avalonia.Controls.TextBlock { Text = ad, FontSize = 14,
            FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = Al("BrMetin"), TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        var altSatir = new System.Collections.Generic.List<string>();
        if (!string.IsNullOrEmpty(marka))  altSatir.Add(marka);
        // The model is skipped when it equals the brand, so the subtitle never reads "X · X".
        if (!string.IsNullOrEmpty(model) && model != marka) altSatir.Add(model);
        if (altSatir.Count > 0)
            altBilgi.Children.Add(new Avalonia.Controls.TextBlock { Text = string.Join(" · ", altSatir),
                FontSize = 11, Foreground = Al("BrMetin3") });
        grid.Children.Add(altBilgi);

        // Sağ taraf: ktype badge
        var ktypeBadge = new Avalonia.Controls.Border
        {
            [Avalonia.Controls.Grid.ColumnProperty] = 2,
            Background   = Al("BrYuzey3"),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding      = new Avalonia.Thickness(10, 4),
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
            Child = new Avalonia.Controls.TextBlock {
                Text = $"ktype {ktype}", FontSize = 10.5,
                FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace"),
                Foreground = Al("BrMetin2") }
        };
        grid.Children.Add(ktypeBadge);

        // Özellik rozetleri
        var rozetler = new Avalonia.Controls.WrapPanel
        {
            [Avalonia.Controls.Grid.RowProperty] = 1,
            [Avalonia.Controls.Grid.ColumnProperty] = 1,
            Margin = new Avalonia.Thickness(14, 10, 0, 0),
        };
        // Adds one label/value pill to rozetler, or nothing if the value is empty, so missing
        // specs leave no blank pills. Callers may override the background and value brush keys.
        void Rozet(string etiket, string deger, string arkaplan = "BrYuzey3", string yazi = "BrMetin")
        {
            if (string.IsNullOrEmpty(deger)) return;
            var r = new Avalonia.Controls.Border
            {
                Background   = Al(arkaplan),
                CornerRadius = new Avalonia.CornerRadius(6),
                Padding      = new Avalonia.Thickness(10, 5),
                Margin       = new Avalonia.Thickness(0, 0, 8, 6),
                Child        = new Avalonia.Controls.StackPanel
                {
                    Orientation = Avalonia.Layout.Orientation.Horizontal,
                    Spacing     = 6,
                    Children =
                    {
                        new Avalonia.Controls.TextBlock { Text = etiket, FontSize = 10,
                            FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = Al("BrMetin3") },
                        new Avalonia.Controls.TextBlock { Text = deger, FontSize = 11.5,
                            FontWeight = Avalonia.Media.FontWeight.SemiBold, Foreground = Al(yazi) }
                    }
                }
            };
            rozetler.Children.Add(r);
        }
        // Power is the only badge drawn with the accent brushes.
        Rozet("GÜÇ",    gucMetin, "BrAnaSis", "BrAna");
        Rozet("HACİM",  hacim);
        Rozet("YAKIT",  yakit);
        Rozet("MOTOR",  motor);
        Rozet("KASA",   kasa);
        Rozet("ÜRETİM", uretimMetin);
        grid.Children.Add(rozetler);

        kart.Child = grid;

        // The handler is attached only when ktype is positive and arac_tip is non-empty, since
        // both are passed to AracParcaWindow.
        if (ktype > 0 && !string.IsNullOrEmpty(tip))
            kart.DoubleTapped += async (_, e) =>
            {
                // A summary such as "136 HP (100 kW) · 1968 cc", with empty specs left out.
                var ozetSatir = string.Join(" · ", new[] { gucMetin, hacim, yakit, motor }.Where(x => !string.IsNullOrEmpty(x)));
                var win = new AracParcaWindow(tip, ktype, ad, ozetSatir);
                // The dialog needs a Window owner. If the view's top level is not a Window, the
                // double-tap does nothing.
                var owner = TopLevel.GetTopLevel(this) as Window;
                if (owner != null) await win.ShowDialog(owner);
            };

        return kart;
    }

    /// <summary>Bir parça sonucu satırı oluşturur — tıklanınca detay yüklenir.</summary>
    private Avalonia.Controls.Border ParcaKart(long id, string marka, string pno, string ad, string tipi)
    {
        var kart = new Avalonia.Controls.Border
        {
            Background      = Al("BrYuzey"),
            BorderBrush     = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius    = new Avalonia.CornerRadius(10),
            Padding         = new Avalonia.Thickness(14, 12),
            Margin          = new Avalonia.Thickness(0, 0, 0, 8),
            Cursor          = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
        };

        var grid = new Avalonia.Controls.Grid
        {
            ColumnDefinitions = new Avalonia.Controls.ColumnDefinitions("Auto,*,Auto"),
        };

        // marka etiketi
        var lblMarka = new Avalonia.Controls.Border
        {
            Background = Al("BrAnaSis"), CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(10, 4),
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            Child = new Avalonia.Controls.TextBlock
            {
                Text = marka, FontSize = 11, FontWeight = Avalonia.Media.FontWeight.SemiBold,
                Foreground = Al("BrAna")
            }
        };
        // The brand tag is added even when marka is empty, which gives an empty pill.
        grid.Children.Add(lblMarka);

        // parça no + ad
        var panel = new Avalonia.Controls.StackPanel
        {
            [Avalonia.Controls.Grid.ColumnProperty] = 1,
            Margin = new Avalonia.Thickness(12, 0, 0, 0),
        };
        panel.Children.Add(new Avalonia.Controls.TextBlock
        {
            Text = pno, FontSize = 14, FontWeight = Avalonia.Media.FontWeight.SemiBold,
            Foreground = Al("BrMetin"),
            FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace"),
        });
        // The name is trimmed with an ellipsis rather than wrapped, so every part card stays one
        // line tall.
        panel.Children.Add(new Avalonia.Controls.TextBlock
        {
            Text = ad, FontSize = 11.5, Foreground = Al("BrMetin2"),
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
        });
        grid.Children.Add(panel);

        // ürün tipi
        if (!string.IsNullOrEmpty(tipi))
            grid.Children.Add(new Avalonia.Controls.TextBlock
            {
                Text = tipi, [Avalonia.Controls.Grid.ColumnProperty] = 2,
                FontSize = 11, Foreground = Al("BrMetin3"),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                MaxWidth = 220, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
            });

        kart.Child = grid;
        // Cards with an id of 0, meaning it was missing from the reply, get no handlers at all: no
        // click and no hover highlight.
        if (id > 0)
        {
            // A pointer release over the card passes the id to Govde.Yukle and awaits it.
            kart.PointerReleased += async (_, e) => await Govde.Yukle(id);
            // The hover highlight switches the background between BrYuzey2 and BrYuzey. The
            // lambdas capture kart, so each card only changes itself.
            kart.PointerEntered  += (_, e) => kart.Background = Al("BrYuzey2");
            kart.PointerExited   += (_, e) => kart.Background = Al("BrYuzey");
        }
        return kart;
    }
}
