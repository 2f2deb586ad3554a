/*
 * Shows the parts that fit one vehicle, given by a type string and a ktype id, as paged cards of
 * 50 with a brand filter and a search box. On open it loads the brand list and page 1 side by
 * side. Every page load goes through SayfaYukleAsync, which uses a counter so that only the newest
 * request may draw the panel. The search box never calls the backend: after a 220 ms pause it
 * filters the parts already held for the current page. Double-tapping a card with a positive id
 * opens a modal ParcaDetayWindow for that part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public partial class AracParcaWindow : Window
{
    private readonly string _tip;
    private readonly long _ktype;
    private int _sayfa = 1;
    private bool _sonrakiVar;
    /// <summary>
    /// Starts unknown. It is filled from toplam_parca in MarkalariYukleAsync, or from toplam or
    /// sayfa_sayisi in SayfaYukleAsync, and the later write wins.
    /// </summary>
    private int? _sayfaSayisi;   // backend'den geliyor; araç kaç parça olursa olsun doğru
    private long? _toplam;
    private const int Limit = 50;
    /// <summary>
    /// 0 means no brand filter: the marka_id[] parameter is added to the URL only when this is
    /// above 0.
    /// </summary>
    private long _secilenMarkaId;
    private System.Threading.CancellationTokenSource? _aramaCts;
    private int _yuklemeNo;   // her sayfa yüklemesinde artar; eskimiş cevaplar atılır

    // Sayfada yüklü parçalar — aramayı KENDİ BİLGİSAYARINDA (REST’e gitmeden) yapıyoruz
    private List<MarkaFiltre> _markalar = new();
    private List<ParcaRow> _sayfaParcalar = new();

    /// <summary>
    /// The designer path passes an empty type and ktype 0, so the header reads "ktype 0".
    /// </summary>
    public AracParcaWindow() : this("", 0, "") { } // designer

    public AracParcaWindow(string tip, long ktype, string aracAdi, string? altBilgi = null)
    {
        _tip = tip; _ktype = ktype;
        InitializeComponent();
        TxArac.Text = string.IsNullOrEmpty(aracAdi) ? $"ktype {ktype}" : aracAdi;
        TxArac2.Text = altBilgi ?? "";

        Opened += async (_, _) =>
        {
            EkranKoruma.Uygula(this);
            // Takes at most the first six characters of the API key, upper-cased, as the watermark
            // text. When the instance is null the length bound is 0.
            var anahtar = (ApiClient.Instance?.ApiKey ?? "??????")[..Math.Min(6, ApiClient.Instance?.ApiKey.Length ?? 0)].ToUpper();
            Watermark.Ekle(this, anahtar);
            // açılınca pencereyi büyüt
            Avalonia.Threading.Dispatcher.UIThread.Post(() => { try { WindowState = WindowState.Maximized; } catch { } },
                Avalonia.Threading.DispatcherPriority.Loaded);
            // marka listesi + ilk sayfa
            await Task.WhenAll(MarkalariYukleAsync(), SayfaYukleAsync(1));
        };
        KeyDown += (_, e) => { if (e.Key == Avalonia.Input.Key.Escape) Close(); };
        // MarkalariYukleAsync sets SelectedIndex to 0, which can start a second page-1 load
        // alongside the one in Opened. The _yuklemeNo check lets only the last of them render.
        CbMarka.SelectionChanged += async (_, _) =>
        {
            if (CbMarka.SelectedItem is MarkaFiltre m)
            {
                _secilenMarkaId = m.Id; _sayfa = 1;
                await SayfaYukleAsync(1);
            }
        };
        TxArama.TextChanged += (_, _) => AramaDebounce();     // ⚡ Debounce: 220 ms bekle, arada hiç REST yok
    }

    /// <summary>Tema kaynağından fırçayı bulur; bulunamazsa gri döner.</summary>
    private IBrush Al(string anahtar)
    {
        // Looks the key up in the application resources for the window's current theme variant. A
        // missing key or a non-brush value falls back to gray, so cards still draw.
        if (Application.Current is Application app &&
            app.TryFindResource(anahtar, ActualThemeVariant, out var h) && h is IBrush b) return b;
        return Brushes.Gray;
    }

    /// <summary>Bu araca ait markalar + toplam parça; sayfa sayısı için ilk yükleme.</summary>
    private async Task MarkalariYukleAsync()
    {
        try
        {
            var j = await ApiClient.Instance.GetAsync($"/v1/kriter-faseti?tip={Uri.EscapeDataString(_tip)}&ktype={_ktype}");
            _markalar.Clear();
            // Entry 0 stands for "all brands". Its Id of 0 makes SayfaYukleAsync send no brand
            // parameter.
            _markalar.Add(new MarkaFiltre { Id = 0, Ad = "Tüm markalar", Adet = 0 });
            var sonuc = j.GetProperty("sonuc");
            // A missing field in a brand object becomes 0 or "". An absent or non-array markalar
            // leaves only the "all brands" entry.
            if (sonuc.TryGetProperty("markalar", out var md) && md.ValueKind == JsonValueKind.Array)
                foreach (var m in md.EnumerateArray())
                    _markalar.Add(new MarkaFiltre
                    {
                        Id = m.TryGetProperty("marka_id", out var i) ? i.GetInt64() : 0,
                        Ad = m.TryGetProperty("marka_adi", out var a) ? a.GetString() ?? "" : "",
                        Adet = m.TryGetProperty("adet", out var ad) ? ad.GetInt32() : 0,
                    });
            CbMarka.ItemsSource = _markalar;
            CbMarka.SelectedIndex = 0;

            if (sonuc.TryGetProperty("toplam_parca", out var tp) && tp.ValueKind == JsonValueKind.Number)
            {
                _toplam = tp.GetInt64();
                // Rounds up. For example, 120 parts / 50 = 2.4 gives 3 pages.
                _sayfaSayisi = (int)Math.Ceiling(_toplam.Value / (double)Limit);
            }
        }
        catch { /* marka listesi olmasa da okuma çalışsın */ }
    }

    /// <summary>
    /// Each keystroke cancels the previous token before scheduling a new one-shot timer. Only the
    /// timer of the last keystroke within 220 ms finds its token uncancelled and runs the filter.
    /// </summary>
    private void AramaDebounce()
    {
        _aramaCts?.Cancel();
        _aramaCts = new System.Threading.CancellationTokenSource();
        var tk = _aramaCts.Token;
        Avalonia.Threading.DispatcherTimer.RunOnce(() =>
        {
            if (tk.IsCancellationRequested) return;
            AramaUygulaIstemci();
        }, TimeSpan.FromMilliseconds(220));
    }

    /// <summary>Arama kutusuna yazılan metni, sayfadaki parçaların üzerinde ARAR — REST yok, anında süzer.</summary>
    private void AramaUygulaIstemci()
    {
        // Matching is case-insensitive by upper-casing both sides, and it checks part number,
        // brand and name.
        var q = (TxArama.Text ?? "").Trim().ToUpperInvariant();
        PnParcalar.Children.Clear();
        // An empty query restores the whole page. In that case the status text is left as the last
        // load set it.
        var ekranDa = string.IsNullOrEmpty(q)
            ? _sayfaParcalar
            : _sayfaParcalar.Where(p =>
                p.ParcaNo.ToUpperInvariant().Contains(q)
                || p.Marka.ToUpperInvariant().Contains(q)
                || p.Ad.ToUpperInvariant().Contains(q)).ToList();
        foreach (var p in ekranDa) PnParcalar.Children.Add(ParcaKart(p));
        if (!string.IsNullOrEmpty(q)) TxDurum.Text = $"🔎 '{q}' → {ekranDa.Count} eşleşme (bu sayfada)";
    }

    /// <summary>
    /// Clearing the text triggers a debounced filter, and resetting the brand box may start its own
    /// load. The direct load below then bumps the counter, so the earlier loads are discarded.
    /// </summary>
    private async void TemizleTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        TxArama.Text = "";
        CbMarka.SelectedIndex = 0;
        _secilenMarkaId = 0; _sayfa = 1;
        await SayfaYukleAsync(1);
    }

    private async Task SayfaYukleAsync(int sayfa)
    {
        // Captures this load's number. After the await, a mismatch means a newer page or brand
        // request has started.
        var benim = ++_yuklemeNo;
        // Clamps to 1, so a request for page 0 loads page 1.
        _sayfa = Math.Max(1, sayfa);
        PnParcalar.Children.Clear();
        _sayfaParcalar.Clear();
        // ⏳ İLK GÖSTERGE — bu araca uyan tüm parçalar dökülene kadar boş kalmasın, "geliyor" desin
        PnParcalar.Children.Add(YukleniyorKart());
        TxDurum.Text = "Araca uyan parçalar getiriliyor…";
        TxDurum.Foreground = Al("BrMetin2");
        // Navigation buttons stay disabled until a load succeeds. On the error path they are not
        // re-enabled here.
        BtnOnceki.IsEnabled = BtnSonraki.IsEnabled = BtnIlk.IsEnabled = false;

        try
        {
            // LİMİT 50; backend'in "toplam"ı varsa onu kullan — saymıyoruz
            var url = $"/v1/arac-parca?tip={Uri.EscapeDataString(_tip)}&ktype={_ktype}&limit={Limit}&s={_sayfa}"
                    + (_secilenMarkaId > 0 ? $"&marka_id[]={_secilenMarkaId}" : "");
            var j = await ApiClient.Instance.GetAsync(url);
            // Drops a stale response without touching the panel, which the newer load owns.
            if (benim != _yuklemeNo) return; // bu arada başka sayfa/marka istendi
            var sonuc = j.GetProperty("sonuc");

            if (sonuc.TryGetProperty("toplam", out var toplamEl) && toplamEl.ValueKind == JsonValueKind.Number)
            {
                _toplam = toplamEl.GetInt64();
                _sayfaSayisi = (int)Math.Ceiling(_toplam.Value / (double)Limit);
            }
            // A server page count, kept at least 1, overrides the one computed from toplam.
            if (sonuc.TryGetProperty("sayfa_sayisi", out var spe) && spe.ValueKind == JsonValueKind.Number)
                _sayfaSayisi = Math.Max(1, spe.GetInt32());
            // The server's page number replaces the requested one, so the buttons and label follow
            // the server.
            if (sonuc.TryGetProperty("sayfa", out var se) && se.ValueKind == JsonValueKind.Number)
                _sayfa = se.GetInt32();
            // Only a JSON true enables "next". A missing field or any other value means last page.
            _sonrakiVar = sonuc.TryGetProperty("sonraki_var", out var s3) && s3.ValueKind == JsonValueKind.True;

            _sayfaParcalar.Clear();
            if (sonuc.TryGetProperty("parcalar", out var arr) && arr.ValueKind == JsonValueKind.Array)
                foreach (var p in arr.EnumerateArray())
                    _sayfaParcalar.Add(new ParcaRow
                    {
                        Id = p.TryGetProperty("id", out var idEl) ? idEl.GetInt64() : 0,
                        Marka = p.TryGetProperty("marka_adi", out var m) ? m.GetString() ?? ""
                              : p.TryGetProperty("marka", out var m2) ? m2.GetString() ?? "" : "",
                        ParcaNo = p.TryGetProperty("parca_no", out var pn) ? pn.GetString() ?? "" : "",
                        Ad = p.TryGetProperty("ad", out var ad) ? ad.GetString() ?? "" : "",
                        UrunTipi = p.TryGetProperty("urun_tipi", out var ut) ? ut.GetString() ?? "" : "",
                    });

            // Sayfanın gösterilmesi
            PnParcalar.Children.Clear();
            foreach (var p in _sayfaParcalar) PnParcalar.Children.Add(ParcaKart(p));
            // j is the full response, passed along with the panel after the cards are added.
            AuditBanner.EkleUstune(PnParcalar, j);
            TxToplam.Text = _toplam.HasValue ? $"{_toplam.Value:N0} parça" : "";
            TxSayfa.Text = _sayfaSayisi.HasValue
                ? $"Sayfa {_sayfa} / {_sayfaSayisi.Value}"
                : $"Sayfa {_sayfa}";

            // When the list is empty the status color keeps the BrMetin2 set at the start of the
            // load.
            if (_sayfaParcalar.Count == 0)
            {
                TxDurum.Text = "Bu araç için parça yok.";
            }
            else
            {
                var son = _sonrakiVar ? "sonraki sayfa var →" : "son sayfa";
                TxDurum.Text = $"✓  {_sayfaParcalar.Count} parça gösteriliyor · {son}";
                TxDurum.Foreground = Al("BrOk");
            }

            // First and Previous are enabled only above page 1, and Next only when the server says
            // there is a next page.
            BtnIlk.IsEnabled = BtnOnceki.IsEnabled = _sayfa > 1;
            BtnSonraki.IsEnabled = _sonrakiVar;
            // Arama kutusunda metin kaldıysa yeni sayfa da ona göre süzülür
            if (!string.IsNullOrWhiteSpace(TxArama.Text)) AramaUygulaIstemci();
        }
        catch (Exception ex)
        {
            // A failure from a superseded load is ignored, so it cannot wipe the newer page.
            if (benim != _yuklemeNo) return;
            PnParcalar.Children.Clear();
            TxDurum.Text = "Hata: " + ex.Message;
            TxDurum.Foreground = Al("BrHata");
        }
    }

    /// <summary>⏳ İlk gösterge — parçalar yüklenirken panel boş görünmesin diye bu kart gösterilir.</summary>
    private Border YukleniyorKart()
    {
        // A placeholder card that sits alone in the panel until the response replaces it.
        var card = new Border
        {
            Background = Al("BrYuzey"), BorderBrush = Al("BrCizgi"),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14),
            Padding = new Thickness(40),
            Margin = new Thickness(0, 40, 0, 0),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
        };
        var sp = new StackPanel { Spacing = 10, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center };
        sp.Children.Add(new TextBlock { Text = "⏳", FontSize = 36, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center });
        sp.Children.Add(new TextBlock
        {
            Text = "Araca uyan tüm parçalar getiriliyor",
            FontSize = 16, FontWeight = FontWeight.SemiBold, Foreground = Al("BrMetin"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
        });
        sp.Children.Add(new TextBlock
        {
            Text = "Lütfen birkaç saniye bekleyin — bu araç için binlerce parça olabilir.",
            FontSize = 12, Foreground = Al("BrMetin2"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            TextAlignment = Avalonia.Media.TextAlignment.Center, TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            MaxWidth = 440,
        });
        card.Child = sp;
        return card;
    }

    private async void IlkTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e) => await SayfaYukleAsync(1);
    /// <summary>
    /// These rely on _sayfa as last corrected by the server. SayfaYukleAsync clamps a result below
    /// 1.
    /// </summary>
    private async void OncekiTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e) => await SayfaYukleAsync(_sayfa - 1);
    private async void SonrakiTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e) => await SayfaYukleAsync(_sayfa + 1);

    private Border ParcaKart(ParcaRow p)
    {
        var card = new Border
        {
            Background = Al("BrYuzey"), BorderBrush = Al("BrCizgi"),
            BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10),
            Padding = new Thickness(14, 10),
            Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
        };

        // The three columns hold the brand badge, then the number and name taking the remaining
        // width, then the optional product type.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };

        // Marka rozeti
        var badge = new Border
        {
            Background = Al("BrAnaSis"), CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 4), VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
        };
        badge.Child = new TextBlock
        {
            Text = p.Marka,
            FontSize = 11, FontWeight = FontWeight.SemiBold, Foreground = Al("BrAna")
        };
        grid.Children.Add(badge);

        // Ortadaki parça no + ad
        var mid = new StackPanel { [Grid.ColumnProperty] = 1, Margin = new Avalonia.Thickness(12, 0, 0, 0) };
        mid.Children.Add(new TextBlock { Text = p.ParcaNo, FontSize = 14, FontWeight = FontWeight.SemiBold, Foreground = Al("BrMetin"), FontFamily = new FontFamily("Consolas, Menlo, monospace") });
        // Long names are cut with an ellipsis instead of widening the middle column.
        mid.Children.Add(new TextBlock { Text = p.Ad, FontSize = 11.5, Foreground = Al("BrMetin2"), TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
        grid.Children.Add(mid);

        // Ürün tipi (sağ)
        if (!string.IsNullOrEmpty(p.UrunTipi))
        {
            var t = new TextBlock
            {
                [Grid.ColumnProperty] = 2,
                Text = p.UrunTipi, FontSize = 11, Foreground = Al("BrMetin3"),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                MaxWidth = 220, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis
            };
            grid.Children.Add(t);
        }

        card.Child = grid;

        // Çift tıklama → parça detayı
        if (p.Id > 0)
            card.DoubleTapped += async (_, _) =>
            {
                var dlg = new ParcaDetayWindow(p.Id);
                await dlg.ShowDialog(this);
            };

        return card;
    }
}
