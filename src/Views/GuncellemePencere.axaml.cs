/*
 * Shows a dialog for a newer version and downloads it. The constructor fills in the version text,
 * the notes and the critical-mode visibility from the update info, then the Loaded event starts
 * the download. Progress is posted to the UI thread, and the start button is enabled only after a
 * successful download. Deferring or pressing Escape closes the dialog with false. Critical updates
 * remove both of those exits.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using JalmeTor.KatalogExe.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// Şık yeni sürüm penceresi: sürüm notları + indirme ilerlemesi + (kritikse zorunlu).
/// </summary>
public partial class GuncellemePencere : Window
{
    private readonly GuncellemeBilgi _bilgi;

    /// <summary>
    /// The returned task completes with the value passed to Close, and every Close call in this
    /// class passes false.
    /// </summary>
    public static Task<bool> GosterAsync(Window ebeveyn, GuncellemeBilgi bilgi)
    {
        var w = new GuncellemePencere(bilgi);
        return w.ShowDialog<bool>(ebeveyn);
    }

    /// <summary>
    /// Supplies placeholder info so the window can be built without arguments. Because its notes
    /// list is empty, the notes heading is hidden.
    /// </summary>
    public GuncellemePencere() : this(new GuncellemeBilgi { MevcutSurum = "0.0.0", YeniSurum = "0.0.0", Notlar = new List<string>() }) { }
    public GuncellemePencere(GuncellemeBilgi bilgi)
    {
        _bilgi = bilgi;
        InitializeComponent();

        var baslik = this.FindControl<TextBlock>("BasBaslik");
        var surum = this.FindControl<TextBlock>("SurumTxt");
        var kritikKutu = this.FindControl<Border>("KritikKutu");
        var ertele = this.FindControl<Button>("BtnErtele");
        var notlar = this.FindControl<ItemsControl>("NotlarListe");
        var notlarBaslik = this.FindControl<TextBlock>("NotlarBas");

        if (surum != null) surum.Text = $"v{bilgi.MevcutSurum}  →  v{bilgi.YeniSurum}";
        if (bilgi.KritikMi)
        {
            if (baslik != null) baslik.Text = "Zorunlu Güncelleme";
            if (kritikKutu != null) kritikKutu.IsVisible = true;
            if (ertele != null) ertele.IsVisible = false;
        }
        if (notlar != null) notlar.ItemsSource = bilgi.Notlar;
        if (notlarBaslik != null && bilgi.Notlar.Count == 0) notlarBaslik.IsVisible = false;

        // The download starts once the window has loaded rather than inside the constructor, so
        // the dialog is already showing while it runs.
        Loaded += async (_, _) => await IndirAsync();
    }

    private async Task IndirAsync()
    {
        var pb   = this.FindControl<ProgressBar>("PB");
        var yzd  = this.FindControl<TextBlock>("YzdTxt");
        var btn  = this.FindControl<Button>("BtnBaslat");
        try
        {
            // Each percentage is posted through the dispatcher before touching controls and is
            // shown as-is, so 42 becomes "%42".
            await Guncelleyici.IndirAsync(_bilgi.Info, pct =>
                Dispatcher.UIThread.Post(() =>
                {
                    if (pb  != null) pb.Value = pct;
                    if (yzd != null) yzd.Text  = $"İndiriliyor... %{pct}";
                }));
            if (yzd != null) yzd.Text = "✓ İndirme tamamlandı. Yeniden başlatıp güncellemeyi uygulayın.";
            if (btn != null) btn.IsEnabled = true;
        }
        catch (System.Exception e)
        {
            // On failure the start button stays disabled, so deferring or closing is the only way
            // out.
            if (yzd != null) yzd.Text = $"✗ İndirme hatası: {e.Message}";
        }
    }

    private void ErteleTikla(object? s, RoutedEventArgs e) => Close(false);

    private async void BaslatTikla(object? s, RoutedEventArgs e)
    {
        // On success nothing here closes the dialog. If applying throws, a message is shown and
        // the dialog closes with false.
        try { Guncelleyici.UygulaVeYenidenBaslat(_bilgi.Info); }
        catch (System.Exception ex)
        {
            await MesajKutu.BilgiAsync(this, "Güncelleme uygulanamadı", ex.Message);
            Close(false);
        }
    }

    // klavye: Esc = ertele (zorunluysa yok)
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape is consumed only for non-critical updates. For critical ones the key falls
        // through to the base handler.
        if (e.Key == Key.Escape && !_bilgi.KritikMi) { Close(false); e.Handled = true; return; }
        base.OnKeyDown(e);
    }
}
