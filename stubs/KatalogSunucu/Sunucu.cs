// Katalog sunucusunun stand-in'i: ../shared/katalog-api.md sözleşmesindeki çağrılar, her cevap katalog.json'dan hesaplanır.
using System.Collections.Concurrent;
using System.Text.Json;

namespace KatalogSunucu;

public static class Sunucu
{
    /// <summary>Sunucuyu kurar; adres (Urls) ve Katalog:* ayarları appsettings.json'dan ya da
    /// komut satırından (--urls, --Katalog:Kota=…) gelir.</summary>
    public static WebApplication Olustur(string[] args)
    {
        var app = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
        }).Build();
        var kok = app.Environment.ContentRootPath;
        var katalog = Katalog.Yukle(Path.Combine(kok, "katalog.json"));
        var ayar = app.Configuration.GetSection("Katalog");
        var sayaclar = new ConcurrentDictionary<string, long>();
        var favoriler = new ConcurrentDictionary<string, List<(long Id, string? Aciklama)>>();

        static string Anahtar(HttpContext c) => c.Request.Headers["X-API-Key"].ToString();
        static IResult Sonuc(object? sonuc) => Results.Json(new { sonuc });
        static IResult Hata(int kod, string hata) => Results.Json(new { hata }, statusCode: kod);
        static string Metin(JsonElement govde, string ad) =>
            govde.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()!.Trim() : "";
        long Kalan(HttpContext c) => Math.Max(0, ayar.GetValue<long>("Kota") - sayaclar.GetValueOrDefault(Anahtar(c)));
        IResult ParcaIle(long id, Func<Parca, object> cevap) =>
            katalog.ParcaBul(id) is { } p ? Sonuc(cevap(p)) : Hata(404, "Parça bulunamadı.");

        // Katalog istekleri anahtar başına sayılır; oturum çağrıları ve durum sayılmaz.
        app.Use(async (c, sonraki) =>
        {
            var yol = c.Request.Path.Value ?? "";
            if (yol.StartsWith("/v1/") && !yol.StartsWith("/v1/exe/") && yol != "/v1/durum")
                sayaclar.AddOrUpdate(Anahtar(c), 1, (_, n) => n + 1);
            await sonraki();
        });

        // ---- Oturum ve hesap ----
        app.MapPost("/v1/exe/oturum-ac", () => Hata(401, "Geçersiz anahtar"));
        app.MapPost("/v1/exe/heartbeat", (HttpContext c) => Sonuc(new { kalan_istek = Kalan(c) }));
        app.MapGet("/v1/durum", (HttpContext c) =>
            Results.Json(new { kalan_istek = Kalan(c), saniyelik_limit = ayar.GetValue<int>("SaniyelikLimit") }));

        // ---- Parça arama ve detay ----
        IResult Arama(string kod, Func<Parca, IEnumerable<string>> numaralar)
        {
            var bulunan = katalog.Ara(kod, numaralar);
            return bulunan.Count == 0
                ? Hata(404, "Sonuç bulunamadı.")
                : Sonuc(bulunan.Select(p => new { id = p.Id, marka = katalog.MarkaAdi(p), parca_no = p.ParcaNo, ad = p.Ad, urun_tipi = p.UrunTipi }));
        }
        app.MapGet("/v1/ara", (string kod) => Arama(kod, p => [p.ParcaNo]));
        app.MapGet("/v1/oem", (string kod) => Arama(kod, p => p.Oem.Select(o => o.No)));

        app.MapGet("/v1/parca-detay", (long id) => ParcaIle(id, p =>
            new { marka = katalog.MarkaAdi(p), parca_no = p.ParcaNo, ad = p.Ad, durum_tr = p.Durum }));
        app.MapGet("/v1/parca-kriter", (long id) => ParcaIle(id, p => p.Kriterler.Select(k =>
        {
            var kriter = katalog.Kriterler.First(x => x.Id == k.Key);
            return new { baslik = kriter.Baslik, deger = k.Value, birim = kriter.Birim };
        })));
        app.MapGet("/v1/parca-oem", (long id) => ParcaIle(id, p => p.Oem.Select(o => new { oem_marka = o.Marka, oem_no = o.No })));
        app.MapGet("/v1/arac-uyumluluk", (long id) => ParcaIle(id, p => katalog.AracTipleri
            .Where(a => p.Araclar.Contains(a.Ktype))
            .Select(a => new { tam_ad = katalog.TamAd(a), motor_kodu = a.MotorKodu, guc_kw = a.GucKw, uretim_bas = a.UretimBas })));
        app.MapGet("/v1/parca-gorsel", (long id) => ParcaIle(id, p => p.Gorseller.Select(g => new { url = "/gorsel/" + g })));
        app.MapGet("/gorsel/{ad}", (string ad) =>
        {
            var dosya = Path.Combine(kok, "gorsel", Path.GetFileName(ad));
            return File.Exists(dosya) ? Results.File(dosya, "image/png") : Hata(404, "Görsel bulunamadı.");
        });
        app.MapGet("/v1/parca-set", (long id) => ParcaIle(id, p =>
        {
            var anaParcalar = katalog.Parcalar.Where(x => x.Aksesuar.Contains(p.Id)).ToList();
            var setler = katalog.Parcalar.Where(x => x.Set.Any(s => s.ParcaId == p.Id));
            return new
            {
                icindekiler = p.Set.Select(s => katalog.ParcaBul(s.ParcaId)!).Zip(p.Set, (ic, s) => new
                    { ic_parca_id = ic.Id, marka_adi = katalog.MarkaAdi(ic), ic_parca_no = ic.ParcaNo, ad = ic.Ad, ic_kriter = s.Kriter }),
                aksesuarlar = anaParcalar.Select(a => new
                    { ap_parca_id = a.Id, ap_marka_adi = katalog.MarkaAdi(a), ap_parca_no = a.ParcaNo, ap_ad = a.Ad }),
                kume = anaParcalar.SelectMany(a => a.Aksesuar).Where(x => x != p.Id).Distinct().Select(x => katalog.ParcaBul(x)!)
                    .Select(k => new { km_parca_id = k.Id, km_marka_adi = katalog.MarkaAdi(k), km_parca_no = k.ParcaNo, km_ad = k.Ad }),
                ustler = setler.Select(u => (u, cesit: "set")).Concat(anaParcalar.Select(u => (u, cesit: "aksesuar")))
                    .Select(x => new { ust_parca_id = x.u.Id, ust_marka_adi = katalog.MarkaAdi(x.u), ust_no = x.u.ParcaNo, ust_ad = x.u.Ad, x.cesit }),
            };
        }));
        app.MapGet("/v1/parca-muadil", (long id) => ParcaIle(id, p =>
        {
            var yeniler = p.Yeni is { } y ? [(katalog.ParcaBul(y)!, yon: "yeni")] : new List<(Parca, string yon)>();
            var eskiyenler = katalog.Parcalar.Where(x => x.Yeni == p.Id).Select(x => (x, yon: "eskiyen"));
            return yeniler.Concat(eskiyenler).Select(m => new
                { m.yon, hedef_marka = katalog.MarkaAdi(m.Item1), hedef_no = m.Item1.ParcaNo, hedef_parca_id = m.Item1.Id });
        }));
        app.MapGet("/v1/parca-not", (long id) => ParcaIle(id, p => p.Notlar.Select(n => new { tip = n.Tip, metin = n.Metin, onemli = n.Onemli })));
        app.MapGet("/v1/parca-aksesuar", (long id) => ParcaIle(id, p => p.Aksesuar.Select(x => katalog.ParcaBul(x)!)
            .Select(a => new { aks_parca_id = a.Id, aks_marka_adi = katalog.MarkaAdi(a), aks_parca_no = a.ParcaNo, ad = a.Ad })));
        app.MapGet("/v1/parca-ean", (long id) => ParcaIle(id, p => p.Ean));

        // ---- Favoriler, hata bildirimi, listeler ----
        app.MapPost("/v1/favori-ekle", (HttpContext c, JsonElement govde) =>
        {
            var id = govde.TryGetProperty("hedef_id", out var h) && h.ValueKind == JsonValueKind.Number ? h.GetInt64() : 0;
            if (katalog.ParcaBul(id) is null) return Hata(404, "Parça bulunamadı.");
            var liste = favoriler.GetOrAdd(Anahtar(c), _ => []);
            lock (liste)
            {
                if (liste.Any(f => f.Id == id)) return Hata(409, "Bu parça zaten favorilerinizde.");
                liste.Add((id, Metin(govde, "aciklama")));
            }
            return Sonuc(new { kayit_id = id });
        });
        app.MapGet("/v1/favori-liste", (HttpContext c) =>
        {
            var liste = favoriler.GetOrAdd(Anahtar(c), _ => []);
            lock (liste)
                return Sonuc(liste.Select(f => (f, p: katalog.ParcaBul(f.Id)!)).Select(x => new
                {
                    tur = "parca", kayit_id = x.f.Id, etiket = x.f.Aciklama,
                    bilgi = new { marka = katalog.MarkaAdi(x.p), parca_no = x.p.ParcaNo, ad = x.p.Ad },
                }).ToList());
        });
        app.MapPost("/v1/hata-bildir", (JsonElement govde) =>
        {
            var konu = Metin(govde, "konu");
            var aciklama = Metin(govde, "aciklama");
            if (konu == "" || aciklama == "") return Hata(400, "Konu ve açıklama gerekli.");
            var dizin = Path.Combine(kok, ayar["BildirimDizini"] ?? "hata-bildirimleri");
            Directory.CreateDirectory(dizin);
            var ad = $"{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}"[..24];
            File.WriteAllText(Path.Combine(dizin, ad + ".json"),
                JsonSerializer.Serialize(new { konu, aciklama, zaman = DateTime.Now }));
            var ekran = Metin(govde, "screenshotBase64");
            if (ekran != "") File.WriteAllBytes(Path.Combine(dizin, ad + ".png"), Convert.FromBase64String(ekran));
            return Sonuc(new { kayit = ad });
        });
        app.MapGet("/v1/marka-liste", () => Sonuc(katalog.ParcaMarkalari.Select(m => new
            { id = m.Id, ad = m.Ad, tr_satis = m.TrSatis, parca_sayisi = katalog.Parcalar.Count(p => p.MarkaId == m.Id) })));
        app.MapGet("/v1/tr-kategori", () => Sonuc(katalog.Kategoriler.Select(k => new { ad = k.Ad })));

        // ---- Araçlar ----
        object Meta() => new { audit = new { calisiyor = ayar.GetValue<bool>("Audit:Calisiyor"), not = ayar["Audit:Not"] ?? "" } };
        app.MapGet("/v1/vin", (string sasi) =>
        {
            var vin = sasi.Trim().ToUpperInvariant();
            if (!Katalog.VinGecerli(vin))
                return Hata(400, "Geçersiz VIN: 17 karakter, A–Z ve 0–9 (I, O, Q hariç) olmalı.");
            var araclar = katalog.VinEslesen(vin).Select(a => new
            {
                ktype = a.Ktype, arac_tip = a.Tip, arac_adi = $"{katalog.Model(a).Ad} {a.Ad}", tam_ad = katalog.TamAd(a),
                marka_ad = katalog.AracMarkaAdi(a), model_ad = katalog.Model(a).Ad, motor_kodu = a.MotorKodu, yakit = a.Yakit,
                kasa_tipi = a.KasaTipi, guc_kw = a.GucKw, guc_hp = a.GucHp, hacim_cc = a.HacimCc,
                uretim_bas = a.UretimBas, uretim_bit = a.UretimBit,
            }).ToList();
            return Results.Json(new { sonuc = new { araclar, toplam = araclar.Count }, meta = Meta() });
        });
        app.MapGet("/v1/arac-marka", () => Sonuc(katalog.AracMarkalari
            .Where(m => katalog.AracModelleri.Any(x => x.MarkaId == m.Id)).Select(m => new { id = m.Id, ad = m.Ad })));
        app.MapGet("/v1/arac-seri", (long marka) => Sonuc(katalog.AracModelleri
            .Where(m => m.MarkaId == marka).Select(m => m.Seri).Distinct().Select(seri => new { seri })));
        app.MapGet("/v1/arac-model", (long marka, string seri) => Sonuc(katalog.AracModelleri
            .Where(m => m.MarkaId == marka && m.Seri == seri).Select(m => new { id = m.Id, ad = m.Ad })));
        app.MapGet("/v1/arac-motor", (long model) => Sonuc(katalog.AracTipleri.Where(a => a.ModelId == model).Select(a => new
            { tip = a.Tip, ktype = a.Ktype, ad = a.Ad, motor_kodu = a.MotorKodu, yakit = a.Yakit, guc_hp = a.GucHp })));

        // Fasetler: kategoriler aracın bütün parçalarından; markalar ve kriterler verilen kategoriye daraltılmış.
        app.MapGet("/v1/kriter-faseti", (string tip, long ktype, int? kategori_id) =>
        {
            var parcalar = katalog.AracParcalari(tip, ktype);
            var dar = parcalar.Where(p => kategori_id is null || p.KategoriId == kategori_id).ToList();
            return Sonuc(new
            {
                kategoriler = parcalar.GroupBy(p => p.KategoriId).Select(g => new
                    { node_id = g.Key, ad = katalog.Kategoriler.First(k => k.Id == g.Key).Ad, adet = g.Count() }),
                markalar = dar.GroupBy(p => p.MarkaId).Select(g => new
                    { marka_id = g.Key, marka_adi = katalog.MarkaAdi(g.First()), adet = g.Count() }).OrderBy(m => m.marka_adi),
                kriterler = dar.SelectMany(p => p.Kriterler).GroupBy(k => k.Key).Select(g =>
                {
                    var kriter = katalog.Kriterler.First(k => k.Id == g.Key);
                    return new
                    {
                        kriter_id = g.Key, baslik = kriter.Baslik, birim = kriter.Birim,
                        degerler = g.GroupBy(k => k.Value).Select(d => new { deger = d.Key, adet = d.Count() }),
                    };
                }),
                toplam_parca = dar.Count,
            });
        });

        // Aracın parçaları: kategori, markalar (herhangi biri), kriter değerleri (aynı kriterde herhangi biri,
        // farklı kriterlerde hepsi) ve q birlikte uygulanır; s 1'den başlayan sayfa.
        app.MapGet("/v1/arac-parca", (HttpContext c, string tip, long ktype, int? limit, int? s, int? kategori_id, string? q) =>
        {
            var sorgu = c.Request.Query;
            var markalar = sorgu["marka_id[]"].Select(m => long.Parse(m!)).ToHashSet();
            var kriterler = sorgu["kriter[]"].Select(k => k!.Split(':', 2))
                .GroupBy(k => int.Parse(k[0]), k => k[1]).ToList();
            bool Icerir(string alan) => alan.Contains(q!.Trim(), StringComparison.OrdinalIgnoreCase);
            var uyan = katalog.AracParcalari(tip, ktype).Where(p =>
                (kategori_id is null || p.KategoriId == kategori_id)
                && (markalar.Count == 0 || markalar.Contains(p.MarkaId))
                && kriterler.All(g => p.Kriterler.TryGetValue(g.Key, out var d) && g.Contains(d))
                && (string.IsNullOrWhiteSpace(q) || Icerir(p.ParcaNo) || Icerir(katalog.MarkaAdi(p)) || Icerir(p.Ad))).ToList();
            int boy = Math.Max(1, limit ?? 50), sayfa = Math.Max(1, s ?? 1);
            int sayfaSayisi = Math.Max(1, (uyan.Count + boy - 1) / boy);
            return Results.Json(new
            {
                sonuc = new
                {
                    parcalar = uyan.Skip((sayfa - 1) * boy).Take(boy).Select(p => new
                        { id = p.Id, marka_adi = katalog.MarkaAdi(p), parca_no = p.ParcaNo, ad = p.Ad, urun_tipi = p.UrunTipi }),
                    toplam = uyan.Count, sayfa, sayfa_sayisi = sayfaSayisi, sonraki_var = sayfa < sayfaSayisi,
                },
                meta = Meta(),
            });
        });

        return app;
    }
}
