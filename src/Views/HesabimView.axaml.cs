/*
 * Account view that shows the app version and a shortened hardware ID, then loads the remaining
 * request count and per-second limit once displayed; its buttons open the web account page or sign
 * out.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using JalmeTor.KatalogExe.Services;
using System.Diagnostics;

namespace JalmeTor.KatalogExe.Views;

public partial class HesabimView : UserControl
{
    public HesabimView()
    {
        InitializeComponent();
        TxSurum.Text = "v" + ApiClient.ExeSurum;
        TxHwid.Text = "HWID: " + Hwid.Hesapla()[..16] + "...";
        Loaded += async (_, _) => await YukleAsync();
    }

    private async System.Threading.Tasks.Task YukleAsync()
    {
        // Any failure, including a missing kalan_istek, leaves both text blocks unchanged.
        try
        {
            var doc = await ApiClient.Instance.GetAsync("/v1/durum");
            TxKalan.Text = doc.GetProperty("kalan_istek").GetInt64().ToString("N0");
            // The per-second limit is optional, so a dash appears when the response omits it.
            TxLimit.Text = doc.TryGetProperty("saniyelik_limit", out var l) ? l.GetInt64().ToString() : "—";
        }
        catch { /* çevrimdışı */ }
    }

    private void PanelAc(object? s, RoutedEventArgs e)
    {
        try { Process.Start(new ProcessStartInfo("https://katalog.jalmetor.com/yonetim/hesabim") { UseShellExecute = true }); }
        catch { }
    }

    private void AnahtarDegistir(object? s, RoutedEventArgs e)
    {
        AnahtarDepo.Sil();
        // Sign-out errors are swallowed so the login window still opens and this window closes.
        try { ApiClient.Instance?.OturumKapatSync(); } catch { }
        new GirisWindow().Show();
        (TopLevel.GetTopLevel(this) as Window)?.Close();
    }
}
