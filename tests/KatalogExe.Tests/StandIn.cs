using JalmeTor.KatalogExe.Services;
using KatalogSunucu;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace JalmeTor.KatalogExe.Tests;

/// <summary>Katalog sunucusunun stand-in'i, testin kendisinin başlattığı boş bir loopback portunda.
/// Lisans kontrolünün arkasından başlar: GirisVM'nin başarılı girişten sonra yaptığı gibi
/// KATALOG_API stand-in'e çevrilir ve ApiClient.Olustur(anahtar) çağrılır.</summary>
public sealed class StandIn : IAsyncDisposable
{
    readonly WebApplication _app;
    /// <summary>
    /// Continuations run asynchronously, so SetResult in Birak does not run the held request's
    /// pipeline inline on the test's thread.
    /// </summary>
    TaskCompletionSource _birak = new(TaskCreationOptions.RunContinuationsAsynchronously);
    (string Yol, string Sorgu)? _tutulacak;
    /// <summary>
    /// Set only after the held request has gone through the rest of the pipeline.
    /// </summary>
    bool _yanitlandi;
    public string Anahtar { get; } = "kt_" + Guid.NewGuid().ToString("N")[..16];
    public string BildirimDizini { get; } = Directory.CreateTempSubdirectory("katalog-bildirim-").FullName;

    StandIn(params string[] ayarlar)
    {
        // Port 0 lets the OS pick a free port; the real address is read from Urls after start.
        _app = Sunucu.Olustur(["--urls", "http://127.0.0.1:0", "--Katalog:BildirimDizini=" + BildirimDizini,
            "--Logging:LogLevel:Microsoft.Hosting.Lifetime=Warning", .. ayarlar]);
        _app.Use(async (c, sonraki) =>
        {
            // The path must match exactly; the query needs only to contain the given part.
            if (_tutulacak is not { } t || c.Request.Path != t.Yol || !c.Request.QueryString.ToString().Contains(t.Sorgu))
            {
                await sonraki();
                return;
            }
            // Cleared at once, so only the first matching request is held and later ones pass
            // straight through.
            _tutulacak = null;
            Tutuluyor = true;
            await _birak.Task;
            await sonraki();
            _yanitlandi = true;
        });
    }

    public bool Tutuluyor { get; private set; }

    /// <summary>Yolu ve sorgusu uyan ilk isteği Birak() çağrılana dek sunucuda bekletir: yavaş bir cevap.</summary>
    public void Beklet(string yol, string sorguParcasi)
    {
        // A TaskCompletionSource completes only once, so each Beklet needs a new one.
        _birak = new(TaskCreationOptions.RunContinuationsAsynchronously);
        Tutuluyor = _yanitlandi = false;
        _tutulacak = (yol, sorguParcasi);
    }

    /// <summary>Bekletilen isteği cevaplatır ve geciken cevabın istemcide işlenmesine zaman tanır.</summary>
    public async Task Birak()
    {
        _birak.SetResult();
        await Yardimci.Bekle(() => _yanitlandi, "geciken cevap");
        // After the reply, a further 300 ms in which Bekle keeps running UI jobs so the client
        // handles it.
        var son = DateTime.UtcNow.AddMilliseconds(300);
        await Yardimci.Bekle(() => DateTime.UtcNow > son);
    }

    /// <summary>Ayarlar sunucunun yapılandırmasıdır: "--Katalog:Kota=800" gibi.</summary>
    public static async Task<StandIn> Baslat(params string[] ayarlar)
    {
        var s = new StandIn(ayarlar);
        await s._app.StartAsync();
        // KATALOG_API is set before ApiClient.Olustur, the same order GirisVM uses after login.
        Environment.SetEnvironmentVariable("KATALOG_API", s._app.Urls.First());
        ApiClient.Olustur(s.Anahtar);
        return s;
    }

    /// <summary>
    /// The environment variable and ApiClient.Instance are left in place; the next Baslat replaces
    /// them.
    /// </summary>
    public ValueTask DisposeAsync() => _app.DisposeAsync();
}
