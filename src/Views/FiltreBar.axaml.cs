/*
 * Shows a filter bar of category, brand, criterion and free-text search for the lookup screens.
 * The bar stays disabled until a vehicle is chosen. AracSecildiAsync stores the vehicle context,
 * enables the bar and loads facets from the API. The parsed lists are then rebuilt as clickable
 * rows inside the dropdown panels. Row clicks change private selection sets and the shared
 * FiltreDurumu, refresh the button captions and raise FiltreDegisti. Brand toggles are reported
 * after a debounce, while category, criterion and search changes are reported at once. A category
 * change also reloads the facets, and a generation counter drops any API response that arrives
 * after a newer load or after the vehicle is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// Bulgu ekranlarinin ustunde ortak filtre cubugu (kategori · marka · kriter).
/// Lazy: araç secilene kadar dropdown'lar disabled.
/// </summary>
public partial class FiltreBar : UserControl
{
    /// <summary>
    /// Raised with the same Durum instance each time, so subscribers get the live object, which
    /// keeps changing after the event returns.
    /// </summary>
    public event EventHandler<FiltreDurumu> FiltreDegisti;

    /// <summary>
    /// Single filter state for the control's lifetime. It is cleared in place, never replaced, so
    /// any references held by subscribers stay valid.
    /// </summary>
    public FiltreDurumu Durum { get; } = new FiltreDurumu();

    string _tip = "";
    long _ktype;
    bool _aktif;
    /// <summary>
    /// Generation number for facet loads. A load remembers the value it set and discards its
    /// response if the number has moved on since. For example, a load that set it to 3 is ignored
    /// if a category click or AracTemizlendi has since raised it to 4.
    /// </summary>
    int _fasetNo;   // her faset yüklemesinde ve araç temizlenince artar; eskimiş cevaplar atılır

    List<KategoriKayit> _kategoriler = new List<KategoriKayit>();
    List<MarkaKayit> _markalar = new List<MarkaKayit>();
    List<KriterKayit> _kriterler = new List<KriterKayit>();

    /// <summary>
    /// Working brand selection. It is copied into Durum.MarkaIdler only when the debounce fires, so
    /// for up to MarkaDebounceMs the two can differ.
    /// </summary>
    readonly HashSet<long> _secilenMarkalar = new HashSet<long>();
    /// <summary>
    /// Selected criterion values keyed by criterion id. Empty sets are removed, so a key exists
    /// only while at least one value is selected. Durum.Kriterler is rebuilt from this map.
    /// </summary>
    readonly Dictionary<int, HashSet<string>> _secilenKriterler =
        new Dictionary<int, HashSet<string>>();

    CancellationTokenSource _markaDebounce;
    const int MarkaDebounceMs = 600;

    public FiltreBar()
    {
        InitializeComponent();
        // Sets the captions before any facets exist, which gives the category caption "Hepsi" and
        // plain brand and criterion captions.
        BaslikGuncelle();
        TxArama.KeyDown += (s, e) =>
        {
            // Only Enter commits the search text: typing alone neither updates Durum.Arama nor
            // raises the event.
            if (e.Key == Key.Enter)
            {
                Durum.Arama = (TxArama.Text ?? "").Trim();
                TetikleDegisim();
            }
        };
    }

    // ---------------- DIS METODLAR ----------------

    /// <summary>Arac secildi → baglam (tip/ktype) degisti → filtreyi yenile.</summary>
    public async Task AracSecildiAsync(string tip, long ktype)
    {
        _tip = tip;
        _ktype = ktype;
        // _aktif must be true before the load, because HerSeyiTemizle and the Clear button's
        // enabled state depend on it.
        _aktif = true;
        AktiflikGuncelle(true);
        await FaseteYukleAsync();
    }

    /// <summary>Arac temizlendi → tum filtre durumu sifirla.</summary>
    public void AracTemizlendi()
    {
        _tip = "";
        _ktype = 0;
        // _aktif is cleared before HerSeyiTemizle so that it does not rebuild the lists from the
        // stale facets that are cleared just below.
        _aktif = false;
        // Invalidates any facet load still in flight, so its response cannot refill the lists
        // after the reset.
        _fasetNo++;
        HerSeyiTemizle();                // Durum + UI + _secilen* sifirlanir
        AktiflikGuncelle(false);
        _kategoriler.Clear();
        _markalar.Clear();
        _kriterler.Clear();
        PnKategoriListe.Children.Clear();
        PnMarkaListe.Children.Clear();
        PnKriterListe.Children.Clear();
    }

    void AktiflikGuncelle(bool aktif)
    {
        TbKategori.IsEnabled = aktif;
        TbMarka.IsEnabled = aktif;
        TbKriter.IsEnabled = aktif;
        TxArama.IsEnabled = aktif;
        // Clear is only useful when some filter is set, so it stays disabled while the bar is
        // active but Durum.BosMu is true.
        BtnTemizle.IsEnabled = aktif && !Durum.BosMu;
    }

    // ---------------- FASET YUKLEME ----------------

    async Task FaseteYukleAsync()
    {
        // Records this load's generation. A later load or a clear raises _fasetNo, and the check
        // after the await then returns early.
        var benim = ++_fasetNo;
        try
        {
            var path = $"/v1/kriter-faseti?tip={Uri.EscapeDataString(_tip)}&ktype={_ktype}";
            // When a category is selected, the facet request is narrowed to it, so the returned
            // brands and criteria cover only that category.
            if (Durum.KategoriId.HasValue) path += $"&kategori_id={Durum.KategoriId.Value}";
            var root = await ApiClient.Instance.GetAsync(path);
            if (benim != _fasetNo) return; // bu arada araç/kategori değişti ya da araç temizlendi
            // Assumes the response has a "sonuc" object. If it is missing, GetProperty throws, the
            // catch below takes over, and the previous lists stay on screen.
            var s = root.GetProperty("sonuc");

            _kategoriler = YukleKategoriler(s);
            _markalar = YukleMarkalar(s);
            _kriterler = YukleKriterler(s);

            // The lists are rebuilt with an empty search filter, even if the dropdown search boxes
            // still hold text.
            KategoriListesiKur("");
            MarkaListesiKur("");
            KriterListesiKur("");
            BaslikGuncelle();
        }
        catch (Exception)
        {
            // Faset yuklenemedi — filtre bari sessizce bos gozukur.
        }
    }

    /// <summary>
    /// Merges categories that share a name into one record. For example,
    /// {ad:"Fren",node_id:10,adet:5} and {ad:"Fren",node_id:12,adet:8} become one "Fren" with
    /// NodeIdler [10,12] and Adet 8, the larger count, not the sum. Nameless entries are skipped,
    /// and a missing or non-numeric node_id or adet becomes 0. The result is sorted by Adet,
    /// highest first.
    /// </summary>
    static List<KategoriKayit> YukleKategoriler(JsonElement s)
    {
        var sonuc = new List<KategoriKayit>();
        if (!s.TryGetProperty("kategoriler", out var arr) || arr.ValueKind != JsonValueKind.Array)
            return sonuc;
        var map = new Dictionary<string, KategoriKayit>();
        foreach (var it in arr.EnumerateArray())
        {
            var ad = it.TryGetProperty("ad", out var e) ? e.GetString() ?? "" : "";
            if (string.IsNullOrEmpty(ad)) continue;
            var nodeId = it.TryGetProperty("node_id", out var o) && o.ValueKind == JsonValueKind.Number
                ? o.GetInt32() : 0;
            var adet = it.TryGetProperty("adet", out var n) && n.ValueKind == JsonValueKind.Number
                ? n.GetInt32() : 0;
            if (map.TryGetValue(ad, out var mevcut))
            {
                mevcut.NodeIdler.Add(nodeId);
                if (adet > mevcut.Adet) mevcut.Adet = adet;
            }
            else
            {
                map[ad] = new KategoriKayit
                {
                    Ad = ad,
                    NodeIdler = new List<int> { nodeId },
                    Adet = adet
                };
            }
        }
        return map.Values.OrderByDescending(k => k.Adet).ToList();
    }

    static List<MarkaKayit> YukleMarkalar(JsonElement s)
    {
        var sonuc = new List<MarkaKayit>();
        if (!s.TryGetProperty("markalar", out var arr) || arr.ValueKind != JsonValueKind.Array)
            return sonuc;
        foreach (var it in arr.EnumerateArray())
        {
            var id = it.TryGetProperty("marka_id", out var e) && e.ValueKind == JsonValueKind.Number
                ? e.GetInt64() : 0;
            // The name is taken from "marka_adi", then from "ad", and otherwise left empty.
            // Entries without a positive id or a name are dropped.
            var ad = it.TryGetProperty("marka_adi", out var m)
                ? (m.GetString() ?? "")
                : (it.TryGetProperty("ad", out var ad2) ? (ad2.GetString() ?? "") : "");
            var adet = it.TryGetProperty("adet", out var n) && n.ValueKind == JsonValueKind.Number
                ? n.GetInt32() : 0;
            if (id > 0 && !string.IsNullOrEmpty(ad))
                sonuc.Add(new MarkaKayit { Id = id, Ad = ad, Adet = adet });
        }
        return sonuc;
    }

    static List<KriterKayit> YukleKriterler(JsonElement s)
    {
        var sonuc = new List<KriterKayit>();
        if (!s.TryGetProperty("kriterler", out var arr) || arr.ValueKind != JsonValueKind.Array)
            return sonuc;
        foreach (var it in arr.EnumerateArray())
        {
            // Unlike the brand parser, kriter_id, the nested deger and the nested adet are read
            // without a type check, so GetInt32 or GetString throws on a mismatched JSON type, and
            // that aborts the whole facet load.
            var id = it.TryGetProperty("kriter_id", out var e) ? e.GetInt32() : 0;
            var baslik = it.TryGetProperty("baslik", out var b) ? b.GetString() ?? "" : "";
            var birim = it.TryGetProperty("birim", out var bi) && bi.ValueKind == JsonValueKind.String
                ? bi.GetString() ?? ""
                : "";
            var k = new KriterKayit { Id = id, Baslik = baslik, Birim = birim, Degerler = new List<KriterDegerKayit>() };
            if (it.TryGetProperty("degerler", out var dArr) && dArr.ValueKind == JsonValueKind.Array)
            {
                foreach (var d in dArr.EnumerateArray())
                {
                    k.Degerler.Add(new KriterDegerKayit
                    {
                        Deger = d.TryGetProperty("deger", out var dEl) ? dEl.GetString() ?? "" : "",
                        Adet = d.TryGetProperty("adet", out var dn) ? dn.GetInt32() : 0
                    });
                }
            }
            // A criterion is kept only if it has a positive id, a title and at least one value.
            if (id > 0 && !string.IsNullOrEmpty(baslik) && k.Degerler.Count > 0)
                sonuc.Add(k);
        }
        return sonuc;
    }

    // ---- UI: Kategori listesi ----

    void KategoriListesiKur(string filtre)
    {
        PnKategoriListe.Children.Clear();
        // The "Hepsi" row carries a null id. Clicking it sets Durum.KategoriId to null, which
        // removes the category restriction.
        PnKategoriListe.Children.Add(KategoriSatiri(null, "Hepsi", 0));
        var q = (filtre ?? "").Trim();
        IEnumerable<KategoriKayit> liste = _kategoriler;
        if (!string.IsNullOrEmpty(q))
            liste = liste.Where(k => k.Ad.Contains(q, StringComparison.OrdinalIgnoreCase));
        foreach (var k in liste)
        {
            // A merged category is selected through its first node id only. BaslikGuncelle still
            // finds its name because it searches all NodeIdler.
            var first = k.NodeIdler.FirstOrDefault();
            PnKategoriListe.Children.Add(KategoriSatiri(first, k.Ad, k.Adet));
        }
    }

    Border KategoriSatiri(int? nodeId, string ad, int adet)
    {
        // The null "Hepsi" row counts as selected exactly when no category is chosen. The
        // selection is fixed when the row is built, which is why clicks rebuild the whole list.
        bool secili = nodeId == Durum.KategoriId;
        var izgara = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children =
            {
                new Border
                {
                    Width = 14, Height = 14,
                    CornerRadius = new CornerRadius(7),
                    BorderBrush = Al("BrAna"), BorderThickness = new Thickness(1.5),
                    Background = secili ? Al("BrAna") : Brushes.Transparent,
                    VerticalAlignment = VerticalAlignment.Center
                },
                new TextBlock
                {
                    [Grid.ColumnProperty] = 1,
                    Text = ad, FontSize = 12.5,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = Al("BrMetin")
                }
            }
        };
        // The count column is left out when the count is zero, which always applies to the "Hepsi"
        // row.
        if (adet > 0)
        {
            izgara.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 2,
                Text = adet.ToString("N0"),
                FontSize = 11,
                Foreground = Al("BrMetin3"),
                VerticalAlignment = VerticalAlignment.Center
            });
        }
        var kart = new Border
        {
            Background = secili ? Al("BrAnaSis") : Brushes.Transparent,
            Padding = new Thickness(10, 7),
            Cursor = new Cursor(StandardCursorType.Hand),
            CornerRadius = new CornerRadius(6),
            Margin = new Thickness(2, 1),
            Child = izgara
        };
        // Hover highlighting is skipped on the selected row so that its selected background stays
        // visible.
        kart.PointerEntered += (s, e) => { if (!secili) kart.Background = Al("BrYuzey2"); };
        kart.PointerExited += (s, e) => { if (!secili) kart.Background = Brushes.Transparent; };
        kart.PointerReleased += (s, e) =>
        {
            Durum.KategoriId = nodeId;
            // Rebuilds the list with the current search text so that the selection dot moves to
            // the clicked row.
            KategoriListesiKur(TxKategoriAra.Text ?? "");
            TbKategori.IsChecked = false;
            BaslikGuncelle();
            // The change is reported before the facets reload. Subscribers see the new category
            // while the brand and criterion lists still show the old facets.
            TetikleDegisim();
            // Kategori degisince faset yeniden: markalar/kriterler bu kategoriye gore daralir
            _ = FaseteYukleAsync();
        };
        return kart;
    }

    // ---- UI: Marka listesi (CheckBox) ----

    void MarkaListesiKur(string filtre)
    {
        PnMarkaListe.Children.Clear();
        var q = (filtre ?? "").Trim();
        IEnumerable<MarkaKayit> liste = _markalar;
        if (!string.IsNullOrEmpty(q))
            liste = liste.Where(m => m.Ad.Contains(q, StringComparison.OrdinalIgnoreCase));
        foreach (var m in liste)
            PnMarkaListe.Children.Add(MarkaSatiri(m));
        // The count text reflects all selected brands, including any hidden by the search filter.
        MarkaSecimMetniGuncelle();
    }

    Border MarkaSatiri(MarkaKayit m)
    {
        // The initial checkbox state comes from the working selection when the row is built. Later
        // clicks update the checkbox directly instead of rebuilding the list.
        bool secili = _secilenMarkalar.Contains(m.Id);
        var kart = new Border
        {
            Background = Brushes.Transparent,
            Padding = new Thickness(10, 6),
            Cursor = new Cursor(StandardCursorType.Hand),
            CornerRadius = new CornerRadius(6),
            Margin = new Thickness(2, 1),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                Children =
                {
                    new CheckBox
                    {
                        // The checkbox ignores hit tests, so clicks fall through to the Border,
                        // and only the handler below toggles the state.
                        IsChecked = secili, MinWidth = 0,
                        Margin = new Thickness(0),
                        IsHitTestVisible = false,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 1,
                        Text = m.Ad, FontSize = 12.5,
                        Margin = new Thickness(10, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 2,
                        Text = m.Adet.ToString("N0"),
                        FontSize = 11,
                        Foreground = Al("BrMetin3"),
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            }
        };
        // Unlike category rows, brand rows have no selected background, so hover applies to every
        // row.
        kart.PointerEntered += (s, e) => kart.Background = Al("BrYuzey2");
        kart.PointerExited += (s, e) => kart.Background = Brushes.Transparent;
        kart.PointerReleased += (s, e) =>
        {
            // Toggle aninda UI yenilenir, filtre degisimi debounce ile bildirilir.
            if (_secilenMarkalar.Contains(m.Id)) _secilenMarkalar.Remove(m.Id);
            else _secilenMarkalar.Add(m.Id);
            ((CheckBox)((Grid)((Border)s).Child).Children[0]).IsChecked = _secilenMarkalar.Contains(m.Id);
            // Captions update immediately, while Durum and the event wait for the debounce.
            MarkaSecimMetniGuncelle();
            BaslikGuncelle();
            MarkaDebounceTetikle();
        };
        return kart;
    }

    void MarkaSecimMetniGuncelle()
    {
        var n = _secilenMarkalar.Count;
        TxMarkaSecim.Text = n == 0 ? "0 marka seçili — hepsi dahil" : $"{n} marka seçili";
    }

    void MarkaHepsiSec(object s, RoutedEventArgs e)
    {
        // Selects every loaded brand, including brands hidden by the current search text.
        foreach (var m in _markalar) _secilenMarkalar.Add(m.Id);
        MarkaListesiKur(TxMarkaAra.Text ?? "");
        BaslikGuncelle();
        MarkaDebounceTetikle();
    }

    void MarkaHepsiTemizle(object s, RoutedEventArgs e)
    {
        _secilenMarkalar.Clear();
        MarkaListesiKur(TxMarkaAra.Text ?? "");
        BaslikGuncelle();
        MarkaDebounceTetikle();
    }

    // Toggle aninda istegin firlamasini onlemek icin marka degisimi
    // 600ms gecene kadar ertelenir, art arda gidis engellenir.
    void MarkaDebounceTetikle()
    {
        // Cancels the pending debounce so that only the last toggle in a burst takes effect. For
        // example, toggles at 0, 200 and 500 ms produce a single update at about 1100 ms.
        _markaDebounce?.Cancel();
        _markaDebounce = new CancellationTokenSource();
        var token = _markaDebounce.Token;
        Task.Run(async () =>
        {
            try
            {
                await Task.Delay(MarkaDebounceMs, token);
                // The token can be cancelled after the delay ends but before this check runs, in
                // which case nothing is reported.
                if (token.IsCancellationRequested) return;
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // The working set is copied into a new list on the UI thread, so Durum never
                    // shares the HashSet.
                    Durum.MarkaIdler = _secilenMarkalar.ToList();
                    TetikleDegisim();
                });
            }
            catch (TaskCanceledException) { /* yeni toggle geldi; iptal edilen debounce sessizce yutulur */ }
        });
    }

    // ---- UI: Kriter listesi (baslik + degerler acilip kapanir) ----

    void KriterListesiKur(string filtre)
    {
        PnKriterListe.Children.Clear();
        var q = (filtre ?? "").Trim();
        IEnumerable<KriterKayit> liste = _kriterler;
        if (!string.IsNullOrEmpty(q))
            liste = liste.Where(k =>
                (k.Baslik ?? "").Contains(q, StringComparison.OrdinalIgnoreCase));
        foreach (var k in liste)
            PnKriterListe.Children.Add(KriterBloku(k));
    }

    Expander KriterBloku(KriterKayit k)
    {
        // Uses an empty set when the criterion has no selection. That empty set is not stored, so
        // the map keeps its rule that every entry holds at least one value.
        _secilenKriterler.TryGetValue(k.Id, out var secili);
        secili ??= new HashSet<string>();
        var secilSayi = secili.Count;
        var header = (k.Baslik ?? "");
        // The header shows the number of selected values. It is only refreshed when the whole
        // criterion list is rebuilt, not on individual value clicks.
        if (secilSayi > 0) header += $"  ({secilSayi})";

        var degerler = new StackPanel { Spacing = 2 };
        // Gorunumde ilk 50 deger listelenir.
        foreach (var d in k.Degerler.Take(50))
        {
            var sat = new Border
            {
                Background = Brushes.Transparent,
                Padding = new Thickness(10, 5),
                Cursor = new Cursor(StandardCursorType.Hand),
                CornerRadius = new CornerRadius(6),
                Margin = new Thickness(16, 1, 2, 1),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    Children =
                    {
                        new CheckBox
                        {
                            IsChecked = secili.Contains(d.Deger), MinWidth = 0,
                            VerticalAlignment = VerticalAlignment.Center,
                            IsHitTestVisible = false,
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 1,
                            Text = string.IsNullOrEmpty(k.Birim) ? d.Deger : d.Deger + " " + k.Birim,
                            FontSize = 12,
                            Margin = new Thickness(8, 0, 0, 0),
                            VerticalAlignment = VerticalAlignment.Center
                        },
                        new TextBlock
                        {
                            [Grid.ColumnProperty] = 2,
                            Text = d.Adet.ToString("N0"),
                            FontSize = 11,
                            Foreground = Al("BrMetin3"),
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                }
            };
            // Copies the value into a local variable so that each row's handler closes over its
            // own string.
            var deger = d.Deger;
            sat.PointerEntered += (s, e) => sat.Background = Al("BrYuzey2");
            sat.PointerExited += (s, e) => sat.Background = Brushes.Transparent;
            sat.PointerReleased += (s, e) =>
            {
                // The set is fetched again on each click instead of using the set captured when
                // the block was built, because that one may be a throwaway empty set or may have
                // been removed from the map since.
                if (!_secilenKriterler.TryGetValue(k.Id, out var seciliDegerler))
                    _secilenKriterler[k.Id] = seciliDegerler = new HashSet<string>();
                if (seciliDegerler.Contains(deger)) seciliDegerler.Remove(deger); else seciliDegerler.Add(deger);
                // Removes the key once the last value is deselected, so Durum.Kriterler gets no
                // empty lists.
                if (seciliDegerler.Count == 0) _secilenKriterler.Remove(k.Id);
                ((CheckBox)((Grid)((Border)s).Child).Children[0]).IsChecked = seciliDegerler.Contains(deger);
                KriterDurumuGuncelle();
                ChiplereYansit();
                BaslikGuncelle();
                // Criterion changes are reported without a debounce, unlike brand changes.
                TetikleDegisim();
            };
            degerler.Children.Add(sat);
        }
        return new Expander
        {
            Header = header,
            Content = degerler,
            Margin = new Thickness(2, 2),
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold
        };
    }

    void KriterDurumuGuncelle()
    {
        Durum.Kriterler.Clear();
        // Each value set is copied into a new list, so Durum.Kriterler does not alias the working
        // sets.
        foreach (var (k, v) in _secilenKriterler)
            Durum.Kriterler[k] = v.ToList();
    }

    void ChiplereYansit()
    {
        PnChipler.Children.Clear();
        // Chips follow the order of the loaded criteria. A selection whose criterion is missing
        // from _kriterler gets no chip, although it stays in the selection and in Durum.
        foreach (var k in _kriterler)
        {
            if (!_secilenKriterler.TryGetValue(k.Id, out var secili) || secili.Count == 0) continue;
            foreach (var d in secili)
            {
                var chip = new Border
                {
                    Background = Al("BrAnaSis"),
                    BorderBrush = Al("BrAna"), BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(10, 4),
                    Margin = new Thickness(0, 0, 6, 6),
                    Cursor = new Cursor(StandardCursorType.Hand),
                    Child = new StackPanel
                    {
                        Orientation = Orientation.Horizontal, Spacing = 6,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = (k.Baslik ?? "") + ": " + d,
                                FontSize = 11,
                                Foreground = Al("BrAna"),
                                FontWeight = FontWeight.SemiBold,
                                VerticalAlignment = VerticalAlignment.Center
                            },
                            new TextBlock
                            {
                                Text = "×", FontSize = 14, FontWeight = FontWeight.Bold,
                                Foreground = Al("BrAna"),
                                VerticalAlignment = VerticalAlignment.Center
                            }
                        }
                    }
                };
                var kid = k.Id;
                var deger = d;
                chip.PointerReleased += (s, e) =>
                {
                    if (_secilenKriterler.TryGetValue(kid, out var sld))
                    {
                        sld.Remove(deger);
                        if (sld.Count == 0) _secilenKriterler.Remove(kid);
                    }
                    // The criterion list is rebuilt so that the removed value's checkbox and the
                    // header count update.
                    KriterListesiKur(TxKriterAra.Text ?? "");
                    ChiplereYansit();
                    KriterDurumuGuncelle();
                    BaslikGuncelle();
                    TetikleDegisim();
                };
                PnChipler.Children.Add(chip);
            }
        }
    }

    void BaslikGuncelle()
    {
        // A category id that matches no loaded category, for example after a facet reload, is
        // shown as "Seçili".
        var kat = Durum.KategoriId.HasValue
            ? (_kategoriler.FirstOrDefault(k => k.NodeIdler.Contains(Durum.KategoriId.Value))?.Ad ?? "Seçili")
            : "Hepsi";
        TbKategori.Content = $"📁 Kategori: {kat} ▼";
        var mSay = _secilenMarkalar.Count;
        TbMarka.Content = mSay == 0 ? "🏷 Marka ▼" : $"🏷 Marka ({mSay}) ▼";
        // The criterion caption counts selected values across all criteria. For example, two
        // values in one criterion and one in another give "(3)".
        var kSay = _secilenKriterler.Sum(x => x.Value.Count);
        TbKriter.Content = kSay == 0 ? "🔧 Kriter ▼" : $"🔧 Kriter ({kSay}) ▼";
        // Also called after filter changes, so the Clear button follows Durum.BosMu while the bar
        // is active.
        BtnTemizle.IsEnabled = _aktif && !Durum.BosMu;
    }

    IBrush Al(string anahtar)
    {
        // Looks up the brush for the control's current theme variant. Gray is used when there is
        // no application, the key is missing, or the resource is not a brush.
        if (Application.Current is { } app
            && app.TryFindResource(anahtar, ActualThemeVariant, out var res)
            && res is IBrush fr) return fr;
        return Brushes.Gray;
    }

    // ---- Eventler ----

    void KategoriDropdownAc(object s, RoutedEventArgs e) { }
    void MarkaDropdownAc(object s, RoutedEventArgs e) { }
    void KriterDropdownAc(object s, RoutedEventArgs e) { }

    void KategoriAraDegis(object s, TextChangedEventArgs e) =>
        KategoriListesiKur(TxKategoriAra.Text ?? "");
    void MarkaAraDegis(object s, TextChangedEventArgs e) =>
        MarkaListesiKur(TxMarkaAra.Text ?? "");
    void KriterAraDegis(object s, TextChangedEventArgs e) =>
        KriterListesiKur(TxKriterAra.Text ?? "");

    /// <summary>
    /// Unlike AracTemizlendi, this keeps the vehicle and its loaded facets and reports the now
    /// empty state to subscribers.
    /// </summary>
    void TemizleTikla(object s, RoutedEventArgs e)
    {
        HerSeyiTemizle();
        BaslikGuncelle();
        TetikleDegisim();
    }

    void HerSeyiTemizle()
    {
        Durum.KategoriId = null;
        // Durum is emptied in place, which keeps the same instance that subscribers already hold.
        Durum.MarkaIdler.Clear();
        Durum.Arama = "";
        Durum.Kriterler.Clear();
        _secilenMarkalar.Clear();
        _secilenKriterler.Clear();
        TxArama.Text = "";
        TxKategoriAra.Text = "";
        TxMarkaAra.Text = "";
        TxKriterAra.Text = "";
        // Lists are rebuilt only while a vehicle is selected. Otherwise the caller clears the
        // panels itself.
        if (_aktif)
        {
            KategoriListesiKur("");
            MarkaListesiKur("");
            KriterListesiKur("");
        }
        PnChipler.Children.Clear();
    }

    void TetikleDegisim() => FiltreDegisti?.Invoke(this, Durum);

    // ---- YAPILAR ----

    public class FiltreDurumu
    {
        public int? KategoriId;
        public List<long> MarkaIdler = new List<long>();
        public string Arama = "";
        public Dictionary<int, List<string>> Kriterler = new Dictionary<int, List<string>>();

        /// <summary>
        /// Empty means no category, no brands, no criteria, and a search string that is empty or
        /// only whitespace.
        /// </summary>
        public bool BosMu => !KategoriId.HasValue && MarkaIdler.Count == 0
            && string.IsNullOrWhiteSpace(Arama) && Kriterler.Count == 0;
    }

    class KategoriKayit
    {
        public string Ad = "";
        /// <summary>
        /// Holds every node id from the response that shares this category name.
        /// </summary>
        public List<int> NodeIdler = new List<int>();
        /// <summary>
        /// The largest count among the merged nodes.
        /// </summary>
        public int Adet;
    }
    class MarkaKayit
    {
        public long Id;
        public string Ad = "";
        public int Adet;
    }
    class KriterKayit
    {
        public int Id;
        public string Baslik = "";
        public string Birim = "";
        /// <summary>
        /// Every value with its count. The view shows only the first 50.
        /// </summary>
        public List<KriterDegerKayit> Degerler = new List<KriterDegerKayit>();
    }
    class KriterDegerKayit
    {
        public string Deger = "";
        public int Adet;
    }
}
