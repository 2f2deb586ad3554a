/*
 * Drives the VIN view, the quick-search view with its vehicle parts window, and the vehicle-picker
 * view in a headless Avalonia window. Each test runs against its own local server from
 * StandIn.Baslat, which is disposed when the test ends. Controls are set or clicked through the
 * Yardimci helpers, and each step waits with Bekle for a visible result before asserting. Several
 * tests hold one request with Beklet, start a newer request, and release the held one with Birak
 * only after the newer answer is shown, to check that the late answer does not replace it. Part
 * counts and page numbers follow from the server's catalog and a page size of 50.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using JalmeTor.KatalogExe.Views;
using Xunit;
using static JalmeTor.KatalogExe.Tests.Yardimci;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>VIN sorgusu, araç ile arama ve araca uyan parçalar penceresi: stand-in'e karşı.</summary>
public class AracTestleri
{
    /// <summary>Yalnızca bir araç tipinin (CLIO IV 1.5 dCi 90, 66 parça) kalıbına ve üretim yılına uyan VIN.</summary>
    const string ClioVin = "VF15R2A5XH9123456";

    /// <summary>Listedeki parça kartlarının (marka, parça no) ikilileri; bilgi bandı hariç.</summary>
    static List<(string Marka, string No)> Kartlar(Panel liste) =>
        liste.Children.Select(k => Metinler(k)).Where(m => m.Count >= 3).Select(m => (m[0], m[1])).ToList();

    /// <summary>
    /// Covers five cases: a single match with paging, a VIN that is too short, two matches with a
    /// second click made before the first finishes, no match, and a forbidden letter.
    /// </summary>
    [AvaloniaFact]
    public async Task Vin_sorgusu_tek_iki_ve_hic_eslesme_sayfalama_ve_hatalar()
    {
        await using var s = await StandIn.Baslat();
        var vin = new VinView();
        var pencere = Pencere(vin);
        // Clearing TxDurum first stops the wait from passing on the previous query's status. The
        // wait then ends on the first non-empty text that is not the in-progress message.
        async Task Sorgula(string sasi)
        {
            vin.TxVin.Text = sasi;
            vin.TxDurum.Text = "";
            Bas(Dugme(vin, "🔍  Sorgula"));
            await Bekle(() => vin.TxDurum.Text is { Length: > 0 } d && d != "Sorgulanıyor…", "VIN sonucu");
        }

        // ClioVin's tenth character 'H' is at index 7 of YilKodlari. The server therefore tests
        // model years 1987 and 2017 against the production span of each type whose pattern
        // matches.
        await Sorgula(ClioVin);
        Assert.Single(vin.PnAraclar.Children);
        // At 50 per page, 66 parts give (66 + 49) / 50 = 2 pages. The second page holds 66 − 50 =
        // 16 cards, and after that the next button is disabled.
        await Bekle(() => vin.TxSayfa.Text == "Sayfa 1 / 2", "ilk sayfa");
        Assert.Equal(50, vin.PnParcalar.Children.Count);   // audit kapalı: bant yok
        Bas(vin.BtnSonraki);
        await Bekle(() => vin.TxSayfa.Text == "Sayfa 2 / 2", "ikinci sayfa");
        Assert.Equal(16, Kartlar(vin.PnParcalar).Count);
        Assert.False(vin.BtnSonraki.IsEnabled);

        // The expected text here is not the server's 400 message, which the forbidden-letter case
        // below shows. So the view reports this length check itself.
        await Sorgula(ClioVin[..16]);
        Assert.Equal("⚠  VIN tam 17 karakter olmalı.", vin.TxDurum.Text);

        // 'A' is at index 0, so the model year is 1980 or 2010. Two Golf VI types match, and the
        // view lists both while keeping the lower panel hidden until one is picked.
        await Sorgula("WVWZZZ1KZAW123456");
        Assert.Equal("✓  2 eşleşen araç — birini seçin", vin.TxDurum.Text);
        Assert.Equal(2, vin.PnAraclar.Children.Count);
        Assert.False(vin.GrAltPanel.IsVisible);
        // İlk tıklanan Golf'ün parçaları geç gelirken ikincisi tıklanır: geciken cevap listeye karışmaz.
        s.Beklet("/v1/arac-parca", "ktype=200101");
        Tikla(vin.PnAraclar, "🚗 GOLF VI (5K1) 1.6 TDI");
        await Bekle(() => s.Tutuluyor, "1.6 TDI'nin parçaları");
        Tikla(vin.PnAraclar, "🚗 GOLF VI (5K1) 2.0 TDI");
        await Bekle(() => Kartlar(vin.PnParcalar).Count == 9, "seçilen Golf'ün parçaları");
        await s.Birak();
        Assert.Equal(9, Kartlar(vin.PnParcalar).Count);
        Assert.StartsWith("🚗 GOLF VI (5K1) 2.0 TDI · 9 parça", vin.TxParcaBaslik.Text);

        // '5' is at index 25, which gives 2005 or 2035.
        await Sorgula("WVWZZZ1KZ5W123456");   // model yılı 2005: Golf VI üretiminde değil
        Assert.Equal("😕  Bu VIN için eşleşen araç bulunamadı.", vin.TxDurum.Text);
        // The server's VIN pattern excludes I, O and Q, so the server answers 400. The view shows
        // that message after its error mark.
        await Sorgula("WVWZZZ1KZAW12345O");   // O harfi VIN'de olmaz
        Assert.StartsWith("✖  Hata: Geçersiz VIN", vin.TxDurum.Text);
        pencere.Close();
    }

    /// <summary>
    /// Typing ClioVin into quick search finds the CLIO vehicle. A double click on it opens
    /// AracParcaWindow, and the test then checks its brand filter, in-window search and part detail
    /// window.
    /// </summary>
    [AvaloniaFact]
    public async Task Hizli_aramada_VIN_araci_ve_arac_parca_penceresi_marka_ve_sayfada_arama()
    {
        await using var s = await StandIn.Baslat();
        var hizli = new HizliAramaView();
        var pencere = Pencere(hizli);
        hizli.TxArama.Text = ClioVin;
        Bas(Dugme(hizli, "Ara"));
        await Bekle(() => MetinVar(hizli.PnSonuc, "CLIO IV (BH_) 1.5 dCi 90"), "VIN aracı");

        var arac = await Acilan<AracParcaWindow>(() => Tikla(hizli.PnSonuc, "CLIO IV (BH_) 1.5 dCi 90", kez: 2));
        await Bekle(() => arac.TxSayfa.Text == "Sayfa 1 / 2" && arac.CbMarka.ItemCount > 1, "aracın parçaları");
        await Task.Delay(300);
        Assert.Equal(50, Kartlar(arac.PnParcalar).Count);

        // VALEO'nun parçaları geç gelirken BOSCH seçilir: geciken cevap listeyi ezmez.
        s.Beklet("/v1/arac-parca", "marka_id");
        arac.CbMarka.SelectedItem = arac.CbMarka.Items.OfType<MarkaFiltre>().First(m => m.Ad == "VALEO");
        await Bekle(() => s.Tutuluyor, "VALEO parçaları");
        arac.CbMarka.SelectedItem = arac.CbMarka.Items.OfType<MarkaFiltre>().First(m => m.Ad == "BOSCH");
        await Bekle(() => arac.TxSayfa.Text == "Sayfa 1 / 1", "BOSCH parçaları");
        await s.Birak();
        var bosch = Kartlar(arac.PnParcalar);
        // A range of 2 to 49 keeps the BOSCH result on one page with more than one card, so the
        // later search has room to shrink it.
        Assert.InRange(bosch.Count, 2, 49);
        Assert.All(bosch, k => Assert.Equal("BOSCH", k.Marka));

        arac.TxArama.Text = "0 986 494";
        await Bekle(() => Kartlar(arac.PnParcalar).Count < bosch.Count, "sayfada arama");
        Assert.All(Kartlar(arac.PnParcalar), k => Assert.StartsWith("0 986 494", k.No));
        Assert.StartsWith("🔎 '0 986 494' →", arac.TxDurum.Text);

        var detay = await Acilan<ParcaDetayWindow>(() => Tikla(arac.PnParcalar, "0 986 494 526", kez: 2));
        await Bekle(() => detay.Govde.TxParcaNo.Text == "0 986 494 526", "parça detayı");
        detay.Close();

        // Arama kutusunda metin varken bütün markalara dönülür: yeni liste de aramaya göre süzülür.
        arac.CbMarka.SelectedIndex = 0;
        await Bekle(() => arac.TxSayfa.Text == "Sayfa 1 / 2", "bütün markalar");
        Assert.NotEmpty(Kartlar(arac.PnParcalar));
        Assert.All(Kartlar(arac.PnParcalar), k => Assert.StartsWith("0 986 494", k.No));
        arac.Close();
        pencere.Close();
    }

    /// <summary>
    /// Walks through brand, series, model and engine in the autocomplete boxes. It then narrows by
    /// category, brand and criterion in the filter bar, and finally clears the picker while a facet
    /// request is held.
    /// </summary>
    [AvaloniaFact]
    public async Task Arac_ile_ara_zincir_filtreler_ve_temizle()
    {
        await using var s = await StandIn.Baslat();
        var arac = new AracIleAraView();
        var pencere = Pencere(arac);
        // Kullanıcı gibi: kutuya tıklamak listesini açar, listedeki öğeye tıklamak onu seçer ve listeyi kapatır.
        static Visual Liste(AutoCompleteBox kutu) => kutu.GetVisualDescendants().OfType<Popup>().First().Child!;
        // The open list is the child of the first Popup among the box's visual descendants. Ac
        // asserts that the click opened the list, and Sec clicks an item by its text, then checks
        // both the selection and that the list closed.
        static Visual Ac(AutoCompleteBox kutu)
        {
            Tikla(kutu);
            Assert.True(kutu.IsDropDownOpen);
            return Liste(kutu);
        }
        static void Sec(AutoCompleteBox kutu, string ad)
        {
            Tikla(kutu.IsDropDownOpen ? Liste(kutu) : Ac(kutu), ad);
            Assert.Equal(ad, kutu.SelectedItem?.ToString());
            Assert.False(kutu.IsDropDownOpen);
        }

        await Bekle(() => arac.CbMarka.ItemsSource is not null, "markalar");
        Assert.Equal(["FIAT", "RENAULT", "TOYOTA", "VOLKSWAGEN"], Metinler(Ac(arac.CbMarka)));
        // VOLKSWAGEN'in serileri geç gelirken kutuya RENAULT yazılıp seçilir: geciken cevap seri listesini ezmez.
        s.Beklet("/v1/arac-seri", "marka=2");
        Sec(arac.CbMarka, "VOLKSWAGEN");
        await Bekle(() => s.Tutuluyor, "VOLKSWAGEN serileri");
        // Ctrl+A selects the text already in the focused box, so the typed REN replaces VOLKSWAGEN
        // instead of being appended to it.
        pencere.KeyPressQwerty(PhysicalKey.A, RawInputModifiers.Control);
        pencere.KeyTextInput("REN");
        Sec(arac.CbMarka, "RENAULT");
        // The series box enables once RENAULT's series arrive, while VOLKSWAGEN's are still held.
        // Selecting CLIO after the release shows that the late VOLKSWAGEN answer did not replace
        // the list.
        await Bekle(() => arac.CbSeri.IsEnabled, "seriler");
        await s.Birak();
        Sec(arac.CbSeri, "CLIO");
        await Bekle(() => arac.CbModel.IsEnabled, "modeller");
        Sec(arac.CbModel, "CLIO IV (BH_)");
        await Bekle(() => arac.CbMotor.IsEnabled, "motorlar");
        // The engine label joins the engine name with the motor code, fuel and horsepower from
        // /v1/arac-motor.
        Sec(arac.CbMotor, "1.5 dCi 90 (K9K 608 · Dizel · 90 HP)");
        await Bekle(() => arac.TxSayfa.Text == "Sayfa 1 / 2", "parçalar");
        Assert.Equal("Toplam 66 parça — çift tık ile detay", arac.TxToplam.Text);

        // Filtre çubuğu: kategori, marka ve kriter değeri listeyi sırayla daraltır.
        // "Filtreler"in parçaları geç gelirken "Fren Sistemi" seçilir: geciken cevap listeye karışmaz.
        var filtre = arac.Filtre;
        // Only the parts request with kategori_id=200 is held; the facet request is not. The brand
        // list therefore already shows MANN-FILTER for Filtreler while those parts are still
        // waiting.
        s.Beklet("/v1/arac-parca", "kategori_id=200");
        filtre.TbKategori.Flyout!.ShowAt(filtre.TbKategori);
        Tikla(filtre.PnKategoriListe, "Filtreler");
        await Bekle(() => s.Tutuluyor && MetinVar(filtre.PnMarkaListe, "MANN-FILTER"), "Filtreler süzgeci");
        filtre.TbKategori.Flyout!.ShowAt(filtre.TbKategori);
        Tikla(filtre.PnKategoriListe, "Fren Sistemi");
        await Bekle(() => arac.TxToplam.Text == "Toplam 18 parça — çift tık ile detay", "kategori süzgeci");
        await s.Birak();
        Assert.Equal("Toplam 18 parça — çift tık ile detay", arac.TxToplam.Text);
        Assert.Equal(18, Kartlar(arac.PnParcalar).Count);

        filtre.TbMarka.Flyout!.ShowAt(filtre.TbMarka);
        // On the server, the brand facet is built only from parts already narrowed to the chosen
        // category. A brand with no part in Fren Sistemi, such as SACHS here, is therefore absent.
        await Bekle(() => MetinVar(filtre.PnMarkaListe, "BOSCH") && !MetinVar(filtre.PnMarkaListe, "SACHS"), "kategoriye daralan markalar");
        Tikla(filtre.PnMarkaListe, "BOSCH");
        await Bekle(() => arac.TxToplam.Text == "Toplam 6 parça — çift tık ile detay", "marka süzgeci");
        Assert.All(Kartlar(arac.PnParcalar), k => Assert.Equal("BOSCH", k.Marka));

        filtre.TbKriter.Flyout!.ShowAt(filtre.TbKriter);
        // Each criterion's values sit inside its own Expander. Opening the Kalınlık expander
        // exposes the 17.5 mm entry so it can be clicked.
        filtre.PnKriterListe.Children.OfType<Expander>().First(e => e.Header is "Kalınlık").IsExpanded = true;
        Tikla(filtre.PnKriterListe, "17.5 mm");
        // The server keeps a part only if, for each chosen criterion, the part's value is among
        // the chosen values. Here that leaves 2 of the 6 BOSCH brake parts.
        await Bekle(() => arac.TxToplam.Text == "Toplam 2 parça — çift tık ile detay", "kriter süzgeci");
        Assert.Equal(["0 986 494 199", "0 986 494 526"], Kartlar(arac.PnParcalar).Select(k => k.No));
        Assert.Contains("Kalınlık: 17.5", Metinler(filtre.PnChipler));

        // Kategori süzgeci yüklenirken araç temizlenir: geciken süzgeç listeleri yeniden doldurmaz.
        s.Beklet("/v1/kriter-faseti", "ktype=100501");
        filtre.TbKategori.Flyout!.ShowAt(filtre.TbKategori);
        Tikla(filtre.PnKategoriListe, "Hepsi");
        await Bekle(() => s.Tutuluyor && arac.TxDurum.Text!.StartsWith("✓"), "Hepsi süzgeci");
        Bas(arac.BtnTemizle);
        await s.Birak();
        // After the release, the late facet answer must leave the brand list empty. The whole
        // picker must be back at its start: no brand selected, later boxes and the category button
        // disabled, and no cards.
        Assert.Empty(filtre.PnMarkaListe.Children);
        Assert.Null(arac.CbMarka.SelectedItem);
        Assert.False(arac.CbSeri.IsEnabled || arac.CbModel.IsEnabled || arac.CbMotor.IsEnabled);
        Assert.Empty(arac.PnParcalar.Children);
        Assert.False(filtre.TbKategori.IsEnabled);
        // "4 marka" matches the four brands listed at the start of the test.
        Assert.Equal("4 marka — birini seçin (tıkla veya yaz)", arac.TxDurum.Text);
        pencere.Close();
    }

    [AvaloniaFact]
    public async Task Audit_ayari_acikken_parca_listesinin_ustunde_bant()
    {
        const string not = "Denetim sürüyor: bu aracın parça listesi gözden geçiriliyor.";
        // Turns Audit on and sets its note through command-line configuration. The server returns
        // both in the meta of each VIN and parts answer.
        await using var s = await StandIn.Baslat("--Katalog:Audit:Calisiyor=true", "--Katalog:Audit:Not=" + not);
        var vin = new VinView();
        var pencere = Pencere(vin);
        vin.TxVin.Text = ClioVin;
        Bas(Dugme(vin, "🔍  Sorgula"));
        await Bekle(() => Kartlar(vin.PnParcalar).Count == 50, "parçalar");
        // The 51 children are the 50 cards plus the band at index 0. Kartlar skips the band
        // because it has fewer than three texts.
        Assert.Equal(51, vin.PnParcalar.Children.Count);
        Assert.Contains(not, Metinler(vin.PnParcalar.Children[0]));
        pencere.Close();
    }
}
