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

    public static Task<bool> GosterAsync(Avalonia.Controls.Window ebeveyn, GuncellemeBilgi bilgi)
    {
        var w = new GuncellemePencere(bilgi);
        return w.ShowDialog<bool>(ebeveyn);
    }

    public GuncellemePencere() : this(new GuncellemeBilgi { MevcutSurum = "0.0.0", YeniSurum = "0.0.0", Notlar = new System.Collections.Generic.List<string>() }) { }
    public GuncellemePencere(GuncellemeBilgi bilgi)
    {
        _bilgi = bilgi;
        InitializeComponent();

        var basB = this.FindControl<TextBlock>("BasBaslik");
        var surT = this.FindControl<TextBlock>("SurumTxt");
        var kriK = this.FindControl<Border>("KritikKutu");
        var erteB = this.FindControl<Button>("BtnErtele");
        var notL = this.FindControl<ItemsControl>("NotlarListe");
        var notB = this.FindControl<TextBlock>("NotlarBas");

        if (surT != null) surT.Text = $"v{bilgi.MevcutSurum}  →  v{bilgi.YeniSurum}";
        if (bilgi.KritikMi)
        {
            if (basB != null) basB.Text = "Zorunlu Güncelleme";
            if (kriK != null) kriK.IsVisible = true;
            if (erteB != null) erteB.IsVisible = false;
        }
        if (notL != null) notL.ItemsSource = bilgi.Notlar;
        if (notB != null && bilgi.Notlar.Count == 0) notB.IsVisible = false;

        Loaded += async (_, _) => await IndirAsync();
    }

    private async Task IndirAsync()
    {
        var pb   = this.FindControl<ProgressBar>("PB");
        var yzd  = this.FindControl<TextBlock>("YzdTxt");
        var btn  = this.FindControl<Button>("BtnBaslat");
        try
        {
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
            if (yzd != null) yzd.Text = $"✗ İndirme hatası: {e.Message}";
        }
    }

    private void EerteleTikla(object? s, RoutedEventArgs e) => Close(false);

    private void BaslatTikla(object? s, RoutedEventArgs e)
    {
        try { Guncelleyici.UygulaVeYenidenBaslat(_bilgi.Info); }
        catch { Close(false); }
    }

    // klavye: Esc = ertele (zorunluysa yok)
    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape && !_bilgi.KritikMi) { Close(false); e.Handled = true; return; }
        base.OnKeyDown(e);
    }
}
