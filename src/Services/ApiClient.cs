/*
 * Wraps a single HttpClient for the catalog API. Every request carries the API key, and once a
 * session is open it also carries the session token. Olustur replaces the shared Instance, and
 * OturumAcAsync must succeed before the token header is sent. Responses are parsed as JSON and
 * returned as detached JsonElement clones. Non-success status codes become ApiHata, carrying the
 * status code and the server's 'hata' text when present. The login reply also records update
 * metadata on the instance.
 */
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace JalmeTor.KatalogExe.Services;

/// <summary>
/// katalog.jalmetor.com API istemcisi — X-API-Key auth +
/// /v1/exe/oturum-ac yaniti ile alinan X-Oturum-Token.
/// </summary>
public sealed class ApiClient : IDisposable
{
    /// <summary>Sunucu adresi: KATALOG_API ortam değişkeni, yoksa katalog.jalmetor.com.</summary>
    public static string BaseUrl => Environment.GetEnvironmentVariable("KATALOG_API") ?? "https://katalog.jalmetor.com";
    /// <summary>
    /// Created once per instance with the pinning handler and released by Dispose.
    /// </summary>
    readonly HttpClient _http;

    /// <summary>TLS pinning — sadece bu pin'ler kabul edilir.</summary>
    static readonly string[] SpkiPins =
    [
        "OF4tC3k7g27J4LxGjeZL9HJEpDZzUOU4v95SlQpYCo8=",
        "o2Qk9p5gyGF6PpTfRpzarg2E08MviGTS4wRq75z/Z44=",
        "BsWPewtWNt2CDJx2VW6nIMDHKtR9aCfrakNyPD5MrC8=",
    ];

    public static ApiClient? Instance { get; private set; }
    public static void Olustur(string apiKey) => Instance = new ApiClient(apiKey);

    /// <summary>
    /// Takes the informational version and drops any '+' suffix, so '1.4.2+abc123' becomes '1.4.2'.
    /// Falls back to '0.0.0' when the attribute is missing. The value is sent in the User-Agent and
    /// in the login body.
    /// </summary>
    public static readonly string ExeSurum =
        Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion?.Split('+')[0] ?? "0.0.0";

    public string ApiKey { get; }

    /// <summary>Son giriste alinan X-Oturum-Token.</summary>
    public string? OturumToken { get; private set; }
    public long OturumId { get; private set; }

    /// <summary>Son giris cevabi: guncelleme bilgisi.</summary>
    public string? SonSurum { get; private set; }
    public bool GuncellemeVar { get; private set; }
    public bool KritikMi { get; private set; }
    public List<string>? Degisiklikler { get; private set; }

    ApiClient(string apiKey)
    {
        ApiKey = apiKey;
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = Pinle,
            AutomaticDecompression = System.Net.DecompressionMethods.All,
        };
        _http = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(30) };
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("KatalogExe/" + ExeSurum);
    }

    /// <summary>
    /// Accepts a server certificate only when the base64 SHA-256 of its leaf SubjectPublicKeyInfo
    /// appears in SpkiPins. A missing certificate or a name mismatch is rejected before hashing.
    /// Once the pin matches, the certificate passes with no errors or with chain errors alone.
    /// Errors are compared by equality, so a combined value such as name mismatch plus chain errors
    /// falls through to the final check and is rejected.
    /// </summary>
    static bool Pinle(HttpRequestMessage req, X509Certificate2? cert, X509Chain? chain, System.Net.Security.SslPolicyErrors errors)
    {
        if (cert is null) return false;
        if (errors == System.Net.Security.SslPolicyErrors.RemoteCertificateNotAvailable) return false;
        if (errors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) return false;
        var leafSpki = Convert.ToBase64String(SHA256.HashData(cert.PublicKey.ExportSubjectPublicKeyInfo()));
        if (Array.IndexOf(SpkiPins, leafSpki) < 0) return false;
        return errors == System.Net.Security.SslPolicyErrors.None
            || errors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;
    }

    private HttpRequestMessage YeniIstek(HttpMethod m, string yol)
    {
        var req = new HttpRequestMessage(m, yol);
        req.Headers.Add("X-API-Key", ApiKey);
        // The token header is added only after a successful login; OturumKapatAsync clears it
        // again.
        if (OturumToken is not null) req.Headers.Add("X-Oturum-Token", OturumToken);
        return req;
    }

    private async Task<JsonElement> IstekGonder(HttpRequestMessage req, CancellationToken ct = default)
    {
        using var yanit = await _http.SendAsync(req, ct);
        var metin = await yanit.Content.ReadAsStringAsync(ct);
        if (!yanit.IsSuccessStatusCode)
        {
            string hata;
            try
            {
                using var d = JsonDocument.Parse(metin);
                // Uses the JSON 'hata' string as the message when it exists. If the body is not
                // JSON, lacks that property, or holds a non-string value, the raw body text is
                // used instead.
                hata = d.RootElement.TryGetProperty("hata", out var h) ? h.GetString() ?? metin : metin;
            }
            catch { hata = metin; }
            throw new ApiHata((int)yanit.StatusCode, hata);
        }
        // A success body that is empty or not JSON throws JsonException here rather than ApiHata.
        using var doc = JsonDocument.Parse(metin);
        // Clone copies the element out of the document so it stays valid after doc is disposed
        // when the method ends.
        return doc.RootElement.Clone();
    }

    public async Task<JsonElement> GetAsync(string yol, CancellationToken ct = default) =>
        await IstekGonder(YeniIstek(HttpMethod.Get, yol), ct);

    public async Task<JsonElement> PostJsonAsync(string yol, object? govde, CancellationToken ct = default)
    {
        var req = YeniIstek(HttpMethod.Post, yol);
        req.Content = JsonContent.Create(govde);
        return await IstekGonder(req, ct);
    }

    public async Task<JsonElement> DeleteAsync(string yol, CancellationToken ct = default) =>
        await IstekGonder(YeniIstek(HttpMethod.Delete, yol), ct);

    /// <summary>Kullanici giris — /v1/exe/oturum-ac. Donus: { durum = ok|cakisma|hata,
    /// oturumId?, token?, mevcut?: { ip, pc_adi, acilma, hwid_son }, mesaj? }</summary>
    public async Task<OturumAcSonuc> OturumAcAsync(bool zorla = false, CancellationToken ct = default)
    {
        // Identifies the machine by HWID, host name and OS string; zorla is passed through
        // unchanged for the server to interpret.
        var govde = new
        {
            hwid = Hwid.Hesapla(),
            exeSurum = ExeSurum,
            pcAdi = Hwid.PcAdi(),
            windows = Hwid.WindowsSurum(),
            zorla,
        };
        var json = await PostJsonAsync("/v1/exe/oturum-ac", govde, ct);
        // Reply fields are read from the nested 'sonuc' object. A missing 'sonuc', 'durum',
        // 'oturum_id' or 'oturum_token' throws KeyNotFoundException.
        var sonuc = json.GetProperty("sonuc");
        var durum = sonuc.GetProperty("durum").GetString() ?? "hata";
        if (durum == "ok")
        {
            OturumId = sonuc.GetProperty("oturum_id").GetInt64();
            OturumToken = sonuc.GetProperty("oturum_token").GetString();
            string? sonSurum = sonuc.TryGetProperty("son_exe_surum", out var ss) ? ss.GetString() : null;
            // Optional flags default to false when they are absent.
            bool gVar = sonuc.TryGetProperty("guncelleme_var", out var gv) && gv.GetBoolean();
            bool kritik = sonuc.TryGetProperty("kritik_mi", out var k) && k.GetBoolean();
            List<string>? degs = null;
            if (sonuc.TryGetProperty("degisiklikler", out var d) && d.ValueKind == JsonValueKind.Array)
            {
                degs = new List<string>();
                // Null or blank entries in the change list are skipped.
                foreach (var e in d.EnumerateArray()) { var t = e.GetString(); if (!string.IsNullOrWhiteSpace(t)) degs.Add(t); }
            }
            // These fields are overwritten only on 'ok', so a conflict or error keeps the values
            // from the previous successful login.
            SonSurum = sonSurum; GuncellemeVar = gVar; KritikMi = kritik; Degisiklikler = degs;
            return new OturumAcSonuc("ok", OturumId, OturumToken, null, null, sonSurum, gVar, kritik, degs);
        }
        if (durum == "cakisma")
        {
            // On conflict no token is stored. The other session's details come back as a
            // dictionary with null for any missing field, while 'mesaj' is required.
            var mevcut = sonuc.GetProperty("mevcut_oturum");
            return new OturumAcSonuc("cakisma", 0, null,
                sonuc.GetProperty("mesaj").GetString(),
                new Dictionary<string, string?>
                {
                    ["ip"] = mevcut.TryGetProperty("ip", out var ip) ? ip.GetString() : null,
                    ["pc_adi"] = mevcut.TryGetProperty("pc_adi", out var p) ? p.GetString() : null,
                    ["acilma"] = mevcut.TryGetProperty("acilma", out var a) ? a.GetString() : null,
                    ["hwid_son"] = mevcut.TryGetProperty("hwid_son", out var h) ? h.GetString() : null,
                });
        }
        // Any other durum, including the 'hata' fallback from a null durum, yields a generic error
        // result.
        return new OturumAcSonuc("hata", 0, null, "Bilinmeyen durum", null);
    }

    public async Task<JsonElement> HeartbeatAsync(CancellationToken ct = default) =>
        await PostJsonAsync("/v1/exe/heartbeat", new { }, ct);

    public async Task OturumKapatAsync(CancellationToken ct = default)
    {
        if (OturumToken is null) return;
        try { await PostJsonAsync("/v1/exe/oturum-kapat", new { }, ct); }
        catch { /* sessiz */ }
        // Token and id are cleared even when the server call fails, so later requests go out
        // without the session header.
        OturumToken = null; OturumId = 0;
    }

    /// <summary>Senkron kapat — en fazla 5 sn bekler, hatalari yutar.</summary>
    public void OturumKapatSync()
    {
        if (OturumToken is null) return;
        // If the 5-second wait times out, this returns while the close call continues in the
        // background. The token is cleared only when that call finishes.
        try { OturumKapatAsync(CancellationToken.None).Wait(TimeSpan.FromSeconds(5)); }
        catch { /* sessiz */ }
    }

    public record OturumAcSonuc(
        string Durum,
        long OturumId,
        string? Token,
        string? Mesaj,
        Dictionary<string, string?>? Mevcut,
        string? SonSurum = null,
        bool GuncellemeVar = false,
        bool KritikMi = false,
        List<string>? Degisiklikler = null);

    public void Dispose() => _http.Dispose();
}

/// <summary>
/// Carries the HTTP status code alongside the server message raised by IstekGonder.
/// </summary>
public sealed class ApiHata : Exception
{
    public int HttpKod { get; }
    public ApiHata(int kod, string mesaj) : base(mesaj) { HttpKod = kod; }
}
