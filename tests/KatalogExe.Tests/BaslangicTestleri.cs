/*
 * Exercises startup behaviour without starting any server: the surface brush resolves to different
 * colours for the light and dark variants, login with an empty key shows a warning, and the
 * account page's key-change button closes the main window and opens login.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using JalmeTor.KatalogExe.Views;
using Xunit;
using static JalmeTor.KatalogExe.Tests.Yardimci;

namespace JalmeTor.KatalogExe.Tests;

public class BaslangicTestleri
{
    [AvaloniaFact]
    public void Tema_BrFircalarini_acik_ve_koyu_verir()
    {
        var app = Application.Current!;
        Assert.True(app.TryFindResource("BrYuzey", ThemeVariant.Light, out var acik));
        Assert.True(app.TryFindResource("BrYuzey", ThemeVariant.Dark, out var koyu));
        Assert.NotEqual(((ISolidColorBrush)acik!).Color, ((ISolidColorBrush)koyu!).Color);
    }

    [AvaloniaFact]
    public async Task Giris_bos_anahtarla_uyari_verir()
    {
        var giris = new GirisWindow();
        giris.Show();
        Bas(giris.BtnGiris);
        await Bekle(() => MetinVar(giris, "API anahtarını girin."));
        giris.Close();
    }

    [AvaloniaFact]
    public async Task Anahtari_Degistir_ana_pencereyi_kapatip_girisi_acar()
    {
        var ana = new AnaWindow();
        bool kapandi = false;
        ana.Closed += (_, _) => kapandi = true;
        ana.Show();
        Bas(ana.PillHesap);
        // Acilan registers its Loaded handler before the click, so the login window that the main
        // window opens is caught.
        var giris = await Acilan<GirisWindow>(() => Bas(Dugme(ana.SyfHesap, "🔑  Anahtarı Değiştir")));
        Assert.True(kapandi);
        Assert.True(giris.IsVisible);
        giris.Close();
    }
}
