/*
 * Runs self-update through Velopack against a fixed web package feed, sharing one lazily created
 * UpdateManager across all methods. KontrolEtAsync wraps a pending release together with the
 * caller's criticality flag and notes. It returns null when the app is not installed, is up to
 * date, or hits any error. The returned Info is then passed to IndirAsync and
 * UygulaVeYenidenBaslat, in that order. OnceSessizGuncelle performs the same check, download and
 * apply steps synchronously, blocking the caller until the download ends.
 */
using Velopack;
using Velopack.Sources;

namespace JalmeTor.KatalogExe.Services;

public sealed class GuncellemeBilgi
{
    public bool KritikMi { get; init; }
    public UpdateInfo Info { get; init; } = null!;
    public string MevcutSurum { get; init; } = "";
    public string YeniSurum { get; init; } = "";
    public List<string> Notlar { get; init; } = new();
}

/// <summary>
/// Kendi kendine guncelleme: Velopack ile sunucudaki paket deposundan kontrol et,
/// indir, uygula ve yeniden baslat.
/// </summary>
public static class Guncelleyici
{
    const string BaseUrl = "https://katalog.jalmetor.com/depo/program/velopack/";

    static UpdateManager? _mgr;

    static UpdateManager Mgr()
    {
        if (_mgr is null)
            _mgr = new UpdateManager(new SimpleWebSource(BaseUrl));
        return _mgr;
    }

    public static bool KuruluMu => Mgr().IsInstalled;

    public static async Task<GuncellemeBilgi?> KontrolEtAsync(bool kritikMi, List<string> notlar)
    {
        try
        {
            // A copy not installed through Velopack reports IsInstalled false, so no update check
            // is made.
            if (!Mgr().IsInstalled) return null;
            var info = await Mgr().CheckForUpdatesAsync();
            if (info is null) return null;
            return new GuncellemeBilgi
            {
                MevcutSurum = ApiClient.ExeSurum,
                YeniSurum = info.TargetFullRelease.Version.ToString(),
                KritikMi = kritikMi,
                Notlar = notlar,
                Info = info,
            };
        }
        catch { return null; }
    }

    /// <summary>
    /// Velopack reports download progress to ilerleme as an integer percentage.
    /// </summary>
    public static Task IndirAsync(UpdateInfo info, Action<int> ilerleme) =>
        Mgr().DownloadUpdatesAsync(info, ilerleme);

    public static void UygulaVeYenidenBaslat(UpdateInfo info)
    {
        Mgr().ApplyUpdatesAndRestart(info);
    }

    /// <summary>Baslangicta sessizce kontrol et; guncelleme varsa indir, uygula ve yeniden baslat.</summary>
    public static void OnceSessizGuncelle()
    {
        try
        {
            if (!Mgr().IsInstalled) return;
            var info = Mgr().CheckForUpdatesAsync().GetAwaiter().GetResult();
            if (info is null) return;
            Mgr().DownloadUpdatesAsync(info).GetAwaiter().GetResult();
            // ApplyUpdatesAndRestart exits this process to apply the update, so on success nothing
            // after this line runs.
            Mgr().ApplyUpdatesAndRestart(info);
        }
        catch { }
    }
}
