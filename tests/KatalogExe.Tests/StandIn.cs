using JalmeTor.KatalogExe.Services;
using KatalogSunucu;
using Microsoft.AspNetCore.Builder;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Katalog sunucusunun stand-in'i, testin kendisinin başlattığı boş bir loopback portunda.
/// Lisans kontrolünün arkasından başlar: GirisVM'nin başarılı girişten sonra yaptığı gibi
/// KATALOG_API stand-in'e çevrilir ve ApiClient.Olustur(anahtar) çağrılır.</summary>
public sealed class StandIn : IAsyncDisposable
{
    readonly WebApplication _app;
    public string Anahtar { get; } = "kt_" + Guid.NewGuid().ToString("N")[..16];
    public string BildirimDizini { get; } = Directory.CreateTempSubdirectory("katalog-bildirim-").FullName;

    StandIn(params string[] ayarlar)
    {
        _app = Sunucu.Olustur(["--urls", "http://127.0.0.1:0", "--Katalog:BildirimDizini=" + BildirimDizini,
            "--Logging:LogLevel:Microsoft.Hosting.Lifetime=Warning", .. ayarlar]);
    }

    /// <summary>Ayarlar sunucunun yapılandırmasıdır: "--Katalog:Kota=800" gibi.</summary>
    public static async Task<StandIn> Baslat(params string[] ayarlar)
    {
        var s = new StandIn(ayarlar);
        await s._app.StartAsync();
        Environment.SetEnvironmentVariable("KATALOG_API", s._app.Urls.First());
        ApiClient.Olustur(s.Anahtar);
        return s;
    }

    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
