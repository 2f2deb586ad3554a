/*
 * Shows the details of one catalogue part: a header, plus nine tabs whose contents come from
 * separate backend endpoints. Yukle fetches the header and then opens the first tab. Each tab is
 * fetched only the first time it is selected for the current part, and is cached in _yuklenen
 * until another part is loaded. Every load copies the _aktifYukleme counter before awaiting and
 * compares it afterwards, so replies that arrive after Yukle or Bosalt ran again are thrown away.
 * Rows that carry a positive target id reload this same control with that part on double-click.
 * Copy actions put text on the clipboard and confirm with a short toast.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public partial class ParcaDetayGov : UserControl
{
    /// <summary>
    /// Finds the hosting window each time it is read. It is null when the control is not attached
    /// or its top level is not a Window, and callers then skip clipboard menu actions and dialogs.
    /// </summary>
    private Window? Owner => TopLevel.GetTopLevel(this) as Window;

    /// <summary>
    /// Id of the part on screen. 0 means nothing is selected, and tab loading, favouriting and
    /// pop-out all check for it.
    /// </summary>
    private long _id;
    /// <summary>
    /// Index of the selected tab, 0 to 8, in the same order as the toggle, scroll and panel arrays
    /// in SekmeSecAsync.
    /// </summary>
    private int _aktifTab;
    /// <summary>
    /// Load generation counter. Example: part 5 loads at generation 1, then part 9 is picked at
    /// generation 2 before part 5's header returns. The part 5 call sees 1 != 2 and returns without
    /// touching the UI.
    /// </summary>
    private int _aktifYukleme;
    /// <summary>
    /// Tab indices already loaded, or being loaded, for the current part. It is cleared on every
    /// new part so that each tab fetches again.
    /// </summary>
    private readonly HashSet<int> _yuklenen = new();

    public ParcaDetayGov()
    {
        InitializeComponent();
    }

    // ---- Dışarıdan çağrılanlar --------------------------------

    /// <summary>Seçim yokken boş durumu göster.</summary>
    public void Bosalt()
    {
        _id = 0;
        // Bumping the counter makes any in-flight header or tab load for the previous part drop
        // its result. The panels are not cleared here; the next Yukle clears them.
        _aktifYukleme++;
        _yuklenen.Clear();
        UstBaslik.IsVisible = false;
        SekmeKok.IsVisible = false;
        PnBosDurum.IsVisible = true;
    }

    public async Task Yukle(long parcaId)
    {
        _id = parcaId;
        // The counter is bumped before the first await so that any earlier load still in progress
        // sees the mismatch. benim holds this load's generation.
        _aktifYukleme++;
        int benim = _aktifYukleme;

        // Forget the cached tabs and empty all nine panels, so the previous part's content never
        // shows while tabs fetch again.
        _yuklenen.Clear();
        PnKriter.Children.Clear();
        PnOem.Children.Clear();
        PnArac.Children.Clear();
        PnGorsel.Children.Clear();
        PnSet.Children.Clear();
        PnMuadil.Children.Clear();
        PnNot.Children.Clear();
        PnAksesuar.Children.Clear();
        PnEan.Children.Clear();

        // Boş durum gizle, panel göster
        UstBaslik.IsVisible = true;
        SekmeKok.IsVisible = true;
        PnBosDurum.IsVisible = false;

        // Placeholder header until the reply arrives. The status badge is hidden so a badge from
        // the previous part does not carry over.
        TxMarka.Text = "";
        TxParcaNo.Text = "";
        TxAd.Text = "Yükleniyor…";
        BrDurum.IsVisible = false;

        try
        {
            // A failed request, or a reply without "sonuc", throws, and the catch below writes the
            // message into the title line.
            var rE = await ApiClient.Instance.GetAsync($"/v1/parca-detay?id={parcaId}");
            // A newer selection has taken over, so nothing of this reply is shown.
            if (benim != _aktifYukleme) return; // farklı parça seçildi
            var d = rE.GetProperty("sonuc");
            // A null or non-object "sonuc" means no part was found. The tabs stay empty because no
            // tab is marked loaded.
            if (d.ValueKind != JsonValueKind.Object)
            {
                TxAd.Text = "Parça bulunamadı veya API cevap vermedi.";
                return;
            }

            TxMarka.Text = S(d, "marka");
            TxParcaNo.Text = S(d, "parca_no");
            TxAd.Text = S(d, "ad");
            string durum = S(d, "durum_tr");
            // The status badge appears only when durum_tr is a non-blank string.
            if (!string.IsNullOrWhiteSpace(durum))
            {
                TxDurum.Text = durum;
                BrDurum.IsVisible = true;
            }

            // Opens the first tab and loads it. SekmeSecAsync catches its own errors, so a failing
            // tab shows its error inside its own panel and not in the header.
            _aktifTab = 0;
            await SekmeSecAsync(0);
        }
        catch (Exception ex)
        {
            TxAd.Text = "Hata: " + ex.Message;
        }
    }

    // ---- Sekme tıklanınca -------------------------------------

    private async void SekmeTikla(object? s, RoutedEventArgs e)
    {
        // Clicking an already checked ToggleButton unchecks it, so the check is put back and
        // nothing reloads. Clicking an unchecked tab arrives here already checked.
        if (s is not ToggleButton tb) return;
        // ToggleButton tıklanınca işaretini kaldırır; seçili sekme işaretli kalsın
        if (tb.IsChecked != true) { tb.IsChecked = true; return; }
        // The tab index comes from the button's Tag as a string such as "3". A missing or
        // non-numeric Tag is ignored.
        if (tb.Tag is not string t || !int.TryParse(t, out int idx)) return;
        await SekmeSecAsync(idx);
    }

    private async Task SekmeSecAsync(int idx)
    {
        // All three arrays below, and the panel array in the catch, share one order: Kriter, Oem,
        // Arac, Gorsel, Set, Muadil, Not, Aksesuar, Ean. Index i means the same tab in each.
        _aktifTab = idx;

        // Tüm toggle'lar kapat
        ToggleButton[] tbs = { TbKriter, TbOem, TbArac, TbGorsel, TbSet, TbMuadil, TbNot, TbAksesuar, TbEan };
        // Exactly one toggle is left checked. This also covers the selection made in code from
        // Yukle, where no click happened.
        for (int i = 0; i < tbs.Length; i++) tbs[i].IsChecked = (i == idx);

        // Panel görünürlükleri
        Control[] sps = { SvKriter, SvOem, SvArac, SvGorsel, SvSet, SvMuadil, SvNot, SvAksesuar, SvEan };
        // Only the selected tab's scroll area stays visible. The other panels keep their content
        // for when they are shown again.
        for (int i = 0; i < sps.Length; i++) sps[i].IsVisible = (i == idx);

        // With no part selected, selecting a tab only switches visibility.
        if (_id == 0) return;
        // A tab already loaded for this part is shown from its existing children without a new
        // request.
        if (_yuklenen.Contains(idx)) return;

        int benim = _aktifYukleme;
        // Marked before the await so that a second click while the request runs does not start a
        // duplicate load.
        _yuklenen.Add(idx); // yüklenirken yeniden seçilen sekme ikinci kez yüklenmesin
        try
        {
            switch (idx)
            {
                case 0: await KriterAsync(); break;
                case 1: await OemAsync(); break;
                case 2: await AracAsync(); break;
                case 3: await GorselAsync(); break;
                case 4: await SetAsync(); break;
                case 5: await MuadilAsync(); break;
                case 6: await NotAsync(); break;
                case 7: await AksesuarAsync(); break;
                case 8: await EanAsync(); break;
            }
        }
        catch (Exception ex)
        {
            // Every failure is logged, including ones from a load that is already stale.
            Debug(idx, ex);
            // A failure from a load for an earlier part must not touch the panels or cache of the
            // part now shown.
            if (benim != _aktifYukleme) return; // farklı parça seçildi
            // Removing the index lets a later click on this tab retry. The panel then shows only
            // the error text.
            _yuklenen.Remove(idx);
            Panel[] pns = { PnKriter, PnOem, PnArac, PnGorsel, PnSet, PnMuadil, PnNot, PnAksesuar, PnEan };
            pns[idx].Children.Clear();
            pns[idx].Children.Add(Bos("Hata: " + ex.Message));
        }
    }

    private void Debug(int idx, Exception ex)
    {
        // Console output failures are swallowed so that logging can never throw out of the catch
        // block that calls it.
        try { Console.WriteLine($"[ParcaDetayGov] tab {idx} hatasi: {ex.Message}"); } catch { }
    }

    // ---- Yardımcılar ------------------------------------------

    /// <summary>Sekmenin verisini çeker; bu arada başka parça seçildiyse null döner.</summary>
    private async Task<JsonElement?> SekmeVerisiAsync(string yol)
    {
        // The generation is taken before the request and compared after it. A null result tells
        // the tab method to stop without changing its panel. Request exceptions are not caught
        // here; they reach the catch in SekmeSecAsync.
        int benim = _aktifYukleme;
        var r = await ApiClient.Instance.GetAsync(yol);
        return benim == _aktifYukleme ? r : null;
    }

    private static string S(JsonElement el, string ad)
    {
        // Returns "" for a missing property and for any non-string value, such as a number, a bool
        // or null. Numeric fields like ids and kW are therefore read separately.
        if (!el.TryGetProperty(ad, out var v)) return "";
        if (v.ValueKind != JsonValueKind.String) return "";
        return v.GetString() ?? "";
    }

    private IBrush Al(string anahtar)
    {
        // The brush is looked up for the current theme variant and falls back to gray when there
        // is no application, no such key, or the resource is not a brush. It is assigned as a
        // plain value, so elements already built keep it after a theme change.
        var app = Avalonia.Application.Current;
        if (app != null &&
            app.TryFindResource(anahtar, ActualThemeVariant, out var kaynak) &&
            kaynak is IBrush b) return b;
        return Brushes.Gray;
    }

    /// <summary>Satır kartı — alt çizgiyle ayrılmış iki sütun (etiket, değer).</summary>
    private Border Satir(string etiket, string deger, string? birim = null)
    {
        // A fixed 200-pixel label column and a star-width value column, so the values of all rows
        // line up.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("200,*")
        };
        grid.Children.Add(new TextBlock
        {
            Text = etiket,
            FontSize = 13,
            Foreground = Al("BrMetin2"),
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
        });
        grid.Children.Add(new TextBlock
        {
            [Grid.ColumnProperty] = 1,
            Text = string.IsNullOrEmpty(birim) ? deger : deger + " " + birim,
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            Foreground = Al("BrMetin"),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
        });

        // Only a bottom border is drawn, so stacked rows are separated by single lines.
        return new Border
        {
            Padding = new Avalonia.Thickness(14, 12),
            Background = Al("BrYuzey"),
            BorderBrush = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
            Child = grid
        };
    }

    private TextBlock Bos(string metin)
    {
        // Italic centred text used for empty tabs, error messages and missing-data states.
        return new TextBlock
        {
            Text = metin,
            Foreground = Al("BrMetin3"),
            FontSize = 13,
            FontStyle = FontStyle.Italic,
            Margin = new Avalonia.Thickness(14, 20, 14, 20),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
        };
    }

    /// <summary>Sarma kart — StackPanel'i yuvarlak köşeli bir çerçeveyle sarar.</summary>
    private Border SarmaKart(StackPanel sp)
    {
        // The rounded frame that wraps a tab's rows. ClipToBounds keeps the rows' backgrounds and
        // borders inside the frame.
        return new Border
        {
            Background = Al("BrYuzey"),
            CornerRadius = new CornerRadius(12),
            BorderBrush = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(1),
            ClipToBounds = true,
            Child = sp
        };
    }

    private void BolumBaslik(StackPanel hedef, string s)
    {
        // The heading is added straight to the target panel, outside any card, so the Set tab can
        // put a heading above each card.
        hedef.Children.Add(new TextBlock
        {
            Text = s,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = Al("BrMetin"),
            Margin = new Avalonia.Thickness(0, 6, 0, 4)
        });
    }

    /// <summary>Tek satırlık öğe: sağ tık menü (Satırı kopyala, teknik satırı kopyala).
    /// Çift tıkla → Yukle(hedefId). altSatir: teknik detay satırı.</summary>
    private Border SatirKart(string metin, long? hedefId = null, string? altSatir = null)
    {
        var sp = new StackPanel { Orientation = Avalonia.Layout.Orientation.Vertical };
        // The bullet line holds the main text, which is also what "Satırı Kopyala" copies.
        sp.Children.Add(new TextBlock
        {
            Text = "• " + metin,
            FontSize = 12.5,
            Foreground = Al("BrMetin"),
            TextWrapping = TextWrapping.Wrap
        });
        // The smaller, indented technical line is added only when it has non-blank text.
        if (!string.IsNullOrWhiteSpace(altSatir))
        {
            sp.Children.Add(new TextBlock
            {
                Text = altSatir,
                FontSize = 11.5,
                Foreground = Al("BrMetin2"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Avalonia.Thickness(14, 3, 0, 0)
            });
        }

        var br = new Border
        {
            Padding = new Avalonia.Thickness(14, 10),
            BorderBrush = Al("BrCizgi"),
            BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
            Child = sp
        };

        var menu = new ContextMenu();
        var mKopyala = new MenuItem { Header = "Satırı Kopyala" };
        mKopyala.Click += async (_, _) =>
        {
            try
            {
                // The clipboard is reached through the owning window's top level. With no owner
                // nothing is copied, and any failure, including a missing clipboard, is swallowed
                // by the empty catch.
                if (Owner != null)
                    await TopLevel.GetTopLevel(Owner)!.Clipboard!.SetTextAsync(metin);
            }
            catch { }
        };
        menu.Items.Add(mKopyala);
        // The second menu item exists only when there is a technical line to copy.
        if (!string.IsNullOrWhiteSpace(altSatir))
        {
            var mAltKop = new MenuItem { Header = "Teknik Satırı Kopyala" };
            mAltKop.Click += async (_, _) =>
            {
                try
                {
                    if (Owner != null)
                        await TopLevel.GetTopLevel(Owner)!.Clipboard!.SetTextAsync(altSatir);
                }
                catch { }
            };
            menu.Items.Add(mAltKop);
        }
        br.ContextMenu = menu;

        // Only a positive id makes the row navigable. A null, zero or negative id leaves a plain
        // row that has only the copy menu.
        if (hedefId.HasValue && hedefId.Value > 0)
        {
            br.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);
            // The id is copied into a local so that the handler captures a plain long.
            long id = hedefId.Value;
            br.DoubleTapped += async (_, _) =>
            {
                // Reloads this same control with the target part. That bumps the generation
                // counter, so tab loads still running for the current part are abandoned.
                try { await Yukle(id); }
                catch { }
            };
            // Hover highlight. Leaving the row sets the background back to null so the card
            // surface shows through.
            br.PointerEntered += (_, _) => br.Background = Al("BrYuzey2");
            br.PointerExited += (_, _) => br.Background = null;
        }

        return br;
    }

    // ---- Sekmeler (backend'den çek) --------------------------

    private async Task KriterAsync()
    {
        // EnumerateArray throws when "sonuc" is not an array, and the error then appears in the
        // tab through SekmeSecAsync.
        if (await SekmeVerisiAsync($"/v1/parca-kriter?id={_id}") is not { } r) return; // farklı parça seçildi
        var sp = new StackPanel();
        int bol = 0;
        foreach (var e in r.GetProperty("sonuc").EnumerateArray())
        {
            string baslik = S(e, "baslik");
            string deger = S(e, "deger");
            string birim = S(e, "birim");
            // A criterion without a title is shown under the label "Ek bilgi" and not with an
            // empty label.
            if (string.IsNullOrWhiteSpace(baslik)) baslik = "Ek bilgi";
            sp.Children.Add(Satir(baslik, deger, birim));
            bol++;
        }
        // The panel is cleared only after every row has been built, so a parse error partway
        // through cannot leave the tab half-filled.
        PnKriter.Children.Clear();
        if (bol == 0) { PnKriter.Children.Add(Bos("Teknik özellik yok.")); return; }
        PnKriter.Children.Add(SarmaKart(sp));
    }

    private async Task OemAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-oem?id={_id}") is not { } r) return; // farklı parça seçildi
        var sp = new StackPanel();
        int say = 0;
        foreach (var e in r.GetProperty("sonuc").EnumerateArray())
        {
            // Rows are built even when the brand or number is empty. An empty number gives a row
            // whose click copies nothing, because KopyalaAsync ignores empty text.
            string marka = S(e, "oem_marka");
            string no = S(e, "oem_no");

            // Satır: sol rozet (marka), ortada mono OEM no, sağda kopyala ipucu.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };

            var rozet = new Border
            {
                Background = Al("BrAnaSis"),
                CornerRadius = new CornerRadius(6),
                Padding = new Avalonia.Thickness(10, 4),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = marka,
                    FontSize = 11,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Al("BrAna")
                }
            };
            grid.Children.Add(rozet);

            grid.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                Text = no,
                FontSize = 14,
                FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace"),
                Foreground = Al("BrMetin"),
                Margin = new Avalonia.Thickness(12, 0, 0, 0),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            });

            grid.Children.Add(new TextBlock
            {
                [Grid.ColumnProperty] = 2,
                Text = "📋 kopyala",
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                Foreground = Al("BrAna"),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                Margin = new Avalonia.Thickness(10, 0, 0, 0)
            });

            var row = new Border
            {
                Padding = new Avalonia.Thickness(14, 10),
                BorderBrush = Al("BrCizgi"),
                BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
                Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
                Child = grid
            };

            ToolTip.SetTip(row, "Tık veya sağ tık → " + no + " panoya kopyalanır");
            // PointerReleased fires for any mouse button, which is why the tooltip offers both
            // click and right-click as ways to copy.
            row.PointerReleased += async (_, _) => await KopyalaAsync(no);

            sp.Children.Add(row);
            say++;
        }
        PnOem.Children.Clear();
        if (say == 0) { PnOem.Children.Add(Bos("OEM numarası yok.")); return; }
        PnOem.Children.Add(SarmaKart(sp));
    }

    private async Task AracAsync()
    {
        if (await SekmeVerisiAsync($"/v1/arac-uyumluluk?id={_id}") is not { } r) return; // farklı parça seçildi
        var sp = new StackPanel();
        int say = 0;
        foreach (var e in r.GetProperty("sonuc").EnumerateArray())
        {
            string tamAd = S(e, "tam_ad");
            string motor = S(e, "motor_kodu");
            // GetInt32 needs a whole number in range. A fractional value such as 85.5 makes it
            // throw, and the whole tab then shows the error text.
            string guc = e.TryGetProperty("guc_kw", out var gv) && gv.ValueKind == JsonValueKind.Number
                ? gv.GetInt32() + " kW" : "";
            string baslangic = S(e, "uretim_bas");
            var detay = new StringBuilder();
            // The detail line joins the non-empty parts with " · ". Engine "M1", 85 kW and start
            // "2010" give "M1 · 85 kW · 2010"; without an engine code it is "85 kW · 2010".
            if (motor != "") detay.Append(motor);
            if (guc != "") detay.Append(detay.Length > 0 ? " · " : "").Append(guc);
            if (baslangic != "") detay.Append(detay.Length > 0 ? " · " : "").Append(baslangic);

            // İki satırlı araç kartı: tam ad (kalın) + detay (ikincil metin)
            var kart = new StackPanel();
            kart.Children.Add(new TextBlock
            {
                Text = "🚗 " + tamAd,
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                Foreground = Al("BrMetin")
            });
            // With no engine, power or start date, the card has only the vehicle name line.
            if (detay.Length > 0)
            {
                kart.Children.Add(new TextBlock
                {
                    Text = detay.ToString(),
                    FontSize = 11,
                    Foreground = Al("BrMetin2"),
                    Margin = new Avalonia.Thickness(0, 2, 0, 0)
                });
            }

            sp.Children.Add(new Border
            {
                Padding = new Avalonia.Thickness(14, 10),
                BorderBrush = Al("BrCizgi"),
                BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
                Child = kart
            });
            say++;
        }
        PnArac.Children.Clear();
        if (say == 0) { PnArac.Children.Add(Bos("Uyan araç bulunamadı.")); return; }
        PnArac.Children.Add(SarmaKart(sp));
    }

    private async Task GorselAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-gorsel?id={_id}") is not { } r) return; // farklı parça seçildi
        // The generation is taken again because every image download below is a further await that
        // can outlast a switch to another part.
        int benim = _aktifYukleme;
        // Parça foto'larını backend'den byte olarak çekip göster
        using var http = new System.Net.Http.HttpClient();
        int sayac = 0;
        // The panel is cleared before the loop so images appear one by one as they arrive.
        PnGorsel.Children.Clear();
        foreach (var e in r.GetProperty("sonuc").EnumerateArray())
        {
            string url = S(e, "url");
            if (url == "") continue;
            // göreli url → tam URL
            string tam = ApiClient.BaseUrl + url;
            try
            {
                using var req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, tam);
                // Image requests go through a separate HttpClient, so the API key header is added
                // by hand on each request.
                req.Headers.Add("X-API-Key", ApiClient.Instance.ApiKey);
                var resp = await http.SendAsync(req);
                // Images that fail, by status, network or decode error, are skipped. The empty
                // catch keeps one bad image from stopping the rest.
                if (!resp.IsSuccessStatusCode) continue;
                var stream = new System.IO.MemoryStream(await resp.Content.ReadAsByteArrayAsync());
                var bmp = new Avalonia.Media.Imaging.Bitmap(stream);

                var card = new Border
                {
                    Background = Al("BrYuzey"),
                    BorderBrush = Al("BrCizgi"),
                    BorderThickness = new Avalonia.Thickness(1),
                    CornerRadius = new CornerRadius(10),
                    Margin = new Avalonia.Thickness(0, 0, 10, 10),
                    Padding = new Avalonia.Thickness(8),
                    Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand)
                };
                var img = new Image
                {
                    Source = bmp,
                    Width = 220,
                    Height = 220,
                    Stretch = Avalonia.Media.Stretch.Uniform
                };
                card.Child = img;
                ToolTip.SetTip(card, "Büyütmek için tıkla");
                card.PointerPressed += (_, _) => BuyutGoster(bmp);
                // If another part was selected during the download, the method stops without
                // adding this or any later image.
                if (benim != _aktifYukleme) return; // farklı parça seçildi
                PnGorsel.Children.Add(card);
                sayac++;
            }
            catch { }
        }
        // The placeholder is added only when no image succeeded and this load is still the current
        // one.
        if (sayac == 0 && benim == _aktifYukleme) PnGorsel.Children.Add(Bos("Görsel yok."));
    }

    private void BuyutGoster(Avalonia.Media.Imaging.Bitmap bmp)
    {
        // The window is the image's pixel size plus margins, capped at 1200 by 900. An 800x600
        // image gives 840x680, and a 3000x2000 image gives 1200x900.
        var w = new Window
        {
            Title = "Görsel",
            Width = Math.Min(1200, bmp.PixelSize.Width + 40),
            Height = Math.Min(900, bmp.PixelSize.Height + 80),
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = Al("BrYuzey2"),
            SystemDecorations = SystemDecorations.Full
        };
        // The scroll viewer adds scrollbars when the image is larger than the window.
        w.Content = new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            Content = new Image
            {
                Source = bmp,
                Stretch = Avalonia.Media.Stretch.Uniform,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };
        // Escape closes the viewer.
        w.KeyDown += (_, e) => { if (e.Key == Key.Escape) w.Close(); };
        // ShowDialog is not awaited, so this returns at once. With no owning window the viewer is
        // not shown.
        if (Owner != null) w.ShowDialog(Owner);
    }

    private async Task SetAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-set?id={_id}") is not { } r) return; // farklı parça seçildi
        // "sonuc" is an object holding up to four optional arrays. Each non-empty array gets a
        // heading and a card, in a fixed order.
        var d = r.GetProperty("sonuc");
        PnSet.Children.Clear();
        bool bolumVar = false;

        // A null or non-object "sonuc" falls straight through to the "not in a set" placeholder.
        if (d.ValueKind == JsonValueKind.Object)
        {
            // 1) KİTLERSE: içindekiler liste
            if (d.TryGetProperty("icindekiler", out var ic) && ic.ValueKind == JsonValueKind.Array && ic.GetArrayLength() > 0)
            {
                bolumVar = true;
                BolumBaslik(PnSet, "📦 Setin içindekiler");
                var icSp = new StackPanel();
                foreach (var e in ic.EnumerateArray())
                {
                    string marka = S(e, "marka_adi");
                    string parcaNo = S(e, "ic_parca_no");
                    string ad = S(e, "ad");
                    string kriter = S(e, "ic_kriter");
                    // An id is used only when it is a JSON number. A string or null leaves the row
                    // non-navigable.
                    long? iid = e.TryGetProperty("ic_parca_id", out var iv) && iv.ValueKind == JsonValueKind.Number ? iv.GetInt64() : null;
                    string oz = iid.HasValue && iid.Value > 0 ? "   (çift tıkla)" : "";
                    // Label format: brand "X", number "123", name "Filtre" and a positive id give
                    // "X 123 — Filtre   (çift tıkla)". Trim removes the edge spaces left when
                    // parts are empty.
                    string etxt = (string.IsNullOrEmpty(marka) ? "" : marka + " ") + parcaNo + (string.IsNullOrEmpty(ad) ? "" : " — " + ad) + oz;
                    // Only set contents pass a technical line, which comes from the ic_kriter
                    // field.
                    icSp.Children.Add(SatirKart(etxt.Trim(), iid, kriter));
                }
                PnSet.Children.Add(SarmaKart(icSp));
            }

            // 2) AKSESUAR — bu parça bir ana parçanın aksesuar listesinde!
            if (d.TryGetProperty("aksesuarlar", out var ak) && ak.ValueKind == JsonValueKind.Array && ak.GetArrayLength() > 0)
            {
                bolumVar = true;
                BolumBaslik(PnSet, "🎁 Bu aksesuar şu ana parçalara takılabiliyor");
                var akSp = new StackPanel();
                foreach (var e in ak.EnumerateArray())
                {
                    string marka = S(e, "ap_marka_adi");
                    string parcaNo = S(e, "ap_parca_no");
                    string ad = S(e, "ap_ad");
                    long? anaId = e.TryGetProperty("ap_parca_id", out var lv) && lv.ValueKind == JsonValueKind.Number ? lv.GetInt64() : null;
                    string oz = anaId.HasValue && anaId.Value > 0 ? "   (çift tıkla)" : "";
                    string etxt = (string.IsNullOrEmpty(marka) ? "" : marka + " ") + parcaNo + (string.IsNullOrEmpty(ad) ? "" : " — " + ad) + oz;
                    akSp.Children.Add(SatirKart(etxt.Trim(), anaId, null));
                }
                PnSet.Children.Add(SarmaKart(akSp));
            }

            // 3) KÜME — bu parça bir kümede sayılıyor
            if (d.TryGetProperty("kume", out var kum) && kum.ValueKind == JsonValueKind.Array && kum.GetArrayLength() > 0)
            {
                bolumVar = true;
                BolumBaslik(PnSet, "🔧 Kümede — birlikte kullanılan aksesuarlar");
                var kSp = new StackPanel();
                foreach (var e in kum.EnumerateArray())
                {
                    string marka = S(e, "km_marka_adi");
                    string parcaNo = S(e, "km_parca_no");
                    string ad = S(e, "km_ad");
                    long? kid = e.TryGetProperty("km_parca_id", out var kv) && kv.ValueKind == JsonValueKind.Number ? kv.GetInt64() : null;
                    string oz = kid.HasValue && kid.Value > 0 ? "   (çift tıkla)" : "";
                    string etxt = (string.IsNullOrEmpty(marka) ? "" : marka + " ") + parcaNo + (string.IsNullOrEmpty(ad) ? "" : " — " + ad) + oz;
                    kSp.Children.Add(SatirKart(etxt.Trim(), kid, null));
                }
                PnSet.Children.Add(SarmaKart(kSp));
            }

            // 4) ÜST KİT (varsa)
            if (d.TryGetProperty("ustler", out var ust) && ust.ValueKind == JsonValueKind.Array && ust.GetArrayLength() > 0)
            {
                bolumVar = true;
                BolumBaslik(PnSet, "📦 Bu parça şu setlerin içinde");
                var ustSp = new StackPanel();
                foreach (var e in ust.EnumerateArray())
                {
                    string marka = S(e, "ust_marka_adi");
                    string parcaNo = S(e, "ust_no");
                    string ad = S(e, "ust_ad");
                    string cesit = S(e, "cesit");
                    long? uid = e.TryGetProperty("ust_parca_id", out var uv) && uv.ValueKind == JsonValueKind.Number ? uv.GetInt64() : null;
                    string oz = uid.HasValue && uid.Value > 0 ? "   (çift tıkla)" : "";
                    // Parent entries are tagged "[aksesuar]" or "[set]" from cesit. Any other
                    // value adds no tag.
                    string etiket = cesit == "aksesuar" ? "   [aksesuar]" : cesit == "set" ? "   [set]" : "";
                    string etxt = (string.IsNullOrEmpty(marka) ? "" : marka + " ") + parcaNo + (string.IsNullOrEmpty(ad) ? "" : " — " + ad) + etiket + oz;
                    ustSp.Children.Add(SatirKart(etxt.Trim(), uid, null));
                }
                PnSet.Children.Add(SarmaKart(ustSp));
            }
        }

        // Set only when at least one of the four arrays had items.
        if (!bolumVar)
        {
            PnSet.Children.Add(Bos("Bu parça bir sete bağlı değil."));
        }
    }

    private async Task MuadilAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-muadil?id={_id}") is not { } r) return; // farklı parça seçildi
        var d = r.GetProperty("sonuc");
        PnMuadil.Children.Clear();
        // A non-array or empty "sonuc" shows the "no equivalent part" placeholder.
        if (d.ValueKind == JsonValueKind.Array && d.GetArrayLength() > 0)
        {
            var sp = new StackPanel();
            foreach (var e in d.EnumerateArray())
            {
                string yon = S(e, "yon");
                string marka = S(e, "hedef_marka");
                string no = S(e, "hedef_no");
                // The target number is read from hedef_no, or from "no" when hedef_no is empty or
                // not a string.
                if (no == "") no = S(e, "no"); // fallback
                // The direction becomes an arrow label only for "eskiyen" or "yeni"; any other
                // value adds nothing. Example: "B 456   → yeni   (çift tıkla)".
                string arrow = yon == "eskiyen" ? "← eskiyen" : yon == "yeni" ? "→ yeni" : "";
                long? hedef = e.TryGetProperty("hedef_parca_id", out var hv) && hv.ValueKind == JsonValueKind.Number ? hv.GetInt64() : null;
                string suffix = hedef.HasValue && hedef.Value > 0 ? "   (çift tıkla)" : "";
                string etiket = (string.IsNullOrEmpty(marka) ? "" : marka + " ")
                    + no + (string.IsNullOrEmpty(arrow) ? "" : "   " + arrow) + suffix;
                sp.Children.Add(SatirKart(etiket.Trim(), hedef, null));
            }
            PnMuadil.Children.Add(SarmaKart(sp));
        }
        else PnMuadil.Children.Add(Bos("Muadil parça bulunamadı."));
    }

    private async Task NotAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-not?id={_id}") is not { } r) return; // farklı parça seçildi
        var d = r.GetProperty("sonuc");
        PnNot.Children.Clear();
        if (d.ValueKind == JsonValueKind.Array && d.GetArrayLength() > 0)
        {
            var sp = new StackPanel();
            foreach (var e in d.EnumerateArray())
            {
                string tip = S(e, "tip");
                string metin = S(e, "metin");
                // Only the number 1 counts as important. true, "1" or 2 do not.
                bool onemli = e.TryGetProperty("onemli", out var ov)
                    && ov.ValueKind == JsonValueKind.Number
                    && ov.GetInt32() == 1;
                // Notes with empty text are skipped, even when they have a type.
                if (string.IsNullOrEmpty(metin)) continue;

                // Başlık (not tipi) + metin
                var kart = new StackPanel { Orientation = Avalonia.Layout.Orientation.Vertical };
                // Importance only changes the colour of the type heading. An important note with
                // no type therefore looks like any other note.
                if (!string.IsNullOrEmpty(tip))
                {
                    kart.Children.Add(new TextBlock
                    {
                        Text = tip,
                        FontSize = 11.5,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = Al(onemli ? "BrUyari" : "BrMetin2"),
                        Margin = new Avalonia.Thickness(0, 0, 0, 3)
                    });
                }
                kart.Children.Add(new TextBlock
                {
                    Text = metin,
                    FontSize = 12.5,
                    Foreground = Al("BrMetin"),
                    TextWrapping = TextWrapping.Wrap
                });

                sp.Children.Add(new Border
                {
                    Padding = new Avalonia.Thickness(14, 10),
                    BorderBrush = Al("BrCizgi"),
                    BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
                    Child = kart
                });
            }
            // If every note was skipped for empty text, the placeholder is shown in place of an
            // empty card.
            PnNot.Children.Add(sp.Children.Count > 0 ? SarmaKart(sp) : Bos("Montaj notu yok."));
        }
        else PnNot.Children.Add(Bos("Montaj notu yok."));
    }

    private async Task AksesuarAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-aksesuar?id={_id}") is not { } r) return; // farklı parça seçildi
        var d = r.GetProperty("sonuc");
        PnAksesuar.Children.Clear();
        if (d.ValueKind == JsonValueKind.Array && d.GetArrayLength() > 0)
        {
            var sp = new StackPanel();
            foreach (var e in d.EnumerateArray())
            {
                // Aksesuar BAŞKA bir parçanın — alanları oradan oku.
                // Backend'in yazdığı prefix'ler: aks_marka_adi/aks_parca_no, fallback: marka_adi/parca_no.
                string marka = S(e, "aks_marka_adi");
                // Brand and number are read from the aks_-prefixed fields, or from the plain field
                // names when the prefixed ones are empty.
                if (marka == "") marka = S(e, "marka_adi");
                string parcaNo = S(e, "aks_parca_no");
                if (parcaNo == "") parcaNo = S(e, "parca_no");
                string ad = S(e, "ad");
                long? aid = e.TryGetProperty("aks_parca_id", out var v)
                    && v.ValueKind == JsonValueKind.Number ? v.GetInt64() : null;
                // Fallback — parca_id de gelebilir
                if (!aid.HasValue && e.TryGetProperty("parca_id", out var v2)
                    && v2.ValueKind == JsonValueKind.Number) aid = v2.GetInt64();
                string suffix = aid.HasValue && aid.Value > 0 ? "   (çift tıkla)" : "";
                string etiket = (string.IsNullOrEmpty(marka) ? "" : marka + " ") + parcaNo
                    + (string.IsNullOrEmpty(ad) ? "" : " — " + ad) + suffix;
                sp.Children.Add(SatirKart(etiket.Trim(), aid, null));
            }
            PnAksesuar.Children.Add(SarmaKart(sp));
        }
        else PnAksesuar.Children.Add(Bos("Aksesuar tanımlı değil."));
    }

    private async Task EanAsync()
    {
        if (await SekmeVerisiAsync($"/v1/parca-ean?id={_id}") is not { } r) return; // farklı parça seçildi
        var d = r.GetProperty("sonuc");
        PnEan.Children.Clear();
        if (d.ValueKind == JsonValueKind.Array && d.GetArrayLength() > 0)
        {
            var sp = new StackPanel();
            foreach (var e in d.EnumerateArray())
            {
                // An entry can be a bare string or an object with an "ean" field. Empty codes are
                // skipped.
                string ean = e.ValueKind == JsonValueKind.String ? (e.GetString() ?? "") : S(e, "ean");
                if (string.IsNullOrEmpty(ean)) continue;

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
                };

                var rozet = new Border
                {
                    Background = Al("BrAnaSis"),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Avalonia.Thickness(10, 4),
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "📊 EAN",
                        FontSize = 11,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = Al("BrAna")
                    }
                };
                grid.Children.Add(rozet);

                grid.Children.Add(new TextBlock
                {
                    [Grid.ColumnProperty] = 1,
                    Text = ean,
                    FontSize = 15,
                    FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace"),
                    Foreground = Al("BrMetin"),
                    Margin = new Avalonia.Thickness(12, 0, 0, 0),
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                });

                grid.Children.Add(new TextBlock
                {
                    [Grid.ColumnProperty] = 2,
                    Text = "📋 kopyala",
                    FontSize = 11,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Al("BrAna"),
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    Margin = new Avalonia.Thickness(10, 0, 0, 0)
                });

                var row = new Border
                {
                    Padding = new Avalonia.Thickness(14, 10),
                    BorderBrush = Al("BrCizgi"),
                    BorderThickness = new Avalonia.Thickness(0, 0, 0, 1),
                    Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
                    Child = grid
                };

                ToolTip.SetTip(row, "Tık veya sağ tık → " + ean + " panoya kopyalanır");
                // As in the OEM tab, releasing any mouse button copies the code.
                row.PointerReleased += async (_, _) => await KopyalaAsync(ean);

                sp.Children.Add(row);
            }
            PnEan.Children.Add(SarmaKart(sp));
        }
        else PnEan.Children.Add(Bos("Barkod tanımlı değil."));
    }

    // ---- Aksiyonlar -------------------------------------------

    private async void FavoriEkle(object? s, RoutedEventArgs e)
    {
        // Nothing to favourite when no part is loaded.
        if (_id == 0) return;
        try
        {
            // Adds the current part to favourites with a null description. Success is confirmed by
            // a toast.
            await ApiClient.Instance.PostJsonAsync("/v1/favori-ekle", new { hedef_tip = "parca", hedef_id = _id, aciklama = (string?)null });
            ToastGoster("⭐ Favoriye eklendi");
        }
        catch (Exception ex)
        {
            // The error is shown only when there is an owning window to host the message box.
            if (Owner != null) await MesajKutu.BilgiAsync(Owner, "Hata", ex.Message);
        }
    }

    private async void ParcaNoKopyala(object? s, RoutedEventArgs e)
    {
        // The copy button and a click on the part number text, handled just below, both copy the
        // header's part number, and both skip when it is empty.
        if (string.IsNullOrEmpty(TxParcaNo.Text)) return;
        await KopyalaAsync(TxParcaNo.Text);
    }

    private async void TxParcaNoTik(object? s, PointerReleasedEventArgs e)
    {
        if (string.IsNullOrEmpty(TxParcaNo.Text)) return;
        await KopyalaAsync(TxParcaNo.Text);
    }

    private async void PopOut(object? s, RoutedEventArgs e)
    {
        if (_id == 0) return;
        try
        {
            // Opens the same part in its own window: modal when there is an owning window,
            // otherwise a normal window. Failures are swallowed.
            var w = new ParcaDetayWindow(_id);
            if (Owner != null) await w.ShowDialog(Owner);
            else w.Show();
        }
        catch { }
    }

    /// <summary>Parça no / OEM no / EAN panoya kopyala ve toast göster.</summary>
    private async Task KopyalaAsync(string metin)
    {
        // Empty text copies nothing and shows no toast.
        if (string.IsNullOrEmpty(metin)) return;
        try
        {
            // Uses this control's own top level, not Owner, so copying works under any top level.
            // The toast appears only after the clipboard call has succeeded.
            var top = TopLevel.GetTopLevel(this);
            if (top?.Clipboard != null)
            {
                await top.Clipboard.SetTextAsync(metin);
                ToastGoster($"✓  {metin} kopyalandı");
            }
        }
        catch { }
    }

    /// <summary>Altta 1.8 sn görünen toast.</summary>
    private void ToastGoster(string metin)
    {
        // The toast goes at the bottom centre of row 1 of KokGrid, 40 pixels above the edge.
        var toast = new Border
        {
            Background = Al("BrOk"),
            CornerRadius = new CornerRadius(8),
            Padding = new Avalonia.Thickness(16, 10),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom,
            Margin = new Avalonia.Thickness(0, 0, 0, 40),
            Child = new TextBlock
            {
                Text = metin,
                Foreground = Brushes.White,
                FontSize = 13,
                FontWeight = FontWeight.SemiBold
            },
            BoxShadow = new Avalonia.Media.BoxShadows(new Avalonia.Media.BoxShadow
            {
                OffsetY = 4,
                Blur = 16,
                Color = Avalonia.Media.Color.FromArgb(90, 0, 0, 0)
            })
        };
        // Toasts are independent. Several quick copies stack in the same spot, and each disappears
        // on its own timer.
        Grid.SetRow(toast, 1);
        KokGrid.Children.Add(toast);
        // A one-shot dispatcher timer removes the toast after 1800 ms. The removal is wrapped in
        // try so a toast already removed or detached causes no error.
        Avalonia.Threading.DispatcherTimer.RunOnce(() =>
        {
            try { KokGrid.Children.Remove(toast); } catch { }
        }, TimeSpan.FromMilliseconds(1800));
    }
}
