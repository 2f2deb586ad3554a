/*
 * Builds the vehicle-based part search tab, where brand, series, model and engine variant are
 * picked in cascading AutoCompleteBoxes and each pick fetches the next level's options from the
 * API. Choosing an engine variant informs the Filtre control and loads one page of matching parts
 * as clickable cards; clicking a card hands the part id to Govde. Two counters, _zincirNo for the
 * cascade and _yuklemeNo for part pages, are taken before each request and compared after it, so
 * responses that arrive after a newer change are dropped. The × buttons and "Temizle" reset a
 * level and everything below it, then refresh which clear buttons are visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// "Araç ile Ara" sekmesi: Marka → Seri → Model → Motor varyantı zinciriyle
/// seçilen araca uyan parçaları sayfa sayfa listeler. Solda parça listesi
/// kendi içinde kayar, sağda seçilen parçanın detayı gösterilir.
/// </summary>
public partial class AracIleAraView : UserControl
{
    /// <summary>
    /// Option lists for the four boxes; each is rebuilt (and for brands and series re-sorted) when
    /// its level is fetched, then assigned as that box's ItemsSource.
    /// </summary>
    private List<MarkaItem> _markalar = new();
    private List<SeriItem> _seriler = new();
    private List<ModelItem> _modeller = new();
    private List<AracItem> _araclar = new();
    /// <summary>
    /// Current page, 1-based. It is set by the paging buttons before a load and overwritten by the
    /// server's "sayfa" value after it.
    /// </summary>
    private int _sayfa = 1;
    /// <summary>
    /// Page count and total stay null when the response carries neither value; the "last page"
    /// button is then hidden and the "Sayfa x / y" label drops its "/ y" part.
    /// </summary>
    private int? _sayfaSayisi;
    private long? _toplam;
    /// <summary>
    /// True only when the last response had "sonraki_var" set to the JSON literal true; it alone
    /// enables the "next" button.
    /// </summary>
    private bool _sonrakiVar;
    /// <summary>
    /// Page size sent as the limit parameter, also used to derive the page count from "toplam".
    /// </summary>
    private const int Limit = 50;
    private bool _markaYuklendi;
    private int _yuklemeNo;   // her parça yüklemesinde artar; eskimiş cevaplar atılır
    private int _zincirNo;    // marka/seri/model her değiştiğinde artar; eskimiş seri/model/motor cevapları atılır

    public AracIleAraView()
    {
        InitializeComponent();

        // Each handler awaits its loader first, so the × buttons are refreshed only after the
        // cascade below the changed box has been reset or refilled.
        CbMarka.SelectionChanged += async (_, _) => { await MarkaDegistiAsync(); TemizleDurumGuncelle(); };
        CbSeri.SelectionChanged += async (_, _) => { await SeriDegistiAsync(); TemizleDurumGuncelle(); };
        CbModel.SelectionChanged += async (_, _) => { await ModelDegistiAsync(); TemizleDurumGuncelle(); };
        CbMotor.SelectionChanged += async (_, _) => { await MotorDegistiAsync(); TemizleDurumGuncelle(); };
        // A filter change always restarts at page 1, since the old page number may not exist in
        // the new result set.
        Filtre.FiltreDegisti += async (_, _) => { _sayfa = 1; await SayfaYukleAsync(); };

        // Odak aldığında (tıkla/TAB) açılır listeyi de aç — en azından ilk
        // harfi yazmadan seçeneği görebilmek için.
        foreach (var acb in new[] { CbMarka, CbSeri, CbModel, CbMotor })
        {
            acb.GotFocus += (_, e) =>
            {
                // Only pointer or Tab focus opens the list, and only when the box is enabled and
                // has options, so an empty or disabled box never shows an empty popup.
                if (e.NavigationMethod is Avalonia.Input.NavigationMethod.Pointer or Avalonia.Input.NavigationMethod.Tab
                    && acb.ItemsSource != null && acb.IsEnabled)
                {
                    acb.IsDropDownOpen = true;
                }
            };
        }

        // Sekme ilk açıldığında markaları otomatik getir — kullanıcı için
        // ilk görünen boş ekran keşfedilemez zaman kaybı.
        Loaded += async (_, _) =>
        {
            // Loaded can be raised again when the view is re-attached, so the flag limits the
            // brand fetch to the first time.
            if (_markaYuklendi)
            {
                return;
            }
            _markaYuklendi = true;
            await MarkalariYukleAsync();
        };
    }

    // ── Seçim temizleme ──
    // Her AutoCompleteBox'ın yanında × (o seçimi ve altındakileri sil);
    // "Temizle" tüm zinciri sıfırlar. Seçim silinince parça paneli de boşalır.

    private void TemizleDurumGuncelle()
    {
        // Each × is shown only while its box holds a real item of the expected type; typed text
        // that matches nothing does not count as a selection.
        BtnMarkaX.IsVisible = CbMarka.SelectedItem is MarkaItem;
        BtnSeriX.IsVisible = CbSeri.SelectedItem is SeriItem;
        BtnModelX.IsVisible = CbModel.SelectedItem is ModelItem;
        BtnMotorX.IsVisible = CbMotor.SelectedItem is AracItem;
        BtnTemizle.IsVisible = BtnMarkaX.IsVisible || BtnSeriX.IsVisible
            || BtnModelX.IsVisible || BtnMotorX.IsVisible;
    }

    /// <summary>
    /// Clearing both SelectedItem and Text is needed because an AutoCompleteBox can keep typed text
    /// after its selection is gone.
    /// </summary>
    private static void AcbSifirla(AutoCompleteBox acb)
    {
        acb.SelectedItem = null;
        acb.Text = "";
    }

    private void TemizleHepsi()
    {
        AcbSifirla(CbMarka);
        AcbSifirla(CbSeri);
        AcbSifirla(CbModel);
        AcbSifirla(CbMotor);

        // Alt kutuları kapatıp seçeneklerini kesiyoruz; marka yeniden
        // seçilince MarkaDegistiAsync seçenekleri yeniden dolduruyor.
        CbSeri.IsEnabled = CbModel.IsEnabled = CbMotor.IsEnabled = false;
        CbSeri.ItemsSource = CbModel.ItemsSource = CbMotor.ItemsSource = null;

        PnParcalar.Children.Clear();
        SayfalamaGizle();
        Govde?.Bosalt();
        Filtre.AracTemizlendi();
        // Restores the same prompt the brand loader shows, or leaves the status empty if brands
        // never arrived.
        TxDurum.Text = _markalar.Count > 0
            ? $"{_markalar.Count} marka — birini seçin (tıkla veya yaz)"
            : "";
        TemizleDurumGuncelle();
        CbMarka.Focus();
    }

    private void TemizleTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e) => TemizleHepsi();
    private void MarkaSil(object? s, Avalonia.Interactivity.RoutedEventArgs e) => TemizleHepsi();

    private void SeriSil(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Keeps the brand and its series options, resetting only the series pick and the two
        // levels under it.
        AcbSifirla(CbSeri);
        AcbSifirla(CbModel);
        AcbSifirla(CbMotor);
        CbModel.IsEnabled = CbMotor.IsEnabled = false;
        CbModel.ItemsSource = CbMotor.ItemsSource = null;
        PnParcalar.Children.Clear();
        SayfalamaGizle();
        Govde?.Bosalt();
        TemizleDurumGuncelle();
        CbSeri.Focus();
    }

    private void ModelSil(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Keeps brand and series, resetting only the model pick and the engine level under it.
        AcbSifirla(CbModel);
        AcbSifirla(CbMotor);
        CbMotor.IsEnabled = false;
        CbMotor.ItemsSource = null;
        PnParcalar.Children.Clear();
        SayfalamaGizle();
        Govde?.Bosalt();
        TemizleDurumGuncelle();
        CbModel.Focus();
    }

    private void MotorSil(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Only the engine pick and the part panel are cleared; the engine option list stays so
        // another variant can be chosen right away.
        AcbSifirla(CbMotor);
        PnParcalar.Children.Clear();
        SayfalamaGizle();
        Govde?.Bosalt();
        TemizleDurumGuncelle();
        CbMotor.Focus();
    }

    // ── Yardımcı ──
    private Avalonia.Media.IBrush Al(string anahtar) =>
        Avalonia.Application.Current?.TryFindResource(anahtar, ActualThemeVariant, out var c) == true
            ? c as Avalonia.Media.IBrush ?? Avalonia.Media.Brushes.Gray
            : Avalonia.Media.Brushes.Gray;

    // ── Veri ──

    private async System.Threading.Tasks.Task MarkalariYukleAsync()
    {
        // Fills the brand box from the "sonuc" array, where each entry must have a numeric "id"; a
        // missing "ad" becomes an empty name. Any failure only writes the exception message to the
        // status line.
        TxDurum.Text = "Markalar yükleniyor…";
        try
        {
            var json = await ApiClient.Instance.GetAsync("/v1/arac-marka");
            var sonuc = json.GetProperty("sonuc");
            _markalar.Clear();
            foreach (var m in sonuc.EnumerateArray())
            {
                _markalar.Add(new MarkaItem
                {
                    Id = m.GetProperty("id").GetInt64(),
                    Ad = m.TryGetProperty("ad", out var a) ? a.GetString() ?? "" : "",
                });
            }
            // Ada göre A → Z — tıklayıp listeden seçen kullanıcı markayı
            // sırayla kolayca bulsun.
            _markalar = _markalar.OrderBy(m => m.Ad).ToList();
            // ValueMemberBinding on Ad makes the box match typed text against the brand name.
            CbMarka.ItemsSource = _markalar;
            CbMarka.ValueMemberBinding = new Binding(nameof(MarkaItem.Ad));
            TxDurum.Text = $"{_markalar.Count} marka — birini seçin (tıkla veya yaz)";
        }
        catch (Exception ex)
        {
            TxDurum.Text = "Markalar yüklenemedi: " + ex.Message;
        }
    }

    /// <summary>
    /// Every lower level is emptied and disabled before the request, so no stale series, model or
    /// engine stays selectable while the new series load.
    /// </summary>
    private async System.Threading.Tasks.Task MarkaDegistiAsync()
    {
        CbSeri.ItemsSource = null; CbModel.ItemsSource = null; CbMotor.ItemsSource = null;
        CbSeri.IsEnabled = CbModel.IsEnabled = CbMotor.IsEnabled = false;
        PnParcalar.Children.Clear();
        SayfalamaGizle();
        // The counter is bumped before the null check, so clearing the brand also makes any series
        // response still in flight be discarded.
        var benim = ++_zincirNo;

        if (CbMarka.SelectedItem is not MarkaItem marka)
        {
            return;
        }
        TxDurum.Text = marka.Ad + " — seriler yükleniyor…";
        try
        {
            var json = await ApiClient.Instance.GetAsync($"/v1/arac-seri?marka={marka.Id}");
            if (benim != _zincirNo) return; // bu arada başka marka seçildi
            var sonuc = json.GetProperty("sonuc");
            _seriler.Clear();
            foreach (var s in sonuc.EnumerateArray())
            {
                // Series carry no id, only the name in the "seri" field; that name is what the
                // model request later sends.
                _seriler.Add(new SeriItem
                {
                    Ad = s.TryGetProperty("seri", out var sr) ? sr.GetString() ?? "" : "",
                });
            }
            _seriler = _seriler.OrderBy(s => s.Ad).ToList();
            CbSeri.ItemsSource = _seriler;
            CbSeri.ValueMemberBinding = new Binding(nameof(SeriItem.Ad));
            // The series box stays disabled when the brand has no series, so the user cannot move
            // further down the cascade.
            CbSeri.IsEnabled = _seriler.Count > 0;
            TxDurum.Text = $"{marka.Ad}: {_seriler.Count} seri";
        }
        catch (Exception ex)
        {
            TxDurum.Text = "Hata: " + ex.Message;
        }
    }

    private async System.Threading.Tasks.Task SeriDegistiAsync()
    {
        CbModel.ItemsSource = null; CbMotor.ItemsSource = null;
        CbModel.IsEnabled = CbMotor.IsEnabled = false;
        PnParcalar.Children.Clear();
        SayfalamaGizle();
        // Shares _zincirNo with the brand and model loaders, so a change at any level invalidates
        // whichever cascade request is still pending.
        var benim = ++_zincirNo;

        // Both brand and series are required because the model request is keyed by the brand id
        // plus the series name.
        if (CbMarka.SelectedItem is not MarkaItem marka ||
            CbSeri.SelectedItem is not SeriItem seri)
        {
            return;
        }
        TxDurum.Text = marka.Ad + " " + seri.Ad + " — modeller yükleniyor…";
        try
        {
            var json = await ApiClient.Instance.GetAsync(
                $"/v1/arac-model?marka={marka.Id}&seri={Uri.EscapeDataString(seri.Ad)}");
            if (benim != _zincirNo) return; // bu arada başka marka/seri seçildi
            var sonuc = json.GetProperty("sonuc");
            _modeller.Clear();
            foreach (var m in sonuc.EnumerateArray())
            {
                _modeller.Add(new ModelItem
                {
                    Id = m.GetProperty("id").GetInt64(),
                    Ad = m.TryGetProperty("ad", out var a) ? a.GetString() ?? "" : "",
                });
            }
            // Unlike brands and series, models are not sorted and keep the order of the response.
            CbModel.ItemsSource = _modeller;
            CbModel.ValueMemberBinding = new Binding(nameof(ModelItem.Ad));
            CbModel.IsEnabled = _modeller.Count > 0;
            TxDurum.Text = $"{_modeller.Count} model";
        }
        catch (Exception ex)
        {
            TxDurum.Text = "Hata: " + ex.Message;
        }
    }

    private async System.Threading.Tasks.Task ModelDegistiAsync()
    {
        CbMotor.ItemsSource = null;
        CbMotor.IsEnabled = false;
        PnParcalar.Children.Clear();
        SayfalamaGizle();
        // Bumped before the check so that deselecting the model also discards an engine response
        // still on its way.
        var benim = ++_zincirNo;

        if (CbModel.SelectedItem is not ModelItem mdl)
        {
            return;
        }
        TxDurum.Text = mdl.Ad + " — motor varyantları yükleniyor…";
        try
        {
            var json = await ApiClient.Instance.GetAsync($"/v1/arac-motor?model={mdl.Id}");
            if (benim != _zincirNo) return; // bu arada başka marka/seri/model seçildi
            var sonuc = json.GetProperty("sonuc");
            _araclar.Clear();
            foreach (var m in sonuc.EnumerateArray())
            {
                // The title comes from "ad", else "tam_ad", else "?"; a present but null "ad"
                // gives an empty title instead of falling back.
                var baslik = m.TryGetProperty("ad", out var a) ? a.GetString() ?? ""
                    : (m.TryGetProperty("tam_ad", out var t) ? t.GetString() ?? "" : "?");
                var motorKodu = m.TryGetProperty("motor_kodu", out var mk) ? mk.GetString() ?? "" : "";
                var yakit = m.TryGetProperty("yakit", out var yk) ? yk.GetString() ?? "" : "";
                var guc = m.TryGetProperty("guc_hp", out var gh) && gh.ValueKind == JsonValueKind.Number
                    ? gh.GetInt32() + " HP" : "";
                // Empty parts are skipped before joining; for example no engine code, fuel
                // "Benzin" and 90 HP give "Benzin · 90 HP", and the entry reads "Title (Benzin ·
                // 90 HP)". With all three empty, only the title is shown.
                var alt = string.Join(" · ", new[] { motorKodu, yakit, guc }.Where(x => !string.IsNullOrEmpty(x)));
                _araclar.Add(new AracItem
                {
                    Tip = m.TryGetProperty("tip", out var tp) ? tp.GetString() ?? "" : "",
                    Ktype = m.TryGetProperty("ktype", out var kt) ? kt.GetInt64() : 0,
                    Ad = string.IsNullOrEmpty(alt) ? baslik : baslik + " (" + alt + ")",
                });
            }
            CbMotor.ItemsSource = _araclar;
            CbMotor.ValueMemberBinding = new Binding(nameof(AracItem.Ad));
            CbMotor.IsEnabled = _araclar.Count > 0;
            TxDurum.Text = $"{_araclar.Count} motor varyantı";
        }
        catch (Exception ex)
        {
            TxDurum.Text = "Hata: " + ex.Message;
        }
    }

    private async System.Threading.Tasks.Task MotorDegistiAsync()
    {
        // Deselecting an engine leaves the current part list alone; clearing happens in the ×
        // handlers and the upper-level loaders.
        if (CbMotor.SelectedItem is not AracItem arac)
        {
            return;
        }
        _sayfa = 1;
        // Awaited before the load, so whatever the filter does for the new vehicle has finished
        // before FiltreQueryString reads Filtre.Durum.
        await Filtre.AracSecildiAsync(arac.Tip, arac.Ktype);
        await SayfaYukleAsync();
    }

    /// <summary>
    /// Builds the filter part of the parts URL, each piece starting with "&amp;" because it is
    /// appended after the fixed parameters. For example category 5, brands 3 and 7 and search
    /// "fren" give "&amp;kategori_id=5&amp;marka_id[]=3&amp;marka_id[]=7&amp;q=fren"; an empty
    /// state gives "".
    /// </summary>
    private string FiltreQueryString()
    {
        var d = Filtre.Durum;
        var sb = new StringBuilder();
        // A category id of 0 or below is treated as no category and not sent.
        if (d.KategoriId is { } k && k > 0)
        {
            sb.Append($"&kategori_id={k}");
        }
        foreach (var mid in d.MarkaIdler)
        {
            sb.Append($"&marka_id[]={mid}");
        }
        if (!string.IsNullOrWhiteSpace(d.Arama))
        {
            sb.Append($"&q={Uri.EscapeDataString(d.Arama)}");
        }
        foreach (var (kid, degerler) in d.Kriterler)
        {
            foreach (var dg in degerler)
            {
                // Criterion id and value are joined with ":" and escaped together, so the colon is
                // sent as %3A, one kriter[] entry per selected value.
                sb.Append($"&kriter[]={Uri.EscapeDataString(kid + ":" + dg)}");
            }
        }
        return sb.ToString();
    }

    private async System.Threading.Tasks.Task SayfaYukleAsync()
    {
        // Without a selected engine there is no tip or ktype to query with, so paging and filter
        // events do nothing.
        if (CbMotor.SelectedItem is not AracItem arac)
        {
            return;
        }

        // This load's token; any later load, from paging, filter or engine change, makes this one
        // discard its response.
        var benim = ++_yuklemeNo;

        // Her yeni yüklemede eski sonucu temizle — sayfa geçişinde eski
        // tıklanabilir satırlar bir an daha üstte kalmasın, kullanıcı bir önceki
        // sayfanın ya da eski filtrenin parçasını açmayı denemesin.
        PnParcalar.Children.Clear();
        TxDurum.Text = "🔎 " + arac.Ad + " — parçalar getiriliyor, lütfen bekleyin…";
        // All paging buttons are disabled while loading so repeated clicks cannot move _sayfa
        // during the request.
        BtnIlk.IsEnabled = BtnOnceki.IsEnabled = BtnSonraki.IsEnabled = BtnSon.IsEnabled = false;

        try
        {
            var yol = $"/v1/arac-parca?tip={Uri.EscapeDataString(arac.Tip)}" +
                      $"&ktype={arac.Ktype}&limit={Limit}&s={_sayfa}" + FiltreQueryString();
            var json = await ApiClient.Instance.GetAsync(yol);
            if (benim != _yuklemeNo)
            {
                return; // bu arada filtre/sayfa/motor değişti — yeni yükleme listeyi dolduruyor
            }
            var sonuc = json.GetProperty("sonuc");

            // Reset first so a response without these fields does not show the previous query's
            // totals.
            _toplam = null;
            _sayfaSayisi = null;
            if (sonuc.TryGetProperty("toplam", out var tp) && tp.ValueKind == JsonValueKind.Number)
            {
                _toplam = tp.GetInt64();
                // Derived from the total, for example 120 parts at 50 per page give ceil(2.4) = 3
                // pages; a "sayfa_sayisi" field, when present, overrides this and is raised to at
                // least 1.
                _sayfaSayisi = (int)Math.Ceiling(_toplam.Value / (double)Limit);
            }
            if (sonuc.TryGetProperty("sayfa_sayisi", out var sp) && sp.ValueKind == JsonValueKind.Number)
            {
                _sayfaSayisi = Math.Max(1, sp.GetInt32());
            }
            if (sonuc.TryGetProperty("sayfa", out var sy) && sy.ValueKind == JsonValueKind.Number)
            {
                // The server's page number replaces the requested one, so the label and buttons
                // follow what was actually returned.
                _sayfa = sy.GetInt32();
            }
            _sonrakiVar = sonuc.TryGetProperty("sonraki_var", out var sv) && sv.ValueKind == JsonValueKind.True;

            var adet = 0;
            if (sonuc.TryGetProperty("parcalar", out var arr) && arr.ValueKind == JsonValueKind.Array)
            {
                foreach (var p in arr.EnumerateArray())
                {
                    // A missing id becomes 0, which later leaves the card without click and hover
                    // handlers.
                    var id = p.TryGetProperty("id", out var i) ? i.GetInt64() : 0;
                    // The brand name is read from "marka_adi", falling back to "marka", then to an
                    // empty string.
                    var marka = p.TryGetProperty("marka_adi", out var m)
                        ? m.GetString() ?? "" : (p.TryGetProperty("marka", out var m2) ? m2.GetString() ?? "" : "");
                    var pno = p.TryGetProperty("parca_no", out var n) ? n.GetString() ?? "" : "";
                    var pad = p.TryGetProperty("ad", out var a) ? a.GetString() ?? "" : "";
                    var tipi = p.TryGetProperty("urun_tipi", out var tpp) ? tpp.GetString() ?? "" : "";
                    PnParcalar.Children.Add(ParcaKart(id, marka, pno, pad, tipi));
                    adet++;
                }
            }

            AuditBanner.EkleUstune(PnParcalar, json);

            // An empty page hides paging and returns before the buttons are re-enabled, so they
            // stay disabled from the start of the load.
            if (adet == 0)
            {
                TxDurum.Text = "Parça bulunamadı.";
                TxToplam.Text = "";
                SayfalamaGizle();
                return;
            }

            var kuyruk = _sonrakiVar ? "sonraki sayfa var →" : "son sayfa";
            TxDurum.Text = $"✓  {adet} parça gösteriliyor · {kuyruk}";
            TxToplam.Text = _toplam.HasValue
                ? $"Toplam {_toplam.Value:N0} parça — çift tık ile detay"
                : "Çift tık ile detay";

            TxSayfa.Text = _sayfaSayisi.HasValue
                ? $"Sayfa {_sayfa} / {_sayfaSayisi.Value}"
                : $"Sayfa {_sayfa}";
            SayfalamaGoster();
            // "First" and "previous" need a page before this one; "next" follows only the server
            // flag, not the page count.
            BtnIlk.IsEnabled = BtnOnceki.IsEnabled = _sayfa > 1;
            BtnSonraki.IsEnabled = _sonrakiVar;
            BtnSon.IsEnabled = _sayfaSayisi.HasValue && _sayfa < _sayfaSayisi.Value;
            // "Last" is shown only when a page count is known, which is why SayfalamaGoster leaves
            // BtnSon's visibility to this line.
            BtnSon.IsVisible = _sayfaSayisi.HasValue;
        }
        catch (Exception ex)
        {
            // A failing request that has already been superseded stays silent so its error does
            // not overwrite the newer load's status.
            if (benim != _yuklemeNo)
            {
                return;
            }
            TxDurum.Text = "Hata: " + ex.Message;
            SayfalamaGizle();
        }
    }

    private void SayfalamaGoster()
    {
        BtnIlk.IsVisible = true;
        BtnOnceki.IsVisible = true;
        BtnSonraki.IsVisible = true;
        BrSayfa.IsVisible = true;
    }

    /// <summary>
    /// Also clears the total line, so hiding paging leaves no count from an earlier result.
    /// </summary>
    private void SayfalamaGizle()
    {
        BtnIlk.IsVisible = false;
        BtnOnceki.IsVisible = false;
        BtnSonraki.IsVisible = false;
        BtnSon.IsVisible = false;
        BrSayfa.IsVisible = false;
        TxToplam.Text = "";
    }

    // ⇤/⇥ — ilk/son sayfaya doğrudan atlayan kısayollar; hedef sayfayı
    // değişkene yazıp aynı yükleme yolunu kullanıyorlar.
    private async void IlkTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _sayfa = 1;
        await SayfaYukleAsync();
    }

    private async void OncekiTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Clamped so the page never goes below 1 even if the handler runs on page 1.
        _sayfa = Math.Max(1, _sayfa - 1);
        await SayfaYukleAsync();
    }

    private async void SonrakiTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Not bounded here; the button is enabled only when the server reported a next page, and
        // the server's "sayfa" value corrects the number after the load.
        _sayfa++;
        await SayfaYukleAsync();
    }

    private async void SonTikla(object? s, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Without a known page count there is no target page, so the click does nothing.
        if (_sayfaSayisi.HasValue)
        {
            _sayfa = _sayfaSayisi.Value;
            await SayfaYukleAsync();
        }
    }

    /// <summary>
    /// Builds one part card in a three-column grid: brand badge, then part number over name, then
    /// the product type, which gets a column only when it is non-empty.
    /// </summary>
    private Border ParcaKart(long id, string marka, string pno, string ad, string tipi)
    {
        // Tıklanabilir parça kartı: üzerine gelince vurgulanır, tıklanınca
        // parçanın detayı sağ panelde açılır.
        var kart = new Border
        {
            Background = Al("BrYuzey"),
            BorderBrush = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(10),
            Padding = new Avalonia.Thickness(14, 10),
            Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand),
        };

        var s = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        var rozet = new Border
        {
            Background = Al("BrAnaSis"),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = marka,
                FontSize = 11,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                Foreground = Al("BrAna"),
            },
        };
        s.Children.Add(rozet);

        var sag = new StackPanel { [Grid.ColumnProperty] = 1, Margin = new Avalonia.Thickness(12, 0, 0, 0) };
        sag.Children.Add(new TextBlock
        {
            Text = pno,
            FontSize = 14,
            FontWeight = Avalonia.Media.FontWeight.SemiBold,
            Foreground = Al("BrMetin"),
            FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace"),
        });
        sag.Children.Add(new TextBlock
        {
            Text = ad,
            FontSize = 11.5,
            Foreground = Al("BrMetin2"),
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
        });
        s.Children.Add(sag);

        if (!string.IsNullOrEmpty(tipi))
        {
            s.Children.Add(new TextBlock
            {
                Text = tipi,
                FontSize = 11,
                Foreground = Al("BrMetin3"),
                [Grid.ColumnProperty] = 2,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 180,
                TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
            });
        }

        kart.Child = s;

        // Only cards with a positive id react to the pointer; cards without an id get neither
        // hover highlight nor the detail load.
        if (id > 0)
        {
            // Loads the detail on pointer release, so a single click is enough to open the part in
            // the right panel.
            kart.PointerReleased += async (_, _) => await Govde.Yukle(id);
            kart.PointerEntered += (_, _) => kart.Background = Al("BrYuzey2");
            kart.PointerExited += (_, _) => kart.Background = Al("BrYuzey");
        }
        return kart;
    }
}
