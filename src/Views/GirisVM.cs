/*
 * View model for a login window: it trims the entered API key, opens a session through ApiClient
 * and, on success, shows the main window and closes the login window. A "cakisma" status means a
 * session is open elsewhere; the user is asked to confirm and the session is opened again with the
 * flag set to true. Outcomes are reported through the bound Durum text and DurumRenk colour.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

public partial class GirisVM : ObservableObject
{
    /// <summary>
    /// the login window, used as the dialog owner and closed after a successful login
    /// </summary>
    private readonly GirisWindow _p;
    [ObservableProperty] private string _anahtar = "";
    [ObservableProperty] private bool _hatirla = true;
    [ObservableProperty] private string _durum = "";
    [ObservableProperty] private IBrush _durumRenk = Brushes.Gray;

    public GirisVM(GirisWindow p)
    {
        _p = p;
        // kayitli anahtar varsa otomatik doldur
        string? kayitli = AnahtarDepo.Oku();
        if (kayitli != null) Anahtar = kayitli;
    }

    public async Task GirisAsync()
    {
        // trimming means a key made only of spaces counts as empty and stops here before any
        // request
        string k = (Anahtar ?? "").Trim();
        if (string.IsNullOrEmpty(k)) { Durum = "API anahtarını girin."; DurumRenk = Brushes.OrangeRed; return; }
        Durum = "Bağlanıyor..."; DurumRenk = Brushes.Gray;
        try
        {
            // the client is built from the key before ApiClient.Instance is used
            ApiClient.Olustur(k);
            var s = await ApiClient.Instance.OturumAcAsync(false);
            if (s.Durum == "ok")
            {
                // when Hatirla is off, any stored key is removed so it is not prefilled next time
                if (Hatirla) AnahtarDepo.Kaydet(k); else AnahtarDepo.Sil();
                // the main window is created and the login window closed on the UI thread
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    new AnaWindow().Show();
                    _p.Close();
                });
                return;
            }
            if (s.Durum == "cakisma")
            {
                // baska PC'de acik oturum varsa onay sor, zorla ac
                var mv = s.Mevcut; string Rq(string kk)=> mv.TryGetValue(kk, out var v)? (v??"?") : "?";
                string bilgi = $"Bu anahtar başka bir bilgisayarda açık:\n\n" +
                    $"PC: {Rq("pc_adi")}\nIP: {Rq("ip")}\nAçılış: {Rq("acilma")}\n\n" +
                    "Buradan açmak için eskisi kapatılacak. Devam?";
                if (await MesajKutu.OnayAsync(_p, "Oturum Çakışması", bilgi))
                {
                    // true requests forced opening, after the user has agreed to close the other
                    // session
                    var s2 = await ApiClient.Instance.OturumAcAsync(true);
                    if (s2.Durum == "ok")
                    {
                        if (Hatirla) AnahtarDepo.Kaydet(k);
                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            new AnaWindow().Show();
                            _p.Close();
                        });
                        return;
                    }
                    Durum = "Zorla açma başarısız: " + (s2.Mesaj ?? "bilinmiyor"); DurumRenk = Brushes.OrangeRed;
                }
                else { Durum = "Giriş iptal edildi"; DurumRenk = Brushes.Gray; }
                return;
            }
            // any status other than ok or cakisma shows the server message or a default
            Durum = s.Mesaj ?? "Oturum açılamadı"; DurumRenk = Brushes.OrangeRed;
        }
        catch (ApiHata ex)
        {
            // for example, code 500 with message "x" gives "Hata (500): x"
            string dd = ex.HttpKod switch
            {
                401 => "Geçersiz anahtar. Panelden kontrol edin.",
                402 => "Kota bitti. Paket yenileyin.",
                _ => $"Hata ({ex.HttpKod}): {ex.Message}",
            };
            Durum = dd; DurumRenk = Brushes.OrangeRed;
        }
        catch (Exception ex)
        {
            Durum = "Bağlantı hatası: " + ex.Message; DurumRenk = Brushes.OrangeRed;
        }
    }
}
