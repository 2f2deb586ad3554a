/*
 * Tests quick search, the part-detail body and favourites against the server StandIn starts.
 * Several steps use StandIn.Beklet to hold one matching request until Birak, so a slow reply
 * arrives after the user has already moved on. The assertions then show that the late reply
 * neither overwrote nor duplicated the newer content. Birak waits until the held request is
 * answered and then 300 ms more, so the client has handled the late reply before the checks run.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.VisualTree;
using JalmeTor.KatalogExe.Views;
using Xunit;
using static JalmeTor.KatalogExe.Tests.Yardimci;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Hızlı arama, parça detayı ve favoriler: stand-in'e karşı.</summary>
public class ParcaTestleri
{
    [AvaloniaFact]
    public async Task Hizli_arama_parca_no_oem_no_ve_hatalar()
    {
        await using var s = await StandIn.Baslat();
        var hizli = new HizliAramaView();
        var pencere = Pencere(hizli);

        // Clears TxDurum before clicking, so the wait ends only on a fresh status other than the
        // in-progress text. It then returns the visible texts of the result panel.
        async Task<List<string>> Ara(string kod, string tur = "Otomatik")
        {
            hizli.CbTur.SelectedItem = tur;
            hizli.TxArama.Text = kod;
            hizli.TxDurum.Text = "";
            Bas(Dugme(hizli, "Ara"));
            await Bekle(() => hizli.TxDurum.Text is { Length: > 0 } d && d != "Aranıyor…", "arama sonucu");
            return Metinler(hizli.PnSonuc);
        }

        // With the default type Otomatik, a brand followed by a part number gives exactly one
        // card, shown with the part number in spaced form.
        var sonuc = await Ara("BOSCH 1987432004");
        Assert.Contains("1 987 432 004", sonuc);
        Assert.Single(hizli.PnSonuc.Children);
        Assert.Equal("✓  1 parça — çift tıkla detay", hizli.TxDurum.Text);

        // With type OEM No the query yields two cards.
        sonuc = await Ara("1K0 698 151 A", "OEM No");
        Assert.Equal(2, hizli.PnSonuc.Children.Count);
        Assert.Contains("GDB1550", sonuc);
        Assert.Contains("0 986 494 104", sonuc);

        // Sonuç kartına tıklamak detayı sağ panelde açar.
        Tikla(hizli, "GDB1550");
        await Bekle(() => hizli.Govde.TxParcaNo.Text == "GDB1550", "detay");

        await Ara("A");
        Assert.Equal("En az 2 karakter girin.", hizli.TxDurum.Text);
        // Önceki aramanın cevabı geç gelirken yenisi yapılır: geciken cevap sonuçlara karışmaz.
        s.Beklet("/v1/ara", "1987432004");
        hizli.TxArama.Text = "BOSCH 1987432004";
        Bas(Dugme(hizli, "Ara"));
        await Bekle(() => s.Tutuluyor, "önceki arama");
        // This search for an unknown number runs while the earlier BOSCH search is held. After
        // Birak the late BOSCH result must not reappear, so the panel stays empty.
        await Ara("XYZ 999999");
        await s.Birak();
        Assert.Equal("Sonuç bulunamadı.", hizli.TxDurum.Text);
        Assert.Empty(hizli.PnSonuc.Children);
        pencere.Close();
    }

    [AvaloniaFact]
    public async Task Parca_detayi_baslik_dokuz_sekme_ve_cift_tikla_gecis()
    {
        await using var s = await StandIn.Baslat();
        var gov = new ParcaDetayGov();
        var pencere = Pencere(gov);
        // Yukle is awaited, so the header fields can be checked at once. The Özellikler panel
        // still fills asynchronously, hence the wait.
        await gov.Yukle(2);
        Assert.Equal(("BOSCH", "0 986 494 526", "Fren Balatası Seti, Disk Fren (Ön)", "Normal"),
            (gov.TxMarka.Text, gov.TxParcaNo.Text, gov.TxAd.Text, gov.TxDurum.Text));
        await Bekle(() => MetinVar(gov.PnKriter, "17.5 mm"), "Özellikler");
        Assert.Contains("Kalınlık", Metinler(gov.PnKriter));

        // Each tab button is paired with its panel and one text expected there. Clicking the
        // button must make that text appear in that panel.
        var sekmeler = new (Avalonia.Controls.Primitives.ToggleButton Dugme, StackPanel? Panel, string Metin)[]
        {
            (gov.TbOem, gov.PnOem, "41 06 008 37R"),
            (gov.TbArac, gov.PnArac, "🚗 RENAULT CLIO IV (BH_) 1.5 dCi 90"),
            (gov.TbSet, gov.PnSet, "• BOSCH 0 986 495 331 — Fren Seti (Disk + Balata, Ön)   [set]   (çift tıkla)"),
            (gov.TbMuadil, gov.PnMuadil, "• BOSCH 0 986 494 199   ← eskiyen   (çift tıkla)"),
            (gov.TbNot, gov.PnNot, "Balatalar aks başına takım halinde değiştirilmelidir."),
            (gov.TbAksesuar, gov.PnAksesuar, "• BOSCH 1 987 473 037 — Fren Balata İkaz Kablosu   (çift tıkla)"),
            (gov.TbEan, gov.PnEan, "4047025241290"),
        };
        foreach (var (dugme, panel, metin) in sekmeler)
        {
            Tikla(dugme);
            await Bekle(() => MetinVar(panel!, metin), dugme.Content + " sekmesi");
        }
        Tikla(gov.TbGorsel);
        await Bekle(() => gov.PnGorsel.GetVisualDescendants().OfType<Image>().Any(i => i.Source is not null), "Görseller");

        // Başka parçayı anan satır çift tıklamayla o parçayı yükler.
        Tikla(gov.TbMuadil);
        // kez: 2 sends two press-and-release pairs at the same point, which must load the
        // referenced part.
        Tikla(gov, "• BOSCH 0 986 494 199   ← eskiyen   (çift tıkla)", kez: 2);
        await Bekle(() => gov.TxParcaNo.Text == "0 986 494 199", "eskiyen parça");
        Assert.Equal("Üretim dışı", gov.TxDurum.Text);
        Tikla(gov.TbNot);   // notunun metni boş: boş kart değil, "not yok" iletisi
        await Bekle(() => MetinVar(gov.PnNot, "Montaj notu yok."), "boş not");

        // Eskiyenin barkodları geç gelirken yenisine dönülür ve onunkiler açılır: geciken cevap onları ezmez.
        const string yeni = "• BOSCH 0 986 494 526   → yeni   (çift tıkla)";
        Tikla(gov.TbMuadil);
        await Bekle(() => MetinVar(gov.PnMuadil, yeni), "yeni parça satırı");
        // Holds the barcode request whose query contains id=1 while the user returns to the newer
        // part.
        s.Beklet("/v1/parca-ean", "id=1");
        Tikla(gov.TbEan);
        await Bekle(() => s.Tutuluyor, "eskiyenin barkodları");
        Tikla(gov.TbMuadil);
        Tikla(gov, yeni, kez: 2);
        await Bekle(() => gov.TxParcaNo.Text == "0 986 494 526", "yeni parça");
        Tikla(gov.TbEan);
        await Bekle(() => MetinVar(gov.PnEan, "4047025241290"), "yeninin barkodları");
        await s.Birak();
        // After the held reply is released, exactly one entry starting with "40" must remain.
        Assert.Equal(["4047025241290"], Metinler(gov.PnEan).Where(m => m.StartsWith("40")));

        // Sunucuya ulaşılamazken açılan sekme hatayı kendisi gösterir.
        await s.DisposeAsync();
        Tikla(gov.TbNot);
        // The list pattern requires the notes panel to hold only one text, the error line.
        await Bekle(() => Metinler(gov.PnNot) is [var m] && m.StartsWith("Hata: "), "sekme hatası");
        pencere.Close();
    }

    [AvaloniaFact]
    public async Task Parca_detayi_kopyala_favori_ayri_pencere_ve_gorsel_buyut()
    {
        await using var s = await StandIn.Baslat();
        var gov = new ParcaDetayGov();
        var pencere = Pencere(gov);
        await gov.Yukle(2);

        Bas(gov.BtnKopyala);
        await Bekle(() => MetinVar(gov, "✓  0 986 494 526 kopyalandı"), "kopyalandı bildirimi");
        Assert.Equal("0 986 494 526", await pencere.Clipboard!.TryGetTextAsync());

        Bas(gov.BtnFavori);
        await Bekle(() => MetinVar(gov, "⭐ Favoriye eklendi"), "favori bildirimi");
        // Açılıştaki yükleme geç gelirken Yenile'ye basılır: kayıt iki kez listelenmez.
        s.Beklet("/v1/favori-liste", "");
        var favoriler = new FavorilerView();
        var favPencere = Pencere(favoriler);
        await Bekle(() => s.Tutuluyor, "açılıştaki yükleme");
        Bas(Dugme(favoriler, "↻ Yenile"));
        await Bekle(() => MetinVar(favoriler.PnListe, "BOSCH 0 986 494 526"), "favori listesi");
        await s.Birak();
        // A single child shows that the held initial load, answered after Yenile, did not list the
        // record a second time.
        Assert.Single(favoriler.PnListe.Children);
        Tikla(favoriler.PnListe, "BOSCH 0 986 494 526");
        await Bekle(() => favoriler.Govde.TxParcaNo.Text == "0 986 494 526", "favoriden detay");
        favPencere.Close();

        // Adding the same part again opens a separate window that carries the refusal text.
        var ret = await Acilan<Window>(() => Bas(gov.BtnFavori));
        await Bekle(() => MetinVar(ret, "Bu parça zaten favorilerinizde."), "ikinci favori reddi");
        ret.Close();

        var ayri = await Acilan<ParcaDetayWindow>(() => Bas(gov.BtnPopOut));
        await Bekle(() => ayri.Govde.TxParcaNo.Text == "0 986 494 526", "ayrı pencere");
        ayri.Close();

        // Görsel inerken sekmeden çıkılıp geri dönülür: görsel iki kez eklenmez.
        s.Beklet("/gorsel/balata.png", "");
        Tikla(gov.TbGorsel);
        await Bekle(() => s.Tutuluyor, "görselin inmesi");
        Tikla(gov.TbKriter);
        Tikla(gov.TbGorsel);
        await s.Birak();
        // Single() fails if the image was added twice.
        var kart = gov.PnGorsel.GetVisualDescendants().OfType<Image>().Single();
        // Clicking the image card opens a window titled Görsel whose image has a loaded Source.
        var buyuk = await Acilan<Window>(() => Tikla(kart));
        Assert.Equal("Görsel", buyuk.Title);
        Assert.NotNull(buyuk.GetVisualDescendants().OfType<Image>().Single().Source);
        buyuk.Close();
        pencere.Close();
    }
}
