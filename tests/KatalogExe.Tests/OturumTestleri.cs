/*
 * Covers login, the main window and the account view against the server StandIn starts. A rejected
 * licence keeps the user on the login window and stores no key. The main window shows the
 * remaining quota and saves its always-on-top and dark-theme toggles through Ayar. The account
 * view shows the configured quota and per-second limit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using JalmeTor.KatalogExe.Services;
using JalmeTor.KatalogExe.Views;
using Xunit;
using static JalmeTor.KatalogExe.Tests.Yardimci;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Giriş, ana pencere ve hesap: stand-in'e karşı.</summary>
public class OturumTestleri
{
    [AvaloniaFact]
    public async Task Giris_lisans_reddini_gosterir_ve_ana_pencere_acmaz()
    {
        await using var s = await StandIn.Baslat();
        var giris = new GirisWindow();
        giris.Show();
        var vm = (GirisVM)giris.DataContext!;
        vm.Anahtar = "kt_herhangi_bir_anahtar";
        bool anaAcildi = false;
        // The class handler flags any AnaWindow that loads during GirisAsync. Leaving the using
        // removes the handler again.
        using (Control.LoadedEvent.AddClassHandler<AnaWindow>((_, _) => anaAcildi = true))
            await vm.GirisAsync();
        Assert.Equal("Geçersiz anahtar. Panelden kontrol edin.", vm.Durum);
        Assert.True(MetinVar(giris, vm.Durum));
        Assert.False(anaAcildi);
        // AnahtarDepo.Var being false shows that the rejected key was not saved.
        Assert.False(AnahtarDepo.Var);
        giris.Close();
    }

    [AvaloniaFact]
    public async Task Ana_pencere_kota_sekme_ustte_tut_ve_tema()
    {
        await using var s = await StandIn.Baslat("--Katalog:Kota=800");
        for (int i = 0; i < 3; i++) await ApiClient.Instance!.GetAsync("/v1/tr-kategori");
        var ana = new AnaWindow();
        ana.Show();
        try
        {
            // Kota rozeti: 800 less the 3 requests above and the few the pages make while opening.
            await Bekle(() => ana.TxKota.Text != "— kalan", "kota rozeti");
            var kalan = int.Parse(ana.TxKota.Text!.Split(' ')[0]);
            // The upper bound is 797 (800 − 3), and the lower bound of 790 allows up to seven more
            // requests from the pages.
            Assert.InRange(kalan, 790, 797);
            Assert.EndsWith(" kalan", ana.TxKota.Text);

            Bas(ana.PillVin);
            Assert.True(ana.SyfVin.IsVisible && ana.PillVin.IsChecked == true);
            Assert.False(ana.SyfHizli.IsVisible || ana.PillHizli.IsChecked == true);

            ana.TgTopmost.IsChecked = true;
            Assert.True(ana.Topmost);
            Assert.True(Ayar.Yukle().UstteTut);

            ana.TgTema.IsChecked = true;
            Assert.Equal(ThemeVariant.Dark, Application.Current!.ActualThemeVariant);
            Assert.True(Ayar.Yukle().Karanlik);
        }
        finally
        {
            // Resetting both toggles returns the shared Application to the light theme for the
            // tests that follow, which the assertion after the finally confirms.
            ana.TgTema.IsChecked = false;
            ana.TgTopmost.IsChecked = false;
            ana.Close();
        }
        Assert.Equal(ThemeVariant.Light, Application.Current!.ActualThemeVariant);
    }

    [AvaloniaFact]
    public async Task Hesabim_kalan_istegi_ve_saniyelik_limiti_gosterir()
    {
        await using var s = await StandIn.Baslat("--Katalog:Kota=800", "--Katalog:SaniyelikLimit=7");
        await ApiClient.Instance!.GetAsync("/v1/tr-kategori");
        var hesap = new HesabimView();
        var pencere = Pencere(hesap);
        // The single request above uses one unit of the 800 quota, leaving 799.
        await Bekle(() => hesap.TxKalan.Text == "799", "kalan istek");
        Assert.Equal("7", hesap.TxLimit.Text);
        pencere.Close();
    }
}
