/*
 * Looks up vehicles by a 17-character VIN, shows one card per match, and lists the parts for the
 * vehicle the user picks. Selecting a card, or the automatic pick when exactly one vehicle
 * matches, goes through AracSec. AracSec stores the type, ktype and name, prepares the Filtre
 * control, and then calls ParcalariYukleAsync. That method fetches one page of parts with the
 * filter query appended, rebuilds the list and the pagination controls, and ignores any response
 * that a newer load has overtaken. Clicking a part card loads its details into Govde.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// VIN / şase no sorgusu: 17 karakterlik VIN girilir → eşleşen araçlar (api /v1/vin).
/// Birden çok kayıt eşleşebilir (farklı versiyon/ktype) → birden çok araç kartı.
/// Araç kartına tıkla → filtre (marka/kategori/arama) + parça listesi (arac-parca) + sayfalama.
/// Sağdaki detay paneli seçilen parçayı gösterir; solda parça listesi.
/// </summary>
public partial class VinView : UserControl
{
    /// <summary>
    /// Page size, sent as limit and used to derive the page count from toplam: 120 total parts
    /// gives ceil(120 / 50.0) = 3 pages.
    /// </summary>
    const int Limit = 50;
    /// <summary>
    /// The selection fields stay empty or zero until AracSec runs, and while they are,
    /// ParcalariYukleAsync does nothing.
    /// </summary>
    string _secimTip = "";
    long _secimKtype = 0;
    string _secimAd = "";
    int _sayfa = 1;
    /// <summary>
    /// Null when the response has neither toplam nor sayfa_sayisi; the "last" button is then hidden
    /// and the page label shows no total.
    /// </summary>
    int? _sayfaSayisi;
    long? _toplam;
    bool _sonrakiVar;
    int _yuklemeNo;   // her parça yüklemesinde artar; eskimiş cevaplar atılır

    public VinView()
    {
        InitializeComponent();
        TxVin.KeyDown += async (s, e) => { if (e.Key == Key.Enter) await Sorgula(); };
        Filtre.FiltreDegisti += async (s, e) =>
        {
            // A filter change goes back to page 1, since the old page number may lie past the end
            // of the new result.
            _sayfa = 1;
            await ParcalariYukleAsync();
        };
    }

    /// <summary>
    /// Resolves a brush resource for the control's current theme variant, falling back to gray when
    /// the key is missing or does not hold a brush.
    /// </summary>
    IBrush Al(string anahtar)
    {
        if (Application.Current is { } app && app.TryFindResource(anahtar, ActualThemeVariant, out var o)
            && o is IBrush b) return b;
        return Brushes.Gray;
    }

    async void SorgulaTikla(object? s, RoutedEventArgs e) => await Sorgula();

    async Task Sorgula()
    {
        // Everything is cleared before validation, so a rejected or failed query leaves no
        // vehicles or parts from the previous VIN on screen.
        PnAraclar.Children.Clear();
        PnParcalar.Children.Clear();
        GrAltPanel.IsVisible = false;
        Govde.Bosalt();
        Filtre.AracTemizlendi();
        _sayfa = 1;
        SayfalamaGizle();
        TxParcaBaslik.Text = "";

        // Null text counts as empty, and the VIN is trimmed and upper-cased before the length
        // check, so a 16-character entry stops here with a warning.
        var vin = (TxVin.Text ?? "").Trim().ToUpperInvariant();
        if (vin.Length != 17)
        {
            TxDurum.Text = "⚠  VIN tam 17 karakter olmalı.";
            TxDurum.Foreground = Al("BrHata");
            return;
        }
        TxDurum.Text = "Sorgulanıyor…";
        TxDurum.Foreground = Al("BrMetin2");

        try
        {
            var r = await ApiClient.Instance.GetAsync("/v1/vin?sasi=" + Uri.EscapeDataString(vin));
            var root = r.GetProperty("sonuc");

            // Liste: ya doğrudan dizi ya da { araclar: [...], toplam: N }
            JsonElement araclarEl;
            long? toplam = null;
            // If the result is not an object with araclar, the root itself is used; if that is not
            // an array either, the list stays empty and the "no match" message is shown.
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("araclar", out var a))
            {
                araclarEl = a;
                if (root.TryGetProperty("toplam", out var tk) && tk.ValueKind == JsonValueKind.Number) toplam = tk.GetInt64();
            }
            else araclarEl = root;

            var araclar = new List<JsonElement>();
            if (araclarEl.ValueKind == JsonValueKind.Array)
                foreach (var ar in araclarEl.EnumerateArray()) araclar.Add(ar);

            if (araclar.Count == 0)
            {
                TxDurum.Text = "😕  Bu VIN için eşleşen araç bulunamadı.";
                TxDurum.Foreground = Al("BrMetin2");
                return;
            }

            // The server's toplam, when present, is shown in preference to the number of cards
            // received.
            TxDurum.Text = $"✓  {toplam ?? araclar.Count} eşleşen araç — birini seçin";
            TxDurum.Foreground = Al("BrOk");

            // Araç kartları: tıkla → filtre + parça listesi
            foreach (var ar in araclar) PnAraclar.Children.Add(AracKart(ar));

            AuditBanner.EkleUstune(PnAraclar, r);

            // Sadece TEK araç eşleşirse → otomatik seç (parçaları doğrudan listele)
            // Birden çok versiyon/ktype varsa kullanıcı kendisi seçsin.
            if (araclar.Count == 1)
            {
                var ar = araclar[0];
                // The auto-pick uses the same condition as card clickability (type present, ktype
                // above 0), and the name falls back from arac_adi to tam_ad.
                var tip = S(ar, "arac_tip");
                var ktype = ar.TryGetProperty("ktype", out var kt) && kt.ValueKind == JsonValueKind.Number ? kt.GetInt64() : 0;
                if (!string.IsNullOrEmpty(tip) && ktype > 0)
                {
                    var ad = !string.IsNullOrEmpty(S(ar, "arac_adi")) ? S(ar, "arac_adi") : S(ar, "tam_ad");
                    await AracSec(tip, ktype, ad);
                }
            }
        }
        catch (Exception ex)
        {
            TxDurum.Text = "✖  Hata: " + ex.Message;
            TxDurum.Foreground = Al("BrHata");
        }
    }

    /// <summary>
    /// Returns string values as they are, numbers as their text (ktype 12345 gives "12345"), and ""
    /// for a missing key or any other kind such as true or null.
    /// </summary>
    static string S(JsonElement e, string k)
        => e.TryGetProperty(k, out var v) ? (v.ValueKind == JsonValueKind.String ? (v.GetString() ?? "")
                                              : v.ValueKind == JsonValueKind.Number ? v.ToString() : "") : "";

    Border AracKart(JsonElement a)
    {
        // Falls back from arac_adi to tam_ad, and then to "?", so every card has a title.
        var ad = !string.IsNullOrEmpty(S(a,"arac_adi")) ? S(a,"arac_adi") : (!string.IsNullOrEmpty(S(a,"tam_ad")) ? S(a,"tam_ad") : "?");
        var ktype = a.TryGetProperty("ktype", out var kt) && kt.ValueKind == JsonValueKind.Number ? kt.GetInt64() : 0;
        var tip = S(a, "arac_tip");
        var motor = S(a, "motor_kodu");   // örn. 8AR
        var gucHp = a.TryGetProperty("guc_hp", out var h) && h.ValueKind == JsonValueKind.Number ? h.GetInt32()+" HP" : "";
        var gucKw = a.TryGetProperty("guc_kw", out var w) && w.ValueKind == JsonValueKind.Number ? w.GetInt32()+" kW" : "";
        var yakit = S(a, "yakit");        // örn. Benzin
        var bas = S(a, "uretim_bas"); var bit = S(a, "uretim_bit");
        // A start of "2015-03-01" with no end gives "2015-03 → güncel"; when both dates are empty
        // the range is left out.
        var yil = string.IsNullOrEmpty(bas) && string.IsNullOrEmpty(bit) ? "" : $"{Ay(bas)} → {(string.IsNullOrEmpty(bit) ? "güncel" : Ay(bit))}";
        // With both values the result is "150 HP (110 kW)"; otherwise whichever one is present is
        // used.
        var gucTxt = !string.IsNullOrEmpty(gucHp) && !string.IsNullOrEmpty(gucKw) ? $"{gucHp} ({gucKw})" : (!string.IsNullOrEmpty(gucHp) ? gucHp : gucKw);

        var kart = new Border
        {
            Background = Al("BrYuzey"), BorderBrush = Al("BrCizgi"), BorderThickness = new Avalonia.Thickness(1), CornerRadius = new Avalonia.CornerRadius(10),
            Padding = new Avalonia.Thickness(14, 10), MinWidth = 320, MaxWidth = 380,
            Cursor = new Cursor(StandardCursorType.Hand)
        };

        var ct = new StackPanel { Spacing = 4 };
        ct.Children.Add(new TextBlock { Text = "🚗 " + ad, FontSize = 13, FontWeight = FontWeight.SemiBold, Foreground = Al("BrMetin"), TextWrapping = TextWrapping.Wrap });
        // Only the non-empty parts are joined with " · ", so a vehicle with no power, engine, fuel
        // or years gets no second line.
        var satir = string.Join(" · ", new[] { gucTxt, motor, yakit, yil }.Where(x => !string.IsNullOrEmpty(x)));
        if (!string.IsNullOrEmpty(satir))
            ct.Children.Add(new TextBlock { Text = satir, FontSize = 11, Foreground = Al("BrMetin2"), TextWrapping = TextWrapping.Wrap });
        ct.Children.Add(new TextBlock { Text = $"ktype {ktype}", FontSize = 10, FontFamily = new FontFamily("Consolas, Menlo, monospace"), Foreground = Al("BrMetin3") });
        kart.Child = ct;
        ToolTip.SetTip(kart, "Tıkla → uyan parçaları görüntüle");

        // Cards without a positive ktype or a type get no click or hover handlers and cannot be
        // selected.
        if (ktype > 0 && !string.IsNullOrEmpty(tip))
        {
            kart.PointerReleased += async (s, e) => await AracSec(tip, ktype, ad);
            kart.PointerEntered += (s, e) => kart.Background = Al("BrAnaSis");
            kart.PointerExited  += (s, e) => kart.Background = Al("BrYuzey");
        }
        return kart;
    }

    /// <summary>
    /// The page resets to 1 for the new vehicle. The filter call is awaited before the parts load
    /// because ParcalariYukleAsync reads Filtre.Durum through FiltreQueryString.
    /// </summary>
    async Task AracSec(string tip, long ktype, string ad)
    {
        _secimTip = tip;
        _secimKtype = ktype;
        _secimAd = ad;
        _sayfa = 1;
        GrAltPanel.IsVisible = true;
        Govde.Bosalt();

        await Filtre.AracSecildiAsync(tip, ktype);
        await ParcalariYukleAsync();
    }

    /// <summary>
    /// Every parameter starts with "&amp;" so the result can be appended to a URL that already has
    /// a query. For example, category 7, brands 3 and 9, and criterion 2 with value X give
    /// "&amp;kategori_id=7&amp;marka_id[]=3&amp;marka_id[]=9&amp;kriter[]=2%3AX". A null or zero
    /// category is skipped.
    /// </summary>
    string FiltreQueryString()
    {
        var f = Filtre.Durum;
        var sb = new StringBuilder();
        if (f.KategoriId is int kat && kat > 0) sb.Append("&kategori_id=" + kat);
        foreach (var m in f.MarkaIdler) sb.Append("&marka_id[]=" + m);
        if (!string.IsNullOrWhiteSpace(f.Arama)) sb.Append("&q=" + Uri.EscapeDataString(f.Arama));
        foreach (var (grpId, degerler) in f.Kriterler)
            foreach (var d in degerler) sb.Append("&kriter[]=" + Uri.EscapeDataString(grpId + ":" + d));
        return sb.ToString();
    }

    async Task ParcalariYukleAsync()
    {
        if (_secimKtype == 0 || string.IsNullOrEmpty(_secimTip)) return;

        // Each load takes a new number. A response is applied only if no other load has started
        // since, so fast page or filter clicks cannot show older results last.
        var benim = ++_yuklemeNo;
        PnParcalar.Children.Clear();
        TxParcaBaslik.Text = "🚗 " + _secimAd + " — parçalar getiriliyor…";
        // The navigation buttons stay disabled during the request. If this load turns out to be
        // stale, the newer load sets them.
        BtnIlk.IsEnabled = BtnOnceki.IsEnabled = BtnSonraki.IsEnabled = BtnSon.IsEnabled = false;

        try
        {
            var url = $"/v1/arac-parca?tip={Uri.EscapeDataString(_secimTip)}&ktype={_secimKtype}&limit={Limit}&s={_sayfa}" + FiltreQueryString();
            // Cevap {sonuc, audit} zarfında — sayfalama (toplam/sonraki_var) `sonuc` içinden gelir.
            var r = await ApiClient.Instance.GetAsync(url);
            if (benim != _yuklemeNo) return; // bu arada başka araç/filtre/sayfa seçildi
            var q = r.GetProperty("sonuc");

            // The page count is first derived from toplam. A server sayfa_sayisi then overrides
            // it, with a minimum of 1, and a server sayfa overrides the requested page.
            _toplam = null; _sayfaSayisi = null;
            if (q.TryGetProperty("toplam", out var tp) && tp.ValueKind == JsonValueKind.Number)
            { _toplam = tp.GetInt64(); _sayfaSayisi = (int)Math.Ceiling(_toplam.Value / (double)Limit); }
            if (q.TryGetProperty("sayfa_sayisi", out var sp) && sp.ValueKind == JsonValueKind.Number)
                _sayfaSayisi = Math.Max(1, sp.GetInt32());
            if (q.TryGetProperty("sayfa", out var tpg) && tpg.ValueKind == JsonValueKind.Number)
                _sayfa = tpg.GetInt32();
            // Only a literal JSON true counts, so a missing or non-boolean sonraki_var disables
            // "next".
            _sonrakiVar = q.TryGetProperty("sonraki_var", out var sv) && sv.ValueKind == JsonValueKind.True;

            int gorunen = 0;
            if (q.TryGetProperty("parcalar", out var pp) && pp.ValueKind == JsonValueKind.Array)
                foreach (var rw in pp.EnumerateArray())
                {
                    // Missing fields fall back to 0 or "", and marka_adi is preferred over marka.
                    var kartid = rw.TryGetProperty("id", out var idE) ? idE.GetInt64() : 0;
                    var marka  = rw.TryGetProperty("marka_adi", out var ma) ? ma.GetString() ?? "" : (rw.TryGetProperty("marka", out var m2) ? m2.GetString() ?? "" : "");
                    var pno    = rw.TryGetProperty("parca_no",  out var pn)  ? pn.GetString()  ?? "" : "";
                    var ad     = rw.TryGetProperty("ad",        out var an)  ? an.GetString()  ?? "" : "";
                    var tipi   = rw.TryGetProperty("urun_tipi", out var ty)  ? ty.GetString()  ?? "" : "";
                    PnParcalar.Children.Add(ParcaKart(kartid, marka, pno, ad, tipi));
                    gorunen++;
                }

            AuditBanner.EkleUstune(PnParcalar, r);

            // An empty page hides all pagination, including after a filter change that leaves
            // nothing to show.
            if (gorunen == 0)
            {
                TxParcaBaslik.Text = "🚗 " + _secimAd + " — parça bulunamadı";
                TxToplam.Text = "";
                SayfalamaGizle();
                return;
            }

            var sonTxt = _sonrakiVar ? "sonraki sayfa var →" : "son sayfa";
            TxParcaBaslik.Text = $"🚗 {_secimAd} · {gorunen} parça · {sonTxt}";
            // N0 adds group separators to the total, for example 12,345 in an English culture.
            TxToplam.Text = _toplam is null ? "Çift tık ile detay" : $"Toplam {_toplam:N0} parça — çift tık ile detay";

            TxSayfa.Text = _sayfaSayisi is int sn ? $"Sayfa {_sayfa} / {sn}" : $"Sayfa {_sayfa}";
            SayfalamaGoster();
            // On page 3 of 3 with sonraki_var false, "first" and "previous" are enabled and "next"
            // and "last" are disabled.
            BtnIlk.IsEnabled = BtnOnceki.IsEnabled = _sayfa > 1;
            BtnSonraki.IsEnabled = _sonrakiVar;
            BtnSon.IsEnabled = _sayfaSayisi is int s2 && _sayfa < s2;
            BtnSon.IsVisible = _sayfaSayisi is not null;
        }
        catch (Exception ex)
        {
            // Errors from a superseded load are dropped, so they do not overwrite the newer load's
            // header.
            if (benim != _yuklemeNo) return;
            TxParcaBaslik.Text = "Hata: " + ex.Message;
            SayfalamaGizle();
        }
    }

    void SayfalamaGoster()
    {
        // BtnSon is not touched here; ParcalariYukleAsync sets its visibility right after this
        // call, from whether a page count is known.
        BtnIlk.IsVisible = BtnOnceki.IsVisible = BtnSonraki.IsVisible = true;
        BrSayfa.IsVisible = true;
    }

    void SayfalamaGizle()
    {
        BtnIlk.IsVisible = BtnOnceki.IsVisible = BtnSonraki.IsVisible = BtnSon.IsVisible = false;
        BrSayfa.IsVisible = false;
        TxToplam.Text = "";
    }

    async void IlkTikla(object? s, RoutedEventArgs e)      { _sayfa = 1; await ParcalariYukleAsync(); }
    async void OncekiTikla(object? s, RoutedEventArgs e)   { _sayfa = Math.Max(1, _sayfa - 1); await ParcalariYukleAsync(); }
    /// <summary>
    /// Has no upper bound of its own and relies on the button being enabled only while sonraki_var
    /// is true.
    /// </summary>
    async void SonrakiTikla(object? s, RoutedEventArgs e)  { _sayfa++; await ParcalariYukleAsync(); }
    /// <summary>
    /// Does nothing when the page count is unknown.
    /// </summary>
    async void SonTikla(object? s, RoutedEventArgs e)      { if (_sayfaSayisi is int sn) { _sayfa = sn; await ParcalariYukleAsync(); } }

    /// <summary>
    /// Builds a three-column row: the brand chip, then the part number over the name, then the
    /// product type when there is one.
    /// </summary>
    Border ParcaKart(long id, string marka, string pno, string ad, string tipi)
    {
        var kart = new Border
        {
            Background = Al("BrYuzey"), BorderBrush = Al("BrCizgi"), BorderThickness = new Avalonia.Thickness(1), CornerRadius = new Avalonia.CornerRadius(10),
            Padding = new Avalonia.Thickness(14, 10), Cursor = new Cursor(StandardCursorType.Hand)
        };

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        var markaChip = new Border { Background = Al("BrAnaSis"), CornerRadius = new Avalonia.CornerRadius(6), Padding = new Avalonia.Thickness(10, 4), VerticalAlignment = VerticalAlignment.Center };
        markaChip.Child = new TextBlock { Text = marka, FontSize = 11, FontWeight = FontWeight.SemiBold, Foreground = Al("BrAna") };
        grid.Children.Add(markaChip);

        var icerik = new StackPanel { Margin = new Avalonia.Thickness(12, 0, 0, 0) };
        icerik.Children.Add(new TextBlock { Text = pno, FontSize = 14, FontWeight = FontWeight.SemiBold, Foreground = Al("BrMetin"), FontFamily = new FontFamily("Consolas, Menlo, monospace") });
        icerik.Children.Add(new TextBlock { Text = ad, FontSize = 11.5, Foreground = Al("BrMetin2"), TextTrimming = TextTrimming.CharacterEllipsis });
        Grid.SetColumn(icerik, 1);
        grid.Children.Add(icerik);

        if (!string.IsNullOrEmpty(tipi))
        {
            var t = new TextBlock { Text = tipi, FontSize = 11, Foreground = Al("BrMetin3"), VerticalAlignment = VerticalAlignment.Center, MaxWidth = 160, TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(t, 2);
            grid.Children.Add(t);
        }

        kart.Child = grid;
        // Only parts with a positive id are clickable, and clicking loads that id into the Govde
        // detail panel.
        if (id > 0)
        {
            kart.PointerReleased += async (s, e) => await Govde.Yukle(id);
            kart.PointerEntered += (s, e) => kart.Background = Al("BrYuzey2");
            kart.PointerExited  += (s, e) => kart.Background = Al("BrYuzey");
        }
        return kart;
    }

    /// <summary>
    /// Keeps the first seven characters ("2015-03-01" becomes "2015-03"), returns shorter strings
    /// unchanged, and turns null into "".
    /// </summary>
    internal static string Ay(string? t) => t is { Length: >= 7 } ? t[..7] : (t ?? "");
}
