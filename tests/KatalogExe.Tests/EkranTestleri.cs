/*
 * Checks three screens against the server StandIn starts: the brand guide with its counts, TR
 * badges and filter box, the TR category list, and the mandatory-update window. Each test opens
 * its own window and closes it at the end, and Bekle keeps running UI jobs until the data, which
 * loads asynchronously, has appeared.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using JalmeTor.KatalogExe.Services;
using JalmeTor.KatalogExe.Views;
using Xunit;
using static JalmeTor.KatalogExe.Tests.Yardimci;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Marka rehberi, TR kategoriler ve güncelleme penceresi.</summary>
public class EkranTestleri
{
    [AvaloniaFact]
    public async Task Marka_rehberi_parca_sayilari_TR_rozetleri_ve_suzgec()
    {
        await using var s = await StandIn.Baslat();
        var ana = new AnaWindow();
        ana.Show();
        Bas(ana.PillMarka);
        Assert.True(ana.SyfMarka.IsVisible && !ana.SyfHizli.IsVisible);
        var rehber = ana.SyfMarka;
        await Bekle(() => MetinVar(rehber, "BOSCH"), "marka rehberi");
        // The header gives 15 brands, 10 of them in TR, which matches the ten badge texts counted
        // below.
        Assert.Equal("15 marka · 10 TR'de", rehber.TxToplam.Text);
        var metinler = Metinler(rehber.LsMarkalar);
        Assert.Equal(10, metinler.Count(m => m == "🇹🇷 TR"));
        // Each row yields its texts in the order name, badge, part count (see the filtered row
        // below), so BOSCH's count is two entries after its name.
        Assert.Equal("19 parça", metinler[metinler.IndexOf("BOSCH") + 2]);

        rehber.TxFiltre.Text = "fil";
        // Only the filter text is set. Waiting for BOSCH to disappear shows the filter has been
        // applied, and "fil" leaves one brand.
        await Bekle(() => !MetinVar(rehber.LsMarkalar, "BOSCH"), "süzgeç");
        Assert.Equal(["MANN-FILTER", "🇹🇷 TR", "6 parça"], Metinler(rehber.LsMarkalar));
        ana.Close();
    }

    [AvaloniaFact]
    public async Task Kategoriler_TR_kategorilerini_listeler()
    {
        await using var s = await StandIn.Baslat();
        var ana = new AnaWindow();
        ana.Show();
        Bas(ana.PillKategori);
        Assert.True(ana.SyfKategori.IsVisible && ana.PillKategori.IsChecked == true);
        await Bekle(() => ana.SyfKategori.LsKategori.ItemCount == 9, "kategoriler");
        Assert.Contains("Fren Sistemi", ana.SyfKategori.LsKategori.Items.OfType<string>());
        Assert.Contains("Ateşleme / Kızdırma", Metinler(ana.SyfKategori));
        ana.Close();
    }

    [AvaloniaFact]
    public async Task Zorunlu_guncelleme_notlari_gosterir_ertelenemez_ve_indirme_hatasini_yazar()
    {
        var ana = new Window();
        ana.Show();
        var bilgi = new GuncellemeBilgi
        {
            KritikMi = true, MevcutSurum = "1.0.0", YeniSurum = "1.1.0",
            Notlar = ["VIN sorgusu hızlandı", "Marka rehberine TR rozeti eklendi"],
        };
        // The task from GosterAsync is not awaited. Acilan returns the window as soon as it has
        // loaded, so it can be inspected while still open.
        var pencere = await Acilan<GuncellemePencere>(() => _ = GuncellemePencere.GosterAsync(ana, bilgi));
        Assert.Equal("Zorunlu Güncelleme", pencere.BasBaslik.Text);
        Assert.Equal("v1.0.0  →  v1.1.0", pencere.SurumTxt.Text);
        Assert.True(pencere.KritikKutu.IsVisible);
        Assert.False(pencere.BtnErtele.IsVisible);
        Assert.Contains("Marka rehberine TR rozeti eklendi", Metinler(pencere));
        // No StandIn is started in this test. The window is expected to end with a download-error
        // line and a disabled start button.
        await Bekle(() => pencere.YzdTxt.Text!.StartsWith("✗ İndirme hatası: "), "indirme hatası");
        Assert.False(pencere.BtnBaslat.IsEnabled);
        pencere.Close();
        ana.Close();
    }
}
