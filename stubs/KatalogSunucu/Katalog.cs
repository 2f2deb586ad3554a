// Katalog sunucusunun stand-in'i: katalog.json verisi ve ondan hesaplanan arama, VIN ve faset sorguları.
using System.Text.Json;
using System.Text.RegularExpressions;

namespace KatalogSunucu;

public sealed class ParcaMarka { public long Id { get; init; } public string Ad { get; init; } = ""; public bool TrSatis { get; init; } }
public sealed class Kategori { public int Id { get; init; } public string Ad { get; init; } = ""; }
public sealed class Kriter { public int Id { get; init; } public string Baslik { get; init; } = ""; public string Birim { get; init; } = ""; }
public sealed class AracMarka { public long Id { get; init; } public string Ad { get; init; } = ""; }
public sealed class AracModel { public long Id { get; init; } public long MarkaId { get; init; } public string Seri { get; init; } = ""; public string Ad { get; init; } = ""; }
public sealed class Oem { public string Marka { get; init; } = ""; public string No { get; init; } = ""; }
public sealed class ParcaNotu { public string Tip { get; init; } = ""; public string Metin { get; init; } = ""; public int Onemli { get; init; } }
public sealed class SetIcerik { public long ParcaId { get; init; } public string Kriter { get; init; } = ""; }

public sealed class AracTipi
{
    public long Ktype { get; init; }
    public string Tip { get; init; } = "";
    public long ModelId { get; init; }
    public string Ad { get; init; } = "";
    public string MotorKodu { get; init; } = "";
    public string Yakit { get; init; } = "";
    public string KasaTipi { get; init; } = "";
    public int GucKw { get; init; }
    public int GucHp { get; init; }
    public int HacimCc { get; init; }
    public string UretimBas { get; init; } = "";
    public string? UretimBit { get; init; }
    /// <summary>VIN kalıpları: VIN'in ilk karakterleri, '?' herhangi bir karakter.</summary>
    public List<string> Vin { get; init; } = [];
}

public sealed class Parca
{
    public long Id { get; init; }
    public long MarkaId { get; init; }
    public string ParcaNo { get; init; } = "";
    public string Ad { get; init; } = "";
    public string UrunTipi { get; init; } = "";
    public string Durum { get; init; } = "";
    public int KategoriId { get; init; }
    public Dictionary<int, string> Kriterler { get; init; } = [];
    public List<Oem> Oem { get; init; } = [];
    public List<string> Ean { get; init; } = [];
    public List<string> Gorseller { get; init; } = [];
    public List<ParcaNotu> Notlar { get; init; } = [];
    /// <summary>Set ise içindekiler (tek yönlü; üst setler sorguda bulunur).</summary>
    public List<SetIcerik> Set { get; init; } = [];
    /// <summary>Bu parçanın aksesuarları (tek yönlü).</summary>
    public List<long> Aksesuar { get; init; } = [];
    /// <summary>Yerine geçen yeni parça (bu parça eskiyen).</summary>
    public long? Yeni { get; init; }
    /// <summary>Uyduğu araç tiplerinin ktype'ları.</summary>
    public List<long> Araclar { get; init; } = [];
}

public sealed class Katalog
{
    public List<ParcaMarka> ParcaMarkalari { get; init; } = [];
    public List<Kategori> Kategoriler { get; init; } = [];
    public List<Kriter> Kriterler { get; init; } = [];
    public List<AracMarka> AracMarkalari { get; init; } = [];
    public List<AracModel> AracModelleri { get; init; } = [];
    public List<AracTipi> AracTipleri { get; init; } = [];
    public List<Parca> Parcalar { get; init; } = [];

    public static Katalog Yukle(string dosya) =>
        JsonSerializer.Deserialize<Katalog>(File.ReadAllText(dosya),
            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower })!;

    public Parca? ParcaBul(long id) => Parcalar.FirstOrDefault(p => p.Id == id);
    public string MarkaAdi(Parca p) => ParcaMarkalari.First(m => m.Id == p.MarkaId).Ad;
    public AracModel Model(AracTipi a) => AracModelleri.First(m => m.Id == a.ModelId);
    public string AracMarkaAdi(AracTipi a) => AracMarkalari.First(m => m.Id == Model(a).MarkaId).Ad;
    public string TamAd(AracTipi a) => $"{AracMarkaAdi(a)} {Model(a).Ad} {a.Ad}";

    // ---- Parça / OEM arama ----

    /// <summary>Numara karşılaştırması: boşluk, nokta, tire ve eğik çizgi atılır, büyük harfe çevrilir.</summary>
    static string Sade(string s) => Regex.Replace(s, @"[\s./-]", "").ToUpperInvariant();

    /// <summary>Sorgudaki bir kelime parça markasıysa aramayı o markaya daraltır; kalan kısım
    /// parçanın numaralarından (parça no ya da OEM no) birinin içinde geçmelidir.</summary>
    public List<Parca> Ara(string kod, Func<Parca, IEnumerable<string>> numaralar)
    {
        var metin = kod.Trim().ToUpperInvariant();
        ParcaMarka? marka = null;
        foreach (var m in ParcaMarkalari.OrderByDescending(m => m.Ad.Length))
        {
            var kelime = new Regex($@"(?<!\S){Regex.Escape(m.Ad.ToUpperInvariant())}(?!\S)");
            if (!kelime.IsMatch(metin)) continue;
            marka = m;
            metin = kelime.Replace(metin, " ");
            break;
        }
        var aranan = Sade(metin);
        return Parcalar.Where(p => (marka is null || p.MarkaId == marka.Id)
            && numaralar(p).Any(n => Sade(n).Contains(aranan))).ToList();
    }

    // ---- VIN ----

    /// <summary>Model yılı kodları (10. karakter): A = 1980/2010 … 9 = 2009/2039.</summary>
    const string YilKodlari = "ABCDEFGHJKLMNPRSTVWXY123456789";

    public static bool VinGecerli(string vin) => Regex.IsMatch(vin, "^[A-HJ-NPR-Z0-9]{17}$");

    public List<AracTipi> VinEslesen(string vin)
    {
        int i = YilKodlari.IndexOf(vin[9]);
        if (i < 0) return [];
        return AracTipleri.Where(a => a.Vin.Any(k => KalipUyar(vin, k))
            && (Uretimde(a, 1980 + i) || Uretimde(a, 2010 + i))).ToList();
    }

    static bool KalipUyar(string vin, string kalip) =>
        kalip.Length <= vin.Length && kalip.Select((c, j) => c == '?' || c == vin[j]).All(x => x);

    static bool Uretimde(AracTipi a, int yil) =>
        int.Parse(a.UretimBas[..4]) <= yil && yil <= (a.UretimBit is { } bit ? int.Parse(bit[..4]) : DateTime.Now.Year + 1);

    // ---- Araç parçaları ----

    public List<Parca> AracParcalari(string tip, long ktype) =>
        AracTipleri.Any(a => a.Tip == tip && a.Ktype == ktype)
            ? Parcalar.Where(p => p.Araclar.Contains(ktype)).ToList()
            : [];
}
