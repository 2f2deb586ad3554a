/*
 * Acts as the main window. The constructor loads the stored settings and applies the always-on-top
 * and theme choices from them, and the toggle handlers write later changes back through Kaydet.
 * When the window opens, it applies screen protection and a key watermark. After layout it clamps
 * its size to the monitor and maximizes, then starts a 60-second quota heartbeat and checks for
 * updates. Closing the window and the exit button both stop the heartbeat, and exit also sends a
 * session-close request with a two-second limit before shutting down.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Styling;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public partial class AnaWindow : Window
{
    /// <summary>
    /// Refreshes the quota label every 60 seconds. It is created in BaslatAsync and stopped in
    /// Durdur.
    /// </summary>
    private DispatcherTimer? _heartbeat;
    /// <summary>
    /// Its token goes to every heartbeat request and is cancelled in Durdur. KotaGuncelleAsync
    /// dereferences it without a null check, so it must exist before the first refresh.
    /// </summary>
    private CancellationTokenSource? _cts;
    private TextBlock? _txKota;
    private TextBlock? _txSurum;
    private readonly Ayar _ayar;

    public AnaWindow()
    {
        // Loaded first because the topmost and theme state set below are read from it.
        _ayar = Ayar.Yukle();
        InitializeComponent();

        _txKota = this.FindControl<TextBlock>("TxKota");
        _txSurum = this.FindControl<TextBlock>("TxSurum");
        // For example, a version of "1.2.0" is shown as "v1.2.0".
        if (_txSurum != null) _txSurum.Text = "v" + ApiClient.ExeSurum;

        Opened += async (_, _) =>
        {
            // Ekran koruma — sadece bu pencere
            EkranKoruma.Uygula(this);
            // Watermark — kisa key damgasi
            var kisaKey = ApiClient.Instance?.ApiKey ?? "??????";
            // A key "abc123xyz" is stamped as "ABC123". A key shorter than six characters is used
            // whole, and with no client the placeholder is stamped.
            kisaKey = kisaKey.Substring(0, Math.Min(6, kisaKey.Length)).ToUpper();
            Watermark.Ekle(this, kisaKey);

            // Pencere Avalonia'nin "auto-size" aliminda istenen boyutlara ulasamasin diye
            // layout'a yerlestikten sonra yeniden boyutlandiriliyor
            Dispatcher.UIThread.Post(() =>
            {
                // Any failure while measuring or resizing is swallowed, which leaves the window at
                // its current size.
                try
                {
                    // Pencerenin kapladigi monitorun calisma alanini mantiksal birimde oku
                    var hedefScreen = Screens?.ScreenFromWindow(this) ?? Screens?.Primary;
                    if (hedefScreen != null)
                    {
                        var wa = hedefScreen.WorkingArea;
                        // A zero scaling would divide by zero, so 1.0 is used instead. For
                        // example, a 2560-pixel working width at scaling 1.25 gives 2048 logical
                        // units.
                        var scale = hedefScreen.Scaling > 0 ? hedefScreen.Scaling : 1.0;
                        double ekranMantikliGenis = wa.Width / scale;
                        double ekranMantikliYuk = wa.Height / scale;

                        // The size is only ever reduced. A window 2200 wide on a 2048-unit screen
                        // becomes 2008, but it never goes below 900 wide or 600 high, even on
                        // smaller screens.
                        if (Width > ekranMantikliGenis)
                            Width = Math.Max(900, ekranMantikliGenis - 40);
                        if (Height > ekranMantikliYuk)
                            Height = Math.Max(600, ekranMantikliYuk - 60);
                    }

                    // Maximizing also happens when no screen could be found.
                    WindowState = WindowState.Maximized;
                }
                catch { }
            }, DispatcherPriority.Loaded);

            // The update check waits until the first quota refresh has finished.
            await BaslatAsync();

            // Güncelleme kontrolü
            await GuncellemeyiKontrolEtAsync();
        };
        // Stops the heartbeat so that no tick runs after the window has closed.
        Closed += (_, _) => Durdur();

        // Topmost — ayar kalici
        Topmost = _ayar.UstteTut;
        var tgTopmost = this.FindControl<Avalonia.Controls.Primitives.ToggleButton>("TgTopmost");
        if (tgTopmost != null) tgTopmost.IsChecked = _ayar.UstteTut;

        // Tema — ayar kalici
        var tgTema = this.FindControl<Avalonia.Controls.Primitives.ToggleButton>("TgTema");
        if (tgTema != null) tgTema.IsChecked = _ayar.Karanlik;
        // The theme is set for the whole application, not only for this window.
        if (Avalonia.Application.Current is { } app)
            app.RequestedThemeVariant = _ayar.Karanlik ? ThemeVariant.Dark : ThemeVariant.Light;
    }

    private async Task BaslatAsync()
    {
        // Must come before the first KotaGuncelleAsync call, which reads the token.
        _cts = new CancellationTokenSource();
        await KotaGuncelleAsync();
        _heartbeat = new DispatcherTimer { Interval = TimeSpan.FromSeconds(60) };
        _heartbeat.Tick += async (_, _) => await KotaGuncelleAsync();
        _heartbeat.Start();
    }

    private async Task GuncellemeyiKontrolEtAsync()
    {
        // Skipped when there is no client, the server reports no update, or the updater is not
        // installed.
        if (ApiClient.Instance == null || !ApiClient.Instance.GuncellemeVar) return;
        if (!Guncelleyici.KuruluMu) return;   // Velopack kurulmamış → atla

        try
        {
            var degs = ApiClient.Instance.Degisiklikler ?? new System.Collections.Generic.List<string>();
            var bilgi = await Guncelleyici.KontrolEtAsync(ApiClient.Instance.KritikMi, degs);
            // A null result means there is no update to show.
            if (bilgi == null) return;

            await Dispatcher.UIThread.InvokeAsync(async () =>
                await GuncellemePencere.GosterAsync(this, bilgi));
        }
        catch { }
    }

    private async Task KotaGuncelleAsync()
    {
        // Without the label there is nothing to show, so no request is sent.
        if (_txKota == null) return;
        try
        {
            // Any failure, such as the network, cancellation, a missing "sonuc" or "kalan_istek",
            // or a non-integer value, ends in the catch block, which shows "Bağlantı yok".
            var r = await ApiClient.Instance!.HeartbeatAsync(_cts!.Token);
            var sonuc = r.GetProperty("sonuc");
            var kalan = sonuc.GetProperty("kalan_istek").GetInt64();
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // For example, 1234 is shown as "1,234 kalan" in a culture that uses commas, and
                // any value below 100 turns red.
                _txKota.Text = $"{kalan:N0} kalan";
                _txKota.Foreground = kalan < 100
                    ? new SolidColorBrush(Color.Parse("#F87171"))
                    : new SolidColorBrush(Color.Parse("#A5B4FC"));
            });
        }
        catch
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                _txKota.Text = "Bağlantı yok";
                _txKota.Foreground = new SolidColorBrush(Color.Parse("#F87171"));
            });
        }
    }

    private void Durdur()
    {
        // Called from both the Closed handler and the exit button. Exceptions from stopping or
        // cancelling are ignored.
        try { _heartbeat?.Stop(); _cts?.Cancel(); } catch { }
    }

    private void TopmostChg(object? s, RoutedEventArgs e)
    {
        if (s is Avalonia.Controls.Primitives.ToggleButton b)
        {
            // An indeterminate (null) state counts as off.
            Topmost = b.IsChecked == true;
            _ayar.UstteTut = Topmost;
            _ayar.Kaydet();
        }
    }
    private void TemaChg(object? s, RoutedEventArgs e)
    {
        // With no application, the toggle is ignored and nothing is saved.
        if (Avalonia.Application.Current == null) return;
        if (s is Avalonia.Controls.Primitives.ToggleButton b)
        {
            bool karanlik = b.IsChecked == true;
            Avalonia.Application.Current.RequestedThemeVariant = karanlik ? ThemeVariant.Dark : ThemeVariant.Light;
            _ayar.Karanlik = karanlik;
            _ayar.Kaydet();
        }
    }

    private async void HataBildirTikla(object? s, RoutedEventArgs e)
    {
        var dlg = new HataBildirWindow();
        // The dialog is modal, and the handler waits until it closes.
        await dlg.ShowDialog(this);
    }

    private async void CikisTikla(object? sender, RoutedEventArgs e)
    {
        // The heartbeat is stopped before the network call so that no refresh runs during exit.
        Durdur();

        // Oturum kapatma sinyali
        try
        {
            var api = ApiClient.Instance;
            if (api != null)
            {
                // The two-second limit keeps an unreachable server from holding up exit. A timeout
                // or error is ignored.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(2));
                await api.OturumKapatAsync(cts.Token);
            }
        }
        catch { /* best-effort — baglanti yoksa geçer */ }

        // Shutdown happens only under the classic desktop lifetime. Otherwise the window stays
        // open.
        if (Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
            desktop.Shutdown();
    }

    // Sekmeler
    private void SekmeHizli(object? s, RoutedEventArgs e) => SekmeSec(0);
    /// <summary>
    /// Each tab index must match its position in the arrays used by SekmeSec.
    /// </summary>
    private void SekmeArac(object? s, RoutedEventArgs e)  => SekmeSec(1);
    private void SekmeVin(object? s, RoutedEventArgs e)   => SekmeSec(2);
    private void SekmeFavori(object? s, RoutedEventArgs e)=> SekmeSec(3);
    private void SekmeHesap(object? s, RoutedEventArgs e) => SekmeSec(4);
    private void SekmeMarka(object? s, RoutedEventArgs e) => SekmeSec(5);
    private void SekmeKategori(object? s, RoutedEventArgs e) => SekmeSec(6);
    private void SekmeSec(int i)
    {
        // Checks only the pill at index i and shows only the matching page. An index outside 0–6
        // unchecks every pill and hides every page.
        var pills = new[]{ PillHizli, PillArac, PillVin, PillFavori, PillHesap, PillMarka, PillKategori };
        for (int k=0;k<pills.Length;k++) pills[k].IsChecked = (k==i);
        SyfHizli.IsVisible = (i==0);
        SyfArac.IsVisible  = (i==1);
        SyfVin.IsVisible   = (i==2);
        SyfFavori.IsVisible= (i==3);
        SyfHesap.IsVisible = (i==4);
        SyfMarka.IsVisible = (i==5);
        SyfKategori.IsVisible = (i==6);
    }
}
