/*
 * Collects a subject and description, optionally renders the owner window to an image, and posts
 * them as JSON to the bug-report endpoint. Progress and errors appear in the status text, and the
 * dialog closes after a successful send.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia;
using JalmeTor.KatalogExe.Services;

namespace JalmeTor.KatalogExe.Views;

/// <summary>
/// Kullanıcıdan hata/geri bildirim alır ve sunucuya gönderir.
/// Ekran görüntüsü isteğe bağlı (kullanıcı kapatabilir).
/// </summary>
public partial class HataBildirWindow : Window
{
    public HataBildirWindow()
    {
        InitializeComponent();
    }

    private void IptalTikla(object? s, RoutedEventArgs e) => Close();

    private async void GonderTikla(object? s, RoutedEventArgs e)
    {
        var konu = (TxKonu.Text ?? "").Trim();
        var aciklama = (TxAciklama.Text ?? "").Trim();
        // The trimmed subject needs 3 or more characters and the description 5 or more; failing
        // either check only sets the status text.
        if (konu.Length < 3)   { TxDurum.Text = "Konu girin."; return; }
        if (aciklama.Length < 5) { TxDurum.Text = "Açıklama girin."; return; }
        TxDurum.Text = "Gönderiliyor...";

        string? base64 = null;
        try
        {
            if (CbEkran.IsChecked == true && Owner is Window w)
            {
                // Owner bounds are truncated to whole pixels and clamped to at least 1, so 0.4
                // wide becomes 1.
                using var bmp = new RenderTargetBitmap(new PixelSize(
                    Math.Max(1, (int)w.Bounds.Width), Math.Max(1, (int)w.Bounds.Height)));
                bmp.Render(w);
                using var ms = new System.IO.MemoryStream();
                bmp.Save(ms);
                base64 = Convert.ToBase64String(ms.ToArray());
            }
        }
        catch { /* ekran görüntüsü alınamadıysa düz gönder */ }

        try
        {
            // screenshotBase64 stays null if the box is unchecked, there is no owner window, or
            // capture failed.
            await ApiClient.Instance.PostJsonAsync("/v1/hata-bildir", new
            {
                konu,
                aciklama,
                screenshotBase64 = base64,
            });
            TxDurum.Text = "Teşekkürler, bildiriminiz alındı.";
            // The pause keeps the thanks message visible; a failed send instead keeps the window
            // open.
            await Task.Delay(900);
            Close();
        }
        catch (Exception ex) { TxDurum.Text = "Hata: " + ex.Message; }
    }
}
